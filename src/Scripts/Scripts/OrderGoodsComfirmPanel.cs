/*
 * A dialog for ordering some number of one material. InitOrderPanel chooses the payment resource
 * (617103 when at least one is owned, otherwise 990004) and the largest allowed count, then fills
 * the labels. The minus, min, plus and max buttons keep orderQuantity between 1 and the smaller of
 * free bag space and that limit, and each change is repriced with GetCost. Confirm checks the
 * resource, bag space and limit again before sending the order. On success it fires the static
 * refresh events of OrderGoodsPanel, OrderGoodsItem and ShopManager, then destroys the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OrderGoodsComfirmPanel : MonoBehaviour
{
    public UIAction uiAction;
    public Animator generalUIAnimator;
    public Text titleText;
    public Image orderItemPicture;
    public Text ownQuantityText;
    public Text quantityText;
    public Text quantityValueText;
    public Text minText;
    public Text maxText;
    public Text totalPriceText;
    public Image costImage;
    public Text costValueText;
    public Text confirmText;
    public Text cancelText;

    private int orderItemId;
    private int orderQuantity;
    private int orderCostType;
    private int ownQuantity;
    private int maxOrderCount;
    /// <summary>
    /// Stored by InitOrderPanel.
    /// </summary>
    Action action;

    void Awake()
    {
        uiAction.SetAction(delegate {
            generalUIAnimator.SetTrigger("OnTrigger");
        });
    }

    /// <summary>
    /// Paying in 617103 costs one per unit. Paying in 990004 sums a series that starts at the
    /// current OrderCost and rises by order_increasing for each further unit: (2a + d(n - 1))n / 2.
    /// For example, OrderCost 10, increasing 5 and quantity 3 give (10 + 10 + 10) * 3 / 2 = 45,
    /// which is 10 + 15 + 20. Any other cost type returns -1.
    /// </summary>
    public int GetCost()
    {
        if (orderCostType == 617103) {
            return orderQuantity;
        } else if (orderCostType == 990004) {
            int increasing = ConfigManager.GetData("order_increasing").AsInt;
            return ((UserManager.Instance.PlayerMarket.OrderCost + UserManager.Instance.PlayerMarket.OrderCost + increasing * (orderQuantity - 1)) * orderQuantity) / 2;
        }
        return -1;
    }

    public void InitOrderPanel(int orderId, Action callback = null)
    {
        action = callback;
        orderItemId = orderId;
        FileData.MaterialData materialData = DataManager.Instance.GetMaterialData(orderItemId);
        orderQuantity = 1;

        int basic_cost = ConfigManager.GetData("order_basic_cost").AsInt;
        int times = UserManager.Instance.PlayerMarket.OrderTimes;
        int increasing = times * ConfigManager.GetData("order_increasing").AsInt;
        int ownPP = UserManager.Instance.GetOwnQuantity(617103);
        // When the player owns 617103 it pays and caps the count at the owned amount; otherwise
        // the cap is the order limit minus the orders already placed.
        orderCostType = ownPP >= 1 ? 617103 : 990004;
        int normalMaxOrderCount = UserManager.Instance.PlayerMarket.OrderLimit - UserManager.Instance.PlayerMarket.OrderTimes;
        maxOrderCount = ownPP >= 1 ? ownPP : normalMaxOrderCount;
        // The sprite follows the same choice as orderCostType.
        costImage.sprite = costImage.sprite = AssetManager.Instance.GetImage(ownPP >= 1 ? 617103 : 990004);

        orderItemPicture.sprite = AssetManager.Instance.GetImage(orderItemId);
        titleText.text = LanguageManager.GetText("order_goods_choose_number");

        ownQuantity = UserManager.Instance.GetOwnQuantity(orderItemId);
        ownQuantityText.text = LanguageManager.GetText("own_number", new string[]{ ownQuantity.ToString() });
        quantityText.text = LanguageManager.GetText("amount");
        quantityValueText.text = orderQuantity.ToString();
        minText.text = LanguageManager.GetText("minimun");
        maxText.text = LanguageManager.GetText("maximum");
        totalPriceText.text = LanguageManager.GetText("total_number");
        // Starting price, for a quantity of 1.
        costValueText.text = GetCost().ToString();
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        cancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");
    }

    public void PressMinusBtn()
    {
        if (orderQuantity > 1)
        { 
            orderQuantity--;
            quantityValueText.text = orderQuantity.ToString();
            costValueText.text = GetCost().ToString();
        }
    }

    public void PressMinBtn()
    {
        if (orderQuantity > 1)
        {
            orderQuantity = 1;
            quantityValueText.text = orderQuantity.ToString();
            costValueText.text = GetCost().ToString();
        }
    }

    /// <summary>
    /// The cap is recomputed from current bag space on every press, so it follows space freed or
    /// used while the dialog is open.
    /// </summary>
    public void PressPlusBtn()
    {
        int ownSpace = UserManager.Instance.PlayerBag.left_space;
        if (orderQuantity < Mathf.Min(ownSpace, maxOrderCount))
        {
            orderQuantity++;
            quantityValueText.text = orderQuantity.ToString();
            costValueText.text = GetCost().ToString();
        }
    }

    public void PressMaxBtn()
    {
        int ownSpace = UserManager.Instance.PlayerBag.left_space;
        if (orderQuantity < Mathf.Min(ownSpace, maxOrderCount))
        {
            // Jumps straight to the cap; for example, 8 free slots and a limit of 5 give 5.
            orderQuantity = Mathf.Min(ownSpace, maxOrderCount);
            quantityValueText.text = orderQuantity.ToString();
            costValueText.text = GetCost().ToString();
        }
    }

    /// <summary>
    /// The checks run before sending, in order: enough resource, bag space (error 90120), then the
    /// order limit (error 90104). Any failure returns without a request.
    /// </summary>
    public void Confirm()
    {
        int cost = GetCost();
        if (!UserManager.Instance.CheckResourceEnoughWithError(orderCostType, cost))
        {
            return;
        }
        if (orderQuantity > UserManager.Instance.PlayerBag.left_space) {
            ErrorHandle.OnError(90120);
            return;
        }
        if (orderQuantity > maxOrderCount) {
            ErrorHandle.OnError(90104);
            return;
        }

        // The server receives both the cost type and the cost worked out here.
        string[] request = new string[] {
            "game/purchase/order",
            "costType", orderCostType.ToString(),
            "cost", cost.ToString(),
            "itemId", orderItemId.ToString(),
            "num", orderQuantity.ToString()
        };

        GeneralGetRequest generalGetRequest = new GeneralGetRequest(request);
        // The static calls refresh every subscribed panel and tile before this dialog closes.
        generalGetRequest.SetCompleteAction(delegate()
        {
            UIManager.Instance.ShowGetItem(false, null);
            OrderGoodsPanel.UpdateRemaningTimes();
            OrderGoodsItem.UpdateOrderCost();
            ShopManager.UpdateShopResourceEvent();
            UIManager.Instance.DestroyPanel(this.gameObject.name);
        });
        DNetworkManager.Instance.PushRequest(generalGetRequest).StartSend();
    }

    public void Cancel()
    {
        UIManager.Instance.DestroyPanel(this.gameObject.name);
    }
}
