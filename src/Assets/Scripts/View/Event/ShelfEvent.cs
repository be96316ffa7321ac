using UnityEngine;
using UnityEngine.UI;
using DStore;

// A row of the shelf catalogue (ShelfPanelManager, prefab "ShelfItemPanel"): one kind of shelf with its picture,
// name, the store level it needs, revenue, price and how many wait in the stockpile. Its button builds one
// (or takes one from the stockpile) and puts it in the store in edit mode.
public class ShelfEvent : MonoBehaviour
{
    public FileData.ShelfFileData shelfData;

    public Image shelfImage;
    public Text shelfNameText;
    public Text shelfLevelText;
    public Text shelfRevenueText;
    public Text shelfPriceText;
    public Text stockText;
    public GameObject newHintImage;

    public void SetVaryImfomation()
    {
        shelfImage.sprite = AssetManager.Instance.GetImage(shelfData.shelf_id);
        shelfNameText.text = LanguageManager.GetName(shelfData.shelf_id);

        bool unlock = UserManager.Instance.PlayerBasicData.revenue_level >= shelfData.shelf_class;
        shelfLevelText.text = unlock ? LanguageManager.GetText("unit_lv") + shelfData.shelf_class : LanguageManager.GetText("needlv", shelfData.shelf_class.ToString());
        shelfLevelText.color = ConfigManager.GetColor(unlock ? "color_default_text" : "color_not_enough");

        shelfRevenueText.text = Utils.ToShortNumber(shelfData.GetShelfRevenue(1), 5);
        int price = shelfData.GetShelfPrice(1);
        shelfPriceText.text = Utils.ToShortNumber(price, 5);
        shelfPriceText.color = ConfigManager.GetColor(UserManager.Instance.PlayerBasicData.coin < price ? "color_not_enough" : "color_default_text");

        int stock = UserManager.Instance.PlacementData.stockpile.FindAll(p => p.shelf_id == shelfData.shelf_id).Count;
        stockText.text = LanguageManager.GetText("own_number", stock.ToString());
    }

    // New: a kind the player has none of yet and can build now
    public void UpdateNewItem()
    {
        newHintImage.SetActive(UserManager.Instance.CheckShelfNew(shelfData.shelf_id) && UserManager.Instance.CheckCreateOrUpgradeShelf(shelfData.shelf_id, 1));
    }

    public void BuildShelf()
    {
        AudioSourceManager.Instance.PlaySoundClick();
        UIManager.Instance.ReturnAllPanel();
        GameObject.Find("EditManager").GetComponent<EditStoreManager>().CreatePlacement(shelfData);
    }
}
