using UnityEngine;

/// <summary>
/// 遊戲時間
/// Stops the game while a reward box waits for the player (UIManager pushes one) and lets it run again
/// when the last box is closed: Time.timeScale 0 and back to 1 (EffectAutoDestroy keeps particles
/// playing meanwhile). A plain singleton.
/// </summary>
public class TimeManager
{
    static TimeManager instance = null;
    public static TimeManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new TimeManager();
            }
            return instance;
        }
    }

    private TimeManager()
    {
    }

    public void PauseTimer()
    {
        Time.timeScale = 0f;
    }

    public void RecoverTimer()
    {
        Time.timeScale = 1f;
    }
}
