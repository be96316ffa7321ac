using UnityEngine;
using UnityEngine.UI;

// The "BuySoySaucePanel", opened when the player lacks soy sauce (the confirm of ErrorHandle's "not enough soy sauce" box):
// the soy-sauce packs of the PurchaseData table, a "BuySoySauceItem" each, bought through the store (PurchaseManager,
// which tells a purchase that fails), and the video that gives soy sauce (PlayerMarket.videoSoysauce a video, while
// the day's shop_market_video_limit videos are not watched; ErrorHandle.GetSoysauceRequest credits it).
public class BuySoySaucePanel : MonoBehaviour
{
    public Text titleText;
    public Transform soySauceContent;
    public Button videoButton;
    public Text videoText;
    public Text videoNumText;

    void Start()
    {
        titleText.text = LanguageManager.GetText("buy_soy_sauce_title");
        foreach (FileData.PurchaseData purchase in DataManager.Instance.GetPurchaseData().Values)
        {
            GameObject item = Instantiate(AssetManager.Instance.GetPrefab("BuySoySauceItem"), soySauceContent, false);
            item.GetComponent<BuySoySauceItem>().purchaseId = purchase.id;
            item.GetComponent<BuySoySauceItem>().InitBuySoySauceItem();
        }

        GameData.PlayerMarket market = UserManager.Instance.PlayerMarket;
        bool bLimit = market.videoTimes >= (int)ConfigManager.GetData("shop_market_video_limit") && DStore.Date.IsToday(market.VideoUpdateDate, ConfigManager.GetData("default_update_hour").AsInt);
        videoText.text = LanguageManager.GetText("watch_video");
        videoNumText.text = LanguageManager.GetText("amount_format", market.videoSoysauce.ToString());
        videoButton.interactable = !bLimit && market.videoSoysauce != 0 && ADManager.Instance.IsLoaded;
    }

    public void ClickVideo()
    {
        Debug.Log("BuySoySaucePanel ClickVideo");
        ADManager.Instance.ShowAd(ErrorHandle.GetSoysauceRequest);
    }

    public void ClickClose()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
    }
}
