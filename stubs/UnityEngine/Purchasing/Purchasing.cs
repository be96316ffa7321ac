// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in that answers unpaid. Initialize
// succeeds with the products the builder names; every purchase then fails (OnPurchaseFailed with
// UnityPurchasing.FailureReason) unless a test sets UnityPurchasing.PurchasesSucceed, in which case the
// product gets a fresh transaction id and receipt and goes to ProcessPurchase (Pending until confirmed).
// Answers come on the next frame, as the store's do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum AppStore { NotSpecified, GooglePlay, AmazonAppStore, AppleAppStore, MacAppStore, fake }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type) : this(id, storeSpecificId, type, true) { }

        public ProductDefinition(string id, string storeSpecificId, ProductType type, bool enabled)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId ?? id;
            this.type = type;
            this.enabled = enabled;
        }

        public ProductDefinition(string id, ProductType type) : this(id, null, type) { }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public bool enabled { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ProductDefinition;
            return other != null && other.id == id;
        }

        public override int GetHashCode() { return id == null ? 0 : id.GetHashCode(); }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public ProductMetadata() : this("", "", "", "", 0m) { }

        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            // Metadata is never fetched here: the title is the product id and the price fields
            // stay empty or zero, whereas Unity IAP fills them from the store.
            metadata = new ProductMetadata("", definition.id, "", "", 0m);
            availableToPurchase = definition.enabled;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> products;

        internal ProductCollection(IEnumerable<Product> products) { this.products = products.ToList(); }



        public Product[] all { get { return products.ToArray(); } }

        public HashSet<Product> set { get { return new HashSet<Product>(products); } }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; private set; }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores) { foreach (var s in stores) byStore[s] = id; }

        public void Add(string id, params object[] stores) { foreach (var s in stores) byStore[s.ToString()] = id; }

        internal string For(string store)
        {
            string id;
            return byStore.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class GooglePlay { public const string Name = "GooglePlay"; }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
        void InitiatePurchase(string productId, string payload);
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule instance;

        StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() { return instance ?? (instance = new StandardPurchasingModule()); }

        /// <summary>
        /// The store argument is ignored in this stub, while in Unity IAP it chooses which Android
        /// store to use.
        /// </summary>
        public static StandardPurchasingModule Instance(AppStore androidStore) { return Instance(); }


    }

    public class ConfigurationBuilder
    {
        readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        ConfigurationBuilder(IPurchasingModule module) { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder(first);
        }

        public HashSet<ProductDefinition> products { get { return new HashSet<ProductDefinition>(definitions); } }


        /// <summary>
        /// Always null in this stub, unlike Unity IAP, which returns the store-specific
        /// configuration extension.
        /// </summary>
        public T Configure<T>() where T : class { return null; }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Only the GooglePlay entry of storeIDs becomes the storeSpecificId, whatever the
            // platform, whereas Unity IAP takes the id for the store in use.
            string storeId = storeIDs == null ? null : storeIDs.For(GooglePlay.Name);
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, storeId, type));
            return this;
        }

        internal List<ProductDefinition> Definitions { get { return definitions; } }
    }

    public static class UnityPurchasing
    {
        /// <summary>Test switch: when true, purchases go through; otherwise every purchase fails.</summary>
        public static bool PurchasesSucceed;

        /// <summary>The reason a purchase fails with while PurchasesSucceed is false.</summary>
        public static PurchaseFailureReason FailureReason = PurchaseFailureReason.PurchasingUnavailable;

        static UnityPurchasing()
        {
            PlayerLoop.OnReset += () => { PurchasesSucceed = false; FailureReason = PurchaseFailureReason.PurchasingUnavailable; };
        }

        public static void Initialize(IStoreListener manager, ConfigurationBuilder builder)
        {
            if (manager == null) throw new ArgumentNullException("manager");
            if (builder == null) throw new ArgumentNullException("builder");
            var definitions = builder.Definitions.ToList();
            new AsyncOperation(() =>
            {
                if (definitions.Count == 0)
                {
                    manager.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var controller = new StoreController(manager, definitions.Select(d => new Product(d)));
                manager.OnInitialized(controller, controller);
            });
        }

    }

    sealed class StoreController : IStoreController, IExtensionProvider
    {
        readonly IStoreListener listener;
        readonly List<Product> all;
        readonly HashSet<Product> pending = new HashSet<Product>();
        Product inFlight;

        public StoreController(IStoreListener listener, IEnumerable<Product> products)
        {
            this.listener = listener;
            all = products.ToList();
        }

        public ProductCollection products { get { return new ProductCollection(all); } }

        /// <summary>
        /// Always the default (null for extension interfaces) in this stub, unlike Unity IAP, which
        /// hands back the store's extension object.
        /// </summary>
        public T GetExtension<T>() where T : IStoreExtension { return default(T); }

        public void InitiatePurchase(Product product, string payload) { Purchase(product, product == null ? null : product.definition.id, payload); }

        public void InitiatePurchase(string productId, string payload) { Purchase(all.FirstOrDefault(p => p.definition.id == productId), productId, payload); }

        public void InitiatePurchase(Product product) { InitiatePurchase(product, ""); }

        public void InitiatePurchase(string productId) { InitiatePurchase(productId, ""); }

        void Purchase(Product product, string productId, string payload)
        {
            if (product == null)
            {
                var unknown = new Product(new ProductDefinition(productId ?? "", null, ProductType.Consumable, false));
                new AsyncOperation(() => listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            if (inFlight != null || pending.Contains(product))
            {
                new AsyncOperation(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            inFlight = product;
            new AsyncOperation(() =>
            {
                inFlight = null;
                if (!UnityPurchasing.PurchasesSucceed || !product.availableToPurchase)
                {
                    listener.OnPurchaseFailed(product, product.availableToPurchase ? UnityPurchasing.FailureReason : PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                var payloadJson = new JObject
                {
                    ["orderId"] = product.transactionID,
                    ["packageName"] = Application.identifier,
                    ["productId"] = product.definition.storeSpecificId,
                    ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    ["developerPayload"] = payload ?? ""
                };
                product.receipt = new JObject
                {
                    ["Store"] = "fake",
                    ["TransactionID"] = product.transactionID,
                    ["Payload"] = payloadJson.ToString(Newtonsoft.Json.Formatting.None)
                }.ToString(Newtonsoft.Json.Formatting.None);
                var result = listener.ProcessPurchase(new PurchaseEventArgs(product));
                if (result == PurchaseProcessingResult.Pending) pending.Add(product);
            });
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null) pending.Remove(product);
        }

        public void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback)
        {
            foreach (var d in products)
                if (!all.Any(p => p.definition.id == d.id)) all.Add(new Product(d));
            new AsyncOperation(() => { if (successCallback != null) successCallback(); });
        }
    }
}
