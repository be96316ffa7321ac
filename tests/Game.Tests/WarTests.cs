using System.Linq;
using Xunit;

// War: the guest's login draws its war among the players already there; the server's dice are fixed
// (0 wins, 0.99 loses). The war panel has no opener in the game's code, so UIManager.ShowPanel opens it.
public class WarTests : GameTest
{
    OtherPlayer a, b;
    string me;

    GameServer.Player Me { get { return Server.FindPlayer(me); } }

    void Enter(double dice)
    {
        // The two rivals must exist before the guest logs in, since the login draws the war among
        // players already on the server.
        a = new OtherPlayer(Server);
        b = new OtherPlayer(Server);
        EnterStoreAsGuest();
        me = UserManager.Instance.playerId;
        // The dice are set only after login, so they rule the battles and raids that follow.
        Server.Dice = () => dice;
    }

    /// <summary>Gives the guest social coins on the server and logs in again.</summary>
    void Grant(int coins)
    {
        lock (Server.SyncRoot) Me.SocialCoin = coins;
        // The client reads the new coin count only at this second login.
        Run("pause 3600");
    }

    string Attack(params string[] then)
    {
        return Run(new[] { "UIManager.ShowPanel WarPanel", "WarScript.Attack", "WarScript.BetAttack", "show WarResultPanel", "wait 4" }.Concat(then).ToArray());
    }

    /// <summary>The storefront's war rank button (the storefront settles a moment after it loads).</summary>
    string OpenWarRank(string show)
    {
        // The wait lets the storefront settle before the rank button is pressed.
        return Run("MainUIScript.ClickAppearance", "wait 2", "AppearanceUI.OpenWarRank", show);
    }

    [Fact]
    public void WinningABetBattleShowsTheResultThenThePunishment()
    {
        Enter(0);
        Run("UIManager.ShowPanel WarPanel");
        string first = Run("show WarScript");
        string second = Run("WarScript.Next", "wait 1", "show WarScript");
        Assert.NotEqual(first, second);
        Assert.Equal(first, Run("WarScript.Prev", "wait 1", "show WarScript"));
        Assert.Contains("ruleTitleText: Store war", Run("WarScript.ShowRulePanel", "show WarRulePanel", "WarRulePanel.CloseRulePanel"));
        // The opponent shown first is the one attacked, found by its name in the panel text.
        var loser = new[] { a, b }.First(o => first.Contains("enemyNameText: " + o.State.Name)).State;
        string result = Run("WarScript.Attack", "WarScript.BetAttack", "show WarResultPanel");
        Assert.Contains("resultText: Win!", result);
        Assert.Contains("rankValueText: 1", result);
        Assert.Contains("itemNumText: x10", Run("wait 4", "WarResultPanel.ResultConfirm", "show UIManager"));
        // Punish 0 takes the item at index 0 of this opponent's punishment list.
        int item = (int)Me.WarOpponents.First(o => (string)o["_id"] == loser.Id)["punishment"][0];
        int had = loser.Materials[item];
        Assert.Contains("NameText: " + LanguageManager.GetName(item), Run("GetItemScript.ClickConfirm", "show PunishmentPanel"));
        Run("PunishmentPanel.Punish 0", "GetItemScript.ClickConfirm");
        // The winner takes half the loser's stock, rounded up. With 7 held, the loser keeps 3 and
        // the guest ends with the result's 10 plus 4, which is 14.
        Assert.Equal(had - (had + 1) / 2, loser.Materials[item]);
        Assert.Equal(10 + (had + 1) / 2, Me.Materials[item]);
        Assert.Equal(10, Me.SocialCoin);
        Assert.False(UIManager.Instance.CheckPanelExist("PunishmentPanel"));
        Assert.Equal("", UIManager.Instance.GetTopPanelName());
    }

    [Fact]
    public void ALossTakesTheBetAndGoesHome()
    {
        Enter(0.99);
        Grant(50);
        Run("UIManager.ShowPanel WarPanel", "WarScript.Attack", "WarScript.betSlider 20", "WarScript.BetValueChange");
        Assert.Contains("resultText: Lose", Run("WarScript.BetAttack", "show WarResultPanel"));
        Run("wait 4", "WarResultPanel.ResultConfirm");
        // 50 granted minus the 20 bet lost leaves 30.
        Assert.Equal(30, Me.SocialCoin);
        Assert.Equal(0, Me.WarScore);
        Assert.Equal("", UIManager.Instance.GetTopPanelName());
    }

    [Fact]
    public void ABetAboveTheMaximumIsRefused()
    {
        Enter(0);
        Assert.Contains("That bet is above the maximum.", Run("UIManager.ShowPanel WarPanel", "WarScript.Attack", "WarScript.Bet 5", "show UIManager"));
        // A refused bet never reaches the opponent, whose bet stays 0.
        Assert.Equal(0, UserManager.Instance.LittleGameData.opponents[0].bet);
    }

