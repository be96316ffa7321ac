using UnityEngine;
using UnityEngine.UI;

// The "BagPanel" (StoreMainUI's bag button; ErrorHandle when the bag is full): the goods in the bag, each a
// "BagItem" row with its count, and the space they take of the bag's capacity (BagCapacityData, with its
// effects). A row tapped opens the "SellPanel" for those goods: an amount sold for the goods' price each
// (game/player/sellMaterial/{id}/{num}), then the bag is shown again.
public class BagPanel : MonoBehaviour
{
    public UIAction uiAction;
    public Text titleText;
    public Text capacityText;
    public Transform bagList;

    private void Awake()
    {
        titleText.text = LanguageManager.GetText("bag");
        uiAction.SetAction(ShowBag);
    }

    private void ShowBag()
    {
        GameData.PlayerBag bag = UserManager.Instance.PlayerBag;
        capacityText.text = LanguageManager.GetText("bag_capacity", bag.own_amount.ToString(), bag.GetBagCapacity().ToString());

        DStore.Utils.DestoryAllChildren(bagList);
        foreach (GameData.OwnMaterial material in UserManager.Instance.GetOwnMaterial())
        {
            GameObject item = Instantiate(AssetManager.Instance.GetPrefab("BagItem"), bagList, false);
            item.GetComponent<BagItem>().InitBagItem(material.material_id);
            int id = material.material_id;
            item.GetComponent<Button>().onClick.AddListener(() => SellGoods(id));
        }
    }

    private void SellGoods(int id)
    {
        Debug.Log("BagPanel SellGoods " + id);
        SellPanelScript sellPanel = UIManager.Instance.ShowPanelOnTop("SellPanel").GetComponent<SellPanelScript>();
        sellPanel.InitSellPanel(id, ShowBag);
        sellPanel.titleText.text = LanguageManager.GetText("bag_sell");
    }
}
