using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// The "GetItemListCommonBox": everything got at once, one "GetItemListItem" row each (picture, name, amount).
// UIManager clears the list right after the call, so the rows are built here and then.
// The confirm button runs the action UIManager gave, which pops this box.
public class GetItemListScript : MonoBehaviour
{
    public Text titleText;
    public Transform itemContent;
    public Text confirmText;

    private UnityAction confirmAction;

    public void SetGetItemListPanel(List<GameData.GetInfo> getInfos, UnityAction confirm)
    {
        confirmAction = confirm;

        titleText.text = LanguageManager.GetText("getitem_title");
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");

        DStore.Utils.DestoryAllChildren(itemContent);
        GameObject itemPrefab = AssetManager.Instance.GetPrefab("GetItemListItem");
        foreach (GameData.GetInfo info in getInfos)
        {
            int id = info.type == GameData.GetInfo.GetInfoType.SKILL ? info.skillType : info.id;

            Transform item = Instantiate(itemPrefab, itemContent, false).transform;
            item.name = "GetItemListItem_" + id;
            item.Find("ItemImage").GetComponent<Image>().sprite = GetItemScript.GetItemImage(id);
            item.Find("ItemName").GetComponent<Text>().text = LanguageManager.GetName(id);

            Text numText = item.Find("ItemNum").GetComponent<Text>();
            if (info.type == GameData.GetInfo.GetInfoType.ITEM || info.type == GameData.GetInfo.GetInfoType.WORKER || info.type == GameData.GetInfo.GetInfoType.APPEARANCE)
                numText.text = LanguageManager.GetText("amount_format", info.num.ToString());
            else
                numText.text = string.Empty;
        }

        Debug.Log("SetGetItemListPanel : " + getInfos.Count);
    }

    public void ClickConfirm()
    {
        if (confirmAction != null)
            confirmAction();
    }
}
