// Stand-in for Unity Purchasing (UnityEngine.Purchasing), so far only the product metadata that
// ViewStore shows as a price. Not the real SDK: no store is reached; the billing calls come with
// the game's IAPManager.
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }
}
