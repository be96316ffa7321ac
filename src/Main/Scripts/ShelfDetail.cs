/*
 * Fills the panel from shelfData each time SetShelfInformation runs, so shelfData must be set
 * before that call. Awake only wires uiAction so that it fires the general animator's "OnTrigger".
 * The level line and each need row switch to the not-enough color when the player falls short. The
 * need list is emptied and rebuilt on every call, so the rows reflect the current shelf and
 * current holdings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DStore;

// The "ShelfDetailPanel": one shelf of the catalogue (GotoManager.GoToSpecificShelf sets shelfData,
// then calls SetShelfInformation): picture, name, size, the store level it needs, its revenue
// and the goods it needs at level 1, with how many the player owns ("UpgradeNeedItem" rows).
// It is a stacked panel: the return button closes it.
public class ShelfDetail : MonoBehaviour
{
    public FileData.ShelfFileData shelfData;

    public UIAction uiAction;
    public Animator generalUIAnimator;

    [Header("Information")]
    public Image shelfImage;
    public Text shelfNameText;
    public Text shelfSizeText;
    public Text shelfLevelText;
    public Text shelfRevenueTitleText;
    public Text shelfRevenueText;
    public Text shelfNeedTitleText;
    public Transform shelfNeedList;

    private void Awake()
    {
        uiAction.SetAction(() =>
        {
            generalUIAnimator.SetTrigger("OnTrigger");
        }, null);
    }

    public void SetShelfInformation()
    {
        shelfImage.sprite = AssetManager.Instance.GetImage(shelfData.shelf_id);
        shelfNameText.text = LanguageManager.GetName(shelfData.shelf_id);
        shelfSizeText.text = shelfData.shelf_width + " x " + shelfData.shelf_height;

        // The player's revenue level is compared with shelf_class. For example, at level 3 against
        // class 5 the text shows needlv with 5 in the not-enough color. At level 5 or above it
        // shows unit_lv followed by 5 in the default color.
        if (UserManager.Instance.PlayerBasicData.revenue_level < shelfData.shelf_class)
        {
            shelfLevelText.text = LanguageManager.GetText("needlv", shelfData.shelf_class.ToString());
            shelfLevelText.color = ConfigManager.GetColor("color_not_enough");
        }
        else
        {
            shelfLevelText.text = LanguageManager.GetText("unit_lv") + shelfData.shelf_class;
            shelfLevelText.color = ConfigManager.GetColor("color_default_text");
        }

        shelfRevenueTitleText.text = LanguageManager.GetText("shelf_revenue");
        shelfRevenueText.text = Utils.ToShortNumber(shelfData.GetShelfRevenue(1), 5);

        shelfNeedTitleText.text = LanguageManager.GetText("storeui_shelf_upgrade_need");
        // Emptied first so that a repeated call does not append rows below those of an earlier
        // shelf.
        Utils.DestoryAllChildren(shelfNeedList);
        List<FileData.ShelfNeedData> shelfNeedData = shelfData.GetNeedData(1);
        for (int i = 0; i < shelfNeedData.Count; i++)
        {
            Transform newItem = Instantiate(AssetManager.Instance.GetPrefab("UpgradeNeedItem"), shelfNeedList).transform;
            newItem.Find("NeedImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(shelfNeedData[i].shelf_item);

            Text needValue = newItem.Find("NeedValueBg/NeedValue").GetComponent<Text>();
            int count = UserManager.Instance.GetOwnQuantity(shelfNeedData[i].shelf_item);
            // Shown as owned over needed, such as 2/5. Only a shortfall recolors the text; a met
            // need keeps the color of the freshly made prefab.
            needValue.text = count.ToString() + '/' + shelfNeedData[i].shelf_count.ToString();
            if (count < shelfNeedData[i].shelf_count)
                needValue.color = ConfigManager.GetColor("color_not_enough");
        }

        Debug.Log("SetShelfInformation : " + shelfData.shelf_id);
    }
}
