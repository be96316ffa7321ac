using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using SimpleJSON;

// The "EditManager" object of the Store scene: the floor maths (screen to floor), the edit (grid) mode, where a
// shelf may stand, and the store requests that save the shelves and open grids.
// Positions are world units: a placement's position_x / position_y is its lower-left corner, its width and
// height are swapped when it is turned 90 or 270 degrees, and a shelf keeps an aisle (store_aisle_width) free
// in front of each face it sells from (shelf_forward). A shelf may not stand on an unopened grid, on another
// placement, or with its aisle on either.
public class EditStoreManager : MonoBehaviour
{
    public StoreManager storeManager;
    public StoreLayoutManager layoutManager;
    public StoreMainUI storeMainUI;
    public ShelfCollision shelfCollision;
    public CameraDrag cameraDrag;
    public AIManager aiManager;
    public BoxCollider floorBox;                    // the store's floor: the camera stays over it
    public float RotateTime = 0.3f;

    public bool bGridMode;
    public bool bOpenPanel;                         // a panel over the store takes the taps (DecoratePanel)
    public PlacementScript selectPlacement;         // the shelf last tapped outside edit mode
    public PlacementScript selectEditPlacement;     // the shelf picked up in edit mode

    private int floor;
    private float unitWidth;
    private bool[,] openMap;                        // the floor's units that lie on an open grid
    private int dragFrame = -2;                     // the last frame the camera was dragged
    private Plane floorPlane = new Plane(Vector3.up, Vector3.zero);

    public float UnitWidth
    {
        get { return unitWidth; }
    }

    public void Init(int _floor)
    {
        floor = _floor;
        unitWidth = ConfigManager.GetData("store_unit_width").AsFloat;
        float width = ConfigManager.GetData("store_width_max").AsFloat;
        float height = ConfigManager.GetData("store_height_max").AsFloat;
        floorBox.center = new Vector3(width / 2f, -0.5f, height / 2f);
        floorBox.size = new Vector3(width, 1f, height);
        shelfCollision.gameObject.SetActive(false);
    }

    #region Floor maths
    public Vector3 TransPosToFloor(Vector3 screenPosition)
    {
        return TransPosToFloor(Camera.main.ScreenPointToRay(screenPosition), screenPosition);
    }

    // The point where the ray through the screen position meets the floor
    public Vector3 TransPosToFloor(Ray ray, Vector3 screenPosition)
    {
        float enter;
        floorPlane.Raycast(ray, out enter);
        return ray.GetPoint(enter);
    }

    // From the floor point under the ray up to the camera
    public Vector3 FloorToCameraVector(Ray ray)
    {
        return Camera.main.transform.position - TransPosToFloor(ray, Vector3.zero);
    }
    #endregion

    #region Grid mode
    // Edit mode: the people leave the store, the grids and the shelves' footprints show, the camera looks down.
    // Leaving it puts the picked-up shelf down: back where it was if it clashes (a new one is dropped).
    public void GridMode(bool bOn = false)
    {
        if (bGridMode == bOn)
            return;
        if (!bOn && selectEditPlacement != null)
        {
            PlacementScript placement = selectEditPlacement;
            if (CheckCollision(placement.Data))
            {
                if (IsCreateOrPlace())
                    DestroyPlacement(placement.placement_id);
                else
                    placement.ResetPosition();
            }
            if (selectEditPlacement != null)
                placement.SetEditSelect(false);
        }
        bGridMode = bOn;
        shelfCollision.gameObject.SetActive(bOn);
        if (bOn)
        {
            aiManager.characterSpawnOff();
            shelfCollision.UpdateFloorCollisionMesh(floor, -1);
            cameraDrag.EditorCamera();
        }
        else
        {
            cameraDrag.GeneralCamera();
            aiManager.characterSpawnOn();
        }
        foreach (OpenGrid grid in layoutManager.openGridList.Values)
        {
            grid.SetEdit(bOn);
        }
    }

