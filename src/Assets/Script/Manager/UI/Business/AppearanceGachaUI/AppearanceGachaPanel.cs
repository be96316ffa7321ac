/*
 * Shows the appearance gachas that are currently in their period, one page at a time. Each page
 * has the remaining stock, a countdown, a theme picture, and prices for a single draw and for a
 * multi-draw of up to ten. InitAppearanceGacha collects the active gachas and builds the page
 * dots. SetAppearanceGacha fills every field for one page and restarts the TimeFlow coroutine that
 * refreshes the countdown. Buy sends the draw request and, on completion, shows the obtained items
 * and redraws the current page with the new pool state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DStore;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

public class AppearanceGachaPanel : MonoBehaviour
{
    [Header("Top")]
    public Text gachaTitle;

    public GameObject residualTimeObj;
    public Text residualTimeText;
    public Text residualTimeValue;
    public Text remainingText;
    public Text remainingValue;
    public Text contentText;
    public ScrollRect appearanceScrollRect;
    public Image appearanceThemeExample;
    public Transform switchPageContent;

    [Header("One")]
    public Button gachaOnceBtn;
    public Text gachaOnceText;
    public Text gachaOnceCostText;
    public Text gachaOnceCostValue;

    [Header("Ten")]
    public Button gachaTensBtn;
    public Text gachaTensText;
    public Text gachaTensCostText;
    public Text gachaTensCostValue;

    public Text[] gachaCostTextArray;

    public Image[] costTypeImageArray;

    public Image gachaTicketsImage;
    public Text gachaTicketsText;

    public UIAction uiAction;
    public Animator generalAnimator;

    private int gacha_id;
    /// <summary>
    /// Size of the multi-draw: at most 10, and fewer when less stock remains. BuyTens draws this
    /// many.
    /// </summary>
    private int maxDraw;

    /// <summary>
    /// prevIndex is the page whose dot is lit and nowIndex is the page shown. Both hold the same
    /// index once SetAppearanceGacha returns.
    /// </summary>
    private int prevIndex;
    private int nowIndex;
    private List<FileData.GachaData> gachaDataList;

    private List<Image> switchPageImageList;

    /// <summary>
    /// Handle of the running TimeFlow, so it can be stopped before a new one starts or when the
    /// panel closes.
    /// </summary>
    private Coroutine carouselFunction;

    /// <summary>
    /// The scene's original sprite, used whenever a gacha has no picture of its own.
    /// </summary>
    private Sprite defaultExample;

    private Color yellowColor = new Color(0.9882353f, 0.7294118f, 0.05882353f);
    private Color grayColor = new Color(0.8862745f, 0.81960785f, 0.827451f);

    private void Awake()
    {
        // The first delegate plays the open animation and rebuilds the pages; the second stops the
        // countdown coroutine.
        this.uiAction.SetAction(delegate
        {
            this.generalAnimator.SetTrigger("OnTrigger");
            this.InitAppearanceGacha();
        }, delegate
        {
            if (carouselFunction != null)
            {
                StopCoroutine(carouselFunction);
            }
        });
        switchPageImageList = new List<Image>();
        gachaDataList = new List<FileData.GachaData>();
        SetLanguageText();
        defaultExample = appearanceThemeExample.sprite;
    }
    public void SetLanguageText()
    {
        residualTimeText.text = LanguageManager.GetText("residual_time");
        remainingText.text = LanguageManager.GetText("remaining");
        contentText.text = LanguageManager.GetText("showlist");
        gachaOnceText.text = LanguageManager.GetText("gacha",new string[] { "1" });
        gachaOnceCostText.text = LanguageManager.GetText("cost");
        gachaTensCostText.text = LanguageManager.GetText("cost");
        gachaCostTextArray[0].text = LanguageManager.GetText("consume");
        gachaCostTextArray[1].text = LanguageManager.GetText("consume");
    }
    
    public void InitAppearanceGacha()
    {
        switchPageImageList.Clear();
        gachaDataList.Clear();
        // Gachas outside their period are dropped, so page indices refer to this filtered list,
        // not to the data table.
        foreach (FileData.GachaData data in DataManager.Instance.GetAppearanceGachaData().Values)
        {
            if (data.CheckInPeriod())
            {
                gachaDataList.Add(data);
            }
        }
        Debug.Log("gachaDataList : " + gachaDataList.Count);
        Utils.DestoryAllChildren(switchPageContent);
        for (int i = 0; i < gachaDataList.Count; i++)
        {
            switchPageImageList.Add(Instantiate(AssetManager.Instance.GetPrefab("PageSwitchItem"), switchPageContent, false).GetComponent<Image>());
            // A copy of i is captured because the for variable is shared by all iterations;
            // without it every dot would point past the last page.
            int index = i;
            switchPageImageList[i].GetComponent<Button>().onClick.AddListener(delegate ()
            {
                SetAppearanceGacha(index);
            });
        }
        // prevIndex is reset because the old lit dot may not exist in the new, possibly shorter
        // list. With carouselFunction cleared, the following SetAppearanceGacha starts a new
        // TimeFlow without stopping an earlier one. When the rebuild comes from TimeFlow itself,
        // that coroutine ends right afterwards with yield break.
        carouselFunction = null;
        prevIndex = 0;
        // With no gacha in period, no page is selected and the page fields keep their previous
        // contents.
        if (gachaDataList.Count > 0)
        {
            SetAppearanceGacha(0);
        }
    }

    public void SetAppearanceGacha(int index)
    {
        nowIndex = index;
        gacha_id = gachaDataList[index].gacha_id;
        GameData.PoolContentData pool = UserManager.Instance.PlayerGachaPool.GetPoolDataById(gacha_id);
        FileData.GachaData gachaData = DataManager.Instance.GetGachaDataById(gacha_id);
        int total = 0;
        List<FileData.GachaItemData> allGachaItem = gachaData.GachaItemData();
        for (int i = 0; i < allGachaItem.Count; i++)
        {
            FileData.GachaItemData itemData = allGachaItem[i];
            total += itemData.total;
        }
        // A missing or empty pool counts as full stock. For example, item totals of 5, 3 and 2
        // give a total of 10: a pool of 4 entries shows 4/10, and no pool shows 10/10.
        int remaining = pool != null && pool.list.Count > 0 ? pool.list.Count : total;
        gachaTitle.text = LanguageManager.GetName(gacha_id);
        switchPageImageList[prevIndex].sprite = AssetManager.Instance.GetImage("SwitchPointOff");
        switchPageImageList[index].sprite = AssetManager.Instance.GetImage("SwitchPointOn");
        prevIndex = index;
        remainingValue.text = remaining + "/" + total;
        // A gacha with no end date uses DateTime.MaxValue, so its countdown is hidden here.
        // TimeFlow sets the visibility again on each tick.
        if (gachaData.endDate != DateTime.MaxValue)
        {
            residualTimeValue.text = Date.DateTimeToLeftOneString(gachaData.endDate);
        }
        else
        {
            residualTimeObj.SetActive(false);
        }
        if (!string.IsNullOrEmpty(gachaDataList[index].picture))
        {
            appearanceThemeExample.sprite = AssetManager.Instance.GetImage(gachaDataList[index].picture);
            appearanceThemeExample.SetNativeSize();
        }
        else
        {
            appearanceThemeExample.sprite = defaultExample;
        }

        // For example, 4 units left give maxDraw 4, so the multi-draw button offers a draw of 4.
        maxDraw = Math.Min(remaining, 10);
        // As used here, element 0 of the cost array is the cost item id and element 1 is the unit
        // price, chosen by the player's revenue level.
        List<int> CostArray = gachaDataList[index].GetCostArray(UserManager.Instance.PlayerBasicData.revenue_level);
        int ticketNum = UserManager.Instance.GetOwnQuantity(617110);
        // When the gacha's ticket flag is set and the player holds enough of item 617110, that
        // item replaces the normal currency at one per draw. A single draw needs 1, and the
        // multi-draw needs maxDraw.
        costTypeImageArray[0].sprite = AssetManager.Instance.GetImage(gachaDataList[nowIndex].ticket && ticketNum >= 1 ? 617110 : CostArray[0]);
        costTypeImageArray[1].sprite = AssetManager.Instance.GetImage(gachaDataList[nowIndex].ticket && ticketNum >= maxDraw ? 617110 : CostArray[0]);
        // The multi-draw price is floored after the discount. For example, discount 0.9, maxDraw
        // 10 and unit price 100 give 900.
        int tensCost = Mathf.FloorToInt(gachaData.discount * maxDraw * CostArray[1]);
        gachaTensText.text = LanguageManager.GetText("gacha",new string[] { maxDraw + "" } );
        gachaOnceCostValue.text = gachaDataList[nowIndex].ticket && ticketNum >= 1 ? "1" : CostArray[1] + "";
        gachaTensCostValue.text = gachaDataList[nowIndex].ticket && ticketNum >= maxDraw ? maxDraw + "" : tensCost + "";
        gachaTicketsText.text = LanguageManager.GetText("appearance_tickets_have",new string[] { ticketNum.ToString() });
        if ( carouselFunction != null )
        {
            StopCoroutine( carouselFunction );
        }
        // The previous TimeFlow is stopped first, so changing pages does not leave extra
        // countdowns running.
        carouselFunction = StartCoroutine( TimeFlow( index ) );
    }

    private IEnumerator TimeFlow( int index )
    {
        while ( true )
        {
            // Refreshes the countdown every 0.2 seconds while the page index is still valid and
            // the gacha is in period. Once the period ends, the whole list is rebuilt and the
            // coroutine exits, so the outer loop never repeats.
            while ( gachaDataList.Count > index && gachaDataList[index].CheckInPeriod() )
            {

                residualTimeObj.SetActive( gachaDataList[index].endDate != DateTime.MaxValue );
                residualTimeValue.text = Date.DateTimeToLeftOneString( gachaDataList[index].endDate );
                yield return new WaitForSeconds( 0.2f );
            }
            InitAppearanceGacha();
            yield break;
        }
    }

    public void ShowInformation()
    {
        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("appearance_gacha_rule"),TextAnchor.UpperLeft);
        UIManager.Instance.PopUpCheckMessage(null);
    }

    public void ShowContent()
    {
        GameObject appearanceGachaContentPanel = UIManager.Instance.ShowPanel("AppearanceGachaContentPanel", true, false);
        // gachaId must be set before InitGachaContent, which reads it to build the list.
        appearanceGachaContentPanel.GetComponent<AppearanceGachaContentPanel>().gachaId = gacha_id;
        appearanceGachaContentPanel.GetComponent<AppearanceGachaContentPanel>().InitGachaContent();
    }

    public void BuyOnce()
    {
        Debug.Log("Click Buy Once");
        Buy(1);
    }

    public void BuyTens()
    {
        Debug.Log("Click Buy " + maxDraw);
        Buy(maxDraw);
    }

    private void Buy(int times)
    {
        FileData.GachaData gachaData = gachaDataList[nowIndex];
        List<int> CostArray = gachaData.GetCostArray(UserManager.Instance.PlayerBasicData.revenue_level);
        int ticketNum = UserManager.Instance.GetOwnQuantity(617110);
        // Item 617110 is used only when the player holds at least as many as the draws requested;
        // otherwise the whole draw uses the cost array's currency.
        int costId = gachaData.ticket && ticketNum >= times ? 617110 : CostArray[0];
        int cost = times * (gachaData.ticket && ticketNum >= times ? 1 : CostArray[1]);
        // The first string is the request path with the gacha id and draw count; the rest are
        // name/value pairs for cost type and amount.
        GeneralGetRequest request = new GeneralGetRequest(
            new string[]
            {
                "game/appearance/gachaAppearance/" + gacha_id + "/" + times,
                "cost_type",
                costId.ToString(),
                "cost",
                cost.ToString()
            }
            );
        request.SetCompleteAction(() =>
        {
            UIManager.Instance.ShowGetItem(false, null, 0);
            // prevIndex equals the shown page here, so the same page is redrawn with the reduced
            // stock and the new holdings.
            SetAppearanceGacha(prevIndex);
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public void PrevAppearance()
    {
        // Paging stops at both ends instead of wrapping around.
        if (nowIndex > 0)
        {
            SetAppearanceGacha(nowIndex - 1);
        }
    }

    public void NextAppearance()
    {
        if (nowIndex < gachaDataList.Count - 1)
        {
            SetAppearanceGacha(nowIndex + 1);
        }
    }
}
