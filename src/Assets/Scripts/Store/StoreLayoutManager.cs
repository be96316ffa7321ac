/*
 * Builds and maintains one store floor in the scene: a grid of floor tiles that can be opened, the
 * walls, the shelves, the checkout counter and the exit, plus the floor and wall textures.
 * SetupScene(int, ...) reads the grid and map sizes from ConfigManager, creates the tiles, then
 * creates objects from placement data. Objects with a PlacementScript are registered in
 * placementDict and exit objects in objectDict, both keyed by placement_id. PlacementData, stored
 * by InitData, is what UpdateFloorImage, UpdateWallImage, RemoveExtraShelf and UpdatePlacement
 * read, so InitData must run before them. Camera rotation comes in through UpdateDegree, and
 * GetEmptyGrid uses the nested Trace spiral to find a collision-free spot for a new placement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;
using StoreEditMode;

public class StoreLayoutManager : MonoBehaviour
{
    private Transform floorHolder;
    public GameObject floorRoot;
    public Transform fullStockShelfRoot;
    public Transform shelfReplenishing;
    public Transform outOfStockShelfRoot;
    public Transform othersRoot;
    public AIManager aiManager;
    public StoreManager storeManager;
    public EditStoreManager editStoreManager;
    public RectTransform bubbleTransform;                           // 말풍선

    private CameraDrag cameraDrag;
    private GameData.PlayerPlacement _placementData;

    /// <summary>
    /// Floor number sent in decorate requests and used to look up this floor's data in
    /// PlacementData; SetupScene(int, ...) sets it.
    /// </summary>
    public int floor;
    /// <summary>
    /// PlacementScript components registered by InitPlacementDict, keyed by placement_id; the first
    /// script stored for an id is kept.
    /// </summary>
    public Dictionary<int, PlacementScript> placementDict;
    /// <summary>
    /// Objects without a PlacementScript, keyed by placement_id; in this class only exit objects
    /// are added. SetupObject returns null for ids found here, and UpdatePlacement moves them.
    /// </summary>
    public Dictionary<int, GameObject> objectDict;
    /// <summary>
    /// Floor tiles keyed "x_y" by tile index, e.g. "2_3"; FloorSetup clears and refills it.
    /// </summary>
    public Dictionary<string, OpenGrid> openGridList;
    public Transform openGridSign;
    /// <summary>
    /// Walls created by UpdateWallObject; wall nav pieces are not added, so rotation and texture
    /// updates reach only wall and wallCross objects.
    /// </summary>
    public List<StoreWall> wallList;
    public GameObject buildingTopRight;
    public GameObject buildingTop;
    public GameObject buildingTopLeft;

    private int gridWidth;       // 그리드 크기          
    private int width;           // 맵 가로개수
    private int height;          // 맵 세로개수
    /// <summary>
    /// Largest tile indices among the opened tiles, recomputed by UpdateFloor.
    /// </summary>
    private int maxGridX;
    private int maxGridY;

    /// <summary>
    /// Walks every cell of a width by height map once, in a counterclockwise spiral outward from a
    /// start cell, so callers test the cells nearest the start first. mapFlag marks cells already
    /// left, direction is the heading, and next is the cell the following call returns. For a 3 by
    /// 3 map started at (1,1), the calls return (1,1), (1,2), (0,2), (0,1), (0,0), (1,0), (2,0),
    /// (2,1), (2,2), then (-1,-1).
    /// </summary>
    public struct Trace
    {
        public int[,] mapFlag;

        /// <summary>
        /// Order matters: Turn steps through RIGHT, TOP, LEFT, BOTTOM (that is +x, +y, -x, -y), so
        /// each turn is a left turn.
        /// </summary>
        enum Direction
        {
            RIGHT,
            TOP,
            LEFT,
            BOTTOM
        }

        /// <summary>
        /// Value written to mapFlag for a visited cell; unvisited cells keep the array default of
        /// 0.
        /// </summary>
        private static int USED = 1;

        private Direction direction;

        private Vector2 now;
        private Vector2 next;

        /// <summary>
        /// count is how many cells have been returned; max is width * height, which bounds both the
        /// walk and the search loop in Next.
        /// </summary>
        private int count;
        private int max;

        private int width;
        private int height;

        /// <summary>
        /// Rounds the start to whole cells and clamps it into the map, so (-2.4, 9.6) on an 8 by 8
        /// map starts at (0, 7). Because next starts equal to now, the first call to Next returns
        /// the start cell itself.
        /// </summary>
        public Trace(int width, int height, Vector2 start) {
            start.x = Mathf.RoundToInt(start.x);
            start.y = Mathf.RoundToInt(start.y);
            if (start.x < 0)
                start.x = 0;
            if (start.x >= width)
                start.x = width - 1;
            if (start.y < 0)
                start.y = 0;
            if (start.y >= height)
                start.y = height - 1;
            this.width = width;
            this.height = height;
            now = start;
            next = start;
            direction = Direction.RIGHT;
            mapFlag = new int[width, height];
            count = 0;
            max = width * height;

            Debug.Log("Trace Size(" + width + ", " + height + ") Start : " + start.ToString());
        }

        /// <summary>
        /// Returns the current cell and precomputes the following one: it marks the cell being
        /// left, moves now to next, then searches for a new next. Once count reaches max, it
        /// returns (-1,-1).
        /// </summary>
        public Vector2 Next() {
            if ( HasNext()) {
                // 이전 위치를 사용 완료 표시.
                mapFlag[Mathf.RoundToInt(now.x), Mathf.RoundToInt(now.y)] = USED;
                now = next;
                count++;
                // No search is done after the final cell, since every other cell is used and the
                // loop would only spin up to max.
                if ( HasNext()) {
                    // 벽에 부딪혀서 회전하는 경우 다음 진행 방향으로 이동이 불가능한 경우가 있으므로
                    // 루프를 돌면서 탐색.
                    int loop = 0;
                    do {
                        loop++;
                        // 회전시 진행 방향에 장애가 있으면 회전을 일단 하고 시작.
                        if (CanTurn()) {
                            Turn();
                        }
                        NextPos();
                        // 다음 위치가 장애가있으면 회전 후 재탐색.
                        if( NeedTurn()) {                            
                            Turn();
                        }
                        // Stops at the first candidate that is inside the map and not yet visited;
                        // otherwise it keeps stepping, for at most max iterations.
                        if( IsInMap(next) && !IsUsed(next)) {                            
                            break;
                        }
                    } while( loop < max);
                }
                return now;
            }

            return new Vector2(-1f, -1f);
        }

        /// <summary>
        /// count starts at 0 and only grows, so this stays true until width * height cells have
        /// been returned.
        /// </summary>
        public bool HasNext() {
            return count >= 0 && count < max;
        }

        /// <summary>
        /// Checks the neighbour of next in the direction Turn would switch to, which is left of the
        /// current heading.
        /// </summary>
        private bool CanTurn() {
            Vector2 next_usedP = next;
            // 우회전해서 나갈수 있는지.
            switch (direction) {
                case Direction.RIGHT:
                    next_usedP.y += 1;
                    break;
                case Direction.TOP:
                    next_usedP.x -= 1;
                    break;
                case Direction.LEFT:
                    next_usedP.y -= 1;
                    break;
                case Direction.BOTTOM:
                    next_usedP.x += 1;
                    break;
            }
            return IsInMap(next_usedP) && !IsUsed(next_usedP);
        }

        /// <summary>
        /// Looks one step past next along the current heading; returns true only when that cell is
        /// outside the map.
        /// </summary>
        private bool NeedTurn() {
            Vector2 nextP = next;
            // 회전이 필요한지.
            switch (direction) {
                case Direction.RIGHT:
                    nextP.x += 1;
                    break;
                case Direction.TOP:
                    nextP.y += 1;
                    break;
                case Direction.LEFT:
                    nextP.x -= 1;
                    break;
                case Direction.BOTTOM:
                    nextP.y -= 1;
                    break;
            }
            return !IsInMap(nextP);
        }

        private void Turn() {
            direction = (Direction)(((int)direction + 1) % 4);
        }

        private void NextPos() {
            switch (direction) {
                case Direction.RIGHT:
                    next.x += 1;
                    break;
                case Direction.TOP:
                    next.y += 1;
                    break;
                case Direction.LEFT:
                    next.x -= 1;
                    break;
                case Direction.BOTTOM:
                    next.y -= 1;
                    break;
            }
        }

        private bool IsInMap(Vector2 pos) {
            return pos.x >= 0 && pos.x < width && pos.y >= 0 && pos.y < height;
        }

        /// <summary>
        /// Cells are stored as float vectors, so positions are rounded before indexing; callers
        /// test IsInMap first, because an outside position would index past the array.
        /// </summary>
        private bool IsUsed(Vector2 pos) {
            return mapFlag[Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y)] == USED;
        }
    }

    /// <summary>
    /// Player placement data set by InitData; this floor's placements, floor_image and wall_image
    /// are read from it through GetPlacementByFloor(floor).
    /// </summary>
    public GameData.PlayerPlacement PlacementData {
        get { return _placementData; }
    }

    /// <summary>
    /// Creates the collections before any setup call can use them. The StoreCamera object must
    /// exist in the scene, because GameObject.Find returns null otherwise and GetComponent then
    /// throws.
    /// </summary>
    private void Awake() {
        placementDict = new Dictionary<int, PlacementScript>();
        objectDict = new Dictionary<int, GameObject>();
        openGridList = new Dictionary<string, OpenGrid>();
        wallList = new List<StoreWall>();
        cameraDrag = GameObject.Find("StoreCamera").GetComponent<CameraDrag>();
    }
    // Use this for initialization
    private void Start() {
    }

    /// <summary>
    /// Stores the data, initialises the edit manager and points the camera at the fixed floor
    /// centre. An orthographic camera uses the configured camera_init_distance; otherwise the
    /// distance is 15. The floor argument goes only to editStoreManager.Init, and the floor field
    /// is left unchanged.
    /// </summary>
    public void InitData(GameData.PlayerPlacement _data, int floor)
    {
        _placementData = _data;
        editStoreManager.Init(floor);
        if (cameraDrag.orthographic) {
            cameraDrag.CameraFocus(GetFloorCenter(), 1.5f, ConfigManager.GetData("camera_init_distance").AsFloat);
        }
        else {
            cameraDrag.CameraFocus(GetFloorCenter(), 1.5f, 15f);
        }
    }

    /// <summary>
    /// Returns a fixed point; it is not derived from width or height.
    /// </summary>
    Vector3 GetFloorCenter() {
        return new Vector3(7.5f, 0f, 7.5f);
    }

    /// <summary>
    /// Sends a decorate update holding this floor and the new floor_image. When the request
    /// completes, the tiles are retextured from PlacementData, then callback runs if one was given.
    /// </summary>
    public void ChangeFloorImage(int floor_image, UnityAction callback)
    {
        JSONObject data = new JSONObject();
        data["floor"]["floor"] = floor;
        data["floor"]["floor_image"] = floor_image;
        PlacementRequest request = new PlacementRequest()
        {
            type = PlacementRequest.RequestType.UPDATE_DECORATE,
            data = data
        };
        DNetworkManager.Instance.PushRequest(request).StartSend();
        request.SetCompleteAction(delegate () {
            UpdateFloorImage();
            if (callback != null)
                callback();
        });
    }

    /// <summary>
    /// Follows the same flow as ChangeFloorImage, with wall_image under a "wall" key and
    /// UpdateWallImage run on completion.
    /// </summary>
    public void ChangeWallImage(int wall_image, UnityAction callback) {
        JSONObject data = new JSONObject();
        data["wall"]["floor"] = floor;
        data["wall"]["wall_image"] = wall_image;
        PlacementRequest request = new PlacementRequest() {
            type = PlacementRequest.RequestType.UPDATE_DECORATE,
            data = data
        };
        DNetworkManager.Instance.PushRequest(request).StartSend();
        request.SetCompleteAction(delegate () {
            UpdateWallImage();
            if (callback != null)
                callback();
        });
    }

    /// <summary>
    /// Creates (width / gridWidth) by (height / gridWidth) tiles using integer division, so
    /// leftover map width makes no partial tile. For example, width 20 and gridWidth 4 give 5
    /// columns, and tile "2_0" is centred at x = (2 + 0.5) * 4 = 10. Each tile starts unopened and
    /// out of edit mode.
    /// </summary>
    private void FloorSetup(List<string> openList) {
        // Clearing only drops references to tiles from an earlier call; the old tile objects are
        // not destroyed here.
        openGridList.Clear();    // 리스트 초기화
        for (int i = 0; i < width / gridWidth; i++) {
            for (int j = 0; j < height / gridWidth; j++) {
                string key = i + "_" + j;
                GameObject floorGrid = GameObject.Instantiate(AssetManager.Instance.GetPrefab("Grid", "prefab"));
                OpenGrid script = floorGrid.GetComponent<OpenGrid>();
                script.InitOpenGrid(key, floor, storeManager, editStoreManager, this, cameraDrag);
                script.Unopen();
                script.SetEdit(false);
                script.SetupMaterial();
                // A y of 0.001 lifts each tile just above the floor plane; the scale grows with
                // gridWidth.
                floorGrid.transform.position = new Vector3((i + 0.5f) * gridWidth, 0.001f, (j + 0.5f) * gridWidth);
                floorGrid.transform.localScale = new Vector3(0.1f * gridWidth, 1f, 0.1f * gridWidth);
                floorGrid.transform.SetParent(floorRoot.transform);
                openGridList.Add(key, script);
            }
        }

        // Order matters: tiles must be in openGridList before they can be opened, textured or
        // given expand signs.
        UpdateFloor(openList);
        UpdateFloorImage();
        InitFloorOpenMark();
    }
    /// <summary>
    /// Shows a wall texture without sending a request. The loop returns after its first element, so
    /// only the first wall in wallList gets the picture, and an empty list changes nothing.
    /// </summary>
    public void PreviewWallImage(int wallImage) {
        FileData.DecorateData data = DataManager.Instance.GetWallDecorateDataById(wallImage);
        foreach (StoreWall currentWall in wallList) {
            currentWall.UpdateTexture(data.picture);
            return;
        }
    }

    /// <summary>
    /// Uses the same tiling as UpdateFloorImage, but with the given image id instead of the saved
    /// one, and nothing is sent.
    /// </summary>
    public void PreviewFloorImage(int floorImage) {
        FileData.DecorateData data = DataManager.Instance.GetFloorDecorateDataById(floorImage);
        Sprite sprite = AssetManager.Instance.GetImage(data.picture);
        Vector2 gridSize = new Vector2(width / (float)gridWidth, height / (float)gridWidth);
        float w_size = data.width / gridSize.x;
        float h_size = data.height / gridSize.y;
        float mapSizeX = gridSize.x * w_size;
        float mapSizeY = gridSize.y * h_size;

        foreach (OpenGrid grid in openGridList.Values) {
            int xIndex = grid.gridX;
            int yIndex = grid.gridY;
            grid.SetupSprite(sprite, new Vector2((mapSizeX - xIndex * w_size) % 1, (mapSizeY - yIndex * h_size) % 1), new Vector2(w_size, h_size));
            grid.SetGridState();
        }
    }

    /// <summary>
    /// Takes the camera's Y angle and updates walls, building parts and expand signs, in that
    /// order. UpdateOpenMarkPosition needs every tile's expandSign, so InitFloorOpenMark must have
    /// run first.
    /// </summary>
    public void UpdateDegree(float angleY) {
        foreach (StoreWall currentWall in wallList) {
            currentWall.Rotate(angleY);
        }

        UpdateBuildingVisible(angleY);

        UpdateOpenMarkPosition();
    }

    /// <summary>
    /// The top-right and top-left building parts hide when CheckVisible returns true for angles 0
    /// and 270; the top part shows only while both are active. The speech bubble is turned to the
    /// same Y angle.
    /// </summary>
    public void UpdateBuildingVisible(float angleY) {
        buildingTopRight.SetActive(!DStore.Utils.CheckVisible(angleY , 0));
        buildingTopLeft.SetActive(!DStore.Utils.CheckVisible(angleY, 270));
        buildingTop.SetActive( buildingTopRight.activeInHierarchy && buildingTopLeft.activeInHierarchy );

        if( bubbleTransform != null ) {
            Vector3 eulerAngle = bubbleTransform.eulerAngles;            
            eulerAngle.y = angleY;            
            bubbleTransform.eulerAngles = eulerAngle;
        }
    }

    /// <summary>
    /// Tiles one floor picture across the whole map. gridSize is the tile count per axis, w_size is
    /// data.width split over those tiles, and mapSizeX works back to data.width. Each tile's offset
    /// makes neighbours continue the pattern: with data.width 2 over 5 tiles, w_size is 0.4, so
    /// tile x = 1 gets offset (2 - 0.4) % 1 = 0.6 and tile x = 0 gets 0.
    /// </summary>
    public void UpdateFloorImage() {
        int floor_image = PlacementData.GetPlacementByFloor(floor).floor_image;
        FileData.DecorateData data = DataManager.Instance.GetFloorDecorateDataById(floor_image);
        Sprite sprite = AssetManager.Instance.GetImage(data.picture);
        Vector2 gridSize = new Vector2(width / (float)gridWidth, height / (float)gridWidth);
        float w_size = data.width / gridSize.x;
        float h_size = data.height / gridSize.y;
        float mapSizeX = gridSize.x * w_size;
        float mapSizeY = gridSize.y * h_size;

        foreach (OpenGrid grid in openGridList.Values)
        {
            int xIndex = grid.gridX;
            int yIndex = grid.gridY;
            grid.SetupSprite(sprite, new Vector2((mapSizeX - xIndex * w_size) % 1, (mapSizeY - yIndex * h_size) % 1), new Vector2(w_size, h_size));
            grid.SetGridState();
        }
    }
    /// <summary>
    /// Reads the saved wall_image; as in PreviewWallImage, only the first entry of wallList gets
    /// the picture.
    /// </summary>
    public void UpdateWallImage() {
        int wall_image = PlacementData.GetPlacementByFloor(floor).wall_image;
        FileData.DecorateData data = DataManager.Instance.GetWallDecorateDataById(wall_image);
        foreach(StoreWall currentWall in wallList) {
            currentWall.UpdateTexture(data.picture);
            break;
        }
    }
    /// <summary>
    /// Opens each listed tile and records the largest gridX and gridY among them; an empty list
    /// leaves both at 0. Every key must exist in openGridList, because the dictionary indexer
    /// throws KeyNotFoundException otherwise.
    /// </summary>
    public void UpdateFloor(List<string> openList)
    {
        maxGridX = 0;
        maxGridY = 0;
        for (int i = 0; i < openList.Count; i++)
        {
            var grid = openGridList[openList[i]];
            if (grid)
            {
                grid.Open();
            }

            if (grid.gridX > maxGridX)
                maxGridX = grid.gridX;
            if (grid.gridY > maxGridY)
                maxGridY = grid.gridY;
        }
    }

    /// <summary>
    /// Gives each tile one expand sign, created under openGridSign at the tile's position only when
    /// the tile has none, so repeated calls reuse the signs. Every sign is hidden here.
    /// </summary>
    public void InitFloorOpenMark() {
        foreach (KeyValuePair<string, OpenGrid> kvp in openGridList) {
            OpenGrid grid = kvp.Value;
            if (grid.expandSign == null) {
                GameObject expandSign = GameObject.Instantiate(AssetManager.Instance.GetPrefab("ExpandSign", string.Empty), openGridSign);
                grid.expandSign = expandSign;
                Vector3 pos = new Vector3(grid.transform.position.x, grid.transform.position.y, grid.transform.position.z);
                expandSign.transform.position = pos;
            }

            grid.expandSign.SetActive(false);
        }
    }

    /// <summary>
    /// Copies each tile's current position to its sign; it expects InitFloorOpenMark to have set
    /// every expandSign.
    /// </summary>
    public void UpdateOpenMarkPosition() {
        foreach (KeyValuePair<string, OpenGrid> kvp in openGridList) {
            OpenGrid grid = kvp.Value;
            Vector3 pos = new Vector3(grid.transform.position.x, grid.transform.position.y, grid.transform.position.z);
            grid.expandSign.transform.position = pos;
        }
    }

    /// <summary>
    /// Keeps the first object registered for an id; later objects with the same id are not stored.
    /// </summary>
    private void InitObjectDict(GameObject obj, GameData.Placement data)
    {
        if (!objectDict.ContainsKey(data.placement_id))
            objectDict.Add(data.placement_id, obj);
    }
    
    /// <summary>
    /// Sets the id, rotate time and data on the object's PlacementScript and registers it if the id
    /// is new. Returns null when the object has no PlacementScript, which Unity's bool test on the
    /// component detects.
    /// </summary>
    private PlacementScript InitPlacementDict(GameObject obj, GameData.Placement data)
    {
        PlacementScript placement = obj.GetComponent<PlacementScript>();
        if (placement)
        {
            placement.placement_id = data.placement_id;
            placement.RotateTime = editStoreManager.RotateTime;
            if (!placementDict.ContainsKey(data.placement_id))
                placementDict.Add(data.placement_id, placement);
            placement.SetData(data);
        }
        return placement;
    }


    /// <summary>
    /// Rebuilds all walls. Objects tagged "wall" are destroyed (Unity completes Destroy after the
    /// current frame's update), wallList is emptied, and the wall, wallCross and wallNav entries of
    /// dataList are created under floorRoot. Other type codes are skipped, and wall textures are
    /// reapplied at the end.
    /// </summary>
    public void UpdateWallObject(Dictionary<int, GameData.Placement> dataList) {
        GameObject[] obj = GameObject.FindGameObjectsWithTag("wall");
        for (int i = 0; i < obj.Length; i++) {
            Destroy(obj[i]);
        }
        wallList.Clear();
        foreach (KeyValuePair<int, GameData.Placement> kvp in dataList) {
            GameData.Placement data = kvp.Value;
            switch (data.shelfTypeData.shelf_type_code) {
                case "wall":
                case "wallCross":
                    string prefabName = (data.shelfTypeData.shelf_type_code == "wall") ? "StoreWall" : "StoreWallCross";
                    GameObject wall = GameObject.Instantiate(AssetManager.Instance.GetPrefab(prefabName, string.Empty));
                    StoreWall wallScript = wall.GetComponent<StoreWall>();
                    wallScript.rotation = data.rotation;
                    wallScript.Rotate(cameraDrag.AngleY);
                    wall.transform.position = new Vector3(data.position_x, 0f, data.position_y);
                    wall.transform.eulerAngles = new Vector3(0f, data.rotation, 0f);
                    wall.transform.SetParent(floorRoot.transform);
                    InitPlacementDict(wall, data);
                    wallList.Add(wallScript);
                    break;
                case "wallNav":
                    GameObject go = Instantiate( AssetManager.Instance.GetPrefab("WallNav", string.Empty) );
                    // A rotation that is a multiple of 180 treats the nav piece as horizontal and
                    // shifts it along z by offset; otherwise it shifts along x. For example,
                    // rotation 90 and offset 0.5 at (3, 6) give (3.5, 0.05, 6). Its length along
                    // local z is wallSize * gridWidth.
                    bool horizontalWall = data.rotation % 180 == 0;
                    float size = data.wallSize * (horizontalWall ? gridWidth : gridWidth);
                    Vector3 pos = new Vector3(data.position_x, 0.05f , data.position_y);
                    if( horizontalWall ) {
                        pos.z += data.offset;
                    }else {
                        pos.x += data.offset;
                    }

                    go.transform.position = pos;
                    go.transform.eulerAngles = new Vector3(0f, data.rotation, 0f);
                    go.transform.localScale = new Vector3(0.1f, 0.1f, size);
                    go.transform.SetParent(floorRoot.transform);
                    InitPlacementDict(go, data);
                    break;
            }
        }
        UpdateWallImage();
    }

    /// <summary>
    /// Creates or refreshes the scene object for one placement. A known PlacementScript id only
    /// gets new data and is returned; an id found in objectDict returns null without change. New
    /// shelves and checkouts get a trigger BoxCollider, a Rigidbody without gravity and a carving
    /// NavMeshObstacle sized shelf_width by shelf_height. Exits go into objectDict, while entry,
    /// wall and wallNav create nothing here and return null.
    /// </summary>
    public PlacementScript SetupObject(GameData.Placement data, bool buildShelf = false) {
        if (placementDict.ContainsKey(data.placement_id))
        {
            PlacementScript script = placementDict[data.placement_id];
            script.SetData(data);
            return script;
        }
        else if (objectDict.ContainsKey(data.placement_id))
        {
            return null;
        }

        string key = string.Empty;
        switch (data.shelfTypeData.shelf_type_code)
        {
            case "shelf":
                int lv = data.shelf_level == 0 ? 1 : data.shelf_level;
                FileData.ShelfFileData file = DataManager.Instance.GetShelfDataById(data.shelf_id);
                data.shelfData = file;
                // The shelf root starts as an empty object; its model comes from file.prefab
                // through InitModel.
                GameObject obj = new GameObject();
                BoxCollider collider = obj.AddComponent<BoxCollider>();
                collider.isTrigger = true;
                collider.size = new Vector3(file.shelf_width, 1, file.shelf_height);
                Rigidbody rigidbody = obj.AddComponent<Rigidbody>();
                rigidbody.useGravity = false;
                UnityEngine.AI.NavMeshObstacle navObstacle = obj.AddComponent<UnityEngine.AI.NavMeshObstacle>();
                navObstacle.size = new Vector3(file.shelf_width, 1, file.shelf_height);
                // Must be added before InitPlacementDict, which finds the component with
                // GetComponent; without it, script would be null and InitModel would throw.
                obj.AddComponent<PlacementScript>();
                navObstacle.carving = true;
                PlacementScript script = InitPlacementDict(obj, data);
                obj.name = data.placement_id.ToString();
                script.InitModel(file.prefab);
                // shelf 부수기능
                ShelfAI shelfAI = obj.AddComponent<ShelfAI>();
                shelfAI.fullStock = fullStockShelfRoot;
                shelfAI.replenishingStock = shelfReplenishing;
                shelfAI.outOfStock = outOfStockShelfRoot;
                // ShelfAI receives the full, replenishing and out-of-stock roots plus the
                // buildShelf flag.
                shelfAI.InitShelfStatus(file.prefab, buildShelf);
                return script;
            case "checkout":
                // The counter uses a fixed prefab, tag and layer instead of the shelf file's
                // prefab; its shelf data still come from shelf_id.
                GameObject counterObj = GameObject.Instantiate(AssetManager.Instance.GetPrefab("Shelves_register_M02", string.Empty));
                counterObj.name = "checkoutCounter";
                FileData.ShelfFileData counterData = DataManager.Instance.GetShelfDataById(data.shelf_id);
                data.shelfData = counterData;
                counterObj.tag = "checkout";
                counterObj.layer = 16;
                counterObj.transform.SetParent(othersRoot.transform);
                BoxCollider counterCollider = counterObj.AddComponent<BoxCollider>();
                counterCollider.isTrigger = true;
                counterCollider.size = new Vector3(counterData.shelf_width, 1, counterData.shelf_height);
                Rigidbody counterRigidbody = counterObj.AddComponent<Rigidbody>();
                counterRigidbody.useGravity = false;
                UnityEngine.AI.NavMeshObstacle counterNavObstacle = counterObj.AddComponent<UnityEngine.AI.NavMeshObstacle>();
                counterNavObstacle.size = counterCollider.size;
                counterObj.AddComponent<PlacementScript>();
                counterNavObstacle.carving = true;
                MeshRenderer[] renderers = counterObj.GetComponentsInChildren<MeshRenderer>();
                PlacementScript scriptCounter = InitPlacementDict(counterObj, data);
                return scriptCounter;
            case "entry":
                break;
            case "exit":
                key = "Exit";
                // The 0.5 offset puts the exit at the centre of its cell, matching how
                // UpdatePlacement positions it.
                GameObject exitObj = Instantiate(AssetManager.Instance.GetPrefab(key, string.Empty), new Vector3(data.position_x + 0.5f, 0f, data.position_y + 0.5f), Quaternion.identity);
                exitObj.transform.SetParent(othersRoot.transform);
                InitObjectDict(exitObj, data);
                break;
            // Walls and nav pieces are built by UpdateWallObject, so nothing is created here.
            case "wall":
            case "wallNav":
                break;
        }
        return null;
    }

    /// <summary>
    /// Destroys placements whose ids no longer appear in this floor's data. Ids are collected first
    /// and destroyed in a second loop, so placementDict.Keys is not being enumerated if
    /// DestroyPlacement changes the dictionary.
    /// </summary>
    public void RemoveExtraShelf() {
        Dictionary<int, PlacementScript>.KeyCollection keys = placementDict.Keys;
        GameData.FloorData placementData = PlacementData.GetPlacementByFloor(floor);
        List<int> removeList = new List<int>();
        foreach(int key in keys) {
            if( placementData.GetPlacementById( key ) == null) {
                removeList.Add(key);
            }
        }
        foreach(int key in removeList) {
            editStoreManager.DestroyPlacement(key);
        }
    }

    public void SetupScene() {
        // 실제 배치된 오브젝트들이 건강맵에서 지워졌을 수도 있으니 건강맵에 없는 오브젝트는 삭제.
        RemoveExtraShelf();
        // Each listed placement is created, or refreshed through SetData if its id is already
        // known; the edit manager's grid status is rebuilt only once the objects exist.
        List<GameData.Placement> list = PlacementData.GetPlacementByFloor(floor).placement;
        foreach (GameData.Placement data in list)
        {
            SetupObject(data);
        }

        editStoreManager.InitGridStatus(floor);
        editStoreManager.PrintMap();
    }

    /// <summary>
    /// Runs full setup for one floor. floor and the sizes must be set before FloorSetup, which
    /// divides by gridWidth and passes floor to each tile; a gridWidth of 0 from config would throw
    /// DivideByZeroException. Objects from dataList are created first, then SetupScene() drops any
    /// not in PlacementData and adds the rest.
    /// </summary>
    public void SetupScene(int _floor, Dictionary<int, GameData.Placement> dataList, List<string> openList)
    {
        floor = _floor;
        gridWidth = ConfigManager.GetData("store_grid_width").AsInt;
        width = ConfigManager.GetData("store_width_max").AsInt;
        height = ConfigManager.GetData("store_height_max").AsInt;
        FloorSetup(openList);
        foreach (KeyValuePair<int, GameData.Placement> kvp in dataList)
        {
            SetupObject(kvp.Value);
        }
        SetupScene();
    }

    /// <summary>
    /// Counts placements whose shelf_type is below 979000 and returns false as soon as there are
    /// two; true means zero or one such placement exists.
    /// </summary>
    public bool CheckLastShelf()
    {
        int counter = 0;
        foreach (KeyValuePair<int, PlacementScript> kvp in placementDict)
        {
            if (kvp.Value.Data.shelfTypeData.shelf_type < 979000)
                counter++;
            if (counter > 1)
                return false;
        }
        return true;
    }
    
    
    // 해당 그리드가 확장 가능한지 생각.
    public bool checkCanOpen(int gridX, int gridY)
    {
        // 맵 가장자리
        if (gridX < 0 || gridX >= width || gridY < 0 || gridY >= height)
            return false;

        // Returns true when any of the four side neighbours is an opened tile; for (2, 3), the
        // keys checked are "1_3", "3_3", "2_4" and "2_2". Keys that do not exist, such as "-1_0",
        // count as closed.
        if (
            checkIndexAndTrue((gridX - 1) + "_" + gridY) ||
            checkIndexAndTrue((gridX + 1) + "_" + gridY) ||
            checkIndexAndTrue(gridX + "_" + (gridY + 1)) ||
            checkIndexAndTrue(gridX + "_" + (gridY - 1))
            )
            return true;
        

        return false;
    }

    private bool checkIndexAndTrue(string index)
    {
        // True only for a tile key that exists and is opened.
        if (openGridList.ContainsKey(index) && openGridList[index].opened)
            return true;

        return false;
    }

    /// <summary>
    /// 건강도 에디트 화면에서 현재 화면 중심 그리드를 계산.
    /// </summary>
    /// <returns></returns>
    public Vector3 GetScreenCenterGrid() {
        // Stays Vector3.zero when the ray misses the floor plane, for example when it runs
        // parallel to the floor or points away from it.
        Vector3 ret = Vector3.zero;
        // Store카메라로 전환 후 바닥에 Ray를 쏜후 얻은 그리드 위치기준으로 filp.
        DSceneManager.Instance.SetStoreCamera(true);

        Ray ray = Camera.main.ScreenPointToRay(new Vector2(Screen.width / 2f, Screen.height / 2f));
        
        // 0, 0, 0 기준 바닥에 평면이 있는것으로 판단.
        Plane plane = new Plane(Vector3.up, new Vector3(0, 0, 0));        
        float rayD;
        if (plane.Raycast(ray, out rayD)) {
            ret = ray.GetPoint(rayD);            
        }
        return ret;
    }

    /// <summary>
    /// 건강도 에디트 화면에서 그리드의 위치로 스크린상의 위치를 계산.
    /// </summary>
    /// <param name="grid"></param>
    /// <returns></returns>
    public Vector3 GetScreenPosition(Vector3 grid, float distance = 0f) {
        // Works backwards from a floor point: the centre-screen ray is reversed and started at
        // grid, so it heads back toward the camera side. When distance is near zero, it becomes
        // the hit distance on a plane through the camera position; otherwise the given distance is
        // used along the reversed ray.
        Vector3 ret = Vector3.zero;        
        Ray ray = Camera.main.ScreenPointToRay(new Vector2(Screen.width / 2f, Screen.height / 2f));        

        Plane plane = new Plane(Vector3.down, Camera.main.transform.position);
        ray.direction *= -1f;
        ray.origin = grid;
        if( Mathf.Abs( distance ) < 0.005 ) {
            plane.Raycast(ray, out distance);
        }
        ret = ray.GetPoint(distance);
        return ret;
    }

    /// <summary>
    /// Spirals out from the tile under the screen centre and, at each cell, tries rotations 0, 90,
    /// 180 and 270 until CheckCollision reports no overlap. The placement argument is changed in
    /// place: on true it holds the free position and rotation, and on false the last values tried.
    /// The walk stops after width * height cells.
    /// </summary>
    public bool GetEmptyGrid(GameData.Placement placement) {

        // 조건 : 이동된 위치에 빈건강도가 존재해야 함.        
        // 1. 바닥의 중앙 그리드 찾기.
        // 2. 바닥의 중앙 그리드에서부터 Spiral을 그리면서 진행.
        // 3. 진행하면서 겹치지 않는 그리드 리턴.

        // 1.<바닥의 중앙 찾기>
        Vector3 start = DStore.Utils.GetGridPosition(GetScreenCenterGrid());
        Vector2 emptyCheckPos = new Vector2(-1, -1);

        Trace pathTrace = new Trace(width, height, new Vector2(start.x, start.z));
        bool found = false;
        int count = 0;

        do {
            count++;
            // Next yields the cells nearest the start first, so the chosen spot stays close to the
            // middle of the screen.
            emptyCheckPos = pathTrace.Next();
            // 4. 선반 배치를 바닥에 체크 했을때 겹치치 않는지.
            for (int rot = 0; rot < 360 && found == false; rot += 90) {
                placement.position_x = emptyCheckPos.x;
                placement.position_y = emptyCheckPos.y;
                placement.rotation = rot;
                found = !editStoreManager.CheckCollision(placement);
            }
        } while ( !found && pathTrace.HasNext() && count < width * height );

        Debug.Log("start : " + start + " c : " + count + " pos : " + emptyCheckPos / editStoreManager.UnitWidth + ", " + emptyCheckPos);

        return found;            

    }

    /// <summary>
    /// Moves the objects in objectDict to the centres of their saved cells; placements with a
    /// PlacementScript are not moved here, and nothing happens when this floor has no data.
    /// </summary>
    public void UpdatePlacement() {
        GameData.FloorData data = PlacementData.GetPlacementByFloor(floor);
        if (data == null)
            return;
        for (int i = 0; i < data.placement.Count; i++) {
            GameData.Placement placement = data.placement[i];            
            if (objectDict.ContainsKey(placement.placement_id)) {
                GameObject obj = objectDict[placement.placement_id];
                
                obj.transform.position = new Vector3(placement.position_x + 0.5f, 0, placement.position_y + 0.5f);
                Debug.Log("Update : " + placement.placement_id);
            }
        }

    }    

}
