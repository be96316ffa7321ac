/*
 * Fills a fixed upgrade dialog for one shelf: material slots with owned/needed counts, the current
 * and next level, revenue and price. The caller sets floor, shelfStr, placementData, shelfData
 * and, if wanted, action before calling InitData, because every method reads those fields.
 * UpgradeShelf repeats the level cap and resource checks, then sends an upgrade request carrying
 * the prepared shelfStr. On completion it closes the panel, which also invokes action.
 */
using UnityEngine;
using UnityEngine.UI;
using static FileData;
using static GameData;
using System.Collections.Generic;

public class ShelfUpgradePanel : MonoBehaviour
{
    /// <summary>
    /// Serializable so the slots can be assigned in the Inspector; each slot pairs a material icon
    /// with its count text.
    /// </summary>
    [System.Serializable]
    public struct NeedMaterial
    {
        public Image needMaterialImage;
        public Text needValueText;
    }

    public int floor;
    /// <summary>
    /// Shelf string sent unchanged as the request's shelf field.
    /// </summary>
    public string shelfStr;
    public Placement placementData;
    public ShelfFileData shelfData;
    /// <summary>
    /// Invoked by ClosePanel after the panel is hidden.
    /// </summary>
    public System.Action action;
    public NeedMaterial[] upgradeNeed;
    public Text levelNowText;
    public Text levelNextText;
    public Text revenueNowText;
    public Text revenueNextText;
    public Text upgradeCostText;

    [Header("LanguageText")]
    public Text shelfUpgradeText;
    public Text upgradeNeedText;
    public Text upgradeOpenText;
    public Text levelUpText;
    public Text revenueUpText;
    public Text upgradeText;

    /// <summary>
    /// Color restored when a count is enough, because slots are reused and may still be red from an
    /// earlier showing.
    /// </summary>
    private Color originTextColor = new Color(0.2078431f, 0.0627451f, 0.172549f);
    public void InitData()
    {
        SetInformation();

        SetLanguageText();
    }

    private void SetInformation()
    {
        List<ShelfNeedData> shelfNeedData = shelfData.GetNeedData(placementData.shelf_level + 1);
        Debug.Log("shelfNeedData.count" + shelfNeedData.Count);
        // upgradeNeed must hold at least as many slots as there are requirements, or the indexing
        // throws.
        for (int i = 0; i < shelfNeedData.Count; i++)
        {
            upgradeNeed[i].needMaterialImage.gameObject.SetActive(true);
            upgradeNeed[i].needValueText.gameObject.SetActive(true);
            upgradeNeed[i].needMaterialImage.sprite = AssetManager.Instance.GetImage(shelfNeedData[i].shelf_item);

            int count = UserManager.Instance.GetOwnQuantity(shelfNeedData[i].shelf_item);
            if (count < shelfNeedData[i].shelf_count)
            {
                upgradeNeed[i].needValueText.color = Color.red;
            }
            else
            {
                upgradeNeed[i].needValueText.color = originTextColor;
            }
            upgradeNeed[i].needValueText.text = count.ToString() + '/' + shelfNeedData[i].shelf_count.ToString();

        }
        // Slots left over are hidden; for example, 2 requirements with 4 slots hides slots 2 and
        // 3.
        for (int i = shelfNeedData.Count; i < upgradeNeed.Length; i++)
        {
            upgradeNeed[i].needMaterialImage.gameObject.SetActive(false);
            upgradeNeed[i].needValueText.gameObject.SetActive(false);
        }

        levelNowText.text = placementData.shelf_level.ToString();
        levelNextText.text = (placementData.shelf_level + 1).ToString();

        // Revenue and price are printed with plain ToString here, without shortening.
        revenueNowText.text = shelfData.GetShelfRevenue(placementData.shelf_level).ToString();
        revenueNextText.text = shelfData.GetShelfRevenue(placementData.shelf_level + 1).ToString();

        upgradeCostText.text = shelfData.GetShelfPrice(placementData.shelf_level + 1).ToString();
    }

    private void SetLanguageText()
    {
        shelfUpgradeText.text = LanguageManager.GetText("storeui_shelf_upgrade_title");
        upgradeNeedText.text = LanguageManager.GetText("storeui_shelf_upgrade_need");
        upgradeOpenText.text = LanguageManager.GetText("storeui_shelf_upgrade_items");
        levelUpText.text = LanguageManager.GetText("storeui_shelf_upgrade_level");
        revenueUpText.text = LanguageManager.GetText("storeui_shelf_upgrade_revenue");
        upgradeText.text = LanguageManager.GetText("level_up");
    }

    public void UpgradeShelf()
    {
        // Levels above the player's revenue_level are refused before any resource check.
        if (placementData.shelf_level + 1 > UserManager.Instance.PlayerBasicData.revenue_level)
        {
            UIManager.Instance.PushCommonBox(LanguageManager.GetErrorMessage(90300));
            return;
        }
        List<ShelfNeedData> shelfNeedData = shelfData.GetNeedData(placementData.shelf_level + 1);
        List<int> needItem = new List<int>();
        for (int i = 0; i < shelfNeedData.Count; i++)
        {
            needItem.Add(shelfNeedData[i].shelf_item);
            needItem.Add(shelfNeedData[i].shelf_count);
        }
        int price = shelfData.GetShelfPrice(placementData.shelf_level + 1);

        // The price is added as the last id,count pair, so one check covers both materials and
        // price.
        needItem.Add(990001);
        needItem.Add(price);
        if (UserManager.Instance.CheckResourceEnoughWithError(needItem))
        {
            SimpleJSON.JSONObject jsb4 = new SimpleJSON.JSONObject();
            jsb4["floor"] = floor;
            jsb4["shelf"] = shelfStr;
            PlacementRequest sendData = new PlacementRequest()
            {
                type = PlacementRequest.RequestType.UPGRADE_SHELF,
                data = jsb4
            };
            // ClosePanel runs first, so action is invoked before the sound plays and revenue is
            // recalculated.
            sendData.SetCompleteAction(() =>
            {
                ClosePanel();
                AudioSourceManager.Instance.PlaySoundShelfLevelUp();
                DNetworkManager.Instance.CalculateRevenue();
            });
            DNetworkManager.Instance.PushRequest(sendData).StartSend();
        }
        else
        {
            return;
        }

    }

    public void ClosePanel()
    {
        UIManager.Instance.TogglePanel("ShelfUpgradePanel", false);
        action?.Invoke();
    }

}
