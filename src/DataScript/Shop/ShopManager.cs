/*
 * Builds and keeps current the in-game shop screen. Start fills every section from user, config
 * and catalog data. Static Update… methods let other code ask the active instance to rebuild a
 * section through static events, which OnEnable subscribes and OnDisable clears. RefreshShop sends
 * free or paid refresh requests for the market and piece shop and rebuilds the list when a request
 * completes. Coroutines show the refresh countdowns and scroll the view to the gacha or market
 * sections.
 */
using UnityEngine;
using UnityEngine.UI;
using DStore;
using System;
using System.Collections;
using System.Collections.Generic;
using static FileData;
using SimpleJSON;

public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// Only its referenceResolution.y is read, and it is subtracted from the content height when
    /// the scroll targets are worked out.
    /// </summary>
    public CanvasScaler shopCanvasScaler;
    public ScrollRect shopScrollView;
    /// <summary>
    /// Its full rect height is used as the scrollable content size in the GoToMarket and GoToGacha
    /// coroutines.
    /// </summary>
    public RectTransform shopContentRect;

    [Header("Resource")]
    public NumberText pieceCoinValueText;
    public NumberText gachaTicketsValueText;
    public NumberText gachaSilverTicketsValueText;

    [Header("OrderGoods")]
    public Text orderGoodsTitleText;
    public Image orderGoodsBanner;
    public GameObject orderGoodsOnSale;
    public Text orderGoodsOnSaleTime;
    public Text orderGoodsOnSaleText;
    public Text orderGoodsDescriptionText;
    public Text orderGoodsText;

    [Header("Title")]
    public Text workerGachaTitle;
    public Text marketTitle;
    public Text pieceShopTitle;
    public Text giftPackTitle;
    public Text buySoySauceTitle;

    [Header("Market Refresh")]
    public Text refreshText;
    public Text aboutRefreshText;
    public Text refreshTimeText;
    public Text aboutRefreshTimesText;
    public Text refreshTimesText;

    [Header("Piece Shop Refresh")]
    public Text pieceShopRefreshText;
    public Text pieceShopAboutRefreshText;
    public Text pieceShopRefreshTimeText;
    public Text pieceShopAboutRefreshTimesText;
    public Text pieceShopRefreshTimesText;

    [Header("Content")]
    public RectTransform workerGachaBar;
    public Transform workerGachaContent;
    /// <summary>
    /// Must carry a RectTransform, because GoToMarketWaitForComplete reads one from it to place the
    /// scroll target.
    /// </summary>
    public Transform marketBar;
    public Transform marketContent;
    public Transform pieceContent;
    public Transform giftPackContent;
    public Transform giftPackLittleContent;
    public Transform buySoySauceContent;

    [Header("Object")]
    public GameObject workerTitleObj;
    public GameObject workerContentObj;
    public GameObject marketTitleObj;
    public GameObject marketContentOjb;
    public GameObject pieceTitleObj;
    public GameObject pieceContentOjb;
    public GameObject giftTitleObj;
    public GameObject giftContentOjb;
    public GameObject giftContentLittleOjb;
    public GameObject soysauceTitleObj;
    public GameObject soysauceContentOjb;

    public delegate void ChangeEvent();

    /// <summary>
    /// VIDEO tags the video market entries built in SetMarket. MARKET and PIECE choose the config
    /// keys, dates and texts in RefreshShop and UpdateRefreshTime; any other value is logged there
    /// as an error.
    /// </summary>
    public enum ShopType
    {
        VIDEO = 0,
        MARKET = 1,
        PIECE = 2,
    }

    /// <summary>
    /// These are static, so any code can raise them through the Update… methods without holding a
    /// ShopManager. They have subscribers only while an instance is enabled.
    /// </summary>
    private static event ChangeEvent updateWorkerGachaEvent;
    private static event ChangeEvent updateMarketEvent;
    private static event ChangeEvent updatePieceEvent;
    private static event ChangeEvent updateGiftPackEvent;
    private static event ChangeEvent updateBuySoySauceEvent;
    private static event ChangeEvent updateBuyCoinEvent;
    private static event ChangeEvent updateShopResourceEvent;

    /// <summary>
    /// Each of these methods invokes its event only when it has subscribers, so calling one while
    /// the shop is disabled just logs and does nothing.
    /// </summary>
    public static void UpdateWorkerGacha()
    {
        Debug.Log("UpdateWorkerGacha");
        if (updateWorkerGachaEvent != null)
        {
            updateWorkerGachaEvent();
        }
    }
    public static void UpdateMarketEvent()
    {
        Debug.Log("UpdateMarketEvent");
        if (updateMarketEvent != null)
        {
            updateMarketEvent();
        }
    }
    public static void UpdatePieceEvent()
    {
        Debug.Log("UpdatePieceEvent");
        if (updatePieceEvent != null)
        {
            updatePieceEvent();
        }
    }
    public static void UpdateGiftPackEvent()
    {
        Debug.Log("UpdateGiftPackEvent");
        if (updateGiftPackEvent != null)
        {
            updateGiftPackEvent();
        }
    }
    public static void UpdateBuySoySauceEvent()
    {
        Debug.Log("UpdateBuySoySauceEvent");
        if (updateBuySoySauceEvent != null)
        {
            updateBuySoySauceEvent();
        }
    }
    public static void UpdateBuyCoinEvent()
    {
        Debug.Log("UpdateBuyCoinEvent");
        if (updateBuyCoinEvent != null)
        {
            updateBuyCoinEvent();
        }
    }
    public static void UpdateShopResourceEvent()
    {
        Debug.Log("UpdateBuyCoinEvent");
        if (updateShopResourceEvent != null)
        {
            updateShopResourceEvent();
        }
    }

    /// <summary>
    /// On the first activation Unity runs OnEnable before Start, so the events are already
    /// subscribed by the time Start builds the sections.
    /// </summary>
    void Start()
    {
        SetLanguageText();
        SetOrderGoods();
        SetWorkerGacha();
        SetMarket();
        SetPiece();
        SetGiftPack();
        SetBuySoySauce();
        // These set the counters once from the stored quantities; later changes come through
        // UpdateShopResource.
        gachaSilverTicketsValueText.ValueChange(UserManager.Instance.GetOwnQuantity(617104));
        pieceCoinValueText.ValueChange(UserManager.Instance.PlayerBasicData.piece_coin);
        gachaTicketsValueText.ValueChange(UserManager.Instance.GetOwnQuantity(617101));
    }

    /// <summary>
    /// Each enable adds one handler per event and starts both countdown coroutines. Handlers do not
    /// pile up over repeated enable cycles because OnDisable sets every event to null.
    /// </summary>
    void OnEnable()
    {
        Debug.Log("ShopManager OnActive");
        updateWorkerGachaEvent += SetWorkerGacha;
        updateMarketEvent += SetMarket;
        updatePieceEvent += SetPiece;
        updateGiftPackEvent += SetGiftPack;
        updateBuySoySauceEvent += SetBuySoySauce;
        updateShopResourceEvent += UpdateShopResource;
        StartCoroutine(UpdateRefreshTime(ShopType.MARKET));
        StartCoroutine(UpdateRefreshTime(ShopType.PIECE));
    }
    /// <summary>
    /// Assigning null drops every subscriber on these static events, including any added from
    /// elsewhere, not only this instance's handlers.
    /// </summary>
    void OnDisable()
    {
        Debug.Log("ShopManager OnDeactivate");
        updateWorkerGachaEvent = null;
        updateMarketEvent = null;
        updatePieceEvent = null;
        updateGiftPackEvent = null;
        updateBuySoySauceEvent = null;
        updateBuyCoinEvent = null;
        updateShopResourceEvent = null;
    }

    /// <summary>
    /// Reached through UpdateShopResourceEvent. It sends the same three values as Start to
    /// ValueChange and also passes 0.5f.
    /// </summary>
    public void UpdateShopResource()
    {
        gachaSilverTicketsValueText.ValueChange(UserManager.Instance.GetOwnQuantity(617104), 0.5f);
        pieceCoinValueText.ValueChange(UserManager.Instance.PlayerBasicData.piece_coin, 0.5f);
        gachaTicketsValueText.ValueChange(UserManager.Instance.GetOwnQuantity(617101), 0.5f);
    }

    void SetLanguageText()
    {
        workerGachaTitle.text = LanguageManager.GetText("worker_gacha_title");
        marketTitle.text = LanguageManager.GetText("market_title");
        pieceShopTitle.text = LanguageManager.GetText("piece_shop_title");
        refreshText.text = LanguageManager.GetText("refresh");
        aboutRefreshText.text = LanguageManager.GetText("about_refresh");
        aboutRefreshTimesText.text = LanguageManager.GetText("refresh_times_left");
        pieceShopRefreshText.text = LanguageManager.GetText("refresh");
        pieceShopAboutRefreshText.text = LanguageManager.GetText("about_refresh");
        pieceShopAboutRefreshTimesText.text = LanguageManager.GetText("refresh_times_left");
        giftPackTitle.text = LanguageManager.GetText("gift_pack_title");
        buySoySauceTitle.text = LanguageManager.GetText("buy_soy_sauce_title");
        orderGoodsTitleText.text = LanguageManager.GetText("order_goods_title");
        orderGoodsDescriptionText.text = LanguageManager.GetText("order_goods_description");
        orderGoodsText.text = LanguageManager.GetText("order_goods");
    }
    /// <summary>
    /// The on-sale marker is hidden unconditionally here, so none of the other order-goods fields
    /// are filled.
    /// </summary>
    void SetOrderGoods()
    {
        orderGoodsOnSale.SetActive(false);
    }
    void SetWorkerGacha()
    {
        // The old items are removed before the tutorial check, so the section comes out empty even
        // when it is hidden and the method returns early.
        Utils.DestoryAllChildren(workerGachaContent);

        // The section stays hidden until the player's tutorial step reaches the configured
        // gacha_open_tutorial_step.
        if (UserManager.Instance.PlayerBasicData.tutorial < ConfigManager.GetData("gacha_open_tutorial_step").AsInt)
        {
            workerTitleObj.SetActive(false);
            workerContentObj.SetActive(false);
            return;
        }

        workerTitleObj.SetActive(true);
        workerContentObj.SetActive(true);
        Dictionary<int, GachaData> worker_gacha_data = DataManager.Instance.GetWorkerGachaData();
        foreach (GachaData gacha_data in worker_gacha_data.Values)
        {
            // One WorkerGachaItem is created for each catalog entry whose CheckInPeriod is true.
            // The items appear in the dictionary's enumeration order.
            if (gacha_data.CheckInPeriod())
            {
                GameObject prefab = Instantiate(AssetManager.Instance.GetPrefab("WorkerGachaItem"), workerGachaContent, false);
                prefab.name = "WorkerGachaItem";
                prefab.GetComponent<WorkerGachaItem>().InitWorkerGacha(gacha_data.gacha_id, this);
            }
        }
    }
    void SetMarket()
    {
        Utils.DestoryAllChildren(marketContent);

        // The MarketItem prefab is fetched once and used for both the video entries and the paid
        // market entries.
        GameObject marketPrefab = AssetManager.Instance.GetPrefab("MarketItem");
        //Video
        List<GameData.MarketData> marketVideoList = UserManager.Instance.PlayerMarket.video;
        for (int i = 0; i < marketVideoList.Count; i++)
        {
            GameObject prefab = Instantiate(marketPrefab, marketContent, false);
            MarketItem item = prefab.GetComponent<MarketItem>();
            GameData.MarketData marketData = marketVideoList[i];
            // Video entries are always passed level 0, with their own index starting at 0.
            item.InitData(i, 0, marketData, ShopType.VIDEO, this);
        }
        //Market
        List<GameData.MarketData> marketList = UserManager.Instance.PlayerMarket.data;
        // The number of market slots comes from config, not from marketList. marketList therefore
        // needs at least shop_market_blocks entries, or marketList[i] throws.
        int marketBlocks = ConfigManager.GetData("shop_market_blocks").AsInt;
        int level = 0;
        JSONArray level_array = ConfigManager.GetData("shop_market_open_level").AsArray;
        for (int i = 0; i < marketBlocks; i++)
        {
            // A slot past the end of the open-level array keeps the last level read. For example,
            // levels [1,5] with 4 blocks give 1,5,5,5, and an empty array gives 0 for every slot.
            if (i < level_array.Count)
            {
                level = level_array[i].AsInt;
            }
            GameObject prefab = Instantiate(marketPrefab, marketContent, false);
            MarketItem item = prefab.GetComponent<MarketItem>();
            GameData.MarketData marketData = marketList[i];
            item.InitData(i, level, marketData, ShopType.MARKET, this);
        }
    }
    public void RefreshMarket()
    {
        RefreshShop(ShopType.MARKET);
    }
    public void RefreshPiece()
    {
        RefreshShop(ShopType.PIECE);
    }
    /// <summary>
    /// Chooses the config, stored dates, counters, request names and rebuild callback for the given
    /// shop type. It then takes one of two paths. If fewer than `hours` hours have passed since the
    /// last update, it asks the player to pay for a refresh; otherwise it sends a free refresh
    /// request.
    /// </summary>
    public void RefreshShop(ShopType type)
    {
        int hours;
        DateTime updateDate;
        int refreshTimes;
        int refreshCost;
        float refreshMulti;
        string payRefresh;
        string sendRefresh;
        UnityEngine.Events.UnityAction UpdateAction;
        switch (type)
        {
            case ShopType.MARKET:
                hours = ConfigManager.GetData("shop_market_times_hours").AsInt;
                updateDate = UserManager.Instance.PlayerMarket.UpdateDate;
                refreshTimes = UserManager.Instance.PlayerMarket.refreshTimes;
                refreshCost = ConfigManager.GetData("shop_market_refresh_soysauce").AsInt;
                refreshMulti = ConfigManager.GetData("shop_market_refresh_soysauce_multi").AsFloat;
                payRefresh = "updateMarketWithResource";
                sendRefresh = "updateMarket";
                UpdateAction = SetMarket;
                break;
            case ShopType.PIECE:
                hours = ConfigManager.GetData("shop_piece_times_hours").AsInt;
                updateDate = UserManager.Instance.PlayerMarket.PieceShopUpdate;
                refreshTimes = UserManager.Instance.PlayerMarket.pieceShopRefreshTimes;
                refreshCost = ConfigManager.GetData("shop_piece_refresh_soysauce").AsInt;
                refreshMulti = ConfigManager.GetData("shop_piece_refresh_soysauce_multi").AsFloat;
                payRefresh = "updatePieceWithResource";
                sendRefresh = "updatePieceShop";
                UpdateAction = SetPiece;
                break;
            default:
                Debug.LogError("RefreshShop need ShopType");
                return;
        }
        if (DNetworkManager.Now - updateDate < new TimeSpan(hours, 0, 0))
        {
            // If the last update happened on an earlier calendar day, the local count is reset to
            // 0 so the price starts over. The stored refresh count itself is left unchanged.
            if (DStore.Date.DateTimeToDateString(updateDate) != DStore.Date.DateTimeToDateString(DNetworkManager.Now))
            {
                refreshTimes = 0;
            }
            // The price grows geometrically with each refresh. For example, cost 10, multiplier
            // 1.5 and 2 refreshes give floor(10 × 2.25) = 22; with 0 refreshes the price is the
            // base cost.
            int spend = Mathf.FloorToInt(refreshCost * Mathf.Pow(refreshMulti, refreshTimes));
            List<int> cost_array = new List<int>();
            cost_array.Add(990010);
            cost_array.Add(spend);
            // The confirmation text shows the computed price and the resource name. The resource
            // check and the request run only after the player confirms.
            UIManager.Instance.PushCommonBox(LanguageManager.GetText("pay_refresh", spend.ToString(), LanguageManager.GetName(990010)), () =>
            {
                if (UserManager.Instance.CheckResourceEnoughWithError(cost_array))
                {
                    // The price is sent in the request path. Once the request completes, the shop
                    // list is rebuilt and the confirmation box is popped.
                    GeneralGetRequest req = new GeneralGetRequest("game/purchase/" + payRefresh + "/" + spend);
                    req.SetCompleteAction(() => { UpdateAction(); UIManager.Instance.PopCommonBox(); });
                    DNetworkManager.Instance.PushRequest(req).StartSend();
                }
            });
        }
        else
        {
            // This free refresh only rebuilds the list; it does not push a confirmation box.
            GeneralGetRequest req = new GeneralGetRequest("game/purchase/" + sendRefresh);
            req.SetCompleteAction(UpdateAction);
            DNetworkManager.Instance.PushRequest(req).StartSend();
        }
    }
    /// <summary>
    /// Unlike SetMarket, the slot count here comes from pieceList.Count. Levels carry over past the
    /// end of shop_piece_open_level in the same way as in the market.
    /// </summary>
    void SetPiece()
    {
        Utils.DestoryAllChildren(pieceContent);

        GameObject marketPrefab = AssetManager.Instance.GetPrefab("MarketItem");
        List<GameData.MarketData> pieceList = UserManager.Instance.PlayerMarket.pieceShop;
        int pieceBlocks = ConfigManager.GetData("shop_piece_blocks").AsInt;
        int level = 0;
        JSONArray level_array = ConfigManager.GetData("shop_piece_open_level").AsArray;
        for (int i = 0; i < pieceList.Count; i++)
        {
            if (i < level_array.Count)
            {
                level = level_array[i].AsInt;
            }
            GameObject prefab = Instantiate(marketPrefab, pieceContent, false);
            MarketItem item = prefab.GetComponent<MarketItem>();
            GameData.MarketData pieceData = pieceList[i];
            item.InitData(i, level, pieceData, ShopType.PIECE, this);
        }
    }
    void SetGiftPack()
    {
        // Any exception while the gift packs are built hides the title and both gift containers,
        // but leaves any items already created.
        try
        {
            Utils.DestoryAllChildren(giftPackContent);
            Utils.DestoryAllChildren(giftPackLittleContent);

            int littleCount = 0;
            int bannerCount = 0;
            Dictionary<int, PurchaseGiftData> gift_purchase_data = DataManager.Instance.GetPurchaseGiftData();
            foreach (var purchase_gift in gift_purchase_data.Values)
            {
                if (!UserManager.Instance.PlayerPurchase.CheckStartAndEnd(purchase_gift.id))
                    continue;
                // A gift must pass both the start/end check and the display check before an item
                // is made for it.
                if (UserManager.Instance.PlayerPurchase.CheckGiftBoxDisplay(purchase_gift.id))
                {
                    GameObject prefab;
                    // "banner" gifts go to the large container and "little" gifts to the small
                    // one. Any other size is skipped and not counted. Both prefabs are expected to
                    // carry a GiftPackItem.
                    if (purchase_gift.size == "banner")
                    {
                        prefab = Instantiate(AssetManager.Instance.GetPrefab("GiftPackItem"), giftPackContent, false);
                        bannerCount++;
                    }
                    else if (purchase_gift.size == "little")
                    {
                        prefab = Instantiate(AssetManager.Instance.GetPrefab("GiftPackLittleItem"), giftPackLittleContent, false);
                        littleCount++;
                    }
                    else continue;
                    prefab.GetComponent<GiftPackItem>().purchaseId = purchase_gift.id;
                    prefab.GetComponent<GiftPackItem>().InitData();
                    prefab = null;
                }
            }
            // Each container is shown only if it received at least one item, and the title is
            // shown if either one did.
            giftTitleObj.SetActive(bannerCount + littleCount > 0);
            giftContentLittleOjb.SetActive(littleCount > 0);
            giftContentOjb.SetActive(bannerCount > 0);
        }
        catch
        {
            giftTitleObj.SetActive(false);
            giftContentLittleOjb.SetActive(false);
            giftContentOjb.SetActive(false);
        }
    }
    void SetBuySoySauce()
    {
        // Exceptions are swallowed here, so items created before a failure stay and the section
        // stays visible.
        try
        {
            Utils.DestoryAllChildren(buySoySauceContent);

            Dictionary<int, PurchaseData> purchaseData = DataManager.Instance.GetPurchaseData();
            foreach (var purchase in purchaseData.Values)
            {
                GameObject prefab = Instantiate(AssetManager.Instance.GetPrefab("BuySoySauceItem"), buySoySauceContent, false);
                prefab.GetComponent<BuySoySauceItem>().purchaseId = purchase.id;
                prefab.GetComponent<BuySoySauceItem>().InitBuySoySauceItem();
                prefab = null;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Runs every 0.2 s for as long as the coroutine lives. It shows how many refreshes have built
    /// up since the last update, up to the configured limit, and the time left until the next one.
    /// </summary>
    IEnumerator UpdateRefreshTime(ShopType type)
    {
        int hours;
        int limit;
        DateTime updateDate;
        float time;
        Text updateTimeText;
        Text updateTimesText;
        switch (type)
        {
            case ShopType.MARKET:
                hours = ConfigManager.GetData("shop_market_times_hours").AsInt;
                limit = ConfigManager.GetData("shop_market_times_limit").AsInt;
                updateDate = UserManager.Instance.PlayerMarket.UpdateDate;
                time = Date.TimeDiff(updateDate, DNetworkManager.Now);
                updateTimeText = refreshTimeText;
                updateTimesText = refreshTimesText;
                break;
            case ShopType.PIECE:
                hours = ConfigManager.GetData("shop_piece_times_hours").AsInt;
                limit = ConfigManager.GetData("shop_piece_times_limit").AsInt;
                updateDate = UserManager.Instance.PlayerMarket.PieceShopUpdate;
                time = Date.TimeDiff(updateDate, DNetworkManager.Now);
                updateTimeText = pieceShopRefreshTimeText;
                updateTimesText = pieceShopRefreshTimesText;
                break;
            default:
                Debug.LogError("RefreshShop need ShopType");
                yield break;
        }
        while (true)
        {
            // The update date is read again on every pass, so a refresh that changes the stored
            // date shows up on the next tick.
            switch (type)
            {
                case ShopType.MARKET:
                    updateDate = UserManager.Instance.PlayerMarket.UpdateDate;
                    break;
                case ShopType.PIECE:
                    updateDate = UserManager.Instance.PlayerMarket.PieceShopUpdate;
                    break;
            }
            TimeSpan interval = DNetworkManager.Now - updateDate;
            // One refresh builds up every `hours` hours, capped at `limit`. For example, hours 4,
            // limit 3 and 9.5 hours elapsed give floor(2.375) = 2, so the next one is due at
            // updateDate + 12 h.
            int times = Math.Min(limit, Mathf.FloorToInt((float)interval.TotalHours / hours));
            DateTime nextUpdate = updateDate.AddHours((1 + times) * hours);
            time = Date.TimeDiff(nextUpdate);
            // Once the count reaches the limit no further refresh builds up, so the countdown is
            // replaced by a placeholder.
            if (times < limit)
                updateTimeText.text = Date.TimeToThreeDigital(Mathf.FloorToInt(time));
            else
                updateTimeText.text = "--:--:--";
            // Displayed as "count/limit", for example "2/3".
            updateTimesText.text = times + "/" + limit;
            yield return new WaitForSeconds(0.2f);
        }
    }
    public void GoToMarket()
    {
        StartCoroutine(GoToMarketWaitForComplete());
    }

    /// <summary>
    /// Waits one frame and then for the end of the next frame, so that the content layout has been
    /// rebuilt before its sizes are read.
    /// </summary>
    IEnumerator GoToMarketWaitForComplete()
    {
        yield return null;
        yield return new WaitForEndOfFrame();
        // The scrollable distance is taken as the content height minus the reference height. For
        // example, 2800 − 800 gives 2000.
        float contentHeight = shopContentRect.rect.height - shopCanvasScaler.referenceResolution.y;
        // This is how far below the top of the content the bar's bottom edge lies. A bar at y =
        // −800 with height 100 gives |−700| = 700, so the target position is 1 − 700/2000 = 0.65.
        float marketBarHeight = Mathf.Abs(marketBar.GetComponent<RectTransform>().anchoredPosition3D.y + marketBar.GetComponent<RectTransform>().rect.height);
        // The loop only moves the view down. If the view is already at or below the target plus
        // 0.001, nothing happens. The 0.001 margin ends the loop, because Lerp approaches the
        // target without reaching it.
        while (shopScrollView.verticalNormalizedPosition >= 1 - marketBarHeight / contentHeight + 0.001f)
        {
            // Each frame the view closes a fraction of the remaining gap. At 60 fps that fraction
            // is about 10/60.
            shopScrollView.verticalNormalizedPosition = Mathf.Lerp(shopScrollView.verticalNormalizedPosition, 1 - marketBarHeight / contentHeight, Time.deltaTime * 10);
            yield return null;
        }
    }
    public void GoToGacha()
    {
        StartCoroutine(GoToGachaWaitForComplete());
    }

    /// <summary>
    /// Follows the same steps as GoToMarketWaitForComplete, using workerGachaBar's own
    /// RectTransform as the target.
    /// </summary>
    IEnumerator GoToGachaWaitForComplete()
    {
        yield return null;
        yield return new WaitForEndOfFrame();
        float contentHeight = shopContentRect.rect.height - shopCanvasScaler.referenceResolution.y;
        float gachaBarHeight = Mathf.Abs(workerGachaBar.anchoredPosition3D.y + workerGachaBar.rect.height);
        while (shopScrollView.verticalNormalizedPosition >= 1 - gachaBarHeight / contentHeight + 0.001f)
        {
            shopScrollView.verticalNormalizedPosition = Mathf.Lerp(shopScrollView.verticalNormalizedPosition, 1 - gachaBarHeight / contentHeight, Time.deltaTime * 10);
            yield return null;
        }
    }

    /// <summary>
    /// Opens the panel by name through UIManager, passing true and false.
    /// </summary>
    public void ShowOrderGoods()
    {
        UIManager.Instance.ShowPanel("OrderGoodsPanel", true, false);
    }
}
