/*
 * Tracks whether one shelf is full, out of stock or being restocked, and shows it by moving the
 * shelf under one of three container transforms and toggling its Goods child. InitShelfStatus must
 * run first: it computes the sell-out chance and starts the shelf full. StatusSetting rolls that
 * chance once on its first call for shelves that were not just built, and afterwards only
 * reapplies the stored state. The replenishment methods move a shelf through restocking and back
 * to full.
 */
using UnityEngine;

public class ShelfAI : MonoBehaviour
{
    /// <summary>
    /// 貨架的三種狀態的容器，分別是缺貨、補貨中、足量的
    /// </summary>
    public Transform outOfStock;
    public Transform replenishingStock;
    public Transform fullStock;

    public GameObject goodsObj;

    private float soldOutRate;
    /// <summary>
    /// 目前貨架的狀態
    /// </summary>
    private ShelfStatus status;
    private bool firstSetting;

    public enum ShelfStatus
    {
        OUT_OF_STOCK,
        FULL_STOCK,
        REPLENISHING
    }

    /// <summary>
    /// 初次建立時時初始化貨架的狀態
    /// </summary>
    /// <param name="prefabName">貨架的名稱</param>
    /// <param name="buildShelf">非建立時放置，否則不每個放置地方都要檢查是否缺貨</param>
    public void InitShelfStatus(string prefabName, bool buildShelf = false)
    {
        FileData.RevenueLevelData revenueLevelData = DataManager.Instance.GetRevenueLevelDataByLevel(UserManager.Instance.PlayerBasicData.revenue_level);
        // The sell-out chance is total speed as a percent of the revenue level's max speed, capped
        // by config. Example: 400 of 1000 gives 40, and a cap of 30 leaves 30, so CheckSoldOut
        // empties about 30 of 100 shelves.
        soldOutRate = (float)UserManager.Instance.GetTotalSpeed(DNetworkManager.Now) / (float)revenueLevelData.max_spd * 100;
        soldOutRate = Mathf.Min(soldOutRate, ConfigManager.GetData("shelf_outstock_rate").AsFloat);

        transform.SetParent(fullStock);
        // The "shelf" tag is what ReplenishmentMemberAI searches for when picking shelves.
        gameObject.tag = "shelf";
        gameObject.layer = 16;
        status = ShelfStatus.FULL_STOCK;

        Transform tempTrans = transform.Find(prefabName + "/Goods");
        if (tempTrans != null)
        {
            goodsObj = tempTrans.gameObject;
        }
        else
        {
            Debug.LogError("Goods Null : " + prefabName);
        }

        // A newly built shelf skips the first sell-out roll in StatusSetting and stays full.
        if (buildShelf)
        {
            firstSetting = false;
        }
        else
        {
            firstSetting = true;
        }
    }

    /// <summary>
    /// 確認目前貨架的狀態
    /// </summary>
    public bool CheckShelfStatus(ShelfStatus shelfStatus)
    {
        return status == shelfStatus;
    }

    /// <summary>
    /// 編輯瑯位設置狀態
    /// </summary>
    public void TempStatus()
    {
        // Shows the shelf as full for editing while status stays unchanged.
        transform.SetParent(fullStock);
        if (goodsObj != null)
        {
            goodsObj.SetActive(true);
        }
    }

    /// <summary>
    /// 打開店面後初始化貨架的狀態，判斷是否缺貨
    /// </summary>
    public void StatusSetting()
    {
        if (!firstSetting)
        {
            // A REPLENISHING shelf matches neither branch and keeps its current parent and goods.
            if (status == ShelfStatus.FULL_STOCK)
            {
                transform.SetParent(fullStock);
                if (goodsObj != null)
                {
                    goodsObj.SetActive(true);
                }
            }
            else if (status == ShelfStatus.OUT_OF_STOCK)
            {
                transform.SetParent(outOfStock);
                if (goodsObj != null)
                {
                    goodsObj.SetActive(false);
                }
            }
        }
        else
        {
            CheckSoldOut();
            firstSetting = false;
        }
    }

    /// <summary>
    /// 補貨前，貨架狀態改為補貨中
    /// </summary>
    public void ReplenishmentStart()
    {
        status = ShelfStatus.REPLENISHING;
    }
    public void ReplenishCancel()
    {
        // Returns the shelf to out of stock after a cancelled restock. The Goods child is left as
        // it is.
        status = ShelfStatus.OUT_OF_STOCK;
        transform.SetParent(outOfStock);
    }

    /// <summary>
    /// 補貨完成，貨架狀態改為足貨
    /// </summary>
    public void ReplenishmentComplete()
    {
        transform.SetParent(fullStock);
        status = ShelfStatus.FULL_STOCK;
        if (goodsObj != null)
        {
            goodsObj.SetActive(true);
        }
    }

    /// <summary>
    /// 判斷是否缺貨
    /// </summary>
    public void CheckSoldOut()
    {
        int i = UnityEngine.Random.Range(0, 100);
        if (i < this.soldOutRate)
        {
            if (goodsObj != null)
            {
                goodsObj.SetActive(false);
            }
            transform.SetParent(outOfStock);
            status = ShelfStatus.OUT_OF_STOCK;
        }
    }
}
