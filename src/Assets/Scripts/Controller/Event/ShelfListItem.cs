/*
 * Shows one placed shelf as a row of the shelf list: its picture, name, current and next-level
 * revenue, the materials the next level needs against what the player owns, and whether the
 * upgrade button is enabled. Every enabled row subscribes its UpdateData to the static
 * materialCount event, so a single UpdateMaterial call redraws all active rows at once.
 * InitShelfListItem must run before any refresh, because UpdateData reads the stored placement.
 * UpgradeShelf repeats the level and resource checks, then sends an upgrade request for the
 * placement and its floor, and on completion fires UpdateMaterial so every row redraws.
 */
using UnityEngine;
using UnityEngine.UI;
using static FileData;
using static GameData;
using DStore;
using System.Collections.Generic;

public class ShelfListItem : MonoBehaviour
{
    /// <summary>
    /// Shared by all rows; OnEnable and OnDisable add and remove each row's UpdateData, so only
    /// active rows are refreshed.
    /// </summary>
    public static UIManager.ChangeEvent materialCount;

    private Placement placementData;
    /// <summary>
    /// Floor number of the placement, sent with the upgrade request.
    /// </summary>
    private int _floor;

    /// <summary>
    /// Recomputed by every UpdateData call: it starts true and is cleared by any missing material
    /// or by the level cap.
    /// </summary>
    private bool canUpgrade;

    [Header("Object")]
    public Image shelfPicture;
    public Text shelfNameText;
    public Text shelfLevelText;
    public Text shelfRevenueText;
    public Text shelfNowRevenueText;
    public Text shelfUpgradeRevenueText;
    public Text shelfNeedText;
    public Transform upgradeNeedList;
    public Button upgradeButton;
    public Text upgradeText;
    public Text upgradeCostText;

    public static void UpdateMaterial()
    {
        // The null-conditional call does nothing when no row is subscribed.
        materialCount?.Invoke();
    }

    public void OnEnable()
    {
        materialCount += UpdateData;
    }

    public void OnDisable()
    {
        // Unsubscribing keeps disabled rows from being called through the static event.
        materialCount -= UpdateData;
    }

    public void InitShelfListItem(int floor, Placement data)
    {
        this.placementData = data;
        _floor = floor;

        shelfPicture.sprite = AssetManager.Instance.GetImage(placementData.shelf_id);
        shelfNameText.text = LanguageManager.GetName(placementData.shelf_id);

        // Sprite and name depend only on shelf_id and are set once here; the level-dependent parts
        // are drawn by UpdateData.
        UpdateData();
    }

