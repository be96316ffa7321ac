using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "TutorialGodVoice" panel: the god's one-time hint the first time a player opens a panel
/// (workers, war, a friend's shop, another owner's profile). A tap closes it.
/// </summary>
public class TutorialGodVoiceScript : MonoBehaviour
{
    public Text godVoiceText;

    public void SetTutorialGodVoice(string text)
    {
        godVoiceText.text = text;
    }

    public void Close()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
    }
}
