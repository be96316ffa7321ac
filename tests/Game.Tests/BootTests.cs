/*
 * Tests of booting and accounts: the terms check, guest, password, phone and Facebook registration
 * and login, binding a guest, restarts against saved or lost accounts, resuming after pauses, the
 * server's clock, the revenue HUD, a full bag and the sound settings. Each test reads results from
 * the server's player list and request log and from the client's scene and managers. Restart with
 * newDevice set is used wherever the next login must find the account again from scratch.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    /// <summary>
    /// Throws unless the server holds exactly one player.
    /// </summary>
    GameServer.Player Player { get { return Server.Players.Single(); } }

    /// <summary>
    /// Opens the given panel, picks the region, types the number and sends; the number goes without
    /// its leading zero.
    /// </summary>
    void Phone(string panel, string region, string number)
    {
        Run(panel, "AccountPanel.ClickSelectRegion", "RegionSelectPanel.SelectRegion " + region, "AccountPanel.phoneNumberInput " + number, "AccountPanel.ClickSend");
        // Types the code that PhoneAuthProvider.LastSmsCode holds after the send, then verifies.
        Run("AccountPanel.phoneVerifyInput " + Firebase.Auth.PhoneAuthProvider.LastSmsCode, "AccountPanel.ClickVerifyPhone");
    }

    [Fact]
    public void RefusingTheTermsKeepsContinueDisabled()
    {
        var logo = Find<LogoScript>();
        Run("LogoScript.agreeCheck true", "LogoScript.agreeCheck false", "tap ContinueBtn");   // the check box and the button as wired
        Assert.False(logo.continueBtn.interactable);
        // The button text stays the same whether or not it is enabled.
        Assert.Contains("ToPlayerInfoPanel/ContinueBtn/ContinueText: Continue", Run("show LogoScript"));
        Run("LogoScript.agreeCheck true");
        Assert.True(logo.continueBtn.interactable);
        Run("tap ContinueBtn");
        // Continue leads to the register panel, where the guest start is offered.
        Assert.Contains("RegisterPanel/RegisterAccountText: Start as guest", Run("show LogoScript"));
        Run("tap RegisterAccountText", "tap SkipButton");
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
    }

    [Fact]
    public void TheServersClockKeepsAPauseAfterARestart()
    {
        // The server keeps its state in this file, and both starts below read the same file.
        string state = System.IO.Path.Combine(dataFolder, "server.json");
        Server.Stop();
        Start.StartServer(state);
        EnterStoreAsGuest();
        // A two-hour pause moves the server's clock, and after a stop and a start from the file
        // the server is still about 2 hours ahead of real UTC.
        Run("pause 7200");
        Server.Stop();
        Start.StartServer(state);
        Assert.InRange((Server.Now - DateTime.UtcNow).TotalHours, 1.9, 2.1);
    }

    [Fact]
    public void RegisterAsGuestReachesTheStore()
    {
        EnterStoreAsGuest();
        Assert.Single(Server.Players);
        Assert.Contains("mainRevenueLevelValue: 1", Run("show StoreMainUI"));
        Assert.Contains("CoinText: 3000", Run("show MainUIScript"));
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
        // Frame exceptions are checked as well, so an error in the store HUD fails the test even
        // when the scene loads.
        Assert.DoesNotContain(PlayerLoop.Exceptions, e => e.ToString().Contains("StoreMainUI"));
    }

    [Fact]
    public void LoggingInAgainFindsTheSavedAccount()
    {
        EnterStoreAsGuest();
        Restart();
        // After a restart the logo shows the saved account.
        Assert.Contains("AccountText: " + AccountManager.Instance.AccountDisplay, Run("show LogoScript"));
        Run("LogoScript.ClickLogin");
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
        // The login uses the saved account and password and asks the server for a custom token.
        Assert.Contains("POST login/getCustomTokenWithPassword", Server.Requests);
        Assert.Equal(Player.Id, UserManager.Instance.playerId);
    }

    [Fact]
    public void ASavedAccountTheServerLostGoesBackToRegister()
    {
        EnterStoreAsGuest();
        Server.Stop();
        // With no state file given, the new server does not know the saved account.
        Start.StartServer();
        Restart();
        Assert.Contains("This account no longer exists", Run("show UIManager"));
        Run("tap Close", "LogoScript.ContinueGame");
        Assert.Contains("RegisterAccountText: Start as guest", Run("show LogoScript"));
        // After the message, the client drops the saved account data.
        Assert.False(AccountManager.Instance.HasAccountData());
    }

    [Fact]
    public void SetAPasswordCopyTheAccountAndChangeToItOnAnotherDevice()
    {
        EnterStoreAsGuest();
        string account = Player.Account;
        Run("UIManager.ShowPanelOnTop AccountPanel", "AccountPanel.InitData CHANGE_PASSWORD");
        Assert.Contains("AccountText: Account: " + AccountManager.Instance.AccountDisplay, Run("show AccountPanel"));
        Run("AccountPanel.ClickCopyAccount");
        Assert.Equal(account, UniClipboard.GetText());
        // The check field holds abc124, so the passwords differ and no password is stored.
        Run("AccountPanel.passwordInput abc123", "AccountPanel.passwordCheckInput abc124", "AccountPanel.OnPasswordChange", "AccountPanel.ClickChangePassword");
        Assert.False(Player.HasPassword);
        Run("AccountPanel.passwordCheckInput abc123", "AccountPanel.OnPasswordChange", "AccountPanel.ClickChangePassword");
        Assert.True(Player.HasPassword);
        // A successful change closes the account panel.
        Assert.Null(UnityEngine.Object.FindObjectOfType<AccountPanel>());

        Restart(newDevice: true);
        Run("LogoScript.ClickSwitchAccount", "LogoScript.ClickInputAccount", "AccountPanel.loginAccountInput 12345", "AccountPanel.loginPasswordInput abc123", "AccountPanel.ClickLogin");
        // 12345 is refused as not an account number.
        Assert.Contains("That is not an account number.", Run("show UIManager"));
        Run("tap Close", "AccountPanel.loginAccountInput " + account, "AccountPanel.loginPasswordInput abc999", "AccountPanel.ClickLogin");
        Assert.Contains("The account and password do not match.", Run("show UIManager"));
        Run("tap Close", "AccountPanel.loginPasswordInput abc123", "AccountPanel.ClickLogin");
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
        Assert.Equal(account, AccountManager.Instance.Account);
        Assert.Single(Server.Players);
    }

    [Fact]
    public void RegisterLogInAndBindWithAPhoneNumber()
    {
        // Sending before a region is chosen is refused.
        Run("LogoScript.agreeCheck true", "LogoScript.AgreeChanged", "LogoScript.ContinueGame", "LogoScript.ClickRegisterPhone", "AccountPanel.ClickSend");
        Assert.Contains("Please select a region.", Run("show UIManager"));
        Run("AccountPanel.ClickSelectRegion");
        Assert.Contains("RegionItem_JP/RegionText: Japan +81", Run("show RegionSelectPanel"));
        // Code 000000 is wrong, so no player is created.
        Run("RegionSelectPanel.SelectRegion TW", "AccountPanel.phoneNumberInput 0912345678", "AccountPanel.ClickSend", "AccountPanel.phoneVerifyInput 000000", "wait 3", "AccountPanel.ClickVerifyPhone");
        Assert.Contains("Verification failed.", Run("show UIManager"));
        Assert.Empty(Server.Players);
        Run("AccountPanel.phoneVerifyInput " + Firebase.Auth.PhoneAuthProvider.LastSmsCode, "AccountPanel.ClickVerifyPhone", "OpeningMovieScript.SkipOp");
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
        // 0912345678 with region TW is stored as +886912345678, the leading zero dropped.
        Assert.Equal("+886912345678", Player.PhoneNumber);

        Restart(newDevice: true);
        // Logging in from a new device with the same number without its zero finds the same
        // player.
        Phone("LogoScript.ClickLoginPhone", "TW", "912345678");
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
        Assert.Equal(Player.Id, UserManager.Instance.playerId);

        Restart(newDevice: true);
        Run("LogoScript.ClickRegisterGuset", "OpeningMovieScript.SkipOp", "UIManager.ShowPanel EnterSocialRestrictPanel");
        Assert.False(FirebaseManager.Instance.IsBinding());
        // The guest binds a JP number, and the account panel closes after binding.
        Phone("EnterSocialRestrictPanel.BindPhone", "JP", "9012345678");
        Assert.Null(UnityEngine.Object.FindObjectOfType<AccountPanel>());
        Assert.True(FirebaseManager.Instance.IsBinding());

        // The link is seen on another device: its number reaches the bound guest, and no one else may take it
        string guest = UserManager.Instance.playerId;
        Restart(newDevice: true);
        Phone("LogoScript.ClickLoginPhone", "JP", "9012345678");
        Assert.Equal(guest, UserManager.Instance.playerId);
        Restart(newDevice: true);
        Run("LogoScript.ClickRegisterGuset", "OpeningMovieScript.SkipOp", "UIManager.ShowPanel EnterSocialRestrictPanel");
        Phone("EnterSocialRestrictPanel.BindPhone", "TW", "912345678");
        // The TW number already belongs to the phone-registered player, so the bind is refused and
        // the guest stays unbound.
        Assert.Contains("already associated with a different user", Run("show UIManager"));
        Assert.False(FirebaseManager.Instance.IsBinding());
    }

    [Fact]
    public void RegisterLogInAndBindWithFacebook()
    {
        Run("LogoScript.agreeCheck true", "LogoScript.AgreeChanged", "LogoScript.ContinueGame", "LogoScript.ClickRegisterFacebook", "OpeningMovieScript.SkipOp");
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
        Assert.Equal(Facebook.Unity.FacebookTestUser.UserId, Player.FacebookId);
        Restart(newDevice: true);
        Run("LogoScript.ClickSwitchAccount", "LogoScript.ClickFacebookLogin");
        Assert.Equal(Player.Id, UserManager.Instance.playerId);

        // On the first pass a new guest binds a second test user id; on the second pass a further
        // guest tries the same id.
        for (int i = 0; i < 2; i++)
        {
            Restart(newDevice: true);
            if (i == 0) Facebook.Unity.FacebookTestUser.UserId = "100000000000002";
            Run("LogoScript.ClickRegisterGuset", "OpeningMovieScript.SkipOp", "UIManager.ShowPanel EnterSocialRestrictPanel", "EnterSocialRestrictPanel.BindFB");
            // The second guest's record gets no Facebook id because the id is already bound.
            Assert.Equal(i == 0 ? "100000000000002" : null, Server.FindPlayer(AccountManager.Instance.id).FacebookId);
        }
        Assert.Contains("already associated with a different user", Run("show UIManager"));   // the sign-in refuses a Facebook user already linked
    }

    [Fact]
    public void ResumingAfterALongPauseLogsInAgain()
    {
        EnterStoreAsGuest();
        // Counts logins so far, so the checks below count only the ones the pauses cause.
        int logins = Server.Requests.Count(r => r == "POST login/login");
        // After ten minutes the client only syncs the time: no new login, and the clocks agree
        // within 5 seconds.
        Run("pause 600");
        Assert.Contains("GET login/timeSync", Server.Requests);
        Assert.Equal(logins, Server.Requests.Count(r => r == "POST login/login"));
        Assert.True(Math.Abs((Server.Now - DNetworkManager.Now).TotalSeconds) < 5);
        Run("pause 2400");
        // After the longer pause exactly one more login is made, and the scene stays in the store.
        Assert.Equal(logins + 1, Server.Requests.Count(r => r == "POST login/login"));
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
    }

    [Fact]
    public void AfterALoginTheHudShowsTheCoinsTheNextSettleGives()
    {
        EnterStoreAsGuest();
        // The HUD text is taken right after the re-login, before any settlement is asked for.
        string hud = Run("pause 2700", "show MainUIScript");   // a long pause logs in again
        Run("DNetworkManager.CalculateRevenue");
        Assert.InRange(Player.Coin, 3030, 3040);
        // The HUD already showed the amount that the settlement then gives.
        Assert.Contains("CoinText: " + Player.Coin + "\n", hud);
        // The server's clock is moved 20 minutes ahead, so the next settlement covers that time as
        // well.
        Server.ClockOffset += TimeSpan.FromMinutes(20);
        Restart();
        hud = Run("LogoScript.ClickLogin", "show MainUIScript");
        Run("DNetworkManager.CalculateRevenue");
        Assert.InRange(Player.Coin, 3045, 3055);
        Assert.Contains("CoinText: " + Player.Coin + "\n", hud);
    }

    [Fact]
    public void ABagFullAnswerOffersToExpandAndShortCoinsOpenBuyCoin()
    {
        EnterStoreAsGuest();
        lock (Server.SyncRoot) { Player.Materials[101101] = 80; Player.RevenueLevel = 2; }
        Run("pause 2400", "DSceneManager.LoadShop", "MarketItem.BuyRequest");
        Assert.Contains("Your bag is full.", Run("show UIManager"));
        Run("tap Close");
        // Closing the full-bag message offers 50 more slots for 5000 coins, more than the player
        // holds.
        Assert.Contains("Spend 5000 Coins to add 50 slots?", Run("show UIManager"));
        Run("tap ConfirmButton");
        Assert.Contains("Not enough coins. Buy more?", Run("show UIManager"));
        Run("tap ConfirmButton");
        Assert.NotNull(Find<BuyCoinPanel>());
        // The refused expansion leaves the capacity id at 1.
        Assert.Equal(1, Player.CapacityId);

        lock (Server.SyncRoot) Player.Coin = 6000;
        // With 6000 coins the expansion goes through, capacity 100 + 50 = 150, and 1000 coins are
        // left.
        Run("pause 2400", "DSceneManager.LoadShop", "MarketItem.BuyRequest", "tap Close", "tap ConfirmButton");
        Assert.Equal(2, Player.CapacityId);
        Assert.Equal(150, UserManager.Instance.PlayerBag.GetBagCapacity());
        Assert.Contains("CoinText: 1000", Run("show MainUIScript"));
    }

    [Fact]
    public void AnEndedSessionLogsInSilentlyAndAnUnreachableServerSaysSo()
    {
        EnterStoreAsGuest();
        Server.EndSessions();
        int sent = Server.Requests.Count;
        Run("DNetworkManager.CalculateRevenue");
        // A request after the sessions ended is followed by one login with no pop-up, in this
        // order.
        Assert.Equal(new[] { "POST login/calculateRevenue", "POST login/login" }, Server.Requests.Skip(sent).Where(r => r.StartsWith("POST login/")));
        Assert.DoesNotContain("PopUpContent", Run("show UIManager"));
        Server.Stop();
        Run("DNetworkManager.CalculateRevenue");
        // With the server stopped, the same call shows the connection message.
        Assert.Contains("Cannot reach the server. Please try again.", Run("show UIManager"));
    }

    [Fact]
    public void MusicAndSoundsPlayWithTheTablesVolumeAndPitch()
    {
        EnterStoreAsGuest();
        var sources = Find<AudioSourceManager>().GetComponentsInChildren<AudioSource>();
        var music = sources.Single(s => s.name.StartsWith("StoreMusic") && s.isPlaying);
        Assert.True(music.loop);
        // The store music loops at volume 0.85 to three decimal places.
        Assert.Equal(0.85f, music.volume, 3);
        Run("MainUIScript.ClickShop");
        var click = Find<AudioSourceManager>().GetComponentsInChildren<AudioSource>().Single(s => s.name.StartsWith("SFX_Click"));
        Assert.InRange(click.pitch, 0.95f, 1.05f);
        // The click sound's pitch varies within 5% of 1, and this play is not exactly 1.
        Assert.NotEqual(1f, click.pitch);
    }

    [Fact]
    public void SettlingRevenueShowsTheCoinsEarned()
    {
        EnterStoreAsGuest();
        Run("wait 600", "DNetworkManager.CalculateRevenue");
        // Coins earned over the ten minutes, above the guest's starting 3000.
        long earned = Player.Coin - 3000;
        Assert.True(earned > 0);
        string shown = Run("show UIManager");
        Assert.Contains("itemNameText: Coins", shown);
        Assert.Contains("itemNumText: x" + earned, shown);
        // The pop-up lists the coins earned, and the HUD shows the new total.
        Assert.Contains("CoinText: " + Player.Coin, shown);
    }
}
