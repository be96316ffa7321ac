using UnityEngine;
using UnityEngine.UI;

// A soy-sauce pack in the shop ("BuySoySauceItem"; ShopManager sets purchaseId, then InitBuySoySauceItem):
// picture, name, amount, price, and the double mark while the player has not bought this pack yet (the
// purchase record's soysauceDouble times). Buy asks the store for the pack's product through PurchaseManager;
// a paid purchase is credited by the server (game/purchase/purchase), which refreshes these items.
public class BuySoySauceItem : MonoBehaviour
{
    public int purchaseId;

    public Image soySauceImage;
    public Text nameText;
    public Text numText;
    public Text priceText;
    public GameObject doubleObj;

    public void InitBuySoySauceItem()
    {
        FileData.PurchaseData data = DataManager.Instance.GetPurchaseData()[purchaseId];

        soySauceImage.sprite = AssetManager.Instance.GetImage(data.picture);
        nameText.text = LanguageManager.GetText(data.name);
        numText.text = LanguageManager.GetText("amount_format", data.num.ToString());
        priceText.text = "NT$ " + data.twd;

        GameData.PlayerDoubleData bought = UserManager.Instance.PlayerPurchase.soysauceDouble.Find(d => d.purchase_id == purchaseId);
        doubleObj.SetActive(bought == null || bought.times == 0);
    }

    public void Buy()
    {
        Debug.Log("Buy soy sauce " + purchaseId);
        PurchaseManager.Instance.BuyProduct(DataManager.Instance.GetPurchaseData()[purchaseId].google_play);
    }
}
