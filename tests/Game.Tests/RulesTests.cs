/*
 * Checks game rules through the same code paths the game uses, for revenue and buffs, the game
 * day, the social level gate, worker stats, per-player saved values, the answer parser and the
 * server error path. Each test logs in as a guest first and then reads the client's managers,
 * changing their data in place where a case needs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the helpers, tables, managers and the parser carry, through the game's own callers.
public class RulesTests : GameTest
{
    static Button ActiveButton(string name)
    {
        // Finds a button by its object name among all loaded buttons, whether or not it is in a
        // panel.
        return UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.name == name);
    }

    [Fact]
    public void RevenueComesFromTheStoreAndAGeneralBuffRaisesIt()
    {
        EnterStoreAsGuest();
        // Without a buff, the revenue and the revenue without buffs are equal.
        var before = RevenueManager.Instance.RevenueCalculate();
        Assert.True(before.revenue > 0);
        Assert.Equal(before.revenue, before.revenue_no_buff);

        var now = DNetworkManager.Now;
        // The buff started an hour ago and ends in an hour, so it is in force now.
        UserManager.Instance.PlayerStatusData.status[813000] = new List<GameData.Buff> {
            new GameData.Buff { statusType = 813000, id = 720001, getDate = now.AddHours(-1), dueDate = now.AddHours(1) } };
        var buffed = RevenueManager.Instance.RevenueCalculate();
        // Buff 720001 raises the revenue by 20%, e.g. 100 becomes 120, to two decimals; the
        // revenue without buffs stays as before.
        Assert.Equal(before.revenue * 1.2f, buffed.revenue, 2);
        Assert.Equal(before.revenue, buffed.revenue_no_buff, 2);
    }

    [Fact]
    public void TheGameDayTurnsAtTheUpdateHour()
    {
        EnterStoreAsGuest();
        var now = DateTime.Now;
        // The game day starts at 05:00; before that hour it is still the day before, e.g. at 03:00
        // the day started at 05:00 yesterday.
        var dayStart = now.Date.AddHours(5);
        if (now < dayStart) dayStart = dayStart.AddDays(-1);
        var login = UserManager.Instance.PlayerLoginData;
        login.LastLogin = dayStart.AddMinutes(1);
        // One minute after the turn counts as today, one minute before does not.
        Assert.True(login.IsLoginToday());
        login.LastLogin = dayStart.AddMinutes(-1);
        Assert.False(login.IsLoginToday());
    }

    [Fact]
    public void TheSocialLevelGateSaysWhichLevelItNeeds()
    {
        EnterStoreAsGuest();
        Run("DSceneManager.LoadSocial");
        // Below store level 3 the social street is refused with a message, and the scene stays on
        // the store.
        Assert.Contains("Reach store level 3", Run("show UIManager"));
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
    }

    [Fact]
    public void AWorkersStatsComeFromItsTableRowAndLevel()
    {
        EnterStoreAsGuest();
        var worker = UserManager.Instance.PlayerWorkerData.ownWorker[200101];
        var row = DataManager.Instance.GetWorkerDataById(200101);
        Assert.Equal(LanguageManager.GetName(200101), worker.worker_name);
        // The speed is the table's initial speed, and the rate is copied from the table.
        Assert.Equal(row.initial_spd, worker.worker_sp);
        Assert.Equal(row.worker_rate, worker.worker_rate);
    }

    [Fact]
    public void SavedValuesArePerPlayerWithThePrefix()
    {
        EnterStoreAsGuest();
        SaveManager.Save(true, "Seen", 7);
        // Saves marked per player are read back only with the same flag; the shared key stays at
        // its default.
        Assert.Equal(7, SaveManager.Load(true, "Seen", 0));
        Assert.Equal(0, SaveManager.Load(false, "Seen", 0));
        // A per-player key is stored under the player id, an underscore and the name.
        Assert.True(PlayerPrefs.HasKey(UserManager.Instance.playerId + "_Seen"));
        Assert.True(AccountManager.Instance.HasAccountData());
        // The account is shown with spaces that the stored account lacks.
        Assert.Equal(Server.Players[0].Account, AccountManager.Instance.AccountDisplay.Replace(" ", ""));
    }

    [Fact]
    public void AnAnswerFillsThePlayersData()
    {
        EnterStoreAsGuest();
        // Three answer tags: the player's basic data, the worker list and the purchase data. The
        // purchase data has no giftBox entry.
        var answer = SimpleJSON.JSON.Parse("{\"tags\":[" +
            "{\"tag\":1010,\"body\":{\"player\":{\"_id\":\"" + UserManager.Instance.playerId + "\",\"coin\":4321,\"revenue_level\":2}}}," +
            "{\"tag\":1200,\"body\":{\"worker\":{\"worker_capacity\":20,\"own_worker\":{\"200104\":{\"worker_level\":3,\"worker_exp\":0,\"promotion\":0,\"gain_date\":\"2026-12-10T00:00:00.000Z\",\"drama\":{}}}}}}," +
            "{\"tag\":1026,\"body\":{\"all\":{\"soysauceDouble\":{},\"fbShopBuyDate\":\"2026-12-10T00:00:00.000Z\"}}}]}");   // no giftBox
        new GameResponseParser().Parse(answer);
        Assert.Equal(4321, UserManager.Instance.PlayerBasicData.coin);
        Assert.Equal(2, UserManager.Instance.PlayerBasicData.revenue_level);
        // The worker list from the answer replaces the one the player had.
        var worker = Assert.Single(UserManager.Instance.PlayerWorkerData.ownWorker).Value;
        Assert.Equal(3, worker.worker_level);
        Assert.Equal(10, UserManager.Instance.PlayerPurchase.FbShopBuyDate.Day);
    }

    [Fact]
    public void AServerFailureAsksToRestartAndRestartReturnsToTheLogo()
    {
        EnterStoreAsGuest();
        // A 503 answer brings up the restart message.
        ErrorHandle.OnResponseError(503);
        Assert.Contains(LanguageManager.GetErrorMessage(90006), Run("show UIManager"));
        // Closing it goes back to the loading scene, where the logo screen starts again.
        ActiveButton("Close").onClick.Invoke();
        PlayerLoop.RunUntilSettled();
        Assert.Equal(DSceneManager.SceneType.LOADING_SCENE, DSceneManager.Instance.CurrentScene);
        Assert.NotNull(Find<LogoScript>());
    }
}
