using UnityEngine;

// The "DecoratePanel": the pictures for the store's floor and walls (DecorateEvent rows, prefab "DecorateItem";
// tab buttons SwitchType 0 floor, 1 wall). A row previews a picture, buys it (store/buyDecorate) and puts it up
// (store/updateDecorate, through StoreLayoutManager). While it is open the store takes no taps; closing it
// takes a preview back down.
public class DecoratePanel : MonoBehaviour
{
    public enum DecorateType
    {
        FLOOR,
        WALL
    }

    public UIAction uiAction;
    public Transform itemList;
    public RectTransform selectFrame;

    private DecorateType decorateType;
    private EditStoreManager editManager;

    private void Awake()
    {
        editManager = GameObject.Find("EditManager").GetComponent<EditStoreManager>();
        uiAction.SetAction(() =>
        {
            editManager.bOpenPanel = true;
            ShowItems();
        }, () =>
        {
            editManager.bOpenPanel = false;
            editManager.layoutManager.UpdateFloorImage();
            editManager.layoutManager.UpdateWallImage();
        });
    }

    public void SwitchType(int type)
    {
        decorateType = (DecorateType)type;
        ShowItems();
    }

    private void ShowItems()
    {
        DStore.Utils.DestoryAllChildren(itemList);
        bool floor = decorateType == DecorateType.FLOOR;
        GameData.PlayerPlacement placement = UserManager.Instance.PlacementData;
        GameData.FloorData floorData = placement.GetPlacementByFloor(editManager.layoutManager.floor);
        foreach (FileData.DecorateData data in DataManager.Instance.GetDecorateData(floor))
        {
            DecorateEvent item = Instantiate(AssetManager.Instance.GetPrefab("DecorateItem"), itemList, false).GetComponent<DecorateEvent>();
            bool own = (floor ? placement.own_floor : placement.own_wall).Contains(data.id);
            item.Init(data, decorateType, own, data.id == (floor ? floorData.floor_image : floorData.wall_image), this);
        }
    }

    public void Decorate(int id)
    {
        if (decorateType == DecorateType.FLOOR)
            editManager.layoutManager.ChangeFloorImage(id, ShowItems);
        else
            editManager.layoutManager.ChangeWallImage(id, ShowItems);
    }

    public void PreviewDecorate(int id)
    {
        if (decorateType == DecorateType.FLOOR)
            editManager.layoutManager.PreviewFloorImage(id);
        else
            editManager.layoutManager.PreviewWallImage(id);
    }

    public void SelectDecorateItem(Vector2 position)
    {
        selectFrame.anchoredPosition = position;
    }
}