    [Fact]
    public void GivingUpEndsTheWar()
    {
        Enter(0);
        Run("UIManager.ShowPanel WarPanel", "UIManager.ReturnPanel");
        PopUp.Tap("ConfirmButton");
        Assert.Empty(Me.WarOpponents);
        Assert.Equal("", UIManager.Instance.GetTopPanelName());
    }

    [Fact]
    public void AttackingAfterTheWarIsOverStartsANewWar()
    {
        Enter(0);
        Attack("WarResultPanel.ResultConfirm", "GetItemScript.ClickConfirm", "PunishmentPanel.Leave");
        Assert.True(Me.WarFought);
        // Attacking again once the war is fought is refused, and closing the notice starts a new
        // war with both rivals.
        Assert.Contains("This war is over.", Attack("show UIManager"));
        PopUp.Tap("Close");
        Assert.False(Me.WarFought);
        Assert.Equal(2, Me.WarOpponents.Count);
    }

    /// <summary>Another player beats the guest and takes the first punishment item; returns it.</summary>
    int Raid()
    {
        a.Send("game/littlegame/initWar");
        // With the dice at 0, the rival wins the battle against the guest at index 0.
        a.Send("game/littlegame/war/" + me + "/0");
        int item = (int)a.State.WarOpponents.First(o => (string)o["_id"] == me)["punishment"][0];
        a.Send("game/player/updatePunish?playerId=" + me + "&punishment=" + item);
        return item;
    }

    [Fact]
    public void BeingRaidedShowsTheRaidOnEnteringTheStore()
    {
        Enter(0);
        int item = Raid();
        // The wait lets the raid reach the running client before anything is checked.
        Run("wait 6");
        Assert.Contains("GET game/player/updatePunish", Server.Requests);
        Assert.Equal(5, UserManager.Instance.PlayerBag.ownMaterial[item].quantity);
        string raid = Run("MainUIScript.ClickAppearance", "MainUIScript.ClickStore", "show BeAttackedPanel");
        Assert.Contains("titleText: Your store was raided!", raid);
        Assert.Contains("messageText: A rival raided your store and took " + LanguageManager.GetName(item) + " x5.", raid);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]   // received live, its notice waiting for the next store entry
    public void ARaidSufferedWhileAwayShowsAtTheNextLogin(bool live)
    {
        Enter(0);
        int item = Raid();
        if (live) Run("wait 6");
        string raid = Run("pause 3600", "show BeAttackedPanel");
        Assert.Contains("messageText: A rival raided your store and took " + LanguageManager.GetName(item) + " x5.", raid);
        Assert.Contains("dateText: ", raid);
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
    }

    [Fact]
    public void WarRankShowsTheSectionListAndPaysTheSettledDailyReward()
    {
        AtMidWeek();
        Enter(0);
        Attack("WarResultPanel.ResultConfirm", "GetItemScript.ClickConfirm", "PunishmentPanel.Leave");
        // Level 5 opens the war ranking, which is refused at the starting level.
        lock (Server.SyncRoot) Me.RevenueLevel = 5;
        // One day passes, so the daily reward settles while the week does not.
        Run("pause 86400");
        string rank = OpenWarRank("show WarRankPanel");
        Assert.Contains("mySectionText: Section 1", rank);
        Assert.Contains("myRankText: Rank 1", rank);
        Assert.Contains("WarRankItem(Clone)/NameText: " + Me.Name, rank);
        Assert.Contains("countdownText: Season ends", rank);
        Assert.Contains("dailyGetText: Receive", rank);
        Assert.Contains("weeklyNoSettleText: Not settled", rank);
        Assert.Contains("itemNumText: x50", Run("WarRankPanel.ClickGetDailyReward", "show UIManager"));
        Assert.Equal(70, Me.SoySauce);
        Assert.Contains("dailyGetText: Received", Run("GetItemScript.ClickConfirm", "show WarRankPanel"));
        Assert.Contains("The reward conditions are not met yet.", Run("WarRankPanel.ClickGetDailyReward", "show UIManager"));
    }

    [Fact]
    public void WarRankOpensAtItsLevelAndTheWeekSettlesAtTheSeasonsEnd()
    {
        Enter(0);
        Assert.Contains("The war ranking opens at a higher store level.", OpenWarRank("show UIManager"));
        Attack("WarResultPanel.ResultConfirm", "GetItemScript.ClickConfirm", "PunishmentPanel.Leave");
        lock (Server.SyncRoot) Me.RevenueLevel = 5;
        // A full week reaches the season's end. The weekly reward settles and the war score resets
        // to 0.
        Run("pause 604800");
        Assert.Contains("weeklyGetText: Receive", OpenWarRank("show WarRankPanel"));
        Run("WarRankPanel.ClickGetWeeklyReward");
        Assert.Equal(170, Me.SoySauce);
        Assert.Equal(0, Me.WarScore);
    }
}