    private void UpdateData()
    {
        // Reset first so the result of an earlier refresh does not carry over.
        canUpgrade = true;

        int shelfNowLevel = placementData.shelf_level;
        int shelfNextLevel = placementData.shelf_level + 1;
        shelfLevelText.text = LanguageManager.GetText("storeui_shelf_upgrade_level_preview", new string[] { shelfNowLevel.ToString(), shelfNextLevel.ToString() });

        string shelfNowRevenue = Utils.ToShortNumber((long)placementData.GetRevenue(), 5);
        string shelfNextRevenue = Utils.ToShortNumber((long)placementData.GetRevenue(placementData.shelf_level + 1), 5);
        shelfRevenueText.text = LanguageManager.GetText("shelf_revenue");
        shelfNowRevenueText.text = shelfNowRevenue;
        shelfUpgradeRevenueText.text = shelfNextRevenue;

        List<ShelfNeedData> shelfNeedData = placementData.shelfData.GetNeedData(placementData.shelf_level + 1);

        // Old requirement rows are destroyed before rebuilding, so repeated refreshes do not stack
        // duplicates.
        Utils.DestoryAllChildren(upgradeNeedList);
        for (int i = 0; i < shelfNeedData.Count; i++)
        {
            Transform newItem = Instantiate(AssetManager.Instance.GetPrefab("UpgradeNeedItem"), upgradeNeedList).transform;
            newItem.Find("NeedImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(shelfNeedData[i].shelf_item);

            int count = UserManager.Instance.GetOwnQuantity(shelfNeedData[i].shelf_item);
            newItem.Find("NeedValueBg/NeedValue").GetComponent<Text>().text = count.ToString() + '/' + shelfNeedData[i].shelf_count.ToString();
            // Example: owning 3 of a needed 5 shows "3/5" in the not-enough color and disables the
            // button.
            if (count < shelfNeedData[i].shelf_count)
            {
                newItem.Find("NeedValueBg/NeedValue").GetComponent<Text>().color = ConfigManager.GetColor("color_not_enough");
                canUpgrade = false;
                upgradeText.text = LanguageManager.GetText("shelf_upgrade_material_not_enough");
            }
        }

        long price = placementData.shelfData.GetShelfPrice(placementData.shelf_level + 1);
        upgradeCostText.text = Utils.ToShortNumber(price, 5);
        // A coin shortfall only recolors the cost text and leaves canUpgrade as it is; the coin
        // amount is checked again in UpgradeShelf.
        if (UserManager.Instance.PlayerBasicData.coin < placementData.shelfData.GetShelfPrice(placementData.shelf_level + 1))
            upgradeCostText.color = ConfigManager.GetColor("color_not_enough");
        // The level cap is checked after the materials, so its message replaces the material
        // message. Example: a level 4 shelf with revenue_level 4 needs level 5, so the text asks
        // for level 5.
        if (placementData.shelf_level + 1 > UserManager.Instance.PlayerBasicData.revenue_level)
        {
            canUpgrade = false;
            upgradeText.text = LanguageManager.GetText("needlv", new string[] { (placementData.shelf_level + 1).ToString() });
            upgradeText.color = ConfigManager.GetColor("color_not_enough");
        }
        else if (canUpgrade)
        {
            upgradeText.text = LanguageManager.GetText("level_up");
            upgradeText.color = ConfigManager.GetColor("color_default_text");
        }

        upgradeButton.interactable = canUpgrade;

        // The object name carries whether the row can be upgraded, with the shelf id appended.
        if (canUpgrade)
            name = "ShelfListItem_Upgrade_" + placementData.shelf_id;
        else
            name = "ShelfListItem_" + placementData.shelf_id;
    }

    public void UpgradeShelf()
    {
        // The same level cap as UpdateData, checked again so no request is sent past it.
        if (placementData.shelf_level + 1 > UserManager.Instance.PlayerBasicData.revenue_level)
        {
            UIManager.Instance.PushCommonBox(LanguageManager.GetErrorMessage(90300));
            return;
        }
        List<ShelfNeedData> shelfNeedData = placementData.shelfData.GetNeedData(placementData.shelf_level + 1);
        // needItem is a flat list of id,count pairs; the 990001 entry with the price is appended
        // in the same layout, so one call checks materials and price together.
        List<int> needItem = new List<int>();
        for (int i = 0; i < shelfNeedData.Count; i++)
        {
            needItem.Add(shelfNeedData[i].shelf_item);
            needItem.Add(shelfNeedData[i].shelf_count);
        }
        int price = placementData.shelfData.GetShelfPrice(placementData.shelf_level + 1);

        needItem.Add(990001);
        needItem.Add(price);
        // If the check fails, nothing is sent and the method returns.
        if (UserManager.Instance.CheckResourceEnoughWithError(needItem))
        {
            SimpleJSON.JSONObject jsb4 = new SimpleJSON.JSONObject();
            jsb4["floor"] = _floor;
            // The placement is serialized with JsonUtility and sent as a string inside the JSON
            // body.
            jsb4["shelf"] = JsonUtility.ToJson(placementData);
            PlacementRequest sendData = new PlacementRequest()
            {
                type = PlacementRequest.RequestType.UPGRADE_SHELF,
                data = jsb4
            };
            // Runs after the request completes: UpdateMaterial redraws every active row, this one
            // included, with the new owned counts, then revenue is recalculated and quests are
            // updated.
            sendData.SetCompleteAction(() =>
            {
                AudioSourceManager.Instance.PlaySoundShelfLevelUp();
                UIManager.Instance.PopFloatingUpMessage(LanguageManager.GetText("level_up_success"));

                UpdateMaterial();
                DNetworkManager.Instance.CalculateRevenue();

                // 成就
                QuestPanel.UpdateQuest();
            });
            DNetworkManager.Instance.PushRequest(sendData).StartSend();
        }
        else
        {
            return;
        }
    }

}