    public void InitGridStatus(int _floor)
    {
        floor = _floor;
        int gridUnits = Mathf.RoundToInt(ConfigManager.GetData("store_grid_width").AsFloat / unitWidth);
        openMap = new bool[Mathf.RoundToInt(ConfigManager.GetData("store_width_max").AsFloat / unitWidth), Mathf.RoundToInt(ConfigManager.GetData("store_height_max").AsFloat / unitWidth)];
        foreach (string key in layoutManager.PlacementData.GetPlacementByFloor(floor).open_grid)
        {
            string[] index = key.Split('_');
            int gridX = int.Parse(index[0]) * gridUnits;
            int gridY = int.Parse(index[1]) * gridUnits;
            for (int x = gridX; x < gridX + gridUnits && x < openMap.GetLength(0); x++)
            {
                for (int y = gridY; y < gridY + gridUnits && y < openMap.GetLength(1); y++)
                {
                    openMap[x, y] = true;
                }
            }
        }
    }

    // The floor as text, back row first: # placement, o open, . not open
    public void PrintMap()
    {
        List<GameData.Placement> list = layoutManager.PlacementData.GetPlacementByFloor(floor).placement;
        StringBuilder map = new StringBuilder("Floor " + floor + "\n");
        for (int y = openMap.GetLength(1) - 1; y >= 0; y--)
        {
            for (int x = 0; x < openMap.GetLength(0); x++)
            {
                Rect unit = new Rect(x * unitWidth, y * unitWidth, unitWidth, unitWidth);
                bool used = list.Exists(p => !IsWall(p) && Overlaps(Footprint(p), unit));
                map.Append(used ? '#' : (openMap[x, y] ? 'o' : '.'));
            }
            map.Append('\n');
        }
        Debug.Log(map.ToString());
    }

    // The touch drags the camera, so it is no tap; outside edit mode the tapped shelf is let go
    public void DragCamera()
    {
        dragFrame = Time.frameCount;
        if (!bGridMode)
            selectPlacement = null;
    }

    public void TurnCamera(int forward)
    {
        cameraDrag.RotateY(forward * 90f);
    }
    #endregion

    #region Collision
    public void UpdateCollisionPositionAndRotate(Vector3 position, Vector3 eulerAngles)
    {
        Transform collisionObject = shelfCollision.collisionObjectFilter.transform;
        collisionObject.position = new Vector3(position.x, 0.02f, position.z);
        collisionObject.eulerAngles = new Vector3(90f, eulerAngles.y, 0f);
    }

    public void UpdateCollision(bool bCollision)
    {
        shelfCollision.UpdateCollision(bCollision);
    }

    // Does the placement clash where it stands
    public bool CheckCollision(GameData.Placement data)
    {
        Rect body = Footprint(data);
        List<Rect> aisles = Aisles(data);
        if (!IsOpen(body) || !aisles.TrueForAll(IsOpen))
            return true;
        foreach (GameData.Placement other in layoutManager.PlacementData.GetPlacementByFloor(floor).placement)
        {
            if (other.placement_id == data.placement_id || IsWall(other))
                continue;
            Rect otherBody = Footprint(other);
            if (Overlaps(body, otherBody) || aisles.Exists(a => Overlaps(a, otherBody)) || Aisles(other).Exists(a => Overlaps(a, body)))
                return true;
        }
        return false;
    }

    // May another shelf be picked up: the one in hand does not clash
    public bool CheckSelectPosition()
    {
        return selectEditPlacement == null || !CheckCollision(selectEditPlacement.Data);
    }

    public bool IsCreate()
    {
        return selectEditPlacement != null && selectEditPlacement.IsNew();
    }

    public bool IsPlace()
    {
        return selectEditPlacement != null && !selectEditPlacement.IsPlace();
    }

    public bool IsCollider()
    {
        return selectEditPlacement != null && selectEditPlacement.IsCollider();
    }

    public bool IsCreateOrPlace()
    {
        return IsCreate() || IsPlace();
    }

    private static bool IsWall(GameData.Placement data)
    {
        string code = data.shelfTypeData.shelf_type_code;
        return code == "wall" || code == "wallCross" || code == "wallNav";
    }

    private static Rect Footprint(GameData.Placement data)
    {
        bool turned = (data.rotation % 180 + 180) % 180 == 90;
        float width = turned ? data.shelfData.shelf_height : data.shelfData.shelf_width;
        float height = turned ? data.shelfData.shelf_width : data.shelfData.shelf_height;
        return new Rect(data.position_x, data.position_y, width, height);
    }

