using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// 儲值管理
/// The store (Unity IAP) with the soy-sauce packs and gift packs of the PurchaseData tables. A product
/// the store reports paid comes to ProcessPurchase: its receipt goes to the server
/// (game/purchase/purchase) and the purchase stays pending in the store until the server has credited
/// it (tag 1026 "complete" → ConfirmPendingPurchase). A purchase the store refuses ends there.
/// A component of the DSceneManager object (added once MainScene is in and the tables are loaded), kept across
/// scenes; it opens the store in Start. A purchase that fails is told to the player.
/// </summary>
public class PurchaseManager : Singleton<PurchaseManager>, IStoreListener
{
    private IStoreController controller = null;
    private Product pendingProduct = null;

    protected PurchaseManager()
    {
    }

    void Start()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (FileData.PurchaseData data in DataManager.Instance.GetPurchaseData().Values)
        {
            builder.AddProduct(data.google_play, (ProductType)data.productType);
        }
        foreach (FileData.PurchaseGiftData data in DataManager.Instance.GetPurchaseGiftData().Values)
        {
            builder.AddProduct(data.google_play, (ProductType)data.productType);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    // A buy button (GiftPackItem, BuySoySauceItem): the store asks for payment; the answer comes to
    // ProcessPurchase or OnPurchaseFailed, and the waiting mask stays up until then
    public void BuyProduct(string productId)
    {
        if (controller == null)
        {
            Debug.Log("BuyProduct : the store is not open, " + productId);
            return;
        }
        UIManager.Instance.SetWaitingPurchase(true);
        controller.InitiatePurchase(productId);
    }

    // The server has credited the purchase: the store may finish it
    public void ConfirmPendingPurchase()
    {
        if (pendingProduct != null)
        {
            Debug.Log("ConfirmPendingPurchase : " + pendingProduct.definition.id);
            controller.ConfirmPendingPurchase(pendingProduct);
            pendingProduct = null;
        }
        UIManager.Instance.SetWaitingPurchase(false);
    }

    #region IStoreListener
    public void OnInitialized(IStoreController _controller, IExtensionProvider extensions)
    {
        Debug.Log("PurchaseManager OnInitialized");
        controller = _controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("PurchaseManager OnInitializeFailed : " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        pendingProduct = e.purchasedProduct;
        Debug.Log("ProcessPurchase : " + pendingProduct.definition.id + " , " + pendingProduct.transactionID);

        string receipt = (string)SimpleJSON.JSON.Parse(pendingProduct.receipt)["Payload"];
        DNetworkManager.Instance.PushRequest(GeneralPostRequest.Purchase(receipt, pendingProduct)).StartSend();
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("OnPurchaseFailed : " + product.definition.id + " , " + reason);
        UIManager.Instance.SetWaitingPurchase(false);
        UIManager.Instance.PopUpMessage(LanguageManager.GetText("purchase_failed"));
    }
    #endregion
}
