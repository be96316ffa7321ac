/*
 * One orderable material tile showing its image, a level lock and the price of one unit. The
 * static OrderCost event lets the confirm panel reprice every enabled tile after an order. Each
 * tile subscribes in OnEnable and unsubscribes in OnDisable, so disabled tiles are not called.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OrderGoodsItem : MonoBehaviour
{
	public static UIManager.ChangeEvent OrderCost;
	
    private int goodsId;
    public Image goodsImage;
    public Image costImage;
    public Text costValueText;
    public GameObject restrictObj;
    public Text restrictText;

    public static void UpdateOrderCost() {
        if (OrderCost != null) {
            OrderCost();
        }
    }

    public void OnEnable() {
        OrderCost += UpdateCost;
    }
    public void OnDisable() {
        OrderCost -= UpdateCost;
    }

    public void InitOrderGoodsItem(int id)
    {
        goodsId = id;
        goodsImage.sprite = AssetManager.Instance.GetImage(goodsId);

        FileData.MaterialData goodsData = DataManager.Instance.GetMaterialData(goodsId);
        // Locks the tile when the player's revenue level is below the material's level.
        if (UserManager.Instance.PlayerBasicData.revenue_level < goodsData.level) {
            restrictObj.SetActive(true);
            restrictText.text = LanguageManager.GetText("needlv", new string[] { goodsData.level.ToString() });
        } else {
            restrictObj.SetActive(false);
        }
        UpdateCost();
    }

    public void OrderGoods()
    {
        GameObject obj = UIManager.Instance.ShowPanelOnTop("OrderGoodsComfirmPanel");
        obj.GetComponent<OrderGoodsComfirmPanel>().InitOrderPanel(goodsId);
    }

    /// <summary>
    /// Shows 1 of 617103 if any is owned, otherwise the current OrderCost in 990004, which matches
    /// GetCost for a single unit.
    /// </summary>
    void UpdateCost() {
        FileData.MaterialData goodsData = DataManager.Instance.GetMaterialData(goodsId);
        int ownPP = UserManager.Instance.GetOwnQuantity(617103);
        int cost = ownPP >= 1 ? 1 : UserManager.Instance.PlayerMarket.OrderCost;
        costImage.sprite = AssetManager.Instance.GetImage(ownPP >= 1 ? 617103 : 990004);
        costValueText.text = cost.ToString();
    }


}
