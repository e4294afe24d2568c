/*
 * A single persistent instance registers the six packs as consumables with Unity Purchasing at
 * start, and the store answers through the IStoreListener callbacks. Once OnInitialized stores the
 * controller, CheckIfReady is true and BuyProductID can start a purchase; before that, or for an
 * unknown id, it only logs. ProcessPurchase maps the bought product back to its pack by id,
 * credits the amount to MainModel, logs it to both analytics services and publishes two messages.
 * Every purchase is reported Complete, so the store does not deliver it again.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Sells the hard-currency packs that ViewStore offers, through Unity Purchasing. A paid purchase
/// adds the pack's hard currency and publishes MSG_STORE_HARD_CURRENCY_ADDED with the pack's index,
/// the same index as ViewStore's inAppRates, so the store flies the coins from that pack.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    public static IAPManager Instance { get; private set; }

    public const string PRODUCT_250_HARD_CURRENCY = "hard_currency_250";
    public const string PRODUCT_500_HARD_CURRENCY = "hard_currency_500";
    public const string PRODUCT_1000_HARD_CURRENCY = "hard_currency_1000";
    public const string PRODUCT_2500_HARD_CURRENCY = "hard_currency_2500";
    public const string PRODUCT_5000_HARD_CURRENCY = "hard_currency_5000";
    public const string PRODUCT_10000_HARD_CURRENCY = "hard_currency_10000";

    // Product id to hard currency, in ViewStore's order.
    static readonly List<KeyValuePair<string, int>> packs = new List<KeyValuePair<string, int>>
    {
        new KeyValuePair<string, int>(PRODUCT_250_HARD_CURRENCY, 250),
        new KeyValuePair<string, int>(PRODUCT_500_HARD_CURRENCY, 500),
        new KeyValuePair<string, int>(PRODUCT_1000_HARD_CURRENCY, 1000),
        new KeyValuePair<string, int>(PRODUCT_2500_HARD_CURRENCY, 2500),
        new KeyValuePair<string, int>(PRODUCT_5000_HARD_CURRENCY, 5000),
        new KeyValuePair<string, int>(PRODUCT_10000_HARD_CURRENCY, 10000),
    };

    /// <summary>
    /// Null until OnInitialized sets it; every purchase path depends on it.
    /// </summary>
    IStoreController storeController;

    void Awake()
    {
        // The store is initialized once; a copy in a reloaded scene destroys itself.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            // Keeps this instance, and with it the initialized store controller, across scene
            // loads.
            DontDestroyOnLoad(this.gameObject);
        }
    }

    void Start()
    {
        // The Instance check stops a copy that Awake marked for destruction from initializing a
        // second store.
        if (Instance == this && storeController == null)
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var pack in packs)
            {
                // Consumable lets each pack be bought any number of times.
                builder.AddProduct(pack.Key, ProductType.Consumable);
            }
            // Initialization runs asynchronously; OnInitialized or OnInitializeFailed reports the
            // result.
            UnityPurchasing.Initialize(this, builder);
        }
    }

    public static bool CheckIfReady()
    {
        return Instance != null && Instance.storeController != null;
    }

    public ProductMetadata GetProductMetaData(string productId)
    {
        // WithID gives null for an id that is not among the registered products.
        var product = storeController.products.WithID(productId);
        return product == null ? null : product.metadata;
    }

    public void BuyProductID(string productId)
    {
        var product = CheckIfReady() ? storeController.products.WithID(productId) : null;
        if (product == null)
        {
            Debug.Log("BuyProductID: " + productId + " is not available");
            return;
        }
        storeController.InitiatePurchase(product);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Only logged; storeController stays null, so CheckIfReady stays false and BuyProductID
        // keeps refusing.
        Debug.Log("IAP initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // FindIndex gives -1 when the bought id matches no pack.
        var index = packs.FindIndex(p => p.Key == e.purchasedProduct.definition.id);
        if (index < 0)
        {
            Debug.Log("ProcessPurchase: unknown product " + e.purchasedProduct.definition.id);
            return PurchaseProcessingResult.Complete;
        }

        var amount = packs[index].Value;
        // Example: hard_currency_500 is index 1 and adds 500 to hardCurrency.
        MainRoot.Instance.mainModel.hardCurrency += amount;
        ServiceGameAnalytics.Instance.HardCurrencyIncrement(amount);
        // For that pack the earning source is "in_app_500".
        ServiceFirebaseAnalytics.Instance.LogEarnHardCurrency("in_app_" + amount, amount);
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE_HARD_CURRENCY_ADDED, index));
        // Both messages go out after the credit, so their receivers read the new hardCurrency.
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_MODEL_VALUES_CHANGED, null));
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        // Only logged; a failed purchase changes no currency.
        Debug.Log("Purchase of " + product.definition.id + " failed: " + reason);
    }
}
