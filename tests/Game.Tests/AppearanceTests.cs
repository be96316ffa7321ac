/*
 * Drives the storefront decoration screens end to end through the running client and a local game
 * server: the shop, arrangement mode, saved slots, the decoration gacha, the customer collection
 * and a friend's storefront picture. The constructor logs in as a guest and opens the storefront,
 * so every test starts there. Tests act through named commands passed to Run, through direct
 * pointer calls and through the PlayerLoop. They then check both the client's objects and the
 * server's player record, which Me reads. Server-side records are changed only while
 * Server.SyncRoot is held, and a long pause then makes the client log in again and read them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AppearanceTests : GameTest
{
    public AppearanceTests()
    {
        EnterStoreAsGuest();
        Run("DSceneManager.LoadStoreAppearance");
    }

    /// <summary>
    /// The server's record for the player the client is logged in as; it is looked up again on each
    /// read, so it follows a new login.
    /// </summary>
    GameServer.Player Me { get { return Server.FindPlayer(UserManager.Instance.playerId); } }

    // A tap on a type tab (the tabs are not named apart).
    void Tap(Component button)
    {
        // A null event is enough because the handler does not read it; the loop then runs until
        // the click's work has finished.
        button.GetComponent<Button>().OnPointerClick(null);
        PlayerLoop.RunUntilSettled();
    }

    // What the player sees just after a tap: message pop-ups leave after three seconds.
    string Shows(System.Action tap)
    {
        tap();
        // Half a second keeps the check well inside the three seconds a message stays up, so the
        // text is still in the UIManager dump.
        PlayerLoop.Run(0.5f);
        return Run("show UIManager");
    }

    // The shop: a type tab, then an item of it, count, confirm.
    void Buy(int id, int count = 1)
    {
        var shop = Find<AppearanceShopUI>();
        // The tab is found by the type's position in the type table; the type is the id with its
        // last three digits cut off, e.g. 852001 / 1000 * 1000 = 852000. This assumes the tab
        // children are in table order.
        Tap(shop.appearanceTypeList.GetChild(DataManager.Instance.GetAppearanceTypeData().ToList().FindIndex(t => t.appearance_type == id / 1000 * 1000)));
        shop.appearanceList.GetComponentsInChildren<AppearanceEvent>().First(e => e.appearanceData.appearance_id == id).OnPointerClick(null);
        // The count starts at 1, so it is raised count - 1 times; with count 2 that is one press.
        for (int i = 1; i < count; i++) Run("AppearanceShopUI.PlusBuyCount");
        Run("AppearanceShopUI.ConfirmToBuy");
    }

    // A storefront saved on the server: a flipped sign at (1.5, 2).
    static void SaveSign(GameServer.Player p)
    {
        // The arrangement number is raised first, so the new owned item and the saved arrangement
        // share a fresh id. Callers hold Server.SyncRoot while calling this.
        p.OwnAppearance[++p.LastArrangementNumber] = 852001;
        p.ArrangeSaves.Add(Newtonsoft.Json.Linq.JObject.Parse("{'scale':0,'arrangements':[{'arrangement_id':" + p.LastArrangementNumber
            + ",'appearance_id':852001,'position_x':1.5,'position_y':2,'bFlip':true,'scale':1,'prior':5}]}"));
    }

    [Fact]
    public void StorefrontDrawsTheSavedArrangementHudMarksAndPanels()
    {
        // The sign is written straight into the server's data, so the client must log in again
        // before it can show it.
        lock (Server.SyncRoot) SaveSign(Me);
        Run("pause 3600", "wait 5", "DSceneManager.LoadStoreAppearance");   // a long pause logs in again
        var sign = Find<AppearanceArrange>().GetComponentsInChildren<ArrangementScript>().Single();
        Assert.Equal(new Vector2(1.5f, 2f), (Vector2)sign.transform.position);
        Assert.True(sign.render.flipX);
        // A saved scale of 1 is drawn at a local scale of 1.25, the same value one ScaleAppearance
        // gives in the arrange test.
        Assert.Equal(1.25f, sign.transform.localScale.x);

        Assert.Contains("arrangeText: Decorate", Run("show AppearanceUI"));
        var hud = Find<AppearanceUI>();
        Assert.True(hud.giftBoxBtn.activeSelf);
        Assert.False(hud.eventBtn.activeSelf);   // event_open_level 2, the store is at 1
        Assert.False(hud.AppearanceGachaNoticeImage.activeSelf);
        // The announcement mark shows only when the notice is flagged new, whichever way that flag
        // is set.
        Assert.Equal(InfoManager.Instance.announceNotice.bNew, hud.AnnouncementNoticeImage.activeSelf);

        Run("AppearanceUI.Screenshot");
        // The shared picture is taken at the width of the screenshot panel.
        Assert.Equal(hud.screenShotPanel.rect.width, Find<SharePanel>().image.sprite.texture.width);
        Assert.Contains("The war ranking opens at a higher store level.", Shows(hud.OpenWarRank));

        Run("AppearanceUI.AppearanceGacha");
        Assert.Contains("gachaTitle: Theme decoration gacha", Run("show AppearanceGachaPanel"));
        // Each panel is closed with ReturnPanel before the next HUD button, so only one panel is
        // open at a time.
        Run("UIManager.ReturnPanel", "AppearanceUI.SettingPanel");
        Assert.True(UIManager.Instance.CheckPanelExist("SettingPanel"));
        Run("UIManager.ReturnPanel", "AppearanceUI.ArrangeMode");
        Assert.NotNull(Find<ArrangeUI>());
        // Arrangement mode hides the storefront HUD.
        Assert.False(hud.gameObject.activeSelf);
    }

    // A finger on the placed item, dragged up and right, lifted (AppearanceArrange reads the mouse that the touch drives).
    void Drag(ArrangementScript item, Vector3 by)
    {
        // The target is the item's current screen point plus an offset in pixels, so the drag
        // starts on the item.
        var to = Find<AppearanceArrange>().mainCamera.WorldToScreenPoint(item.transform.position) + by;
        // The drag command picks its object by index in FindObjectsOfType order, so the item's
        // index is looked up in that same order.
        Run("drag ArrangementScript[" + System.Array.IndexOf(UnityEngine.Object.FindObjectsOfType<ArrangementScript>(), item) + "] " + (int)to.x + "," + (int)to.y);
    }

    [Fact]
    public void ArrangeAddsEditsMovesAndFinishes()
    {
        Buy(852001, 2);
        Buy(850002);
        Run("AppearanceUI.ArrangeMode");
        // Two bought signs, none placed: all 2 of 2 are free.
        Assert.Contains("AppearanceItem_852001/usedText: 2/2", Run("show ArrangeUI"));
        var arrange = Find<AppearanceArrange>();
        // Placing an item selects it and opens its operation panel; the stock text drops to 1 of
        // 2.
        Run("OwnAppearanceEvent.OnPointerClick -");
        var item = arrange.selectedObject;
        Assert.Contains("AppearanceItem_852001/usedText: 1/2", Run("show ArrangeUI"));
        Assert.True(arrange.operationPanel.activeSelf);

        // One flip, one step of scale and bring-to-top, which sets the sorting order to 1000.
        Run("ArrangeUI.FlipAppearance", "AppearanceArrange.ScaleAppearance", "AppearanceArrange.AppearanceGoTop");
        Assert.True(item.render.flipX);
        Assert.Equal(1.25f, item.transform.localScale.x);
        Assert.Equal(1000, item.render.sortingOrder);
        Drag(item, new Vector3(60, 90, 0));
        var moved = item.transform.position;
        // A drag of 60 right and 90 up from the origin ends with both world coordinates past 0.3.
        Assert.True(moved.x > 0.3f && moved.y > 0.3f);
        // Finish saves the arrangement to the server and returns to the storefront; Confirm comes
        // first so the item is no longer selected when it is saved.
        Run("AppearanceArrange.ConfirmAppearance", "AppearanceArrange.ChangeBackground 850002", "ArrangeUI.Finish");

        Assert.Equal(850002, Me.Background);
        var saved = Me.ArrangeSaves[0]["arrangements"].Single();
        // The saved record keeps the flip, a scale step of 1 and the top order 1000, not the 1.25
        // local scale.
        Assert.Equal(new object[] { 852001, true, 1, 1000, moved.x }, new object[] { (int)saved["appearance_id"], (bool)saved["bFlip"], (int)saved["scale"], (int)saved["prior"], (float)saved["position_x"] });
        Assert.True(Find<AppearanceUI>().isActiveAndEnabled);   // back on the storefront, drawn from the saved data
        Assert.Equal("Appearance_Bg02", arrange.background.sprite.name);
        // The storefront is rebuilt from the save, so the sign stands where it was dragged.
        Assert.Equal((Vector2)moved, (Vector2)arrange.GetComponentsInChildren<ArrangementScript>().Single().transform.position);
    }

    [Fact]
    public void TheOperationSpritesAndTheDecorationAreTouchedApart()
    {
        Buy(852001, 2);
        Run("AppearanceUI.ArrangeMode", "tap OwnAppearanceEvent[0]");
        var item = Find<AppearanceArrange>().selectedObject;
        Assert.Empty(item.GetComponentsInChildren<Camera>(true));
        // Each sprite is touched at its own screen point; a point off the screen would be refused
        // by the touch command.
        Run("touch FlipSprite", "touch ScaleSprite", "touch GoTopSprite", "touch ConfirmSprite");   // the start refuses a point off the screen
        Assert.Equal(new object[] { true, 1.25f, 1000 }, new object[] { item.render.flipX, item.transform.localScale.x, item.render.sortingOrder });
        // Confirm only leaves the item placed, so the stock stays at 1 of 2.
        Assert.Contains("usedText: 1/2", Run("show ArrangeUI"));   // confirmed, not removed

        // zoomed out, the decoration stands elsewhere on the screen; a drag ends under the finger
        var camera = Find<AppearanceArrange>().mainCamera;
        Vector2 before = camera.WorldToScreenPoint(item.transform.position);
        // After zooming out and waiting for the camera, the old screen point no longer lies on the
        // item, so touching it clears the selection.
        Run("ArrangeUI.ZoomOut", "wait 1", "touch " + (int)before.x + "," + (int)before.y);
        Assert.Null(Find<AppearanceArrange>().selectedObject);
        Run("touch ArrangementScript[0]", "drag ArrangementScript[0] 800,1500");
        // After the drag the item sits within 3 pixels of the finger at (800, 1500), even at the
        // new zoom.
        Assert.InRange(((Vector2)camera.WorldToScreenPoint(item.transform.position) - new Vector2(800, 1500)).magnitude, 0f, 3f);
        Run("touch RemoveSprite");
        // Remove puts the sign back in stock.
        Assert.Contains("usedText: 2/2", Run("show ArrangeUI"));   // back in stock
    }

    [Fact]
    public void RemoveClearAndUndoRestoreAndAnEmptyStorefrontIsNotSaved()
    {
        Buy(852001, 2);
        // Two placements, each confirmed, so neither stays selected.
        Run("AppearanceUI.ArrangeMode", "OwnAppearanceEvent.OnPointerClick -", "AppearanceArrange.ConfirmAppearance",
            "OwnAppearanceEvent.OnPointerClick -", "AppearanceArrange.ConfirmAppearance");
        var placed = Find<AppearanceArrange>().GetComponentsInChildren<ArrangementScript>();
        Assert.Equal(2, placed.Length);

        // The item is picked by its arrangement id, not by a touch.
        Run("AppearanceArrange.Select " + placed[0].arrangementId, "ArrangeUI.RemoveAppearance");
        Assert.Equal(1, AppearanceArrange.appearanceOnScreenCount);
        Assert.Contains("usedText: 1/2", Run("show ArrangeUI"));
        Run("ArrangeUI.Recover", "AppearanceArrange.Select " + placed[0].arrangementId, "AppearanceArrange.UnSelect");
        // An item brought back by Recover still counts as placed after being selected and let go.
        Assert.Equal(2, AppearanceArrange.appearanceOnScreenCount);   // what came back stays when let go

        Run("ArrangeUI.ClearAll");
        // ClearAll asks first; the confirm button empties the screen and returns every item to
        // stock.
        Run("tap ConfirmButton");
        Assert.Equal(0, AppearanceArrange.appearanceOnScreenCount);
        Assert.Contains("usedText: 2/2", Run("show ArrangeUI"));
        Run("ArrangeUI.Recover");
        Assert.Equal(2, AppearanceArrange.appearanceOnScreenCount);

        Run("ArrangeUI.ClearAll");
        Run("tap ConfirmButton");
        // With nothing placed, Finish shows a message and sends no saveArrange request.
        Assert.Contains("Place at least one decoration first.", Shows(Find<ArrangeUI>().Finish));
        Assert.DoesNotContain(Server.Requests, r => r.EndsWith("saveArrange"));
    }

    [Fact]
    public void ArchiveSlotSavesAndLoadsBack()
    {
        Buy(852001);
        // One sign is placed and confirmed before the save panel opens.
        Run("AppearanceUI.ArrangeMode", "OwnAppearanceEvent.OnPointerClick -", "AppearanceArrange.ConfirmAppearance", "ArrangeUI.ClickSave");
        Run("tap SaveButton_1");
        // The wait lets the purchase message leave, so the dump shows only the answer to the load.
        Assert.Contains("Nothing saved yet.", Run("wait 3", "tap LoadArchiveButton", "show UIManager"));   // once the purchase message is gone
        Assert.Contains("Decoration saved.", Run("wait 3", "tap SaveArchiveButton", "show UIManager"));
        // The save written from the first slot is kept in ArrangeSaves[2]; ArrangeSaves[1] stays
        // empty.
        Assert.Single(Me.ArrangeSaves[2]["arrangements"]);
        Assert.Empty(Me.ArrangeSaves[1]["arrangements"]);

        Run("ArrangeUI.ClearAll");
        Run("tap ConfirmButton");
        Run("ArrangeUI.ClickSave");
        Assert.Contains("SaveButton_1/SaveText: 2", Run("show ArrangeSavePanel"));
        Run("tap SaveButton_1");
        // Loading the slot restores its single sign onto the cleared screen and closes the save
        // panel.
        Run("tap LoadArchiveButton");
        Assert.Equal(1, AppearanceArrange.appearanceOnScreenCount);
        Assert.False(UIManager.Instance.CheckPanelExist("ArrangeSavePanel"));
    }

    [Fact]
    public void ShopTabBuyPanelCountAndBuy()
    {
        var shop = Find<AppearanceShopUI>();
        Run("tap TypeButton(Clone)[1]");   // the second tab, signs
        var items = shop.appearanceList.GetComponentsInChildren<AppearanceEvent>();
        // The signs tab lists two items in table order.
        Assert.Equal(new[] { 852001, 852002 }, items.Select(e => e.appearanceData.appearance_id));
        Run("tap AppearanceEvent[0]");
        Assert.True(shop.buyPanel.activeSelf);
        Assert.Contains("nameText: Wooden sign", Run("show AppearanceShopUI"));
        Run("AppearanceShopUI.PlusBuyCount", "AppearanceShopUI.PlusBuyCount", "AppearanceShopUI.MinusBuyCount");
        // The count goes 1, 2, 3, then back to 2, and the price shows 2000, so one sign costs
        // 1000.
        Assert.Contains("socialCoinValueText: 2000", Run("show AppearanceShopUI"));
        Run("AppearanceShopUI.MinusBuyCount", "AppearanceShopUI.MinusBuyCount");
        // Two more presses stop at 1, so the count never falls below one.
        Assert.Contains("buyCountValueText: 1", Run("show AppearanceShopUI"));

        Assert.Contains("Purchase complete.", Shows(shop.ConfirmToBuy));
        Assert.False(shop.buyPanel.activeSelf);
        Assert.Equal("1", items[0].appearanceCountText.text);
        // 3000 coins less one sign at 1000 leaves 2000.
        Assert.Equal(2000, Me.Coin);
        Assert.Contains(852001, Me.OwnAppearance.Values);
    }

    [Fact]
    public void ShopRefusesShortCoinAndLockedItems()
    {
        var shop = Find<AppearanceShopUI>();
        // The sixth tab holds 856002, which needs a higher store level.
        Tap(shop.appearanceTypeList.GetChild(5));
        var locked = shop.appearanceList.GetComponentsInChildren<AppearanceEvent>().First(e => e.appearanceData.appearance_id == 856002);
        locked.OnPointerClick(null);
        Assert.False(shop.buyPanel.activeSelf);   // needs store level 3
        Tap(shop.appearanceTypeList.GetChild(1));
        shop.appearanceList.GetComponentsInChildren<AppearanceEvent>()[0].OnPointerClick(null);
        // Four signs cost 4000, more than the player's 3000, so no buy request is sent.
        Run("AppearanceShopUI.PlusBuyCount", "AppearanceShopUI.PlusBuyCount", "AppearanceShopUI.PlusBuyCount", "AppearanceShopUI.ConfirmToBuy");
        Assert.Contains(LanguageManager.GetText("popupui_info_nocoin"), Run("show UIManager"));
        Assert.Equal(3000, Me.Coin);
        Assert.DoesNotContain(Server.Requests, r => r.EndsWith("buyAppearance"));
    }

    [Fact]
    public void GachaDrawsOnceAndTheRestShowsCardsAndContents()
    {
        Run("AppearanceUI.AppearanceGacha");
        var gacha = Find<AppearanceGachaPanel>();
        // Only two gacha pages are built; the third one, the spring gacha, is past its end.
        Assert.Equal(2, gacha.switchPageContent.childCount);   // the spring gacha has ended
        Run("AppearanceGachaPanel.NextAppearance");
        var shown = Run("show AppearanceGachaPanel");
        Assert.Contains("gachaTitle: Limited decoration gacha", shown);
        Assert.Contains("ResidualTimeValue: ", shown);
        Assert.Contains("gachaTensCostValue: 2250", shown);   // 5 draws at 500, 10% off

        Run("AppearanceGachaPanel.BuyOnce");
        var result = Find<AppearanceGachaResult>();
        // One draw adds one card, marked new because the decoration was not owned before.
        Assert.Equal(1, result.resultContent.childCount);
        Assert.True(result.resultContent.Find("AppearanceGachaResultItem(Clone)/NewHint").gameObject.activeSelf);
        // 3000 less one draw at 500 leaves 2500.
        Assert.Equal(2500, Me.Coin);
        Assert.Equal(2, Me.OwnAppearance.Count);
        Run("AppearanceGachaResult.ConfirmAction");
        Assert.Contains("remainingValue: 4/5", Run("show AppearanceGachaPanel"));

        Run("AppearanceGachaPanel.BuyTens");
        // BuyTens draws the 4 draws still left: 4 × 500 = 2000, less 10% is 1800, so 2500 - 1800 =
        // 700.
        Assert.Equal(4, Find<AppearanceGachaResult>().resultContent.childCount);
        Assert.Equal(700, Me.Coin);
        Assert.Equal(new[] { 850001, 852001, 852001, 853001, 853001, 856002 }, Me.OwnAppearance.Values.OrderBy(i => i));
        Run("AppearanceGachaResult.ConfirmAction", "AppearanceGachaPanel.ShowContent");
        // After all five draws every entry of the pool shows none left.
        Assert.Equal(new[] { "0/1 left", "0/2 left", "0/2 left" }, Find<AppearanceGachaContentPanel>().appearanceContent.GetComponentsInChildren<Text>().Select(t => t.text).OrderBy(t => t));

        bool done = false;   // a decoration with an item after it: the item's box follows, then the caller's action
        InfoManager.Instance.GetInfo = GameData.GetInfo.GetAppearance(852001, 1);
        InfoManager.Instance.GetInfo = GameData.GetInfo.GetItem(617110, 1);
        // The callback is expected to run only after the decoration box and then the item box are
        // confirmed.
        UIManager.Instance.ShowGetItem(false, () => done = true);
        Run("AppearanceGachaResult.ConfirmAction", "GetItemScript.ClickConfirm");
        Assert.True(done);
    }

    [Fact]
    public void GachaIsRefusedWhenTheCostIsShortAndPaysWithATicket()
    {
        Run("AppearanceUI.AppearanceGacha", "AppearanceGachaPanel.BuyOnce");   // 50 soy sauce, the player has 20
        Assert.Contains("Not enough soy sauce", Run("show UIManager"));
        Assert.Single(Me.OwnAppearance);
        Assert.Null(Object.FindObjectOfType<AppearanceGachaResult>());

        // With one ticket the next login shows a cost of 1 ticket, and the draw leaves the soy
        // sauce at 20.
        lock (Server.SyncRoot) Me.Inventory[617110] = 1;
        Run("tap CancelButton", "UIManager.ReturnPanel", "pause 3600", "wait 5", "DSceneManager.LoadStore", "DSceneManager.LoadStoreAppearance", "AppearanceUI.AppearanceGacha");
        Assert.Contains("gachaOnceCostValue: 1", Run("show AppearanceGachaPanel"));
        Run("AppearanceGachaPanel.BuyOnce");
        Assert.Equal(0, Me.Inventory[617110]);
        Assert.Equal(20, Me.FreeSoySauce);
        Assert.Equal(2, Me.OwnAppearance.Count);
    }

    [Fact]
    public void CustomerCollectionOrdersAndDetailsCustomers()
    {
        // At level 2 the level 2 customers are open but 300201 is still locked.
        UserManager.Instance.PlayerBasicData.revenue_level = 2;   // 300201 opens at level 2 and is not unlocked yet
        Run("UIManager.ShowPanel CustomerCollectionPanel");
        var items = Find<CustomerCollePanel>().customerContent.GetComponentsInChildren<CustomerColleItem>();
        Assert.Equal(new[] { 300101, 300102, 300201, 300202, 300301, 300302 }, items.Select(i => i.customerId));
        // Customers open at the store level but not yet unlocked get a red name.
        Assert.Equal(Color.red, items[2].nameText.color);
        Assert.Equal("Reach store level 3 to unlock.", items[3].nameText.text);

        items[0].OnPointerClick(null);
        var shown = Run("show CustomerColleDetailPanel");
        Assert.Contains("customerName: Student", shown);
        Assert.Contains("wealth: 10/h", shown);
        Assert.Contains("UnlockConditionItem_101101/ConditionName: Cola", shown);
        Assert.Contains("FavoriteGoodItem(Clone)/GoodName: Green tea", shown);
        var detail = Find<CustomerColleDetailPanel>();
        Run("tap GetButton");
        // The get button offers one pop-up for each place the goods come from.
        Assert.Equal(2, Object.FindObjectsOfType<PopUpGoToItem>().Length);   // the roulette and the market

        Run("UIManager.ReturnPanel");
        items[3].OnPointerClick(null);
        // A locked customer shows its unlock text as the name and hides its favourites and
        // conditions.
        Assert.Contains("customerName: Reach store level 3 to unlock.", Run("show CustomerColleDetailPanel"));
        Assert.False(detail.favoritesContent.gameObject.activeSelf);
        Assert.False(detail.unlockConditionItem.activeSelf);
    }

    [Fact]
    public void FriendsStorefrontPictureAndVisit()
    {
        // An empty login request makes the server create a second player.
        new System.Net.Http.HttpClient().PostAsync(Server.BaseUrl + "login/login", new System.Net.Http.StringContent("")).Wait();   // another player registers
        var friend = Server.Players.Single(p => p != Me);
        // Store level 3 opens the social street, which is refused below that level.
        lock (Server.SyncRoot) { SaveSign(friend); Me.RevenueLevel = 3; }
        Run("pause 3600", "wait 5", "DSceneManager.LoadSocial", "SocialScript.SetStreetType FATE", "FriendInfoPanel.Click");
        var picture = Object.FindObjectsOfType<AppearancePicture>().Single(a => a.playerId == friend.Id);
        Assert.Equal("852001", picture.pivot.GetChild(0).name);
        // The sign's (1.5, 2) is drawn at 100 units a metre and 10 units up: (150, 200 + 10).
        Assert.Equal(new Vector2(150, 210), (Vector2)picture.pivot.GetChild(0).localPosition);   // 100 units a metre, 10 up
        Assert.True(picture.clickImage.raycastTarget);

        picture.ClickVisit();
        Assert.Contains("Visit Guest", Run("show UIManager"));
        Run("tap ConfirmButton");
        Assert.Equal(DSceneManager.SceneType.FRIEND_STORE, DSceneManager.Instance.CurrentScene);
        // Confirming the visit opens the friend's store and adds one visit to the friend's record.
        Assert.Equal(1, friend.Visits);
    }
}
