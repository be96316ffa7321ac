using DigitalRuby.SoundManagerNamespace;
using UnityEngine;

/// <summary>
/// 設定管理
/// The player's settings on this device, saved with SaveManager (GlobalConsts.SETTING_*, no player
/// prefix). Init puts the music and sound switches to work: off is volume 0. A plain singleton;
/// AudioSourceManager calls Init when it starts.
/// </summary>
public class SettingManager
{
    static SettingManager instance = null;
    public static SettingManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SettingManager();
            }
            return instance;
        }
    }

    private SettingManager()
    {
    }

    public void Init()
    {
        bool bMusic = SaveManager.Load(false, GlobalConsts.SETTING_MUSIC_SWITCH, true);
        bool bSound = SaveManager.Load(false, GlobalConsts.SETTING_SOUND_SWITCH, true);
        SoundManager.MusicVolume = bMusic ? 1f : 0f;
        SoundManager.SoundVolume = bSound ? 1f : 0f;
        Debug.Log("SettingManager Init : music " + bMusic + " , sound " + bSound);
    }
}
