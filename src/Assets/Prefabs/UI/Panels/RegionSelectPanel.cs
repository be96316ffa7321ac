using System;
using UnityEngine;
using UnityEngine.UI;

// The "RegionSelectPanel" of the phone sign-in: one "RegionItem" button per row of the region table
// (RegionData.json: id, countryCode), shown as the region's name and its calling code.
// Picking one hands its id to callback (AccountPanel.UpdateRegion) and closes the panel.
public class RegionSelectPanel : MonoBehaviour
{
    public Action<string> callback;

    public Text titleText;
    public Transform regionContent;
    public Text cancelText;

    private void Awake()
    {
        titleText.text = LanguageManager.GetText("select_region");
        cancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");

        DStore.Utils.DestoryAllChildren(regionContent);
        GameObject itemPrefab = AssetManager.Instance.GetPrefab("RegionItem");
        foreach (FileData.RegionData region in DataManager.Instance.GetRegionData())
        {
            string regionId = region.id;
            GameObject item = Instantiate(itemPrefab, regionContent, false);
            item.name = "RegionItem_" + regionId;

            string regionName = LanguageManager.GetText(regionId);
            if (!string.IsNullOrEmpty(region.countryCode))
                regionName += " +" + region.countryCode;
            item.transform.Find("RegionText").GetComponent<Text>().text = regionName;
            item.GetComponent<Button>().onClick.AddListener(() => SelectRegion(regionId));
        }
    }

    public void SelectRegion(string regionId)
    {
        Debug.Log("SelectRegion : " + regionId);
        UIManager.Instance.DestroyPanel(gameObject.name);

        if (callback != null)
            callback(regionId);
    }

    public void ClickCancel()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
    }
}
