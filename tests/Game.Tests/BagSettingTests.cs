/*
 * Tests of the bag and the settings panel: selling goods pays coins and removes sold-out rows, and
 * turning the music off mutes it and survives a restart. Me assumes that the server holds exactly
 * one player.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The bag and the settings panels.
public class BagSettingTests : GameTest
{
    GameServer.Player Me { get { return Server.Players.Single(); } }

    // The looping music that plays now.
    static AudioSource Music()
    {
        // Single throws unless exactly one looping source is playing, so every call also checks
        // that one music track plays.
        return AudioSourceManager.Instance.GetComponentsInChildren<AudioSource>().Single(a => a.loop && a.isPlaying);
    }

    [Fact]
    public void GoodsSoldFromTheBagLeaveItForCoins()
    {
        EnterStoreAsGuest();
        // The bag is set to two goods, 10 and 4 pieces, and the pause makes the client log in
        // again and fetch them.
        lock (Server.SyncRoot) { Me.Materials.Clear(); Me.Materials[101101] = 10; Me.Materials[102101] = 4; }
        Run("pause 3600");
        long coins = Me.Coin;

        Assert.Contains("capacityText: Space used: 14/100", Run("StoreMainUI.PlacementButtonOnClick", "show BagPanel"));
        Run("tap BagItem[0]", "SellPanelScript.PressMaxBtn", "SellPanelScript.Confirm", "GetItemScript.ClickConfirm");
        // The first sale empties 101101 and its row leaves, so BagItem[0] is now 102101; one plus
        // press from 1 sells 2 of its 4.
        Run("tap BagItem[0]", "SellPanelScript.PressPlusBtn", "SellPanelScript.Confirm", "GetItemScript.ClickConfirm");   // the sold-out row has left

        Assert.Equal(0, Me.Materials[101101]);
        Assert.Equal(2, Me.Materials[102101]);
        // 10 pieces at 10 and 2 at 15 bring 130 coins.
        Assert.Equal(coins + 10 * 10 + 2 * 15, Me.Coin);
        string bag = Run("show BagPanel");
        Assert.Contains("capacityText: Space used: 2/100", bag);
        // The only BagItem line in the dump shows the 2 pieces left.
        Assert.Equal(new[] { "2" }, bag.Split('\n').Where(l => l.Contains("BagItem")).Select(l => l.Split(": ")[1]));
    }

    [Fact]
    public void MusicTurnedOffStopsAndStaysOffAfterARestart()
    {
        EnterStoreAsGuest();
        Assert.True(Music().volume > 0f);
        Run("DSceneManager.LoadStoreAppearance", "wait 2", "AppearanceUI.SettingPanel", "tap musicToggle");
        Assert.Equal(0f, Music().volume);

        Restart();
        Run("tap AccountPanel", "wait 2");
        Assert.Equal(0f, Music().volume);
        Run("DSceneManager.LoadStoreAppearance", "AppearanceUI.SettingPanel");
        Assert.False(Find<SettingPanel>().musicToggle.isOn);
    }
}
