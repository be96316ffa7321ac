/*
 * Drives the roulette through the UI script runner against the in-process server. OnlyLattice
 * zeroes the rate of every level in the server's RouletteData rows except those of one picture, so
 * each spin lands on a known lattice. One test pays a spin with coins, then with a ticket, and
 * then fails for want of coins. The other checks that a slot lattice disables the start button
 * until the slot is played.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The lucky roulette: the Roulette scene reached from the main UI, its spin and the little games it opens.
// The server's draw is pinned to one lattice by leaving only its rate in the server's table.
public class RouletteTests : GameTest
{
    public RouletteTests() { AtMidWeek(); EnterStoreAsGuest(); }

    GameServer.Player Me { get { return Server.Players.Single(); } }

    void OnlyLattice(string picture)
    {
        foreach (var row in Server.Data.Rows("RouletteData").OfType<JObject>())
            foreach (var level in row["arrayData"]) if ((string)row["picture"] != picture) level["rate"] = 0;
    }

    [Fact]
    public void ASpinTakesATicketOrTheCoinsAndGivesTheLatticesReward()
    {
        OnlyLattice("Roulette_Coin");
        Run("tap RouletteButton", "wait 3");
        Assert.Equal(DSceneManager.SceneType.ROULETTE, DSceneManager.Instance.CurrentScene);
        Assert.Contains("CostText: 200", Run("tap StartButton", "wait 3", "show RouletteManager"));
        // Coins start at 3000. The 200 cost is taken and the coin lattice pays 300, so the player
        // ends with 3100 and one spin counted.
        Assert.Equal((3000L - 200 + 300, 1), (Me.Coin, Me.RouletteTimes));

        lock (Server.SyncRoot) Me.Inventory[617001] = 1;
        // The hour-long pause makes the game log in again and load the item set on the server.
        // That item then pays for the next spin in place of coins.
        Run("pause 3600", "tap RouletteButton", "wait 3");
        Assert.Contains("CostText: Roulette ticket", Run("show RouletteManager"));
        Run("tap StartButton", "wait 3");
        // The ticket spin leaves the coins untouched, so only the lattice's 300 is added: 3100 +
        // 300.
        Assert.Equal((3100L + 300, 0), (Me.Coin, Me.Inventory[617001]));

        lock (Server.SyncRoot) Me.Coin = 100;
        Run("pause 3600", "tap RouletteButton", "wait 3", "tap StartButton");
        // With 100 coins against a 200 cost the spin is refused. The spin count therefore stays at
        // the 2 reached before.
        Assert.Contains("Not enough coins. Buy more?", Run("show UIManager"));
        Assert.Equal(2, Me.RouletteTimes);
    }

    [Fact]
    public void TheSlotALatticeOpensHoldsTheStartButtonUntilItIsPlayed()
    {
        OnlyLattice("Roulette_Slot");
        Run("tap RouletteButton", "wait 3", "tap StartButton", "wait 3");
        var roulette = Find<RouletteManager>();
        Assert.NotNull(Find<SlotScript>());
        Assert.False(roulette.startButton.interactable);
        Run("SlotScript.Press", "wait 8");
        Assert.True(roulette.startButton.interactable);
        Assert.Contains("GET game/littlegame/slot", Server.Requests);
    }
}
