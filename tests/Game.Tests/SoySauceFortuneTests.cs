/*
 * Tests the store as a guest by running scripted UI steps, then checking the shown panel text
 * against the server's player record. Me is the one player on the server. ShowFortune opens the
 * daily fortune panel, closes it and returns its text. Drawn builds the expected fortune lines
 * from the player's stored values, so the checks hold for any random draw.
 */
using System.Linq;
using Xunit;

// The soy-sauce packs panel and the daily fortune panel.
public class SoySauceFortuneTests : GameTest
{
    /// <summary>
    /// Single throws unless the server holds exactly one player, so each test must log in only one
    /// guest.
    /// </summary>
    GameServer.Player Me { get { return Server.Players.Single(); } }

    string ShowFortune()
    {
        return Run("StoreMainUI.OpenDetailInformationPanel", "StoreDetailInfoPanel.ShowDailyFortune", "show DailyFortunePanel", "tap CloseButton");
    }

    string Drawn()
    {
        // Each line copies a stored value, so a wealth of 3 must show as "Wealth 3/5".
        return "wealthText: Wealth " + Me.FortuneWealth + "/5\nloveText: Love " + Me.FortuneLove + "/5\nbusinessText: Business " + Me.FortuneBusiness + "/5\n";
    }

    [Fact]
    public void ShortOfSoySauceThePanelTellsAFailedPurchaseAndAVideoGivesSoySauce()
    {
        EnterStoreAsGuest();
        Run("UIManager.ShowPanel DecoratePanel", "DecoratePanel.SwitchType 0", "tap BuyButton[1]", "tap ConfirmButton");   // 30 soy sauce, 20 owned
        string panel = Run("tap ConfirmButton", "show BuySoySaucePanel");
        Assert.Contains("soySauceContent/BuySoySauceItem(Clone)/nameText: 700 Soy sauce", panel);
        Assert.Contains("videoButton/videoNumText: x5", panel);
        // Tapping the 700-pack item gives the failure message, and the next line shows the 20
        // owned soy sauce are untouched.
        Assert.Contains("The purchase did not go through.", Run("tap BuySoySauceItem[0]", "show UIManager"));
        Assert.Equal(20, Me.SoySauce);
        // The wait comes before the tap, and the video then adds 5 soy sauce (20 to 25) and counts
        // one video.
        Run("wait 4", "tap videoButton");
        Assert.Equal((25, 1), (Me.SoySauce, Me.VideoTimes));
    }

    [Fact]
    public void TheFortuneIsTodaysTheSameAfterARestartAndNewTheNextDay()
    {
        EnterStoreAsGuest();
        string fortune = ShowFortune();
        Assert.Contains(Drawn(), fortune);
        Assert.Contains("rewardContent/DailyRewardItem(Clone)/dayText: Day 7", fortune);
        // The draw time is kept so the restart and the next day can be compared with it.
        var drawn = Me.FortuneUpdate;

        Restart();
        Run("tap AccountPanel", "wait 2");
        // The text is identical after the restart, so the fortune is read back rather than drawn
        // again.
        Assert.Equal(fortune, ShowFortune());
        Assert.Equal(drawn, Me.FortuneUpdate);

        // A pause of 86400 seconds, one day, brings a new draw, a later FortuneUpdate and the next
        // day's login reward mail.
        Run("pause 86400");
        Assert.True(Me.FortuneUpdate > drawn);
        Assert.Contains(Drawn(), ShowFortune());
        Assert.Equal(new[] { 990004, 20 }, Me.Mails.Last()["item_array"].Select(t => (int)t));   // the second day's login reward, in the gift box
    }
}
