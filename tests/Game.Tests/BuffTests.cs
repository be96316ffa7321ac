/*
 * Drives the guest's store through buying a buff from the shop panel, then checks the result on
 * the in-process server's player record and in the client: HUD revenue, the buff list, server
 * payouts, and the buff reloaded after a restart and login. Each fact starts in a freshly entered
 * store, because the constructor runs EnterStoreAsGuest first.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The buff shop (BuyBuffPanel, GotoManager's buff go-to) and the buffs in force (BuffListPanel, the store HUD).
public class BuffTests : GameTest
{
    public BuffTests() { EnterStoreAsGuest(); }

    static void OpenBuyBuff() { GotoManager.Instance.Goto((int)GotoTypeInfo.BUY_BUF); PlayerLoop.RunUntilSettled(); }

    GameServer.Player Me { get { return Server.Players.Single(); } }

    /// <summary>
    /// Parses the number before the slash in the HUD revenue text, so a text of "1200/..." gives
    /// 1200. int.Parse throws if that part is not a plain integer.
    /// </summary>
    static int Revenue() { return int.Parse(Object.FindObjectOfType<StoreMainUI>().mainRevenueValue.text.Split('/')[0]); }

    [Fact]
    public void ABoughtBuffShowsInTheListWithItsTimeLeftRaisesTheRevenueAndComesBackWithTheLogin()
    {
        int revenue = Revenue();
        OpenBuyBuff();
        Run("tap BuyButton[0]");
        Assert.Equal(720001, Me.Status.Single().Id);
        Assert.Equal(2500, Me.Coin);
        // The buff must add 20% to the HUD revenue, so a revenue of 1000 has to read 1200
        // afterwards.
        Assert.Equal(Mathf.RoundToInt(revenue * 1.2f), Revenue());

        string list = Run("StoreMainUI.OpenBuffListPanel", "show BuffListPanel");
        Assert.Contains("BuffItem(Clone)/NameText: Revenue", list);
        Assert.Contains("BuffItem(Clone)/EffectText: +20%", list);
        Assert.Matches(@"BuffItem\(Clone\)/TimeText: 00:59:\d\d", list);
        Run("pause 1800", "DNetworkManager.CalculateRevenue");   // the server pays the half hour at the buffed rate
        // This is the 2500 left after the purchase plus half an hour at 1.2 times the revenue,
        // checked within 1. For example, a revenue of 1000 adds 600.
        Assert.Equal(2500 + (long)(revenue * 1.2f / 2), Me.Coin, 1f);

        Restart();
        Run("LogoScript.ClickLogin");
        GameData.Buff buff = UserManager.Instance.PlayerStatusData.status[813000].Single();
        Assert.Equal(720001, buff.id);
        Assert.Equal(GameServer.Tags.Js(Me.Status.Single().DueDate), DStore.Date.DateTimeToJsString(buff.dueDate));
    }

    [Fact]
    public void ABuffWithoutTheCoinsIsRefused()
    {
        // Sets the coins under the server's SyncRoot lock, so the change does not interleave with
        // the in-process server handling a request.
        lock (Server.SyncRoot) Me.Coin = 100;
        Run("pause 3600");
        OpenBuyBuff();
        long coin = Me.Coin;
        Run("tap BuyButton[0]");
        Assert.Contains("Not enough coins. Buy more?", Run("show UIManager"));
        Assert.Empty(Me.Status);
        Assert.Equal(coin, Me.Coin);
        // The refused purchase must leave the client's buff list empty, as well as the server's.
        Assert.Empty(BuffManager.Instance.GetCurrentBuff(DNetworkManager.Now).list);
    }
}