    // The aisles in front of a shelf's or the checkout's selling faces (0 front -z, 90 left, 180 back, 270 right)
    private static List<Rect> Aisles(GameData.Placement data)
    {
        List<Rect> aisles = new List<Rect>();
        string code = data.shelfTypeData.shelf_type_code;
        if (code != "shelf" && code != "checkout")
            return aisles;
        Rect body = Footprint(data);
        float aisle = ConfigManager.GetData("store_aisle_width").AsFloat;
        foreach (int forward in data.shelfData.shelf_forward)
        {
            switch (((data.rotation + forward) % 360 + 360) % 360)
            {
                case 0: aisles.Add(new Rect(body.x, body.y - aisle, body.width, aisle)); break;
                case 90: aisles.Add(new Rect(body.x - aisle, body.y, aisle, body.height)); break;
                case 180: aisles.Add(new Rect(body.x, body.yMax, body.width, aisle)); break;
                case 270: aisles.Add(new Rect(body.xMax, body.y, aisle, body.height)); break;
            }
        }
        return aisles;
    }

    private static bool Overlaps(Rect a, Rect b)
    {
        const float EPSILON = 0.01f;
        return a.xMin < b.xMax - EPSILON && b.xMin < a.xMax - EPSILON && a.yMin < b.yMax - EPSILON && b.yMin < a.yMax - EPSILON;
    }

    private bool IsOpen(Rect area)
    {
        for (int x = Mathf.FloorToInt(area.xMin / unitWidth + 0.01f); x < Mathf.CeilToInt(area.xMax / unitWidth - 0.01f); x++)
        {
            for (int y = Mathf.FloorToInt(area.yMin / unitWidth + 0.01f); y < Mathf.CeilToInt(area.yMax / unitWidth - 0.01f); y++)
            {
                if (x < 0 || y < 0 || x >= openMap.GetLength(0) || y >= openMap.GetLength(1) || !openMap[x, y])
                    return false;
            }
        }
        return true;
    }
    #endregion

    #region Placement
    // A tap on a shelf. Outside edit mode: the owner gets its upgrade panel. In edit mode: that shelf is
    // picked up (null: put down). The shelf put down is saved; a new or stockpiled one is bought or placed.
    public void ClickOnPlacement(PlacementScript placement)
    {
        if (!bGridMode)
        {
            selectPlacement = placement;
            if (placement != null && storeManager.IsMe() && placement.Data.shelfTypeData.shelf_type_code == "shelf")
                ShowShelfUpgrade(placement);
            return;
        }
        if (placement == selectEditPlacement)
            return;
        PlacementScript last = selectEditPlacement;
        selectEditPlacement = placement;
        if (last != null)
        {
            if (placement == null)
                last.bNeedUpdateData = false;       // SetEditSelect(false) has just saved it
            last.SetSelect(false);
            last.bNeedUpdateData = false;
            if (last.IsNew() || !last.IsPlace())
                PutDown(last);
        }
        if (placement != null)
        {
            placement.SetSelect(true);
            placement.CameraFocus(true);
            shelfCollision.UpdateFloorCollisionMesh(floor, placement.placement_id);
            shelfCollision.UpdateCollisionMesh(placement.Data);
            shelfCollision.collisionObjectFilter.gameObject.SetActive(true);
        }
        else
        {
            shelfCollision.UpdateFloorCollisionMesh(floor, -1);
        }
    }

    private void ShowShelfUpgrade(PlacementScript placement)
    {
        ShelfUpgradePanel panel = UIManager.Instance.ShowPanel("ShelfUpgradePanel").GetComponent<ShelfUpgradePanel>();
        panel.floor = floor;
        panel.placementData = placement.Data;
        panel.shelfData = placement.Data.shelfData;
        panel.shelfStr = placement.GetStringData();
        panel.action = storeMainUI.UpdateNotice;
        panel.InitData();
    }

    // Save a placed shelf where it stands now (store/updateShelves), unless it clashes there
    public void UpdateObject(int placementId)
    {
        PlacementScript placement;
        if (!layoutManager.placementDict.TryGetValue(placementId, out placement))
            return;
        bool bCollision = CheckCollision(placement.Data);
        if (placement == selectEditPlacement)
            UpdateCollision(bCollision);
        if (bCollision || placement.IsNew() || !placement.IsPlace())
            return;
        Send(PlacementRequest.RequestType.UPDATE_SHELVES, placement);
    }

