/*
 * Init registers every product for sale with Unity IAP in one ConfigurationBuilder and starts the
 * store. OnInitialized keeps the controller that GetProduct and Buy need. Each public buy method
 * works out a product id. Buy then stores the reward as a callback in waitingPurchases under that
 * id before it starts the purchase. ProcessPurchase removes and runs that callback when payment is
 * reported, and OnPurchaseFailed removes it, so each callback runs at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

// The game's store (Unity IAP): the USD shop items, the sale packs and the event songs. A purchase gives its
// goods only when the store says it is paid; a failed one leaves everything as it was.
public class InAppPurchaser : MonoBehaviour, IStoreListener
{
    public static InAppPurchaser instance;

    /// <summary>
    /// Shop product ids are this prefix followed by the ShopItem Id. Init and BuyItem must build
    /// them the same way.
    /// </summary>
    const string ShopProductPrefix = "com.evvezo.pamadr.pk";

    IStoreController controller;
    /// <summary>
    /// One pending reward per product id. Starting a second purchase of the same id replaces the
    /// first callback.
    /// </summary>
    readonly Dictionary<string, Action> waitingPurchases = new Dictionary<string, Action>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            // A second copy removes only this component, not its GameObject.
            Destroy(this);
        }
    }

    public void Init()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (ShopItem item in GSetting.ListShopItem)
        {
            if (item.PriceType == Currency.USD)
            {
                // No-ads and VIP items are one-time NonConsumable products; every other USD item
                // can be bought again.
                ProductType type = item.EarnType == Currency.NOADS || item.EarnType == Currency.VIP ? ProductType.NonConsumable : ProductType.Consumable;
                builder.AddProduct(ShopProductPrefix + item.Id, type, (decimal)item.Price);
            }
        }
        foreach (SaleItem sale in GSetting.ListGlobalSale)
        {
            AddSale(builder, sale);
        }
        foreach (SaleItem sale in GSetting.ListSpecialOffer)
        {
            AddSale(builder, sale);
        }
        JSONObject songEvents = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));
        for (int i = 0; i < songEvents.Count; i++)
        {
            JSONObject iap = songEvents[i].GetField("iap");
            // Only event songs with a non-empty iap id become products. They are NonConsumable,
            // priced from their price field.
            if (iap == null || string.IsNullOrEmpty(iap.str))
            {
                continue;
            }
            JSONObject price = songEvents[i].GetField("price");
            if (price == null)
            {
                Debug.Log("InAppPurchaser: event song " + iap.str + " has no price, not for sale");
                continue;
            }
            builder.AddProduct(iap.str, ProductType.NonConsumable, (decimal)price.f);
        }
        // Initialization is asynchronous. Until OnInitialized runs, controller is null and every
        // Buy call logs a message and returns without buying.
        UnityPurchasing.Initialize(this, builder);
    }

    static void AddSale(ConfigurationBuilder builder, SaleItem sale)
    {
        if (!string.IsNullOrEmpty(sale.PriceIdOld))
        {
            builder.AddProduct(sale.PriceIdOld, ProductType.Consumable, (decimal)sale.PriceOld);
        }
        if (!string.IsNullOrEmpty(sale.PriceIdNew))
        {
            builder.AddProduct(sale.PriceIdNew, ProductType.Consumable, (decimal)sale.PriceNew);
        }
    }

    public Product GetProduct(string productId)
    {
        if (controller == null)
        {
            return null;
        }
        return controller.products.WithID(productId);
    }

    public void BuyItem(ShopItem item)
    {
        string productId = ShopProductPrefix + item.Id;
        Buy(productId, () =>
        {
            UISupport.Instance.OnPayFinish(item);
            AnalyticHelper.PurchasePackage(item.Name, productId);
        });
    }

    public void BuySale(string productId)
    {
        SaleItem sale = GSetting.saleItem;
        SaleType saleType = GSetting.saleType;
        // The sale and sale type are read now and captured in the callback. The reward therefore
        // matches the sale that was on when the purchase began, even if GSetting changes before
        // payment.
        if (sale == null)
        {
            Debug.Log("InAppPurchaser: no sale on");
            return;
        }
        Buy(productId, () =>
        {
            UISupport.Instance.OnPayFinish(sale, saleType);
            if (saleType == SaleType.GLOBAL_SALE)
            {
                AnalyticHelper.PurchaseSale(sale.PackName, productId);
            }
            else
            {
                AnalyticHelper.PurchaseOffer(sale.PackName, productId);
            }
        });
    }

    // Buys an event song (its "iap" in the SongEvent config): the song is unlocked and, in game, played.
    public void BuyPackage(string productId)
    {
        string songName = null;
        string songPath = null;
        JSONObject songEvents = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));
        // Finds the first event song whose iap equals productId. An id with no match leaves
        // songPath null, which stops the purchase below.
        for (int i = 0; i < songEvents.Count; i++)
        {
            JSONObject iap = songEvents[i].GetField("iap");
            if (iap != null && iap.str == productId)
            {
                songName = songEvents[i].GetField("name").str;
                songPath = songEvents[i].GetField("path").str;
                break;
            }
        }
        if (songPath == null)
        {
            Debug.Log("InAppPurchaser: no event song sold as " + productId);
            return;
        }
        Buy(productId, () =>
        {
            PlayerData.Instance.UnlockEventSong(songName, songPath);
            AnalyticHelper.PurchasePackage(songName, productId);
            if (NoteEventTry.instance)
            {
                NoteEventTry.instance.Close();
            }
            if (EndGame.Instance)
            {
                EndGame.Instance.OnBuySongEventDone();
            }
        });
    }

    void Buy(string productId, Action onPaid)
    {
        Product product = GetProduct(productId);
        // A product that is unknown, not available, or asked for before the store is ready is not
        // bought, and no callback is stored.
        if (product == null || !product.availableToPurchase)
        {
            Debug.Log("InAppPurchaser: " + productId + " is not for sale" + (controller == null ? " (store not ready)" : string.Empty));
            return;
        }
        waitingPurchases[productId] = onPaid;
        controller.InitiatePurchase(product);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        Debug.Log("InAppPurchaser: store ready");
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("InAppPurchaser: store failed to start: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        string productId = e.purchasedProduct.definition.id;
        Action onPaid;
        // A payment with no waiting callback for its id is only logged and gives no goods.
        if (waitingPurchases.TryGetValue(productId, out onPaid))
        {
            waitingPurchases.Remove(productId);
            Debug.Log("InAppPurchaser: paid " + productId + " (" + e.purchasedProduct.transactionID + ")");
            onPaid();
        }
        else
        {
            Debug.Log("InAppPurchaser: paid " + productId + " with no purchase waiting for it");
        }
        // Complete tells Unity IAP the purchase is finished, so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        if (product != null)
        {
            // Removes the waiting callback so a later payment report for this id does not grant
            // the goods.
            waitingPurchases.Remove(product.definition.id);
        }
        Debug.Log("InAppPurchaser: purchase " + (product != null ? product.definition.id : string.Empty) + " failed: " + failureReason);
    }
}
