/*
 * Shows one option of a selectable gift box: its image, the chosen count and how many the player
 * owns. SelectGiftPanel calls InitData and UpdateNumber and reads itemId. ShowInfo swaps the panel
 * for a worker detail view and sets up a way to return to the gift selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 選擇禮包物品Item
public class SelectGiftItem : MonoBehaviour
{
    public Text numberText;
    public Image itemImage;
    public GameObject selectFrameObj;
    public GameObject selectObj;
    public Text ownText;

    public int itemId;  // 物品ID

    private int boxId;  // 禮包ID

    public void InitData(int _itemId, int usedBoxId)
    {
        itemId = _itemId;
        boxId = usedBoxId;

        itemImage.sprite = AssetManager.Instance.GetImage(itemId);
        UpdateNumber(0);
        selectFrameObj.SetActive(false);
        selectObj.SetActive(false);
        // Inventory ids point to a worker through the material's parameters; the text becomes
        // owned/needed, where needed follows that worker's rate, e.g. "3/10".
        if(RallaLin.Check.IsInventory(itemId)){
            FileData.MaterialData materialData = DataManager.Instance.GetMaterialData(itemId);
            FileData.WorkerData workerData = DataManager.Instance.GetWorkerDataById(materialData.parameters);
            int needed = DataManager.Instance.GetWorkerCompoundPiece(workerData.worker_rate);
            ownText.text = UserManager.Instance.GetOwnQuantity(itemId).ToString() + "/" + needed.ToString();
        }
        else{
            ownText.text = UserManager.Instance.GetOwnQuantity(itemId).ToString();
        }        
    }

    public void UpdateNumber(int num)
    {
        numberText.text = num.ToString();
        // Zero hides both the count and the selected mark.
        numberText.gameObject.SetActive(num > 0);
        selectObj.SetActive(num > 0);
    }

    public void ShowInfo()
    {
        FileData.MaterialData item_data = DataManager.Instance.GetMaterialData(itemId);
        // Only inventory items whose feature is "piece" open details; other items do nothing.
        if (RallaLin.Check.IsInventory(itemId) && item_data.feature == "piece")
        {
            UIManager.Instance.DestroyPanel("SelectGiftPanel");
            GameObject workerPanel = UIManager.Instance.ShowPanel("WorkerDetailPanel");
            WorkerDetail workerDetail = workerPanel.GetComponent<WorkerDetail>();
            workerDetail.worker_id = item_data.parameters;
            workerDetail.SetWorkerInformation();
            UIManager.Instance.SetReturnButtonAction(() => {
                UIManager.Instance.ReturnPanel();
                // On return, the box's current owned quantity is read again and the selection
                // panel is reopened for it, with a callback that refreshes bag items.
                int boxNum = UserManager.Instance.GetOwnQuantity(boxId);
                
                List<int> selectItemInfo = new List<int>(){boxId, boxNum};
                UIManager.Instance.ShowSelectGift(selectItemInfo, () =>
                {
                    BagItem.UpdateBagItem();
                });
            });
        }
    }
}