    // A new shelf is bought (store/newShelf), a stockpiled one placed (store/placeShelf); then the floor is
    // laid out again from the answer (a refused one goes away)
    private void PutDown(PlacementScript placement)
    {
        PlacementRequest request = Send(placement.IsNew() ? PlacementRequest.RequestType.NEW_SHELF : PlacementRequest.RequestType.PLACE_SHELF, placement);
        request.SetCompleteAction(() =>
        {
            AudioSourceManager.Instance.PlaySoundShelfPlace();
            DNetworkManager.Instance.CalculateRevenue();
            QuestPanel.UpdateQuest();
        });
        request.SetFinishAction(layoutManager.SetupScene);
    }

    private PlacementRequest Send(PlacementRequest.RequestType type, PlacementScript placement)
    {
        JSONObject data = new JSONObject();
        data["floor"] = floor;
        data["shelf"] = placement.GetStringData();
        PlacementRequest request = new PlacementRequest() { type = type, data = data };
        DNetworkManager.Instance.PushRequest(request).StartSend();
        return request;
    }

    // A shelf from the catalogue (ShelfEvent): one of that kind from the stockpile, or a new one the player can
    // pay for (the goods it needs at level 1 and its price). It appears in edit mode in the first free spot.
    public void CreatePlacement(FileData.ShelfFileData shelfData)
    {
        GameData.Placement data = layoutManager.PlacementData.GetStockpilePlacementByShelfId(shelfData.shelf_id);
        if (data == null)
        {
            if (UserManager.Instance.PlayerBasicData.revenue_level < shelfData.shelf_class)
            {
                UIManager.Instance.PushCommonBox(LanguageManager.GetErrorMessage(90300));
                return;
            }
            List<int> cost = new List<int>();
            foreach (FileData.ShelfNeedData need in shelfData.GetNeedData(1))
            {
                cost.Add(need.shelf_item);
                cost.Add(need.shelf_count);
            }
            cost.Add(990001);
            cost.Add(shelfData.GetShelfPrice(1));
            if (!UserManager.Instance.CheckResourceEnoughWithError(cost))
                return;
            data = new GameData.Placement() { placement_id = layoutManager.PlacementData.last_number + 1, shelf_id = shelfData.shelf_id };
            InitialManger.Instance.PlacementInit(data);
        }
        if (!layoutManager.GetEmptyGrid(data))
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90205));
            UIManager.Instance.PopUpMessage();
            return;
        }
        if (!bGridMode)
            storeMainUI.EditPanelTrigger(true);
        layoutManager.SetupObject(data, true).SelectThis();
    }

    public void DestroyPlacement(int placementId)
    {
        PlacementScript placement;
        if (layoutManager.placementDict.TryGetValue(placementId, out placement))
        {
            if (placement == selectEditPlacement)
                selectEditPlacement = null;
            if (placement == selectPlacement)
                selectPlacement = null;
            layoutManager.placementDict.Remove(placementId);
            Destroy(placement.gameObject);
        }
        GameObject obj;
        if (layoutManager.objectDict.TryGetValue(placementId, out obj))
        {
            layoutManager.objectDict.Remove(placementId);
            Destroy(obj);
        }
    }
    #endregion

    #region Grid
    // A tap (not the end of a camera drag) on an open grid in edit mode while a shelf is in hand: the shelf
    // moves there and is saved
    public bool ClickOnGrid(Vector3 mousePosition, bool opened)
    {
        if (!bGridMode || bOpenPanel || Time.frameCount - dragFrame <= 1 || !opened || selectEditPlacement == null)
            return false;
        if (selectEditPlacement.MovePlacement(TransPosToFloor(mousePosition)))
            UpdateObject(selectEditPlacement.placement_id);
        return true;
    }

    // Open a grid next to an open one (store/openGrid; the server takes its price)
    public void OpenGrid(int _floor, int x, int y)
    {
        JSONObject data = new JSONObject();
        data["floor"] = _floor;
        data["grid"] = x + "_" + y;
        PlacementRequest request = new PlacementRequest() { type = PlacementRequest.RequestType.OPEN_GRID, data = data };
        request.SetCompleteAction(() =>
        {
            layoutManager.UpdateFloor(layoutManager.PlacementData.GetPlacementByFloor(_floor).open_grid);
            layoutManager.UpdateFloorImage();
            foreach (OpenGrid grid in layoutManager.openGridList.Values)
            {
                grid.SetEdit(bGridMode);
            }
            InitGridStatus(_floor);
            layoutManager.UpdateWallObject(layoutManager.PlacementData.GetPlacementByFloor(_floor).placement.ToDictionary(p => p.placement_id));
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
    #endregion
}
