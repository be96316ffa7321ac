using System.Linq;
using UnityEngine;

// The game as the start runs it: the scene list, the server stand-in in-process on a free loopback port,
// PlayerPrefs in a temp folder; the boot has run to the logo panel's terms.
public abstract class GameTest : EngineTest
{
    protected GameServer.Server Server { get { return Start.Server; } }

    protected GameTest()
    {
        PluginStandIns.StandIns.Reset();
        Start.Server = null;
        Start.StartServer();
        Start.Boot();
    }

    /// <summary>Runs a typed command as the start does and returns what it printed.</summary>
    protected string Run(params string[] commands)
    {
        // The outputs are joined in command order with no separator.
        return string.Concat(commands.Select(Start.Execute));
    }

    /// <summary>Accepts the terms, downloads, registers as a guest and skips the opening movie: the store is up.</summary>
    protected void EnterStoreAsGuest()
    {
        Run("LogoScript.agreeCheck true", "LogoScript.AgreeChanged", "LogoScript.ContinueGame",
            "LogoScript.ClickRegisterGuset", "OpeningMovieScript.SkipOp", "wait 2");
    }

    /// <summary>Moves the server's clock on to a Wednesday noon of the game's clock (UTC+8), so that a pause of an hour
    /// or a day stays clear of the day's and the war week's turn (05:00, Monday).</summary>
    protected void AtMidWeek()
    {
        var now = Server.Now;
        // This always moves forward 7 to 13 days. From a Friday, (3 - 5 + 7) % 7 + 7 = 12 days,
        // which is the Wednesday after next. 04:00 on the server clock is noon at UTC+8.
        Server.ClockOffset += now.Date.AddDays(((int)System.DayOfWeek.Wednesday - (int)now.DayOfWeek + 7) % 7 + 7).AddHours(4) - now;
    }

    /// <summary>The start run again (same server); a new device also forgets the saved account.</summary>
    protected void Restart(bool newDevice = false)
    {
        // Only a new device loses its PlayerPrefs, and with them the saved account.
        if (newDevice) PlayerPrefs.DeleteAll();
        PlayerLoop.Reset();
        PluginStandIns.StandIns.Reset();
        // Clearing the token keeps the rebooted client from sending the old session's token.
        GameRequest.token = "";
        SocialScript.bCache = false;   // a new process keeps no street
        Start.Boot();
        Run("LogoScript.agreeCheck true", "LogoScript.AgreeChanged", "LogoScript.ContinueGame");
    }

    protected T Find<T>() where T : Component { return (T)Start.Find(typeof(T).Name); }

    public override void Dispose()
    {
        // The server is stopped before the base class resets the loop and deletes the data folder.
        if (Server != null) Server.Stop();
        base.Dispose();
    }
}
