/*
 * InitGoToItem stores the destination and fills both labels. ClickGoTo closes the common box, then
 * navigates using the stored type.
 */
using UnityEngine;
using UnityEngine.UI;

// A popup line telling where a good can be got, with a Go button that closes the popup and goes there:
// the lucky roulette, or the market part of the shop.
public class PopUpGoToItem : MonoBehaviour
{
    public enum GoToType
    {
        ROULETTE,
        SHOP_MARKET
    }

    public Text goToText;
    public Text goText;

    private GoToType goToType;

    public void InitGoToItem(GoToType type)
    {
        goToType = type;

        switch (type)
        {
            case GoToType.ROULETTE:
                goToText.text = LanguageManager.GetText("goto_roulette");
                break;
            case GoToType.SHOP_MARKET:
                goToText.text = LanguageManager.GetText("goto_shop_market");
                break;
        }
        goText.text = LanguageManager.GetText("popupui_buttoninfo_go");
    }

    public void ClickGoTo()
    {
        Debug.Log("PopUpGoToItem : " + goToType);
        // The box is popped first so it is not left open over the destination.
        UIManager.Instance.PopCommonBox();

        switch (goToType)
        {
            case GoToType.ROULETTE:
                GotoManager.Instance.Goto((int)GotoTypeInfo.ROULETTE);
                break;
            case GoToType.SHOP_MARKET:
                // Already in the shop, the open panels are returned and the market is opened at
                // once. Otherwise GoToMarket runs in the LoadShop callback, because
                // FindObjectOfType can only find ShopManager once the shop scene has loaded.
                if (DSceneManager.Instance.CurrentScene == DSceneManager.SceneType.SHOP)
                {
                    UIManager.Instance.ReturnAllPanel();
                    FindObjectOfType<ShopManager>().GoToMarket();
                }
                else
                {
                    DSceneManager.Instance.LoadShop(() =>
                    {
                        FindObjectOfType<ShopManager>().GoToMarket();
                    });
                }
                break;
        }
    }
}
