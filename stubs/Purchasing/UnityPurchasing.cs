// Stands in for Unity IAP (UnityEngine.Purchasing): the store that InAppPurchaser starts and buys through.
// There is no store here. Initialize answers at once with the products the builder was given, priced as the game
// gave them; every purchase answers unpaid (OnPurchaseFailed) unless a test's own code sets StandInStore.Pays.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    // Stand-in only: what the store answers to a purchase. Off by default; only a test's own call turns it on.
    public static class StandInStore
    {
        public static bool Pays;

        // A new start of the app: the store answers unpaid again.
        internal static void Restart()
        {
            Pays = false;
        }
    }

    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule module = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return module;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }

        public ProductMetadata(string priceString)
        {
            localizedPriceString = priceString;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        public string transactionID { get; internal set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            // Always true here. Unity sets it from what the store reports for the product.
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();

        internal ProductCollection(List<Product> products)
        {
            foreach (Product product in products)
                byId[product.definition.id] = product;
        }

        public Product WithID(string id)
        {
            Product product;
            return id != null && byId.TryGetValue(id, out product) ? product : null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public class ConfigurationBuilder
    {
        // What the store console would hold: each product with the price the game gave it (stand-in).
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        internal readonly Dictionary<string, decimal> prices = new Dictionary<string, decimal>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored here, while Unity builds its store from them.
            return new ConfigurationBuilder();
        }

        // Stand-in: the real AddProduct(id, type) takes no price, the store's console holds it; here the game
        // gives the price it knows (US dollars), which the store then shows as the product's localized price.
        public ConfigurationBuilder AddProduct(string id, ProductType type, decimal price)
        {
            if (!prices.ContainsKey(id))
            {
                definitions.Add(new ProductDefinition(id, type));
                prices[id] = price;
            }
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.definitions.Count == 0)
            {
                Debug.Log("[Unity IAP stand-in] no products to sell");
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            CultureInfo dollars = CultureInfo.GetCultureInfo("en-US");
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.definitions)
            {
                // This stands in for the store's localized price: the game's price is formatted as
                // US currency, so 0.99 shows as "$0.99" whatever the player's region.
                string priceString = builder.prices[definition.id].ToString("C", dollars);
                products.Add(new Product(definition, new ProductMetadata(priceString)));
            }
            Debug.Log("[Unity IAP stand-in] store ready with " + products.Count + " products");
            listener.OnInitialized(new StandInController(listener, new ProductCollection(products)), new StandInExtensions());
        }
    }

    class StandInExtensions : IExtensionProvider { }

    class StandInController : IStoreController
    {
        readonly IStoreListener listener;
        int transactions;

        public ProductCollection products { get; }

        public StandInController(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null)
            {
                Debug.Log("[Unity IAP stand-in] unknown product " + productId);
                listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            InitiatePurchase(product);
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null || products.WithID(product.definition.id) != product || !product.availableToPurchase)
            {
                Debug.Log("[Unity IAP stand-in] product unavailable");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!StandInStore.Pays)
            {
                Debug.Log("[Unity IAP stand-in] purchase of " + product.definition.id + " unpaid");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            transactions++;
            // Unity takes the ID from the store. Here it is a counter kept in the controller, so
            // it starts again at standin-1 after each Initialize.
            product.transactionID = "standin-" + transactions;
            Debug.Log("[Unity IAP stand-in] purchase of " + product.definition.id + " paid (" + product.transactionID + ")");
            // The returned Complete or Pending is ignored here. Unity keeps a Pending purchase
            // open and delivers it again until it is confirmed, while this controller has no way
            // to confirm.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
