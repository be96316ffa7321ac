/*
 * A panel listing every orderable material as an OrderGoodsItem child, together with the remaining
 * order count (OrderLimit minus OrderTimes). Awake registers the UI action that rebuilds the list
 * and plays the open animation. The static remaningTimesCount event, fired by the confirm panel,
 * refreshes only the count text of enabled panels. IncreasingOrderTimes asks for confirmation and
 * then sends the request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OrderGoodsPanel : MonoBehaviour
{
    public static UIManager.ChangeEvent remaningTimesCount;
    public UIAction uiAction;
    public Animator generalUIAnimator;
    public Text titleText;
    public Text remainingTimesText;
    public Transform goodsContent;
    
    public static void UpdateRemaningTimes() {
        if (remaningTimesCount != null) {
            remaningTimesCount();
        }
    }

    void Awake()
    {
        uiAction.SetAction(delegate {
            InitOrderGoodsPanel();
            generalUIAnimator.SetTrigger("OnTrigger");
        });
    }

    public void OnEnable() {
        remaningTimesCount += UpdateData;
    }
    public void OnDisable() {
        remaningTimesCount -= UpdateData;
    }

    public void InitOrderGoodsPanel()
    {
        titleText.text = LanguageManager.GetText("order_goods_choose");
        List<FileData.MaterialData> materialList = DataManager.Instance.GetMaterialCanOrder();
        // Existing children are removed before the new tiles are created, so reopening the panel
        // does not duplicate tiles.
        DStore.Utils.DestoryAllChildren(goodsContent);
        foreach (FileData.MaterialData materialData in materialList)
        {
            GameObject itemObj = GameObject.Instantiate(AssetManager.Instance.GetPrefab("OrderGoodsItem"), goodsContent, false);
            itemObj.name = "OrderGoodsItem_" + materialData.id.ToString();

            OrderGoodsItem orderGoodsItem = itemObj.GetComponent<OrderGoodsItem>();
            orderGoodsItem.InitOrderGoodsItem(materialData.id);
        }
        int remaningTimes = UserManager.Instance.PlayerMarket.OrderLimit - UserManager.Instance.PlayerMarket.OrderTimes;
        remainingTimesText.text = LanguageManager.GetText("order_remaining_times", new string[] { remaningTimes.ToString() });
    }

    /// <summary>
    /// Refreshes only the count text; the tiles are left as they are.
    /// </summary>
    private void UpdateData() {
        int remaningTimes = UserManager.Instance.PlayerMarket.OrderLimit - UserManager.Instance.PlayerMarket.OrderTimes;
        remainingTimesText.text = LanguageManager.GetText("order_remaining_times", new string[] { remaningTimes.ToString() });
    }

    public void IncreasingOrderTimes() {
        int cost = UserManager.Instance.PlayerMarket.OrderIncreaseCost;
        int times = ConfigManager.GetData("order_times_increase_value").AsInt;
        // The cost and added count shown here are read again when the player confirms, so the
        // request uses the values current at that moment.
        UIManager.Instance.PushCommonBox(LanguageManager.GetText("order_times_increasing_ask", new string[]{ cost.ToString(), times.ToString() }), IncreasingOrderTimesRequst);
    }

    private void IncreasingOrderTimesRequst() {
        int cost = UserManager.Instance.PlayerMarket.OrderIncreaseCost;
        int times = ConfigManager.GetData("order_times_increase_value").AsInt;
        GeneralGetRequest generalGetRequest = new GeneralGetRequest(new string[] { "game/purchase/orderIncreaseTimes", "addTimes", times.ToString(), "cost", cost.ToString() });
        // On completion, only the remaining count is recomputed from PlayerMarket.
        generalGetRequest.SetCompleteAction(delegate () { UpdateData(); });
        DNetworkManager.Instance.PushRequest(generalGetRequest).StartSend();
    }

}
