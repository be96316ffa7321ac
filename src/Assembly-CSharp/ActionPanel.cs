/*
 * Shows the shortcut buttons between a player's social pages (profile, shop, gift purchase, chat).
 * InitData must run first: it stores the target player id, hides the button for the page being
 * viewed and colours the other three. Each Click handler then leaves the current panel, opens the
 * chosen panel and hands it the stored id.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ActionPanel : MonoBehaviour
{
    public enum PageType
    {
        PROFILE,
        SHOP,
        BUY_GIFT,
        CHAT
    }

    public GameObject profileObj;
    public Text profileText;
    public GameObject shopObj;
    public Text shopText;
    public GameObject buyGiftObj;
    public Text buyGiftText;
    public GameObject chatObj;
    public Text chatText;

    /// <summary>
    /// The page this panel sits on; it decides which button is hidden.
    /// </summary>
    private PageType type;
    /// <summary>
    /// The player whose pages the buttons open; every Click handler passes it on, so it stays null
    /// until InitData runs.
    /// </summary>
    private string playerId;

    public void InitData(PageType _type, string _playerId)
    {
        type = _type;
        playerId = _playerId;
        profileText.text = LanguageManager.GetText("interact_profile");
        shopText.text = LanguageManager.GetText("interact_shop");
        buyGiftText.text = LanguageManager.GetText("interact_buy_gift");
        chatText.text = LanguageManager.GetText("interact_chat");

        // These defaults are overwritten by every case; each case picks the three visible labels
        // in the order they get pink, yellow and blue.
        Text firstText = profileText;
        Text secondText = shopText;
        Text thirdText = buyGiftText;
        switch (type)
        {
            case PageType.PROFILE:
                profileObj.SetActive(false);
                shopObj.SetActive(true);
                buyGiftObj.SetActive(true);
                chatObj.SetActive(true);

                // On the profile page the gift label comes first, so it gets pink, and the shop
                // label gets yellow.
                firstText = buyGiftText;
                secondText = shopText;
                thirdText = chatText;
                break;
            case PageType.SHOP:
                profileObj.SetActive(true);
                shopObj.SetActive(false);
                buyGiftObj.SetActive(true);
                chatObj.SetActive(true);

                // For example, on the shop page profile is pink, gift is yellow and chat is blue.
                firstText = profileText;
                secondText = buyGiftText;
                thirdText = chatText;
                break;
            case PageType.BUY_GIFT:
                profileObj.SetActive(true);
                shopObj.SetActive(true);
                buyGiftObj.SetActive(false);
                chatObj.SetActive(true);

                firstText = profileText;
                secondText = shopText;
                thirdText = chatText;
                break;
            case PageType.CHAT:
                profileObj.SetActive(true);
                shopObj.SetActive(true);
                buyGiftObj.SetActive(true);
                chatObj.SetActive(false);

                firstText = profileText;
                secondText = shopText;
                thirdText = buyGiftText;
                break;
        }
        // Colours are applied by slot, not by button, so a label's colour depends on which page is
        // hidden.
        firstText.color = ConfigManager.GetColor("color_social_action_pink");
        secondText.color = ConfigManager.GetColor("color_social_action_yellow");
        thirdText.color = ConfigManager.GetColor("color_social_action_blue");
    }

    public void ClickProfile()
    {
        // The current panel is left before the next one opens, so switching pages replaces it
        // rather than stacking on it.
        UIManager.Instance.ReturnPanel(false);
        var obj = UIManager.Instance.ShowPanel("ProfilePanel", true, false);
        var script = obj.GetComponent<ProfilePanel>();
        // The completion callback passed here is empty, so nothing happens when the profile panel
        // finishes.
        script.InitData(playerId, ()=>
        {
        });
    }

    public void ClickShop()
    {
        UIManager.Instance.ReturnPanel(false);
        var obj = UIManager.Instance.ShowPanel("FriendShopPanel", true, false);
        var script = obj.GetComponent<FriendShopPanel>();
        script.InitData(playerId);
    }

    public void ClickBuyGift()
    {
        UIManager.Instance.ReturnPanel(false);
        var obj = UIManager.Instance.ShowPanel("SocialGiftPanel", true, false);
        var script = obj.GetComponent<SocialGiftPanel>();
        script.InitData(playerId);
    }

    public void ClickChat()
    {
        UIManager.Instance.ReturnPanel(false);
        var obj = UIManager.Instance.ShowPanel("ChatPanel", true, false);
        var script = obj.GetComponent<ChatPanel>();
        script.InitData(playerId);
    }
}
