using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A popup line for a level-up: the goods that can be ordered from this level on,
// one "DiscoveryItem" (picture and name) each.
public class PopUpDiscoveryItem : MonoBehaviour
{
    public Text titleText;
    public Transform discoveryContent;

    public void InitPopUpDiscovery(List<int> discoverList)
    {
        titleText.text = LanguageManager.GetText("discovery_title");

        DStore.Utils.DestoryAllChildren(discoveryContent);
        GameObject itemPrefab = AssetManager.Instance.GetPrefab("DiscoveryItem");
        foreach (int id in discoverList)
        {
            Transform item = Instantiate(itemPrefab, discoveryContent, false).transform;
            item.name = "DiscoveryItem_" + id;
            item.Find("ItemImage").GetComponent<Image>().sprite = GetItemScript.GetItemImage(id);
            item.Find("ItemName").GetComponent<Text>().text = LanguageManager.GetName(id);
        }
    }
}
