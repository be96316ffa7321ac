using UnityEngine;
using UnityEngine.UI;

// A gift pack in the shop ("GiftPackItem" banner or "GiftPackLittleItem"; ShopManager sets purchaseId, then InitData):
// picture, name, headline, the items inside ("GiftRewardPanel" cells), price, and what is left of it (buys left
// of the limit, or days left of a daily pack already bought). Buy asks the store for the pack's product through
// PurchaseManager; a paid purchase is credited by the server (game/purchase/purchase), which refreshes the shop.
public class GiftPackItem : MonoBehaviour
{
    public int purchaseId;

    public Image giftImage;
    public Text nameText;
    public Text infoText;
    public Transform itemContent;
    public Text priceText;
    public Text remainText;
    public Button buyButton;

    public void InitData()
    {
        FileData.PurchaseGiftData data = DataManager.Instance.GetPurchaseGiftData(purchaseId);
        GameData.PlayerPurchase purchase = UserManager.Instance.PlayerPurchase;

        giftImage.sprite = AssetManager.Instance.GetImage(data.picture);
        nameText.text = LanguageManager.GetText(data.name);
        infoText.text = LanguageManager.GetText(string.IsNullOrEmpty(data.banner_string) ? data.introduction_string : data.banner_string);
        priceText.text = "NT$ " + data.twd;

        DStore.Utils.DestoryAllChildren(itemContent);
        GameObject prefab = AssetManager.Instance.GetPrefab("GiftRewardPanel");
        for (int i = 0; i + 1 < data.@get.Count; i += 2)
        {
            GameObject obj = Instantiate(prefab, itemContent, false);
            obj.GetComponent<RewardScript>().Init(data.@get[i], data.@get[i + 1], RewardScript.RewardState.OPENED);
        }

        int leftDays = data.HasDay() ? purchase.GetGiftBoxLeftDays(purchaseId) : 0;
        if (leftDays > 0)
            remainText.text = LanguageManager.GetText("time_left_one", LanguageManager.GetText("time_unit_day", leftDays.ToString()));
        else if (data.HasLimit())
            remainText.text = LanguageManager.GetText("item_remaining", purchase.GetGiftBoxLeftTimes(purchaseId).ToString(), data.limit.ToString());
        remainText.gameObject.SetActive(leftDays > 0 || data.HasLimit());

        buyButton.interactable = purchase.CheckGiftBoxCanBuy(purchaseId);
    }

    public void Buy()
    {
        if (!UserManager.Instance.PlayerPurchase.CheckGiftBoxCanBuy(purchaseId))
        {
            UIManager.Instance.PopUpMessage(LanguageManager.GetText("already_sold_out"));
            return;
        }
        Debug.Log("Buy gift pack " + purchaseId);
        PurchaseManager.Instance.BuyProduct(DataManager.Instance.GetPurchaseGiftData(purchaseId).google_play);
    }
}
