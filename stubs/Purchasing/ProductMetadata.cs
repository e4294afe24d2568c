// Stand-in for Unity Purchasing (UnityEngine.Purchasing): the product metadata that ViewStore
// shows as a price. Not the real SDK: no store is reached, so the stand-in's products carry none
// (see UnityPurchasing.cs).
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }
}
