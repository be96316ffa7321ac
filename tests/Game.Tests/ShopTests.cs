/*
 * Exercises the shop, the order goods panels, the slot, the gift box and its mails, select boxes,
 * coin buying, announcements, profiles and sharing through the running client and a local game
 * server. Tests set the server's player record under Server.SyncRoot, then wait through a long
 * pause so the client logs in again with the new state. They tap through the UI with named
 * commands and then compare what the dumped panels show with the server's record. Output sent to
 * the share sheet is caught by pointing Debug.Output at a string writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Shop, order goods, slot, mail and gifts, announcements, profile and sharing.
public class ShopTests : GameTest
{
    GameServer.Player Me { get { return Server.FindPlayer(UserManager.Instance.playerId); } }

    /// <summary>
    /// A null event is enough for the item's click handler; the loop then runs until the click's
    /// work has finished.
    /// </summary>
    static void Tap(MarketItem item) { item.OnPointerClick(null); PlayerLoop.RunUntilSettled(); }

    /// <summary>What the player sees right after a tap, while a 3-second message still shows.</summary>
    static string Shown(Action tap)
    {
        tap();
        // It is static and cannot use Run, so it runs the command through Start.Execute; one
        // second leaves the 3-second message still showing.
        PlayerLoop.Run(1);
        return Start.Execute("show UIManager");
    }

    /// <summary>Sets the player's state on the server, then back from a long pause the game logs in again and has it.</summary>
    void Change(Action<GameServer.Player> change)
    {
        lock (Server.SyncRoot) change(Me);
        // The pause must come after the change, so the new login reads it.
        Run("pause 3600");
    }

    /// <summary>What the device's share sheet received.</summary>
    static string Shared(params string[] taps)
    {
        var log = new StringWriter();
        Debug.Output = log;
        // The output is put back in the finally block, so a failing tap does not leave later tests
        // writing into this log.
        try { foreach (var tap in taps) Start.Execute(tap); }
        finally { Debug.Output = Console.Out; }
        return log.ToString();
    }

    [Fact]
    public void ShopShowsItsListsAndRefreshesFreeThenPaid()
    {
        EnterStoreAsGuest();
        string shop = Run("DSceneManager.LoadShop", "show ShopManager");
        Assert.Contains("gachaTicketsValueText: 0", shop);
        Assert.Contains("workerGachaContent/WorkerGachaItem/gachaOneText: Draw x1", shop);
        Assert.Contains("videoPriceObj/videoTimesText: 5 left today", shop);
        Assert.Contains("marketContent/MarketItem(Clone)/coinPriceObj/coinPrice: " + Me.Market[0]["cost_array"][1], shop);
        Assert.Contains("pieceContent/MarketItem(Clone)/restrictedBar/restrictedText: Reach store level 3 to unlock.", shop);
        Assert.Contains("giftPackContent/GiftPackItem(Clone)/nameText: Starter pack", shop);
        Assert.Contains("giftPackLittleContent/GiftPackLittleItem(Clone)/remainText: 3/3 left", shop);
        Assert.Contains("buySoySauceContent/BuySoySauceItem(Clone)/nameText: 60 Soy sauce", shop);
        // The market refreshes in a little under four hours and the piece shop in a little under
        // six.
        Assert.Matches(@"refreshTimeText: 03:59:\d\d", shop);
        Assert.Contains("\nrefreshTimesText: 0/3", shop);
        Assert.Matches(@"pieceShopRefreshTimeText: 05:59:\d\d", shop);
        var shopManager = Find<ShopManager>();
        string timeLeft = shopManager.refreshTimeText.text;
        shopManager.gameObject.SetActive(false);
        // Turning the shop off and on again restarts its timers, so two seconds later the shown
        // time has changed.
        shopManager.gameObject.SetActive(true);   // the refresh timers run again
        Run("wait 2");
        Assert.NotEqual(timeLeft, shopManager.refreshTimeText.text);

        var market = Me.Market;
        // Six hours later one free market refresh is available.
        Assert.Contains("refreshTimesText: 1/3", Run("pause 21600", "DSceneManager.LoadShop", "show ShopManager"));
        Run("ShopManager.RefreshMarket", "ShopManager.RefreshPiece");
        Assert.NotSame(market, Me.Market);
        // Free refreshes cost no soy sauce; the player's 20 stays.
        Assert.Equal(20, Me.SoySauce);
        string shown = Run("show ShopManager");
        Assert.Contains("refreshTimesText: 0/3", shown);
        Assert.Contains("pieceShopRefreshTimesText: 0/2", shown);
        // With no free refresh left, a refresh asks for 10 soy sauce, and confirming takes it: 20
        // - 10 = 10.
        Assert.Contains("Spend 10 Soy sauce to refresh?", Run("ShopManager.RefreshMarket", "show UIManager"));
        market = Me.Market;
        Run("tap ConfirmButton");
        Assert.NotSame(market, Me.Market);
        Assert.Equal(10, Me.SoySauce);
        Assert.Equal(1, Me.MarketRefreshes);
    }

    [Fact]
    public void BuyingSlotsTakesTheCostAndSoldOrRestrictedSlotsSaySo()
    {
        EnterStoreAsGuest();
        Run("DSceneManager.LoadShop");
        // Index 0 is the video slot, 1 to 6 the market slots and 7 to 12 the piece slots.
        var items = UnityEngine.Object.FindObjectsOfType<MarketItem>();   // the video, six market and six piece slots
        int goods = (int)Me.Market[0]["type"], price = (int)Me.Market[0]["cost_array"][1], piece = (int)Me.PieceShop[0]["type"];
        int own = Me.Materials.GetValueOrDefault(goods);
        // A market slot sells 5 of its goods for the price in the server's cost array.
        Assert.Contains("Pay " + price + "Coins for 5 ", Run("tap MarketItem[1]", "show UIManager"));
        Run("tap ConfirmButton", "GetItemScript.ClickConfirm");
        Assert.Equal(3000 - price, Me.Coin);
        Assert.Equal(own + 5, Me.Materials[goods]);
        Assert.True(items[1].soldOut.activeSelf);
        Assert.Contains("Already sold out.", Run("tap MarketItem[1]", "show UIManager"));
        // The wait lets the sold-out message leave; the last piece slot needs store level 5.
        Assert.Contains("Reach store level 5 to unlock.", Run("wait 3", "tap MarketItem[11]", "show UIManager"));

        Tap(items[7]);
        Run("tap ConfirmButton", "GetItemScript.ClickConfirm");
        // A piece slot adds one of its piece to the inventory.
        Assert.Equal(1, Me.Inventory[piece]);

        int video = (int)Me.Video[0]["type"];
        own = Me.Materials.GetValueOrDefault(video);
        Tap(items[0]);
        Assert.Contains("itemNumText: x5", Run("show GetItemScript"));
        Assert.Equal(own + 5, Me.Materials[video]);
        // The video slot gives 5 goods at once and uses one of the day's five videos, leaving 4.
        Assert.Equal(1, Me.VideoTimes);
        Assert.Contains("videoTimesText: 4 left today", Run("GetItemScript.ClickConfirm", "show MarketItem"));
    }

    [Fact]
    public void OrderGoodsAndMoreOrderTimes()
    {
        EnterStoreAsGuest();
        Change(p => p.SocialCoin = 1000);
        Run("DSceneManager.LoadShop", "ShopManager.ShowOrderGoods", "OrderGoodsItem.OrderGoods", "OrderGoodsComfirmPanel.PressPlusBtn");
        // Two orders cost 10 + 12 = 22; each order costs 2 more than the one before.
        Assert.Contains("costValueText: 22", Run("show OrderGoodsComfirmPanel"));
        // Max gives five orders: 10 + 12 + 14 + 16 + 18 = 70.
        Assert.Contains("costValueText: 70", Run("OrderGoodsComfirmPanel.PressMaxBtn", "show OrderGoodsComfirmPanel"));   // 10 + 12 + ... + 18
        Run("OrderGoodsComfirmPanel.Confirm", "GetItemScript.ClickConfirm");
        // 1000 - 70 leaves 930 social points, and the next order costs 20.
        Assert.Equal(930, Me.SocialCoin);
        Assert.Equal(15, Me.Materials[101101]);
        string panel = Run("show OrderGoodsPanel");
        Assert.Contains("remainingTimesText: 0 orders left today", panel);
        Assert.Contains("OrderGoodsItem_101101/costValueText: 20", panel);

        // With no orders left today, 5 more are bought for 20 soy sauce, which is all the player
        // has.
        Assert.Contains("Spend 20 to add 5 orders?", Run("OrderGoodsPanel.IncreasingOrderTimes", "show UIManager"));
        Assert.Contains("remainingTimesText: 5 orders left today", Run("tap ConfirmButton", "show OrderGoodsPanel"));
        Assert.Equal(0, Me.SoySauce);
        Assert.Equal(10, Me.OrderLimit);
    }

    [Fact]
    public void OrdersAreRefusedWhenTheCostIsShortOrTheBagFullAndTicketsPayOneAUnit()
    {
        EnterStoreAsGuest();
        Run("DSceneManager.LoadShop", "ShopManager.ShowOrderGoods", "OrderGoodsItem.OrderGoods");
        // A new player has no social points, so the order is refused.
        Assert.Contains("Not enough Social points.", Shown(() => Find<OrderGoodsComfirmPanel>().Confirm()));

        Change(p => { p.SocialCoin = 1000; p.Materials[101101] = 80; });
        Run("DSceneManager.LoadShop", "ShopManager.ShowOrderGoods", "OrderGoodsItem.OrderGoods");
        Assert.Contains("Your bag is full.", Run("OrderGoodsComfirmPanel.Confirm", "show UIManager"));
        // A full bag is refused on the client, before any order request is sent.
        Assert.DoesNotContain("GET game/purchase/order", Server.Requests);

        Change(p => { p.Materials[101101] = 10; p.Inventory[617103] = 5; });
        Run("DSceneManager.LoadShop", "ShopManager.ShowOrderGoods", "OrderGoodsItem.OrderGoods", "OrderGoodsComfirmPanel.PressPlusBtn", "OrderGoodsComfirmPanel.PressPlusBtn");
        // Three units with five order tickets on hand show a cost of 3: one ticket a unit.
        Assert.Contains("costValueText: 3", Run("show OrderGoodsComfirmPanel"));
        Run("OrderGoodsComfirmPanel.Confirm");
        Assert.Equal(2, Me.Inventory[617103]);
        Assert.Equal(13, Me.Materials[101101]);
        Assert.Equal(0, Me.OrderTimes);
        // Paying with tickets takes 3 of the 5 and leaves the social points and the order count as
        // they were.
        Assert.Equal(1000, Me.SocialCoin);
    }

    [Fact]
    public void TheSlotStopsOnTheServersNumbersCountsUpAndShares()
    {
        EnterStoreAsGuest();
        Run("DSceneManager.LoadRoulette", "UIManager.ShowPanel SlotPanel", "SlotScript.Press", "wait 10");
        var result = UserManager.Instance.LittleGameData.slot;
        var slot = Find<SlotScript>();
        // A spin costs 100 coins and pays the reward the server chose.
        Assert.Equal(3000 - 100 + result.reward, Me.Coin);
        // Each number reel stops at (10 - n) % 9 × 160 + 240, e.g. n = 1 gives 240 and n = 3 gives
        // 7 × 160 + 240 = 1360.
        Assert.Equal((10 - result.number1) % 9 * 160 + 240, slot.content[0].transform.localPosition.y);
        Assert.Equal((4 - "/*-+".IndexOf(result.operation)) % 4 * 145 + 217.5f, slot.content[1].transform.localPosition.y);
        Assert.Equal((10 - result.number2) % 9 * 160 + 240, slot.content[2].transform.localPosition.y);
        // The first digit sprite shows the reward's last digit.
        Assert.Equal("SlotNumbers_" + result.reward % 10, slot.showCoinNumber[0].sprite.name);
        Assert.True(slot.endingButton.activeSelf);
        Assert.Contains("CoinText: " + Me.Coin, Run("show UIManager"));

        string shared = Shared("SlotScript.ShareSlotResult", "SharePanel.ShareFacebook");
        Assert.Contains("[NativeShare] share sheet \"分享\" text \"我的今日運勢！\" file " + Path.Combine(Application.temporaryCachePath, "shared_img.jpg"), shared);
        Run("SharePanel.Close", "SlotScript.SlotEnding");
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<SlotScript>());
    }

    [Fact]
    public void QuittingTheSlotAsksFirst()
    {
        EnterStoreAsGuest();
        Run("DSceneManager.LoadRoulette", "UIManager.ShowPanel SlotPanel");
        // Leaving the slot asks first; confirming sends slot request 0 and spends no coins.
        Assert.Contains("Leave the slot?", Run("UIManager.ReturnPanel", "show UIManager"));
        Run("tap ConfirmButton");
        Assert.Contains("GET game/littlegame/slot/0", Server.Requests);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<SlotScript>());
        Assert.Equal(3000, Me.Coin);
    }

    [Fact]
    public void AMailIsReceivedAfterTheServerRestartsFromItsStateFile()
    {
        // The server saves its state to this file and loads it on start, so the mail it sends at
        // the first login is still there after two restarts.
        string state = Path.Combine(dataFolder, "server.json");
        Server.Stop();
        Start.StartServer(state);
        EnterStoreAsGuest();
        Server.Stop();
        Start.StartServer(state);
        // Restart starts the client again, which then logs in from the logo screen.
        Restart();
        Run("LogoScript.ClickLogin", "DSceneManager.LoadStoreAppearance", "AppearanceUI.OpenGiftBox", "GiftMailItem.RecieveGiftMail", "GiftMailDetailPanel.ReceiveGift");
        Assert.Equal(5, Me.Inventory[617103]);
    }

    [Fact]
    public void TheGiftBoxListsMailsAndReceivesOneInItsDetail()
    {
        EnterStoreAsGuest();
        string box = Run("DSceneManager.LoadStoreAppearance", "AppearanceUI.OpenGiftBox", "show GiftMailBoxPanel");
        Assert.Contains("giftMailTitle: System mail", box);
        Assert.Matches(@"getDate: \d+ s ago", box);
        // A mail expires 30 days after it arrives.
        Assert.Contains("dueDate: Expires:  " + DStore.Date.DateTimeToDateString(DNetworkManager.Now.AddDays(30)), box);
        Assert.DoesNotContain("Received", box);

        string detail = Run("GiftMailItem.RecieveGiftMail", "show GiftMailDetailPanel");
        Assert.Contains("mailText: A gift from the DStore team.", detail);
        Assert.Contains("giftListContent/GiftListItem(Clone)/NumberText: 5", detail);
        Assert.Contains("itemNameText: Order ticket", Run("GiftMailDetailPanel.ReceiveGift", "show GetItemScript"));
        Run("GetItemScript.ClickConfirm", "GetItemScript.ClickConfirm", "GetItemScript.ClickConfirm");
        Assert.Contains("receiveText: Received", Run("show GiftMailDetailPanel"));
        Assert.Equal(5, Me.Inventory[617103]);
        Assert.Equal(2, Me.Inventory[619001]);
        // Receiving sets the mail's receive date on the server.
        Assert.NotEqual("", (string)Me.Mails[0]["receiveDate"]);
        Assert.Contains("receivedImage/receivedText: Received", Run("GiftMailDetailPanel.ClosePanel", "show GiftMailBoxPanel"));
    }

    [Fact]
    public void GiftsThatLeaveTheBoxAreTakenAtOnceOrAllTogetherUnlessTheBagIsFull()
    {
        // The week's middle sets the day for the login reward mail.
        AtMidWeek();
        EnterStoreAsGuest();
        lock (Server.SyncRoot)
        {
            // Amy's gift gives 30 of 990004, which arrive as social points; Ben's gives 75 of
            // 101101.
            GameServer.Server.SendMail(Server.Data, Server.Now, Me, 821001, "Amy", true, new[] { 990004, 30 });
            GameServer.Server.SendMail(Server.Data, Server.Now, Me, 821001, "Ben", true, new[] { 101101, 75 });
        }
        string box = Run("DSceneManager.LoadStoreAppearance", "AppearanceUI.OpenGiftBox", "show GiftMailBoxPanel");
        Assert.Contains("giftMailTitle: Gift from Amy", box);
        Assert.Contains("giftMailCountText: 4", box);   // the welcome, the day's login reward and the two gifts
        UnityEngine.Object.FindObjectsOfType<GiftMailItem>().First(m => m.giftMailTitle.text == "Gift from Amy").RecieveGiftMail();
        PlayerLoop.RunUntilSettled();
        Assert.Equal(30, Me.SocialCoin);
        // A gift mail taken at once leaves the box, both on the server and in the list.
        Assert.Equal(3, Me.Mails.Count);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<GiftMailItem>().Length);

        // ReceiveAll is refused while the 75 goods would not fit in the bag.
        Assert.Contains("Your bag is full.", Run("GetItemScript.ClickConfirm", "GiftMailBoxPanel.ReceiveAll", "show UIManager"));
        Change(p => p.Materials[101101] = 0);
        Run("DSceneManager.LoadStoreAppearance", "AppearanceUI.OpenGiftBox", "GiftMailBoxPanel.ReceiveAll");
        Assert.Equal(75, Me.Materials[101101]);
        Assert.Equal(5, Me.Inventory[617103]);
        // Ben's gift leaves the box; the welcome mail stays, marked received, after its 5 order
        // tickets are taken.
        Assert.Equal(2, Me.Mails.Count);
        Assert.Contains("receivedText: Received", Run("GetItemListScript.ClickConfirm", "show GiftMailBoxPanel"));
    }

    [Fact]
    public void SelectBoxesOpenOneAfterAnother()
    {
        EnterStoreAsGuest();
        Change(p => { p.Inventory[619001] = 2; p.Inventory[619002] = 1; });
        string box = Run("UIManager.ShowAllSelectGift", "show SelectGiftPanel");
        Assert.Contains("usedNameText: Staff piece box", box);
        Assert.Contains("leftText: 2 left to choose", box);
        // Confirm needs a chosen item first.
        Assert.Contains("Please choose an item first.", Run("SelectGiftPanel.ClickConfirm", "show UIManager"));

        // Max uses both boxes on the chosen item, leaving none to choose.
        Assert.Contains("leftText: 0 left to choose", Run("tap SelectButton", "SelectGiftPanel.MaxNumber", "show SelectGiftPanel"));
        Run("SelectGiftPanel.ClickConfirm", "GetItemScript.ClickConfirm");
        Assert.Equal(2, Me.Inventory[618104]);
        Assert.Equal(0, Me.Inventory[619001]);
        // When the first kind of box is used up, the next kind opens.
        Assert.Contains("usedNameText: Goods box", Run("show SelectGiftPanel"));
    }

    [Fact]
    public void CoinsAreBoughtWithSoySauceRowByRowAndAVideoGivesSoySauce()
    {
        EnterStoreAsGuest();
        // The shortage of coins offers the coin panel; two rows are bought, the wait lets the
        // first message leave.
        Run("UserManager.CheckResourceEnoughWithError 990001 99999 false", "tap ConfirmButton", "BuyCoinPanel.ClickBuy", "wait 3", "BuyCoinPanel.ClickBuy");
        // The first row gives 1000 coins for 5 soy sauce, the second 2200 for 10, leaving 20 - 15
        // = 5.
        Assert.Equal((3000L + 1000 + 2200, 20 - 5 - 10), (Me.Coin, Me.SoySauce));
        string panel = Run("show BuyCoinPanel");
        Assert.Contains("costText: 20", panel);
        Assert.Contains("remainingText: 3/5 left", panel);

        Run("wait 3", "BuyCoinPanel.ClickBuy", "tap CancelButton");   // too little soy sauce: the box offers a video instead
        Assert.Contains("Watch a video to get 5 Soy sauce?", Run("show UIManager"));
        Run("tap ConfirmButton");
        // The video gives 5 soy sauce: 5 + 5 = 10, and two of the coin shop's rows count as
        // bought.
        Assert.Equal((10, 1, 2), (Me.SoySauce, Me.VideoTimes, (int)Me.BuyShops["coinShop"]["times"]));
    }

    [Fact]
    public void AnnouncementsShowTheCurrentOnesAndKeepTheViewedDate()
    {
        EnterStoreAsGuest();
        string shown = Run("DSceneManager.LoadStoreAppearance", "AppearanceUI.OpenAnnounce", "show AnnouncePanel");
        Assert.Contains("AttributeText: [News] \ntabView/tabContent/AnnounceTabToggle(Clone)/AnnounceTabText: Welcome", shown);
        Assert.Contains("AnnounceTabText: Slot", shown);
        // An announcement outside its time is not listed.
        Assert.DoesNotContain("Sale", shown);
        Assert.Contains("titleText: [News] Welcome to DStore", shown);
        // The first announcement has a banner, the second none.
        Assert.Equal(32, Find<AnnouncePanel>().bannerImage.sprite.texture.width);
        Assert.Contains("titleText: [Event] Slot week", Run("tap AnnounceTabToggle(Clone)", "show AnnouncePanel"));
        Assert.False(Find<AnnouncePanel>().bannerImage.gameObject.activeSelf);

        Run("UIManager.ReturnPanel", "AppearanceUI.OpenAnnounce");
        Assert.Equal(DNetworkManager.Now.Date, InfoManager.Instance.announceNotice.ViewDate.Date);
        // Opening the panel a second time on the same day sends no second request.
        Assert.Single(Server.Requests, r => r == "GET game/player/getAnnounce");
        Assert.Contains("titleText: [News] Welcome to DStore", Run("show AnnouncePanel"));
        Assert.Contains("titleText: [News] Welcome to DStore", Run("pause 3600", "DSceneManager.LoadStoreAppearance", "AppearanceUI.OpenAnnounce", "show AnnouncePanel"));

        var viewed = InfoManager.Instance.announceNotice.ViewDate;
        Restart();
        Run("tap AccountPanel", "wait 2", "pause 3600");
        // The viewed date survives a restart, so the announcement is not flagged new.
        Assert.Equal(viewed, InfoManager.Instance.announceNotice.ViewDate);
        Assert.False(InfoManager.Instance.announceNotice.bNew);
    }

    [Fact]
    public void TheOwnProfileShowsThePlayerAndChangesOrDeletesThePicture()
    {
        EnterStoreAsGuest();
        // Store level 3 opens the social street.
        Change(p => p.RevenueLevel = 3);
        string profile = Run("DSceneManager.LoadSocial", "SocialScript.EditPicture", "show ProfilePanel");
        Assert.Contains("levelText: 3", profile);
        Assert.Contains("nameText: Guest\n", profile);
        Assert.Contains("birthdayText: 1/1", profile);
        Assert.Contains("zodiacText: Capricorn", profile);
        Assert.Contains("genderText: Female", profile);
        Assert.Contains("locateText: Unknown", profile);
        // One's own profile has no action bar.
        Assert.False(Find<ProfilePanel>().actionPanelScript.gameObject.activeSelf);

        string picture = Path.Combine(dataFolder, "me.png");
        var texture = new Texture2D(40, 30);
        File.WriteAllBytes(picture, texture.EncodeToPNG());
        NativeGallery.PickedImagePath = picture;
        Run("ProfilePanel.ChangePicture");
        // The picked image is saved and the profile picture is shown at the image's own 40 pixels.
        Assert.Contains("Profile saved.", Shown(() => Find<ProfileEditPanel>().PickPicture()));
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, Me.Picture.Take(2));
        Assert.Equal(40, Find<ProfilePanel>().pictureImage.sprite.texture.width);

        Assert.Contains("Delete this picture?", Run("ProfilePanel.ChangePicture", "ProfileEditPanel.DeletePicture", "show UIManager"));
        Run("tap ConfirmButton");
        // Deleting asks first; confirming clears the picture on the server.
        Assert.Null(Me.Picture);
    }

    [Fact]
    public void ProfileEditsAndTagsGivenAreKeptAndARefusedEditClosesItsPanel()
    {
        var answer = new HttpClient().PostAsync(Server.BaseUrl + "login/login", new StringContent("")).Result;
        // The second player's id is read from the first tag of its login answer.
        var other = Server.FindPlayer((string)JObject.Parse(answer.Content.ReadAsStringAsync().Result)["tags"][0]["body"]["user"]["_id"]);
        EnterStoreAsGuest();
        Change(p => p.RevenueLevel = 3);
        // Gender, birthday and interests are set in turn, each with its own confirm.
        Run("UIManager.PushNameBox -", "NameScript.nameInput Mika", "NameScript.ClickConfirm", "DSceneManager.LoadSocial", "SocialScript.EditPicture",
            "ProfilePanel.ChangeGender", "tap MaleToggle", "ProfileEditPanel.Confirm",   // one tap chooses one
            "ProfilePanel.ChangeBirthday", "ProfileEditPanel.monthDropdown 7", "ProfileEditPanel.dayDropdown 23", "ProfileEditPanel.Confirm",
            "ProfilePanel.ChangeInterest", "tap PersonalityTagFrame[SelectPersonalityPanel]", "SelectPersonalityPanel.Confirm");
        var limit = (JValue)Server.Data.Config("max_personality_tags");
        // The limit is set in the server's live config, then put back to 5 further down.
        limit.Value = 0L;   // the server allows fewer tags than the client offers: the edit is refused
        Run("ProfilePanel.ChangePersonality", "tap PersonalityTagFrame[SelectPersonalityPanel]");
        Assert.Contains("That cannot be saved.", Shown(() => Find<SelectPersonalityPanel>().Confirm()));
        // A refused edit shows a message and closes the panel.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<SelectPersonalityPanel>());
        limit.Value = 5L;
        Run("UIManager.ReturnPanel", "SocialScript.SetStreetType FATE", "FriendInfoPanel.Click", "SocialScript.EditPicture",
            "ProfilePanel.ChangeAbout", "tap PersonalityTagFrame[SelectPersonalityPanel]", "SelectPersonalityPanel.Confirm");
        // A tag given on the other player's profile is stored with the giver's id.
        Assert.Equal(Me.Id, (string)other.Labels.Single()["from"]);

        Restart();
        string profile = Run("tap AccountPanel", "wait 2", "DSceneManager.LoadSocial", "SocialScript.EditPicture", "show ProfilePanel");
        // The dropdowns are zero-based: month 7 and day 23 give 8/24, which falls under Virgo.
        foreach (var shown in new[] { "nameText: Mika", "genderText: Male", "birthdayText: 8/24", "zodiacText: Virgo", "InterestingTagItem(Clone)/TagText: " }) Assert.Contains(shown, profile);
        Assert.DoesNotContain("myselfContent", profile);
    }

    [Fact]
    public void AnotherPlayersProfileHasTheActionBar()
    {
        var answer = new HttpClient().PostAsync(Server.BaseUrl + "login/login", new StringContent("")).Result;
        var other = Server.FindPlayer((string)JObject.Parse(answer.Content.ReadAsStringAsync().Result)["tags"][0]["body"]["user"]["_id"]);
        lock (Server.SyncRoot) other.RevenueLevel = 2;
        EnterStoreAsGuest();
        Change(p => p.RevenueLevel = 3);
        string profile = Run("DSceneManager.LoadSocial", "SocialScript.SetStreetType FATE", "FriendInfoPanel.Click", "SocialScript.EditPicture", "show ProfilePanel");
        Assert.Contains("levelText: 2", profile);
        Assert.True(Find<ProfilePanel>().actionPanelScript.gameObject.activeSelf);
        // Another player's profile shows the action bar and no edit button for the picture.
        Assert.False(Find<ProfilePanel>().editPictureButton.activeSelf);
    }

    [Fact]
    public void StoreDetailAndTheStorefrontShare()
    {
        EnterStoreAsGuest();
        string detail = Run("StoreMainUI.OpenDetailInformationPanel", "show StoreDetailInfoPanel");
        // A guest's name shows the account after a hash.
        Assert.Contains("playerNameText: Guest#" + Me.Account, detail);
        Assert.Contains("levelText: Store level 1", detail);
        string shared = Shared("StoreDetailInfoPanel.ClosePanel", "DSceneManager.LoadStoreAppearance", "AppearanceUI.Screenshot", "SharePanel.ShareFacebook");
        string file = Path.Combine(Application.temporaryCachePath, "shared_img.jpg");
        Assert.Contains("subject \"分享大街布置\" text \"快來看看我蓋的房子！\" file " + file, shared);
        // The screenshot is written to the shared image file before it is shared.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(file).Take(2));
    }
}
