using UnityEngine;
using UnityEngine.UI;

// The "SettingPanel" (AppearanceUI.SettingPanel): this device's music, sound and power-saving switches
// (GlobalConsts.SETTING_*), saved with SaveManager as they are switched. SettingManager puts the music and
// sound switches to work at once (off is volume 0), and again at every start.
public class SettingPanel : MonoBehaviour
{
    public Text titleText;
    public Toggle musicToggle;
    public Text musicText;
    public Toggle soundToggle;
    public Text soundText;
    public Toggle powerSavingToggle;
    public Text powerSavingText;

    private void Awake()
    {
        titleText.text = LanguageManager.GetText("setting");
        musicText.text = LanguageManager.GetText("setting_music");
        soundText.text = LanguageManager.GetText("setting_sound");
        powerSavingText.text = LanguageManager.GetText("setting_power_saving");

        musicToggle.isOn = SaveManager.Load(false, GlobalConsts.SETTING_MUSIC_SWITCH, true);
        soundToggle.isOn = SaveManager.Load(false, GlobalConsts.SETTING_SOUND_SWITCH, true);
        powerSavingToggle.isOn = SaveManager.Load(false, GlobalConsts.SETTING_POWERSAVING_SWITCH, false);
    }

    public void SwitchMusic(bool on)
    {
        SaveManager.Save(false, GlobalConsts.SETTING_MUSIC_SWITCH, on);
        SettingManager.Instance.Init();
    }

    public void SwitchSound(bool on)
    {
        SaveManager.Save(false, GlobalConsts.SETTING_SOUND_SWITCH, on);
        SettingManager.Instance.Init();
    }

    public void SwitchPowerSaving(bool on)
    {
        Debug.Log("SettingPanel power saving " + on);
        SaveManager.Save(false, GlobalConsts.SETTING_POWERSAVING_SWITCH, on);
    }
}
