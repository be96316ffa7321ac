/*
 * A clickable shop slot. InitData fills its visuals from one GameData.MarketData entry and keeps
 * the index, level, shop type and cost list that the click and purchase handlers read later.
 * OnPointerClick reads which overlay InitData turned on: the restricted bar or sold-out marker
 * shows a message, a free entry plays an ad, and anything else asks for confirmation. BuyRequest
 * sends the purchase to a server path chosen by shop type, then refreshes the slot from
 * UserManager's market lists. InitData must run before any click, because shopType, index and
 * cost_array are set only there.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DStore;

public class MarketItem : MonoBehaviour, IPointerClickHandler {

    public ShopManager shopManager;
    public Image itemImage;
    public Image itemBg;
    public Text quantityText;
    public Image quantityBg;
    public Image priceBg;
    public GameObject coinPriceObj;
    public Image coinImage;
    public Text coinPrice;
    public GameObject socialCoinPriceObj;
    public Image socialImage;
    public Text socialCoinPrice;
    public GameObject videoPriceObj;
    public Text watchVideoText;
    public Text videoTimesText;
    public GameObject rarityStarLayout;
    public GameObject[] rarityStar;
    public GameObject onSale;
    public Text onSaleText;
    public GameObject soldOut;
    public Text soldOutText;
    public GameObject restrictedBar;
    public Text restrictedText;
    /// <summary>
    /// Revenue level the player needs for this slot; InitData compares it with the player's level
    /// and it fills the "needlv" message.
    /// </summary>
    private int lv;
    private ShopManager.ShopType shopType;
    private int index;
    private bool bFree;
    private int buy_itemId;
    private int buy_num;
    /// <summary>
    /// Flat list of pairs: type, amount, type, amount. Amounts may be negative, so every reader
    /// takes Mathf.Abs of them.
    /// </summary>
    private List<int> cost_array;
    private int coinPriceValue;
    private Color cantBuyColor = new Color(222.0f / 255.0f, 198.0f / 255.0f, 182.0f / 255.0f);
    /// <summary>
    /// Dims the four slot images when the slot is sold out, restricted, or has just been bought.
    /// </summary>
    private Color greyColor = new Color(0.705882f, 0.705882f, 0.705882f);

    /// <summary>
    /// The checks run in a fixed order: restriction first, then sold out, then free, then paid. The
    /// buy sound plays on every click, even a blocked one.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        AudioSourceManager.Instance.PlaySoundBuy();
        if (restrictedBar.activeSelf) {
            if (shopType == ShopManager.ShopType.VIDEO) {
                int time = ConfigManager.GetData("default_update_hour").AsInt;
                // Uses the same expression as InitData's restricted text, so the popup and the bar
                // show the same refresh time.
                DateTime dateTime = Date.NextDay(UserManager.Instance.PlayerMarket.VideoUpdateDate, time-8);
                UIManager.Instance.PreparePopUpMessageItem(Date.DateTimeToAfterUpdateOneString(dateTime));
                UIManager.Instance.PopUpMessage();
            } else {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("needlv", new string[] { lv.ToString() }));
                UIManager.Instance.PopUpMessage();
            }
        } else if (soldOut.activeSelf) {
            if (shopType == ShopManager.ShopType.VIDEO) {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90105));
                UIManager.Instance.PopUpMessage();
            } else {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("already_sold_out"));
                UIManager.Instance.PopUpMessage();
            }
        } else if (bFree) {
            // With no ad loaded, only a message appears and nothing is bought; otherwise
            // BuyRequest is passed to ShowAd as its callback.
            if (ADManager.Instance.IsLoaded) {
                ADManager.Instance.ShowAd(BuyRequest);
            } else {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("advertising_loading"));
                UIManager.Instance.PopUpMessage();
            }
        } else {
            string cost = string.Empty;
            // Walks the list in pairs; the i + 1 bound skips a trailing unpaired element. For
            // example, [990001, -300, 990004, 5] gives "300" plus the first name, then ", " and
            // "5" plus the second name, with no space between amount and name.
            for (int i = 0; i + 1 < cost_array.Count; i += 2) {
                if (cost.Length != 0) cost += ", ";
                cost += Mathf.Abs(cost_array[i + 1]) + LanguageManager.GetName(cost_array[i]);
            }
            string get = buy_num + " " + LanguageManager.GetName(buy_itemId);
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("common_buy_two", new string[] { cost, get }));
            // The purchase is sent only when the player accepts the confirmation.
            UIManager.Instance.PopUpConfirmMessage(delegate () {
                BuyRequest();
            });
        }
    }

    /// <summary>
    /// Builds the path from shop type and slot index; for example, MARKET at index 3 gives
    /// "game/purchase/buyMarket/3". The server response is handled in the completion delegate.
    /// </summary>
    public void BuyRequest() {
        string url = string.Empty;
        switch (shopType) {
            case ShopManager.ShopType.VIDEO:
                url = "buyVideo";
                break;
            case ShopManager.ShopType.MARKET:
                url = "buyMarket";
                break;
            case ShopManager.ShopType.PIECE:
                url = "buyPieceShop";
                break;
        }
        string request = "game/purchase/" + url + "/" + index;
        GeneralGetRequest generalGetRequest = new GeneralGetRequest(request);
        generalGetRequest.SetCompleteAction(delegate () {
            UIManager.Instance.ShowGetItem(false, null);
            shopManager.UpdateShopResource();
            switch (shopType) {
                case ShopManager.ShopType.VIDEO:
                    // A video slot is rebuilt entirely by InitData with the refreshed entry, which
                    // also updates the watch count and restriction. The return skips the grey tint
                    // below, so the slot is dimmed only if InitData decides it should be.
                    GameData.MarketData newVideo = UserManager.Instance.PlayerMarket.video[index];
                    InitData(index, lv, newVideo, shopType, shopManager);
                    return;
                case ShopManager.ShopType.MARKET:
                    GameData.MarketData newMarket = UserManager.Instance.PlayerMarket.data[index];
                    // For market and piece slots only the sold-out marker is refreshed from the
                    // updated data, and the tint below is then applied whatever that flag is.
                    soldOut.SetActive(newMarket.sold);
                    break;
                case ShopManager.ShopType.PIECE:
                    GameData.MarketData newPiece = UserManager.Instance.PlayerMarket.pieceShop[index];
                    soldOut.SetActive(newPiece.sold);
                    break;
            }
            itemImage.color = greyColor;
            itemBg.color = greyColor;
            quantityBg.color = greyColor;
            priceBg.color = greyColor;
        });
        // The request is queued and started here; the delegate above runs later and reads index
        // and shopType as they are at that time.
        DNetworkManager.Instance.PushRequest(generalGetRequest).StartSend();
    }

    public void InitData(int _index, int _lv, GameData.MarketData data, ShopManager.ShopType _shopType, ShopManager shopManagerPara) {
        shopManager = shopManagerPara;
        lv = _lv;
        shopType = _shopType;
        index = _index;
        bFree = data.free;

        buy_itemId = data.type;
        buy_num = data.num;

        quantityText.text = data.num.ToString();
        cost_array = data.cost_array;
        itemImage.sprite = AssetManager.Instance.GetImage(data.type);
        // Both price blocks are hidden first, so only the prices found in this entry's cost list
        // are shown.
        coinPriceObj.SetActive(false);
        socialCoinPriceObj.SetActive(false);

        int costCoin = GetResourceNum(data.cost_array, 990001);
        int costSocial = GetResourceNum(data.cost_array, 990004);
        if (costCoin != 0) {
            coinPrice.text = costCoin.ToString();
            coinPriceObj.SetActive(true);
        }
        if (costSocial != 0) {
            socialCoinPrice.text = costSocial.ToString();
            socialCoinPriceObj.SetActive(true);
        }
        // Fallback for a cost in neither resource: if the list holds exactly one pair, it is shown
        // in the first price block with that type's sprite. For example, [617103, -2] shows "2"
        // beside the image for 617103.
        if (costCoin == 0 && costSocial == 0 && data.cost_array.Count == 2) {
            coinPrice.text = Mathf.Abs(data.cost_array[1]).ToString();
            coinImage.sprite = AssetManager.Instance.GetImage(data.cost_array[0]);
            coinPriceObj.SetActive(true);
        }

        videoPriceObj.SetActive(bFree);
        watchVideoText.text = LanguageManager.GetText("watch_video");

        if (shopType == ShopManager.ShopType.PIECE) {
            // The star count is the worker_rate of the worker reached through the material's
            // parameters; with rarity 3 and five stars, the first three are shown.
            int worker_material_id = DataManager.Instance.GetMaterialData(data.type).parameters;
            int rarity = DataManager.Instance.GetWorkerDataById(worker_material_id).worker_rate;
            for (int i = 0; i < rarityStar.Length; i++) {
                if (i < rarity) {
                    rarityStar[i].SetActive(true);
                } else {
                    rarityStar[i].SetActive(false);
                }
            }
        } else {
            rarityStarLayout.SetActive(false);
        }

        onSale.SetActive(data.discount > 0);
        if (data.discount > 0) {
            // Integer division: a discount of 85 shows as "8", and anything from 1 to 9 shows as
            // "0".
            string discountRate = (data.discount / 10).ToString();
            onSaleText.text = LanguageManager.GetText("on_sale_discount", new string[] { discountRate });
        }
        soldOut.SetActive(data.sold);
        soldOutText.text = LanguageManager.GetText("sold_out");
        if (data.sold == true) {
            itemImage.color = greyColor;
            itemBg.color = greyColor;
            quantityBg.color = greyColor;
            priceBg.color = greyColor;
        }

        bool videoLimit = false;
        if (shopType == ShopManager.ShopType.VIDEO) {
            int times = ConfigManager.GetData("shop_market_video_limit").AsInt - UserManager.Instance.PlayerMarket.videoTimes;
            videoTimesText.text = LanguageManager.GetText("watch_video_times", new string[] { times.ToString() });
            videoTimesText.gameObject.SetActive(true);

            // The limit blocks only while the count has reached the configured value and
            // VideoUpdateDate still falls within today for the configured update hour; an older
            // date does not block.
            if (UserManager.Instance.PlayerMarket.videoTimes >= ConfigManager.GetData("shop_market_video_limit")
                && Date.IsToday(UserManager.Instance.PlayerMarket.VideoUpdateDate, ConfigManager.GetData("default_update_hour").AsInt)) {
                videoLimit = true;
            }
        }

        if (shopType == ShopManager.ShopType.VIDEO && videoLimit) {
            restrictedBar.SetActive(true);
            DateTime dateTime = Date.NextDay(UserManager.Instance.PlayerMarket.VideoUpdateDate, ConfigManager.GetData("default_update_hour").AsInt-8);
            restrictedText.text = Date.DateTimeToAfterUpdateOneString(dateTime);

            itemImage.color = greyColor;
            itemBg.color = greyColor;
            quantityBg.color = greyColor;
            priceBg.color = greyColor;
            // The early return skips the level check below, so a capped video slot always shows
            // the refresh time rather than the level requirement.
            return;
        }
        // The level gate applies to every shop type; otherwise the bar is hidden again.
        if (UserManager.Instance.PlayerBasicData.revenue_level < lv) {
            restrictedBar.SetActive(true);
            restrictedText.text = LanguageManager.GetText("needlv", new string[] { lv.ToString() });
            itemImage.color = greyColor;
            itemBg.color = greyColor;
            quantityBg.color = greyColor;
            priceBg.color = greyColor;
        } else {
            restrictedBar.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the absolute amount of the first pair whose type matches, or 0 if none does.
    /// InitData treats 0 as "not priced in this resource"; for example, [990004, -20] with type
    /// 990004 gives 20.
    /// </summary>
    public int GetResourceNum(List<int> cost_array, int type) {
        for (int i = 0; i + 1 < cost_array.Count; i += 2) {
            if (cost_array[i] == type) return Mathf.Abs(cost_array[i + 1]);
        }
        return 0;
    }
}
