/*
 * Drives the social street end to end against an in-process game server: each test prepares
 * players on the server, brings the guest client onto the street, presses buttons through the
 * scripted `Run` commands or direct calls, and checks both the rendered text and the server-side
 * player records. Extra players are created over HTTP with their own session token, and `As` lets
 * them act on the server as a second client would. Server-side player fields are changed inside
 * `lock (Server.SyncRoot)`, and `EnterStreet` must come after such changes so the fresh login
 * carries them to the client. Helpers like `Tap`, `Select` and `Confirm` settle the player loop
 * after each press; `Toast` deliberately does not, so short-lived messages can still be read.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The social street: the guest is raised to the street's level on the server; other players
// are registered on the server as another client would, and act through their own session.
public class SocialTests : GameTest
{
    // The street's cache flag is static: start each test without an earlier test's cache.
    public SocialTests()
    {
        SocialScript.bCache = false;
    }

    /// <summary>
    /// Looked up again on every access through the client's current player id, so it follows
    /// whichever guest is logged in and fails until one exists.
    /// </summary>
    GameServer.Player Me { get { return Server.FindPlayer(UserManager.Instance.playerId); } }

    /// <summary>
    /// Creates a fresh server player by posting an empty login; the session token comes from the
    /// `game-token` response header and the player id from `tags[0].body.user._id` in the JSON
    /// body, which is then resolved to the server's own record.
    /// </summary>
    GameServer.Player NewPlayer(out string token)
    {
        // `.Result` blocks until the call finishes, so the player exists on the server before the
        // test continues.
        var answer = new HttpClient().PostAsync(Server.BaseUrl + "login/login", new StringContent("")).Result;
        token = answer.Headers.GetValues("game-token").First();
        return Server.FindPlayer((string)JObject.Parse(answer.Content.ReadAsStringAsync().Result)["tags"][0]["body"]["user"]["_id"]);
    }

    GameServer.Player NewPlayer() { string token; return NewPlayer(out token); }

    /// <summary>
    /// Sends a GET as the player owning `token` and returns the raw body without checking the
    /// status, so callers see server errors only through later assertions.
    /// </summary>
    string As(string token, string path)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, Server.BaseUrl + path);
        request.Headers.Add("game-token", token);
        return new HttpClient().SendAsync(request).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Raises the guest to the street's level on the server (with any other change), logs in again after a long pause, enters the street.</summary>
    void EnterStreet(Action<GameServer.Player> change = null)
    {
        // Only enters as a guest when no client session exists yet, so a test that already entered
        // the store keeps its guest and any requests already addressed to it.
        if (UserManager.Instance == null) EnterStoreAsGuest();
        // The level and the caller's change are written on the server before the pause and
        // re-login, which is what brings them into the client.
        lock (Server.SyncRoot) { Me.RevenueLevel = 3; if (change != null) change(Me); }
        Run("pause 3600", "wait 5", "DSceneManager.LoadSocial");
    }

    /// <summary>
    /// Picks the last button with that name in the order `GetComponentsInChildren` lists them,
    /// fires its click handler directly, and waits for the loop to settle so the server answer is
    /// applied.
    /// </summary>
    static void Tap(Component root, string button)
    {
        root.GetComponentsInChildren<Button>().Last(b => b.name == button).OnPointerClick(null);
        PlayerLoop.RunUntilSettled();
    }

    static void Confirm() { Tap(UnityEngine.Object.FindObjectsOfType<TouchDestroy>().Last(), "ConfirmButton"); }

    static void Select(string id)
    {
        // Matches on the panel's bound player id; panels without data, such as empty slots, are
        // skipped, and a missing id throws.
        UnityEngine.Object.FindObjectsOfType<FriendInfoPanel>().First(f => f.data != null && f.data._id == id).Click();
        PlayerLoop.RunUntilSettled();
    }

    /// <summary>What shows right after a tap and its answer (a message goes after 3 s, sooner than the loop settles).</summary>
    static string Toast(Action tap)
    {
        tap();
        // At least five frames run even when nothing is pending, and the loop stops as soon as
        // work is done instead of settling, which would also wait out the message's removal timer.
        for (int i = 0; i < 5 || PlayerLoop.Busy; i++) PlayerLoop.Frame();
        return Start.Execute("show UIManager");
    }

    /// <summary>
    /// Counts non-overlapping literal occurrences; the escape keeps characters such as `/` or `.`
    /// in UI paths from acting as regex syntax.
    /// </summary>
    static int Count(string text, string part) { return Regex.Matches(text, Regex.Escape(part)).Count; }

    [Fact]
    public void StreetTabsShowPlayersSelectOneAndPageOn()
    {
        // Twelve players, two more than the ten the street shows per page, so paging can be
        // checked.
        var others = Enumerable.Range(0, 12).Select(i => NewPlayer()).ToList();
        // Each player sits 0.001 degrees further east along latitude 25, stored as longitude
        // first, matching the order asserted for `Me.Gps` below.
        lock (Server.SyncRoot) for (int i = 0; i < others.Count; i++) others[i].Gps = new[] { 121.5 + 0.001 * i, 25.0 };
        EnterStreet();
        // Before a tab is chosen, the street shows five invite slots instead of players.
        Assert.Equal(5, Count(Run("show SocialScript"), "InviteText: Invite"));
        string fate = Run("SocialScript.SetStreetType FATE", "FriendInfoPanel.Click", "show SocialScript");
        Assert.Equal(10, Count(fate, "NameText: Guest"));
        Assert.Contains("ManagerText: Interact", fate);
        Assert.Contains("FollowText: Follow", fate);

        // Switching to the neighbor tab asks for confirmation before moving the guest.
        Assert.Contains("Move to a new neighbor street?", Run("SocialScript.SetStreetType NEIGHBOR", "show UIManager"));
        // The location is given as latitude,longitude, while the server stores longitude first;
        // the variable is cleared in `finally` so later tests do not inherit it.
        Environment.SetEnvironmentVariable("DSTORE_LOCATION", "25.0,121.5");
        try { Confirm(); } finally { Environment.SetEnvironmentVariable("DSTORE_LOCATION", null); }
        Assert.Equal(new[] { 121.5, 25.0 }, Me.Gps);
        string near = Run("show SocialScript");
        Assert.Equal(10, Count(near, "NameText: Guest"));
        // The nearest other player is 0.001 degrees of longitude away at latitude 25, about 111.3
        // km × 0.001 × cos 25° ≈ 100.9 m, so either rounding to 100 or 101 is accepted.
        Assert.Matches("RevenueText: 10[01] m", near);
        // After paging on, all twelve other players are shown, as the count expects.
        Assert.Equal(12, Count(Run("SocialScript.NextFriend", "show SocialScript"), "NameText: Guest"));
    }

    [Fact]
    public void FollowAndLikeChangeTheCounts()
    {
        var b = NewPlayer();
        EnterStreet();
        Run("SocialScript.SetStreetType FATE", "FriendInfoPanel.Click");
        // Follow and like each toggle, so pressing both a second time below undoes them on the
        // server and in the labels.
        string shown = Run("SocialScript.Follow", "SocialScript.ThumbUp", "show SocialScript");
        Assert.Contains("FollowText: Unfollow", shown);
        Assert.Contains("FollowValueText: Followers 1", shown);
        Assert.Contains("ThumbUpText: Unlike", shown);
        Assert.Contains("ThumbUpValueText: Likes 1", shown);
        Assert.Equal(1, b.Followers);
        Assert.Equal(1, b.ThumbsUp);
        shown = Run("SocialScript.Follow", "SocialScript.ThumbUp", "show SocialScript");
        Assert.Contains("FollowValueText: Followers 0", shown);
        Assert.Contains("ThumbUpText: Like", shown);
        Assert.Equal(0, b.ThumbsUp);
    }

    [Fact]
    public void ReceivedRequestIsAcceptedAndTheFriendRemovedAfterAConfirm()
    {
        string token;
        var b = NewPlayer(out token);
        // The guest must exist before b can address a friend request to its id.
        EnterStoreAsGuest();
        As(token, "game/social/addFriend/" + Me.Id);
        EnterStreet();
        Run("SocialScript.ShowIntercationPanel", "InteractionPanel.SocialHistory", "SocialRecordPanel.ClickInvited");
        Assert.Contains("NameText: " + b.Name, Run("show InvitedPanel"));
        Tap(Find<InvitedPanel>(), "AgreeButton");
        // Accepting makes the friendship mutual on the server and removes b's pending invite, as
        // the asserts below check.
        Assert.Contains("FriendCountText: Friends 1/50", Run("show InvitedPanel"));
        Assert.Equal(new[] { b.Id }, Me.Friends);
        Assert.Equal(new[] { Me.Id }, b.Friends);
        Assert.Empty(b.Invites);

        Select(b.Id);
        Assert.Contains("Remove friend", Run("SocialScript.ShowIntercationPanel", "show SocialScript"));
        // For an existing friend the same add-friend action opens a removal prompt instead of
        // sending a request.
        Assert.Contains("Remove " + b.Name + " from friends?", Run("InteractionPanel.AddFriend", "show UIManager"));
        Confirm();
        Assert.Empty(Me.Friends);
        Assert.Empty(b.Friends);
        Assert.Contains("Add friend", Run("show SocialScript"));
    }

    [Fact]
    public void FindAPlayerByAccountGoesToHisStore()
    {
        var b = NewPlayer();
        EnterStreet();
        // Searching by account number takes the guest to that player's store view, shown by the Go
        // button and the player's name panel.
        string shown = Run("SocialScript.ShowIntercationPanel", "InteractionPanel.Find", "FindFriendPanel.findAccountInput " + b.Account, "FindFriendPanel.ClickConfirm", "show SocialScript");
        Assert.Contains("Text: Go", shown);
        Assert.Contains("NameText: Guest", shown);
        Assert.Contains("ManagerText: Interact", shown);
    }

    [Fact]
    public void FriendRequestsAreRefusedWhenPendingFullOrUnknownAndCanBeRejected()
    {
        string token;
        var b = NewPlayer();
        var c = NewPlayer(out token);
        var d = NewPlayer();
        var e = NewPlayer();
        EnterStoreAsGuest();
        // c's request to the guest is sent before the guest reaches the street, so it is waiting
        // in the received list.
        As(token, "game/social/addFriend/" + Me.Id);
        // Forty-seven placeholder friends put the list near the 50 shown as its cap elsewhere, so
        // the requests to b and d below are expected to leave no room for e.
        EnterStreet(me => me.Friends.AddRange(Enumerable.Range(0, 47).Select(i => "gone" + i)));
        Run("SocialScript.SetStreetType FATE");
        Select(b.Id);
        Assert.Contains("Request sent", Run("SocialScript.ShowIntercationPanel", "InteractionPanel.AddFriend", "show SocialScript"));
        // Waiting longer than the 3 s message time clears the "Request sent" text so the next
        // `Toast` reads a fresh message.
        Run("wait 4");
        // A second request to the same player is refused and leaves b with only one invite.
        Assert.Contains("A friend request is already waiting.", Toast(Find<InteractionPanel>().AddFriend));
        Assert.Single(b.Invites);
        Select(d.Id);
        Run("SocialScript.ShowIntercationPanel", "InteractionPanel.AddFriend", "wait 4");
        Select(e.Id);
        Run("SocialScript.ShowIntercationPanel");
        Assert.Contains("Your friend list is full.", Toast(Find<InteractionPanel>().AddFriend));
        Assert.Empty(e.Invites);

        Run("InteractionPanel.SocialHistory", "SocialRecordPanel.ClickInvited");
        // Rejecting c's request drops it from c's invites without adding c as a friend.
        Tap(Find<InvitedPanel>(), "DeleteButton");
        Assert.Empty(c.Invites);
        Assert.DoesNotContain(c.Id, Me.Friends);

        Run("InteractionPanel.Find", "FindFriendPanel.findAccountInput 999000111");
        // An unknown account number gives the not-found message; the pause before the next attempt
        // lets that message go.
        Assert.Contains("That player or request was not found.", Toast(Find<FindFriendPanel>().ClickConfirm));
        Run("wait 4", "FindFriendPanel.findAccountInput " + Me.Account);
        Assert.Contains("You cannot add yourself.", Toast(Find<FindFriendPanel>().ClickConfirm));
    }

    [Fact]
    public void BoughtGiftReachesTheFriendAndHisRecordGoesBack()
    {
        string token;
        var b = NewPlayer(out token);
        // One gift entry: each unit gives 5 of the item for 50 coins.
        EnterStreet(me => me.Gifts = JArray.Parse("[{type:101101,num:5,price:[990001,50],sent:false}]"));
        int had = b.Materials.TryGetValue(101101, out int n) ? n : 0;
        Run("SocialScript.SetStreetType FATE");
        Select(b.Id);
        string panel = Run("SocialScript.ShowIntercationPanel", "InteractionPanel.BuyGift", "show SocialGiftPanel");
        Assert.Contains("TimesText: 3 gifts left", panel);
        Assert.Contains("PriceText: 50", panel);
        // One `AddAmount` step raises the amount from 1 to 2, so 2 × 5 = 10 items and 2 × 50 = 100
        // coins, as asserted.
        string amount = Run("SocialGiftItem.Click", "SocialGiftPanel.AddAmount 1", "show SocialGiftPanel");
        Assert.Contains("NumberText: 10", amount);
        Assert.Contains("SelectAmountObj/PriceText: 100", amount);
        Run("SocialGiftPanel.ConfrimSend");
        Assert.Contains("Sent.", Toast(Find<SocialGiftPanel>().FinalConfirm));
        Assert.Contains("TimesText: 2 gifts left", Run("show SocialGiftPanel"));
        // The guest's coins are expected to drop from 3000 by exactly that 100, and b to gain the
        // 10 items plus one record naming the sender.
        Assert.Equal(3000 - 100, Me.Coin);
        Assert.Equal(had + 10, b.Materials[101101]);
        Assert.Equal(Me.Id, (string)b.Records.Single()["fromId"]);

        // the friend's side: a record with a go button that leads back to the sender's store
        lock (Server.SyncRoot) b.Gifts = JArray.Parse("[{type:101101,num:5,price:[990001,50],sent:false}]");
        // b buys one unit from its own gift list and sends it to the guest, so the guest gets a
        // record of 5 items it can follow back.
        As(token, "game/social/buyGiftSend?playerId=" + Me.Id + "&index=0&num=1&total_num=5&cost=50");
        string records = Run("InteractionPanel.SocialHistory", "show SocialRecordPanel");
        Assert.Matches("RecordInfo: A friend gave you .+ x5\\.", records);
        Tap(Find<SocialRecordPanel>(), "GoButton");
        Assert.Contains("Text: Go", Run("show SocialScript"));
    }

    [Fact]
    public void AGiftSentRaisesTheSocialLevelAndTheGiftsLeftOutlastARestart()
    {
        // The test runs at a fixed point in the week so the three days of decay do not cross a
        // week boundary.
        AtMidWeek();
        var b = NewPlayer();
        EnterStreet(me => { me.Gifts = JArray.Parse("[{type:101101,num:5,price:[990001,50],sent:false}]"); me.SocialExp = 65; me.SendUpdate = Server.Now.AddDays(-3); });
        Run("SocialScript.SetStreetType FATE");
        Select(b.Id);
        Run("SocialScript.ShowIntercationPanel", "InteractionPanel.BuyGift", "SocialGiftItem.Click", "SocialGiftPanel.ConfrimSend", "SocialGiftPanel.FinalConfirm");
        // three days without a gift took 10 + 10 + 5: 40 left, and the gift's 10 more
        Assert.Equal((50, 50, 2), (Me.SocialExp, UserManager.Instance.PlayerSocialData.socialExp, UserManager.Instance.PlayerSocialData.socialLevel));
        Assert.Contains("LevelText: Lv 2", Run("show SocialGiftPanel"));
        Assert.Equal(2, UserManager.Instance.PlayerSocialData.need.Count(n => n.open));   // a second wanted item opens

        // After a restart and fresh login the remaining count still reads 2, so it comes from
        // saved or server state rather than only from the open panel.
        Restart();
        Run("tap AccountPanel", "wait 2", "DSceneManager.LoadSocial", "SocialScript.SetStreetType FATE");
        Select(b.Id);
        Assert.Contains("TimesText: 2 gifts left", Run("SocialScript.ShowIntercationPanel", "InteractionPanel.BuyGift", "show SocialGiftPanel"));
    }

    [Fact]
    public void SendingAGiftFromTheOwnMenuChoosesAFriendFirst()
    {
        var b = NewPlayer();
        // The friendship is set on both players so b appears in the guest's own send-gift list.
        EnterStreet(me => { me.Friends.Add(b.Id); b.Friends.Add(me.Id); });
        Run("SocialScript.ShowIntercationPanel", "InteractionPanel.SendGift");
        Assert.Contains("NameText: Guest", Run("show SendGiftPanel"));
        string gift = Run("tap SendGiftItem(Clone)", "show SocialGiftPanel");
        Assert.Contains("TimesText: 3 gifts left", gift);
        // Choosing the row resolves b through the friend list, which the manager can then look up
        // by id.
        Assert.Equal(b.Id, SocialManager.Instance.GetFriend(b.Id).playerId);

        var giftPanel = Find<SocialGiftPanel>();
        // A free refresh followed by returning and reopening the gift panel must keep its
        // countdown running, checked by the text changing over two seconds.
        Run("SocialGiftPanel.Refresh", "UIManager.ReturnPanel", "tap SendGiftItem(Clone)");   // shown again after a free refresh: its countdown runs on
        string countdown = giftPanel.countdownText.text;
        Run("wait 2");
        Assert.NotEqual(countdown, giftPanel.countdownText.text);
    }

    [Fact]
    public void AFriendsShopShowsTheBlocksHisSocialLevelOpens()
    {
        var b = NewPlayer();
        EnterStreet();
        Run("SocialScript.SetStreetType FATE");
        Select(b.Id);
        string shop = Run("SocialScript.ShowIntercationPanel", "InteractionPanel.Shop", "show FriendShopPanel");
        // Only one block is open and empty, so exactly one placeholder text appears.
        Assert.Equal(1, Count(shop, "NoneText: Nothing here"));   // the first of four blocks is open at social level 1
    }

    [Fact]
    public void GiftsAreLimitedByLevelAndTimesAndTheListRefreshesFreeThenForSoySauce()
    {
        var b = NewPlayer();
        var c = NewPlayer();
        lock (Server.SyncRoot) c.RevenueLevel = 3;
        // This gift is refused for b, whose level was not raised, and accepted for c, raised to
        // level 3 on the server.
        EnterStreet(me => me.Gifts = JArray.Parse("[{type:101201,num:5,price:[990001,90],sent:false}]"));
        int had = c.Materials.TryGetValue(101201, out int n) ? n : 0;
        Run("SocialScript.SetStreetType FATE");
        Select(b.Id);
        Run("SocialScript.ShowIntercationPanel", "InteractionPanel.BuyGift");
        Assert.Contains("Your friend's level is too low for this gift.", Toast(Find<SocialGiftItem>().Click));
        Select(c.Id);
        Run("SocialScript.ShowIntercationPanel", "InteractionPanel.BuyGift");
        // Three sends of one unit each use up the gifts left, costing 3 × 90 = 270 coins and
        // giving c 3 × 5 = 15 items.
        for (int i = 0; i < 3; i++) Run("SocialGiftItem.Click", "SocialGiftPanel.ConfrimSend", "SocialGiftPanel.FinalConfirm");
        // The wait lets the last send's message go before the refusal is read.
        Run("wait 10");
        Assert.Contains("No more gifts can be sent now.", Toast(Find<SocialGiftItem>().Click));
        Assert.Equal(had + 15, c.Materials[101201]);
        Assert.Equal(3000 - 270, Me.Coin);

        // Three refreshes use up the free ones; the fourth asks for soy sauce, and the confirmed
        // paid refresh is counted once on the server.
        Assert.Contains("FreeText: Free refresh 0/3", Run("SocialGiftPanel.Refresh", "SocialGiftPanel.Refresh", "SocialGiftPanel.Refresh", "show SocialGiftPanel"));
        Assert.Contains("Spend 10 Soy sauce to refresh?", Run("SocialGiftPanel.Refresh", "show UIManager"));
        Confirm();
        Assert.Equal(10, Me.SoySauce);
        Assert.Equal(1, Me.GiftRefresh);
    }

    [Fact]
    public void OwnShopShowsItsBlocksAndTheWantedItemsAreChosen()
    {
        EnterStreet();
        string shop = Run("SocialScript.ShowIntercationPanel", "InteractionPanel.MyShop", "show FriendShopPanel");
        Assert.Contains("ShopTitleText: For sale", shop);
        // Two open blocks are empty and three more still need a level.
        Assert.Equal(2, Count(shop, "NoneText: Nothing here"));
        Assert.Equal(3, Count(shop, "OpenText: Needs level"));
        Assert.Contains("This is your friend's shop", Run("show TutorialGodVoiceScript"));
        Run("FriendShopPanel.EditNeed");
        // The first item offered in the need list is chosen, which fills one of the two empty
        // blocks.
        Find<NeedSelectPanel>().giftContent.GetChild(0).GetComponent<NeedItemPanel>().Click();
        Run("NeedSelectPanel.Confirm");
        Assert.NotEqual(0, Me.Needs.Single());
        Assert.Equal(1, Count(Run("show FriendShopPanel"), "NoneText: Nothing here"));
        Assert.False(Find<FriendShopPanel>().needNoticeObj.activeSelf);
    }

    [Fact]
    public void AnotherPlayersMenuShopActionBarPopupAndTags()
    {
        var b = NewPlayer();
        // A personality tag on b is shown on the street by its label once b is selected.
        lock (Server.SyncRoot) b.PersonalityTags.Add(881001);
        EnterStreet();
        Run("SocialScript.SetStreetType FATE");
        Select(b.Id);
        string street = Run("SocialScript.ShowIntercationPanel", "show SocialScript");
        Assert.Contains("Cheerful", street);
        // The trailing newline makes each button label match whole, so a longer label starting
        // with the same word does not pass.
        foreach (var button in new[] { "Buy gift", "Profile", "Shop", "Add friend", "Chat" }) Assert.Contains("Text: " + button + "\n", street);
        string shop = Run("InteractionPanel.Shop", "show FriendShopPanel");
        Assert.Contains(b.Name + "'s shop", shop);
        Assert.Contains("ProfileText: Profile", shop);
        Assert.Contains("TitleText: Buy gift", Run("ActionPanel.ClickBuyGift", "show SocialGiftPanel"));

        // The profile panel is opened directly on top and bound to b, so its buttons act on b.
        UIManager.Instance.ShowPanelOnTop("PlayerInfoPanel").GetComponent<PlayerInfoPanel>().InitPlayer(b.Id);
        Assert.Contains("NameText: " + b.Name, Run("show PlayerInfoPanel"));
        Assert.Contains("AddFriendText: Request sent", Run("PlayerInfoPanel.ClickAddFriend", "wait 4", "show PlayerInfoPanel"));
        Run("PlayerInfoPanel.ClickReport", "ReportPanel.reasonInput spam");
        Assert.Contains("Sent.", Toast(Find<ReportPanel>().ClickConfirm));
        // The server stores each report as the reporter's id followed by the reason.
        Assert.Equal(new[] { Me.Id + ": spam" }, b.Reports);
    }

    [Fact]
    public void VisitingAStoreFromTheStreetCountsAVisit()
    {
        var b = NewPlayer();
        EnterStreet();
        Run("SocialScript.SetStreetType FATE");
        Select(b.Id);
        var visitable = UnityEngine.Object.FindObjectsOfType<AppearancePicture>().Where(a => a.clickImage.raycastTarget).ToList();   // not the player's own
        // The index is taken in the filtered list and passed to the `tap` command, so both must
        // list the pictures in the same order.
        Assert.Contains("Visit Guest", Run("tap clickImage[" + visitable.FindIndex(a => a.playerId == b.Id) + "]", "show UIManager"));
        Confirm();
        Assert.Equal(DSceneManager.SceneType.FRIEND_STORE, DSceneManager.Instance.CurrentScene);
        Assert.Equal(1, b.Visits);
        // Visiting b's store shows b's store level, 1, not the guest's raised level.
        Assert.Contains("mainRevenueLevelValue: 1", Run("show StoreMainUI"));
    }

    [Fact]
    public void TappingTheOwnPictureOnTheStreetDoesNothing()
    {
        EnterStreet();
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AppearancePicture>(), a => a.playerId == Me.Id);
        // The guest's own picture is on the street but its click image is inactive, so the tap
        // finds nothing to press.
        Assert.Equal("error: no active clickImage\n", Run("tap clickImage"));
    }

    [Fact]
    public void BindingCodeLinksTwoPlayersAndUnbindsAfterTwoConfirms()
    {
        var b = NewPlayer();
        EnterStreet();
        string page = Run("FriendInfoPanel.Click", "InviteFriendPanel.UpdateContent", "show FindFriendPanel");
        Assert.Contains("CountText: 0/5", page);
        Assert.Contains("SerialText: " + Me.Account, page);
        Assert.Contains("InviteCardPanel(Clone)/RewardTimesText: 0/5", page);
        // The image comes back from the server, so its width shows a real code was loaded rather
        // than an empty sprite.
        Assert.True(Find<InviteCardPanel>().qrcodeImage.sprite.texture.width > 100);   // the QR code of the invite link, from the server
        var log = new System.IO.StringWriter();
        var stdout = Debug.Output;
        // Debug output is redirected to capture what the share call logs, and restored in
        // `finally` even if the call throws.
        Debug.Output = log;
        try { Run("InviteCardPanel.Share"); } finally { Debug.Output = stdout; }
        Assert.Contains("[NativeShare] share sheet", log.ToString());
        Assert.Contains("https://dstore.page.link", log.ToString());
        // Submitting b's account binds both players on the server and raises the count to 1 of 5.
        Assert.Contains("CountText: 1/5", Run("InviteFriendPanel.SerialInputField " + b.Account, "InviteFriendPanel.SubmitSerial", "show FindFriendPanel"));
        Assert.Equal(new[] { b.Id }, Me.BindAccount);
        Assert.Equal(new[] { Me.Id }, b.BindAccount);
        Tap(Find<InviteFriendPanel>(), "RefreshButton");
        // Refreshing replaces the shown serial with the guest's current bind token.
        Assert.Contains("SerialText: " + Me.BindToken, Run("show FindFriendPanel"));

        Assert.Contains("NameText: Guest", Run("FindFriendPanel.ClickCancel", "FriendInfoPanel.Click", "InviteFriendPanel.UpdateContent", "show FindFriendPanel"));
        Run("InviteFriendFrame.Click");
        // Unbinding asks twice, and only after both confirmations is the binding removed from both
        // players.
        Confirm();
        Confirm();
        Assert.Empty(Me.BindAccount);
        Assert.Empty(b.BindAccount);
    }

    [Fact]
    public void BindingRewardsWaitForTheBoundFriendsLevel()
    {
        var b = NewPlayer();
        lock (Server.SyncRoot) b.RevenueLevel = 5;
        // b is already bound and at level 5, which is enough for the first reward frame but not
        // the second.
        EnterStreet(me => { me.Bound.Add(b.Id); me.BindCount = 1; });
        Run("FriendInfoPanel.Click", "InviteFriendPanel.UpdateContent");
        var frames = UnityEngine.Object.FindObjectsOfType<InviteRewardFrame>();
        Assert.Contains("The reward conditions are not met yet.", Toast(frames[1].GetReward));
        frames[0].GetReward();
        PlayerLoop.RunUntilSettled();
        // The first reward gives 70 soy sauce, records b under that reward, and disables its
        // button so it cannot be claimed again.
        Assert.Equal(70, Me.SoySauce);
        Assert.Equal(new[] { b.Id }, Me.BindRewards[1]);
        Assert.False(frames[0].getButton.interactable);
    }

    [Fact]
    public void StreetIsGatedByLevelThenByABoundAccountAndFacebookFriendsAreInvited()
    {
        EnterStoreAsGuest();
        // A guest below store level 3 cannot enter the street and only gets the message.
        Assert.Contains("Reach store level 3 to unlock.", Toast(() => DSceneManager.Instance.LoadSocial()));
        EnterStreet(me => me.RevenueLevel = 10);
        // At a higher level the street still asks the guest to link an account before play
        // continues.
        Assert.Contains("Link your account to keep playing on the street.", Run("show EnterSocialRestrictPanel"));
        Run("EnterSocialRestrictPanel.BindFB", "DSceneManager.LoadSocial");
        Assert.Equal(DSceneManager.SceneType.SOCIAL, DSceneManager.Instance.CurrentScene);

        string invitable = Run("UIManager.ShowPanel InvitePanel", "show FacebookInvite");   // the Facebook friends who do not play
        Assert.Equal(3, Count(invitable, "NameObject: "));
        Assert.Contains("NameObject: Ann", invitable);
        // Ticking the first row's toggle marks that friend, and inviting stores the friend's
        // account id on the server.
        Run("FriendScript[0].toggleObject true", "FacebookInvite.Invite");   // the row's toggle marks it
        Assert.Equal(new[] { "100000000000002" }, Me.InvitedAccount);
        // Registering with an empty body carries no Facebook token, so the server must answer with
        // an error instead of a player.
        var empty = new HttpClient().PostAsync(Server.BaseUrl + "login/registerWithFacebook", new StringContent("{}")).Result.Content.ReadAsStringAsync().Result;
        Assert.Contains("90021", empty);   // no Facebook token, no player
    }
}
