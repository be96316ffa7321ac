/*
 * InitBuyCoinPanel must run first. It sets the shop type, gathers that resource's exchange rows
 * sorted by id, fills the fixed texts and starts the open animation. UpdateBuyCoinPanel redraws
 * the price, reward and remaining count from UserManager's market data, treating counts stamped on
 * an earlier day as 0. ClickBuy checks the limit and the player's resources again, sends the
 * request, and on completion plays the sound, redraws the panel and shows the items received.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The "BuyCoinPanel" ("BuySocialCoinPanel" for social points), opened when the player lacks coins or social points:
// exchange soy sauce for them, a few times a day. The n-th exchange of the day uses the n-th row of the
// exchange table (BuyShopData.json) that gives this resource; the rows' count is the daily limit.
// Buy sends GET game/purchase/buyShop with the day's counts the price was read from, then shows what came in.
public class BuyCoinPanel : MonoBehaviour
{
    public Animator generalUIAnimator;
    public Text titleText;
    public Image costImage;
    public Text costText;
    public Image rewardImage;
    public Text rewardText;
    public Text remainingText;
    public Button buyButton;
    public Text buyText;
    public Text cancelText;

    private FileData.BuyShopFileData.ShopType shopType;
    /// <summary>
    /// Null until InitBuyCoinPanel runs; GetShopRow indexes it directly.
    /// </summary>
    private List<FileData.BuyShopFileData> shopRows;

    public void InitBuyCoinPanel(FileData.BuyShopFileData.ShopType type)
    {
        shopType = type;

        int rewardType = GetRewardType();
        shopRows = new List<FileData.BuyShopFileData>();
        foreach (FileData.BuyShopFileData row in DataManager.Instance.GetBuyShopData())
        {
            if (row.reward_type == rewardType)
                shopRows.Add(row);
        }
        // Ascending id order, so index n is the price of the (n+1)-th exchange.
        shopRows.Sort((a, b) => a.id - b.id);

        titleText.text = LanguageManager.GetText(type == FileData.BuyShopFileData.ShopType.COIN ? "buy_coin_title" : "buy_social_coin_title");
        buyText.text = LanguageManager.GetText("interact_exchange");
        cancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");

        UpdateBuyCoinPanel();
        generalUIAnimator.SetTrigger("OnTrigger");
    }

    private int GetRewardType()
    {
        // The reward_type the rows are filtered by; any ShopType other than COIN takes the second
        // value.
        return shopType == FileData.BuyShopFileData.ShopType.COIN ? 990001 : 990004;
    }

    // Exchanges made today
    private int GetTimes()
    {
        GameData.PlayerMarket market = UserManager.Instance.PlayerMarket;
        // A count whose update stamp is not today belongs to an earlier day and is read as 0.
        if (shopType == FileData.BuyShopFileData.ShopType.COIN)
            return DStore.Date.IsToday(market.CoinShopUpdate) ? market.coinShopTimes : 0;
        else
            return DStore.Date.IsToday(market.SocialCoinShopUpdate) ? market.socialCoinShopTimes : 0;
    }

    // Price steps used today: the row the next exchange costs
    private int GetCostTimes()
    {
        GameData.PlayerMarket market = UserManager.Instance.PlayerMarket;
        if (shopType == FileData.BuyShopFileData.ShopType.COIN)
            return DStore.Date.IsToday(market.CoinShopUpdate) ? market.coinShopCostTimes : 0;
        else
            return DStore.Date.IsToday(market.SocialCoinShopUpdate) ? market.socialCoinShopCostTimes : 0;
    }

    private FileData.BuyShopFileData GetShopRow()
    {
        // Clamped to the last row: with 3 rows and 5 cost steps used, the index is 2 and the last
        // price repeats. It needs at least one row, since an empty list gives index -1.
        return shopRows[Mathf.Min(GetCostTimes(), shopRows.Count - 1)];
    }

    private void UpdateBuyCoinPanel()
    {
        FileData.BuyShopFileData row = GetShopRow();
        int maxTimes = DataManager.Instance.GetShopMaxTimes(shopType);
        // The limit comes from GetShopMaxTimes, not from the row count. Clamped at 0: a limit of 5
        // with 7 exchanges shows 0 left.
        int leftTimes = Mathf.Max(maxTimes - GetTimes(), 0);

        costImage.sprite = AssetManager.Instance.GetImage(LanguageManager.GetResourceImageName(row.cost_type));
        costText.text = row.cost_num.ToString();
        rewardImage.sprite = AssetManager.Instance.GetImage(LanguageManager.GetResourceImageName(row.reward_type));
        rewardText.text = LanguageManager.GetText("amount_format", ((int)row.reward_num).ToString());
        remainingText.text = LanguageManager.GetText("item_remaining", leftTimes.ToString(), maxTimes.ToString());
        buyButton.interactable = UserManager.Instance.PlayerMarket.CheckBuyShop(shopType);
    }

    public void ClickBuy()
    {
        // Checked again on click, because the button state may be stale since the last redraw.
        if (!UserManager.Instance.PlayerMarket.CheckBuyShop(shopType))
        {
            UIManager.Instance.PopUpMessage(LanguageManager.GetText("already_sold_out"));
            return;
        }

        FileData.BuyShopFileData row = GetShopRow();
        if (!UserManager.Instance.CheckResourceEnoughWithError(row.cost_type, row.cost_num))
            return;

        // Sends the day's counts as they were before this purchase, the same ones GetShopRow read
        // the price from.
        GeneralGetRequest request = GeneralGetRequest.BuyShop(shopType, GetTimes(), GetCostTimes(), row.cost_type, row.cost_num, row.reward_type, (int)row.reward_num);
        request.SetCompleteAction(() =>
        {
            Debug.Log("BuyShop " + shopType + " finish");
            AudioSourceManager.Instance.PlaySoundGetCoin();
            // Redraws after the server reply, so the next row's price and the lower remaining
            // count appear.
            UpdateBuyCoinPanel();
            UIManager.Instance.ShowGetItem();
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public void ClickCancel()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
    }
}
