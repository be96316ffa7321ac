using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The store scene: the layout, the running store, edit mode, decoration, shelves, touches, the camera and the HUD panels.
public class StoreTests : GameTest
{
    /// <summary>
    /// Each test starts in the guest's store.
    /// </summary>
    public StoreTests() { EnterStoreAsGuest(); }

    public override void Dispose()
    {
        // Copied before base.Dispose, and asserted after it, so a failing assertion does not skip
        // teardown.
        var errors = PlayerLoop.Exceptions.ToList();
        base.Dispose();
        Assert.Empty(errors);
    }

    GameServer.Player Me { get { return Server.Players.Single(); } }

    static T[] All<T>() where T : Component { return Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy).ToArray(); }

    static Vector2 OnScreen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    // The start's names for a screen point and for one of the active objects of a type
    static string At(Vector2 p) { return p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture); }
    /// <summary>
    /// Counts among active objects only, as All does; −1 if c is not active.
    /// </summary>
    static string Of<T>(T c) where T : Component { return typeof(T).Name + "[" + System.Array.IndexOf(All<T>(), c) + "]"; }

    // The top of the object's collider is on the screen, and nothing stands between it and the camera
    static bool InSight(Component c)
    {
        RaycastHit hit;
        var box = c.GetComponent<Collider>().bounds;
        var at = OnScreen(new Vector3(box.center.x, box.max.y, box.center.z));
        // The hit must be the object itself: anything in front of it makes the test fail.
        return new Rect(0, 0, Screen.width, Screen.height).Contains(at) && Physics.Raycast(Camera.main.ScreenPointToRay(at), out hit) && hit.collider.gameObject == c.gameObject;
    }

    // Drags a shelf in edit mode by its model's name (touched over its position) so that its centre comes over the floor point
    void Drag(PlacementScript shelf, Vector3 centre)
    {
        Vector2 from = OnScreen(shelf.transform.position);
        Vector3 floor = Find<EditStoreManager>().TransPosToFloor(from), at = shelf.transform.position;
        // The drag keeps the offset between the touched floor point and the shelf's ground
        // position, so the centre lands on the target.
        Assert.DoesNotContain("error", Run("drag " + shelf.Data.shelfData.prefab + " " + At(OnScreen(floor + centre - new Vector3(at.x, 0, at.z)))));
    }

    /// <summary>
    /// Matches by the route's end, whatever prefix the URL has.
    /// </summary>
    int Sent(string route) { return Server.Requests.Count(r => r.EndsWith(route)); }

    [Fact]
    public void EnteringTheStoreLaysOutTheFloorAndShowsTheHud()
    {
        var layout = Find<StoreLayoutManager>();
        var shelves = layout.placementDict.Values.Where(s => s.Data.shelfTypeData.shelf_type_code == "shelf").ToList();
        // Three shelves of the shelf type, each with its goods under its model.
        Assert.Equal(3, shelves.Count);
        Assert.All(shelves, s => Assert.NotNull(s.transform.Find(s.Data.shelfData.prefab + "/Goods")));
        // Sixteen open grids at the start.
        Assert.Equal(16, layout.openGridList.Values.Count(g => g.opened));
        Assert.NotNull(GameObject.FindGameObjectWithTag("checkout"));
        Assert.NotNull(GameObject.FindGameObjectWithTag("exit"));
        Assert.Equal(16, layout.wallList.Count);
        Assert.Equal(8, layout.wallList.Count(w => w.wallModel.activeSelf));   // the front walls hide from the camera

        string hud = Run("show StoreMainUI") + Run("show MainUIScript");
        Assert.Contains("mainRevenueLevelValue: 1", hud);
        Assert.Contains("mainRevenueValue: 45/h", hud);
        Assert.Contains("CoinText: 3000", hud);
        var ui = Find<StoreMainUI>();
        Assert.Equal(100, ui.experienceBar.maxValue);
        Assert.All(ui.shieldImages, i => Assert.Equal("ShieldOffIcon", i.sprite.name));
    }

    [Fact]
    public void TheStoreRunsAndItsRevenueSettles()
    {
        var ai = Find<AIManager>();
        Assert.Equal(3, ai.employeeManager.childCount);
        Assert.True(ai.garbageUnprocessed.childCount + ai.garbageProcessing.childCount > 0, ai.garbageUnprocessed.childCount + "/" + ai.garbageProcessing.childCount);
        bool paid = false, restocked = false;
        // Up to 120 simulated seconds, stopping once both were seen and the garbage is gone.
        for (int s = 0; s < 120 && !(paid && restocked && ai.garbageUnprocessed.childCount + ai.garbageProcessing.childCount == 0); s++)
        {
            PlayerLoop.Run(1);
            // Sticky flags: a coin bubble or a restock may pass between two checks.
            paid |= ai.worekrBubbles.Cast<Transform>().Any(t => t.name.StartsWith("GetCoin"));
            restocked |= All<WorkerAI>().Any(w => w.status == WorkerAI.AIStatus.replenishing);
        }
        Assert.True(paid && restocked);
        Assert.Equal(0, ai.garbageUnprocessed.childCount + ai.garbageProcessing.childCount);
        Assert.Contains(All<MainCustomerAI>(), c => c.enabled);

        // 45 an hour for 1200 s is 45 × 1200 / 3600 = 15, so about 3015.
        Run("pause 1200", "DNetworkManager.CalculateRevenue");
        Assert.InRange(Me.Coin, 3010, 3020);   // 45 an hour for 20 minutes and the time played
        Assert.Contains("CoinText: " + Me.Coin, Run("show MainUIScript"));
        // Seven minutes of play for passers-by to appear.
        PlayerLoop.Run(420);
        Assert.NotEmpty(All<OutDoorCustomerAI>());   // passers-by keep coming
    }

    [Fact]
    public void ALongPressEditsAShelfWhichIsSavedWhereItDoesNotClash()
    {
        var edit = Find<EditStoreManager>();
        var shelf = Find<StoreLayoutManager>().placementDict[1];
        Run("hold Shelf_Drink01 1.2");   // its model: aimed through the store camera
        Assert.True(edit.bGridMode);
        Assert.Same(shelf, edit.selectEditPlacement);
        // Workers are removed in edit mode.
        Assert.Equal(0, Find<AIManager>().employeeManager.childCount);

        Drag(shelf, new Vector3(5, 0, 4.5f));       // onto the snack shelf: red, not saved
        Assert.Equal(new Color(1, 0.2f, 0.2f, 0.5f), edit.shelfCollision.collisionObjectRender.material.color);
        Assert.Equal(0, Sent("updateShelves"));
        Drag(shelf, new Vector3(6, 0, 6.5f));       // snapped to the free back corner: green, saved
        Assert.Equal(new Color(0.2f, 1, 0.2f, 0.5f), edit.shelfCollision.collisionObjectRender.material.color);
        var placed = Me.Floors[0].Placements[1];
        // Stored as the footprint's corner: centre (6, 6.5) less half a 2 × 1 footprint gives (5,
        // 6).
        Assert.Equal((5.0, 6.0, 0), (placed.X, placed.Y, placed.Rotation));

        shelf.TurnRight();
        // Half a second runs between the turn and the tap.
        PlayerLoop.Run(0.5f);
        Run("touch " + At(OnScreen(shelf.transform.position)));  // a tap puts it down, turned
        Assert.Null(edit.selectEditPlacement);
        // Turned about its centre the footprint is 1 × 2: (6 − 0.5, 6.5 − 1) = (5.5, 5.5).
        Assert.Equal((5.5, 5.5, 90), (placed.X, placed.Y, placed.Rotation));

        Run("UIManager.ReturnPanel");
        Assert.False(edit.bGridMode);
        // Leaving edit mode brings the three workers back.
        Assert.Equal(3, Find<AIManager>().employeeManager.childCount);
    }

    [Fact]
    public void AGridOpensOnlyNextToAnOpenOneAndTheWallsMoveOut()
    {
        var layout = Find<StoreLayoutManager>();
        Run("StoreMainUI.EditPanelTrigger true");
        Run("touch " + At(OnScreen(layout.openGridList["6_6"].transform.position)));
        // 6_6 borders no open grid, so the tap opens nothing and sends nothing.
        Assert.False(layout.openGridList["6_6"].opened);
        Assert.Equal(0, Sent("openGrid"));

        Run("touch " + At(OnScreen(layout.openGridList["4_0"].transform.position)));
        Assert.True(layout.openGridList["4_0"].opened);
        Assert.Contains("4_0", Me.Floors[0].OpenGrid);
        // Opening cost 3000 − 2000 = 1000.
        Assert.Equal(2000, Me.Coin);
        // The grid adds two walls: 16 + 2 = 18.
        Assert.Equal(18, layout.wallList.Count);
        Assert.Contains(layout.wallList, w => w.transform.position == new Vector3(10, 0, 1) && w.rotation == 270);
    }

    [Fact]
    public void ABuiltShelfTakesTheFirstFreeSpotAndIsBoughtWhenPutDown()
    {
        Assert.Contains("shelfNameText: Drink fridge", Run("StoreMainUI.ShelfListButtonOnClick", "show ShelfPanelManager"));
        All<ShelfEvent>().Single(r => r.shelfData.shelf_id == 401001).BuildShelf();
        PlayerLoop.RunUntilSettled();
        var edit = Find<EditStoreManager>();
        var shelf = edit.selectEditPlacement;
        Assert.True(edit.bGridMode && edit.IsCreate());
        // The spot it takes clashes with nothing.
        Assert.False(edit.CheckCollision(shelf.Data));

        Run("UIManager.ReturnPanel");
        var placed = Me.Floors[0].Placements[23];
        Assert.Equal((shelf.Data.position_x, shelf.Data.position_y, 401001), ((float)placed.X, (float)placed.Y, placed.ShelfId));
        Assert.Equal((2960, 8), (Me.Coin, Me.Materials[101101]));   // 5 goods at 8 coins, and 2 of its goods
        Assert.Same(shelf, Find<StoreLayoutManager>().placementDict[23]);
    }

    [Fact]
    public void AStockpiledShelfIsPlacedNotBoughtAndAShelfAboveTheStoreLevelIsRefused()
    {
        // The stocked shelf is set up on both client and server, so the two agree before placing.
        var stock = new GameData.Placement { placement_id = 30, shelf_id = 402001, shelf_level = 2 };
        InitialManger.Instance.PlacementInit(stock);
        UserManager.Instance.PlacementData.stockpile.Add(stock);
        Me.Stockpile[30] = new GameServer.PlacedShelf { ShelfId = 402001, Level = 2, Place = false };
        Run("StoreMainUI.ShelfListButtonOnClick");
        All<ShelfEvent>().Single(r => r.shelfData.shelf_id == 405001).BuildShelf();
        // 405001 is above store level 1.
        Assert.Contains("Raise your store level first.", Run("show UIManager", "StoreMainUI.ShelfListButtonOnClick"));
        All<ShelfEvent>().Single(r => r.shelfData.shelf_id == 402001).BuildShelf();
        Run("UIManager.ReturnPanel");
        Assert.Empty(Me.Stockpile);
        // Placed from stock: it keeps level 2 and costs no coins.
        Assert.Equal((2, true, 3000L), (Me.Floors[0].Placements[30].Level, Me.Floors[0].Placements[30].Place, Me.Coin));
        Assert.Equal(0, Sent("newShelf"));
    }

    void StoreLevel(int level)
    {
        // Set on both sides, without a round trip.
        Me.RevenueLevel = level;
        UserManager.Instance.PlayerBasicData.revenue_level = level;
    }

    [Fact]
    public void TheShelfListFiltersByTypeAndUpgradesAShelf()
    {
        StoreLevel(2);
        Run("StoreMainUI.ShowShelfList");
        Assert.Equal(3, All<ShelfListItem>().Length);
        Find<ShelfListPanel>().typeToggleContent.GetChild(2).GetComponent<Toggle>().isOn = true;   // snacks
        // A frame lets the toggle's change refilter the list.
        PlayerLoop.Frame();
        Assert.Contains("shelfNameText: Snack shelf", Run("show ShelfListPanel"));
        Assert.Single(All<ShelfListItem>());
        Assert.Contains("upgradeText: Not enough materials", Run("show ShelfListPanel"));

        Find<ShelfListPanel>().typeToggleContent.GetChild(0).GetComponent<Toggle>().isOn = true;
        PlayerLoop.Frame();
        All<ShelfListItem>().Single(i => i.name == "ShelfListItem_Upgrade_403001").UpgradeShelf();
        PlayerLoop.RunUntilSettled();
        // The upgrade cost 3000 − 2888 = 112 coins.
        Assert.Equal((2, 2888L, 8), (Me.Floors[0].Placements[3].Level, Me.Coin, Me.Materials[103101]));
        Assert.Contains("shelfLevelText: Lv 2 > Lv 3", Run("show ShelfListPanel"));
    }

    [Fact]
    public void ATappedShelfUpgradesFromItsPanelOnlyUpToTheStoreLevel()
    {
        var shelf = Find<StoreLayoutManager>().placementDict[3];
        Run("touch " + Of(shelf));
        // Level 2 is above store level 1, so the first try is refused without a request.
        Assert.Contains("levelNextText: 2", Run("show ShelfUpgradePanel"));
        Assert.Contains("Raise your store level first.", Run("ShelfUpgradePanel.UpgradeShelf", "show UIManager"));
        Assert.Equal(0, Sent("upgradeShelf"));

        StoreLevel(2);
        Run("ShelfUpgradePanel.UpgradeShelf");
        Assert.Equal(2, Me.Floors[0].Placements[3].Level);
        Assert.Equal(2, shelf.Data.shelf_level);
        // The panel closes after an upgrade.
        Assert.Null(GameObject.Find("ShelfUpgradePanel"));
    }

    /// <summary>
    /// Unlike the street's Confirm, this invokes the last ConfirmButton anywhere in the scene.
    /// </summary>
    static void Confirm() { Object.FindObjectsOfType<Button>().Last(b => b.name == "ConfirmButton").onClick.Invoke(); PlayerLoop.RunUntilSettled(); }

    [Fact]
    public void FloorAndWallPicturesArePreviewedBoughtAndUsed()
    {
        var layout = Find<StoreLayoutManager>();
        System.Func<string> wall = () => layout.wallList[0].wallRenderer.sharedMaterial.mainTexture.name;
        System.Func<string> floor = () => layout.openGridList["0_0"].rend.material.mainTexture.name;
        Run("UIManager.ShowPanel DecoratePanel", "DecoratePanel.SwitchType 1");
        Assert.True(Find<EditStoreManager>().bOpenPanel);
        All<DecorateEvent>().Single(d => d.id == 920002).BuyDecorate();
        Confirm();
        // The wall cost 3000 − 1000 = 2000.
        Assert.Equal((1000L, 920002), (Me.Coin, Me.Floors[0].WallImage));
        Assert.Contains(920002, Me.OwnWall);
        Assert.Equal("Wall_Brick", wall());
        All<DecorateEvent>().Single(d => d.id == 920002).BuyDecorate();   // again, as a second device would
        Confirm();
        Assert.Contains("You own this already.", Run("show UIManager", "wait 3"));
        // Bought again, it costs nothing and is owned once.
        Assert.Equal((1000L, 1), (Me.Coin, Me.OwnWall.Count(w => w == 920002)));
        All<DecorateEvent>().Single(d => d.id == 920001).Decorate();
        PlayerLoop.RunUntilSettled();
        Assert.Equal((920001, "Wall_White"), (Me.Floors[0].WallImage, wall()));

        Run("DecoratePanel.SwitchType 0");
        All<DecorateEvent>().Single(d => d.id == 910002).PreviewDecorate();
        // A preview changes the floor before any purchase.
        Assert.Equal("Floor_Tile", floor());
        All<DecorateEvent>().Single(d => d.id == 910002).BuyDecorate();
        Confirm();
        // 1000 coins are not enough.
        Assert.Contains("Not enough coins.", Run("show UIManager"));
        Assert.DoesNotContain(910002, Me.OwnFloor);
        All<DecorateEvent>().Single(d => d.id == 910002).Decorate();
        Assert.Contains("Buy this first.", Run("wait 3", "show UIManager"));
        Assert.Equal(910001, Me.Floors[0].FloorImage);
        Run("UIManager.ReturnPanel");
        // Leaving reverts the preview to the owned floor.
        Assert.Equal("Floor_Wood", floor());
        Assert.False(Find<EditStoreManager>().bOpenPanel);
    }

    [Fact]
    public void ACustomerPokedTwiceFallsForABonusAndOneFlungLeaves()
    {
        // One bonus left today.
        Me.CustomerBonusLeft = 1;
        Me.CustomerUpdate = Server.Now;
        var customer = Shopper();
        Run("touch " + Of(customer));
        Assert.Equal(MainCustomerAI.AIStatus.touched, customer.status);
        Run("touch " + Of(customer));
        Assert.Equal(MainCustomerAI.AIStatus.fallDown, customer.status);
        // The fall gives 5 and uses up the day's bonus.
        Assert.Equal((5, 0), (Me.SocialCoin, Me.CustomerBonusLeft));
        Assert.Contains(Find<AIManager>().worekrBubbles.GetComponentsInChildren<Text>(), t => t.text == " +5");
        PlayerLoop.Run(3);
        Run("touch " + Of(customer), "touch " + Of(customer));
        Assert.Contains("No more customer bonuses today.", Run("show UIManager"));
        // Pokes after the day's bonus send no request.
        Assert.Equal(1, Sent("getCustomerBonus"));

        customer = Shopper();
        Vector2 at = OnScreen(customer.transform.position);   // held a second, then flung well past where it may have walked meanwhile
        Run("drag " + Of(customer) + " " + At(at + new Vector2(at.x < 540 ? 600 : -600, 0)) + " 0.3 1.2");
        PlayerLoop.Run(10);
        // Unity's == is true once the object is destroyed.
        Assert.True(customer == null);
    }

    // A customer in the store, waiting at a shelf in sight
    static MainCustomerAI Shopper()
    {
        // Up to 120 simulated seconds; null if none turns up.
        for (int i = 0; i < 120; i++, PlayerLoop.Run(1))
        {
            var customer = All<MainCustomerAI>().FirstOrDefault(c => c.enabled && c.status == MainCustomerAI.AIStatus.shoppingWait && InSight(c));
            if (customer != null) return customer;
        }
        return null;
    }

    [Fact]
    public void ASelectedWorkerIsSentAwayAndBackToTheCheckout()
    {
        var interact = Find<AIInteractManager>();
        var cashier = All<WorkerAI>().Single(w => w.IsCheckoutMember);
        while (cashier.isWorking) PlayerLoop.Frame();
        Run("touch " + Of(cashier));
        Assert.Same(cashier, interact.selectedWorker);
        Assert.True(interact.transform.Find("SelectedCircle(Clone)").gameObject.activeSelf);

        // an open grid in sight (not under garbage): it walks there
        Run("touch " + Of(Find<StoreLayoutManager>().openGridList.Values.First(g => g.opened && InSight(g))));
        Assert.False(cashier.IsCheckoutMember);
        Assert.True(interact.transform.Find("MovePointer(Clone)").gameObject.activeSelf);
        Run("touch checkoutCounter");
        PlayerLoop.Run(5);
        // Sent to the counter, it takes the checkout again and the selection clears.
        Assert.True(cashier.IsCheckoutMember);
        Assert.Equal(WorkerAI.AIStatus.checkOut, cashier.status);
        Assert.Null(interact.selectedWorker);
    }

    [Fact]
    public void TheCameraPansZoomsAndTurnsWithTheWallsAndShootsTheStore()
    {
        var cam = Find<CameraDrag>().transform;
        Vector3 start = cam.position;
        // 200 px to the left: the camera moves in its plane and keeps its height.
        Run("drag 540,960 340,960 0.33");
        Assert.True(cam.position.y == start.y && (cam.position - start).magnitude > 0.5f);

        start = cam.position;
        Run("pinch 540,960 2 0.33");
        Assert.True(cam.position.y < start.y - 1);   // nearer the floor

        var layout = Find<StoreLayoutManager>();
        var shown = layout.wallList.Where(w => w.wallModel.activeSelf).ToList();
        Run("StoreMainUI.Turn 1", "wait 1");
        // Turning once brings the camera to 315°, to one decimal place.
        Assert.Equal(315, cam.eulerAngles.y, 1);
        Assert.NotEqual(shown, layout.wallList.Where(w => w.wallModel.activeSelf).ToList());
        // Each wall's visibility follows the new angle.
        Assert.All(layout.wallList, w => Assert.Equal(!DStore.Utils.CheckVisible(315, w.rotation), w.wallModel.activeSelf));

        Run("CameraDrag.Screenshot");
        Assert.Equal(Screen.width, Find<SharePanel>().image.sprite.texture.width);
    }

    [Fact]
    public void TheDetailPanelShowsTheStoreAndAFinishedDailyQuestIsClaimedOnce()
    {
        string detail = Run("StoreMainUI.OpenDetailInformationPanel", "show StoreDetailInfoPanel");
        Assert.Contains("levelText: Store level 1", detail);
        Assert.Contains("revenueText: 45/h", detail);
        Assert.Contains("customerGetinRewardLimitText: Walk-in rewards 0/10", detail);

        string quests = Run("StoreDetailInfoPanel.ClosePanel", "StoreMainUI.ShowQuest", "show QuestPanel");
        // No request for today's quests: the login brought them.
        Assert.Equal(0, Sent("updateDaily"));   // the login brought today's
        Assert.Contains("NameText: Have 3 staff\nQuestList/QuestItem(Clone)/ProgressText: Done", quests);
        Assert.Contains("The reward conditions are not met yet.", Run("tap GetButton[0]", "show UIManager"));
        Run("wait 3", "tap GetButton[4]");
        // The quest's reward is 50.
        Assert.Equal(50, Me.SocialCoin);
        Assert.DoesNotContain("Have 3 staff", Run("show QuestPanel"));
        // Marked claimed on the server, and gone from the list.
        Assert.True((bool)Me.DailyQuests[4]["state"]);
    }

    [Fact]
    public void EachCustomerCommentsOnceADayOnWhatTheStoreOffersAndTheFansbookLeadsToIt()
    {
        Assert.Contains("messageCountText: 2", Run("show StoreMainUI"));
        var cola = Me.Fansbook.Single(f => (int)f["customer_id"] == 300101);
        // Stocked with the cola, the customer is fully satisfied.
        Assert.Equal((101101, 100, true), ((int)cola["comment_type"], (int)cola["satisfy"], (bool)cola["finish"]));
        lock (Server.SyncRoot) Me.Goods.Remove(101101);
        Run("pause 86400");
        cola = Me.Fansbook.Last(f => (int)f["customer_id"] == 300101);
        // With the cola gone, the next day's comment is neither met nor finished.
        Assert.Equal((0, false), ((int)cola["satisfy"], (bool)cola["finish"]));
        string book = Run("StoreMainUI.CustomerButtonOnClick", "show FansBookPanel");
        // Four entries, and opening the book clears the notices.
        Assert.Equal((4, 0), (UserManager.Instance.PlayerFansbook.Count(), InfoManager.Instance.GetFansbookNoticeCount()));
        Assert.Contains("FinishText: Just what I wanted!", book);   // yesterday's cola, met
        Assert.Contains("shelfNameText: Drink fridge", Run("tap GoButton[0]", "show ShelfDetail"));   // the newest: the cola it lacks
    }

    [Fact]
    public void NewGoodsRaiseTheRevenueAndTheStoreLevelUpToTheSocialStreet()
    {
        lock (Server.SyncRoot) { Me.Materials[104101] = 2; Me.Materials[102102] = 2; }
        Run("pause 3600", "StoreMainUI.ShelfListButtonOnClick", "tap ShelfItemPanel_404001", "UIManager.ReturnPanel", "wait 3");
        // Building the new shelf raises the store to level 2.
        Assert.Equal((2, 24.0), (Me.RevenueLevel, Me.Goods[104101]));
        Assert.Contains("mainRevenueValue: 69/h", Run("show StoreMainUI"));
        Run("StoreMainUI.ShowShelfList", "tap upgradeButton[ShelfListItem_Upgrade_402001]", "wait 3");
        // The upgrade raises it to level 3, the street's level, at 85 an hour.
        Assert.Equal((3, 85), (Me.RevenueLevel, Me.RevenuePerHour));
        Run("UIManager.ReturnPanel", "tap SocialButton", "wait 3");
        Assert.Equal(DSceneManager.SceneType.SOCIAL, DSceneManager.Instance.CurrentScene);
    }
}
