using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SimpleJSON;

// The "InputNamePanel": the player types the store owner's name.
// Confirm sends it (POST game/player/updateName {name}); the answer brings the player data (tag 1010).
// When it is in, the panel is destroyed and the caller's action runs.
public class NameScript : MonoBehaviour
{
    public Animator generalUIAnimator;
    public Text titleText;
    public InputField nameInput;
    public Text placeholderText;
    public Text confirmText;

    private UnityAction confirmAction;

    public void InitNameScript(UnityAction confirm)
    {
        confirmAction = confirm;

        titleText.text = LanguageManager.GetText("profile_name");
        placeholderText.text = LanguageManager.GetText("name_input_holder");
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        nameInput.text = string.Empty;

        generalUIAnimator.SetTrigger("OnTrigger");
    }

    public void ClickConfirm()
    {
        string playerName = nameInput.text.Trim();
        if (string.IsNullOrEmpty(playerName))
        {
            AudioSourceManager.Instance.PlaySoundError();
            UIManager.Instance.PopUpMessage(LanguageManager.GetText("name_empty"));
            return;
        }

        JSONObject json = new JSONObject();
        json["name"] = playerName;
        GeneralPostRequest request = new GeneralPostRequest("game/player/updateName", json.ToString());
        request.SetCompleteAction(() =>
        {
            Debug.Log("Name updated : " + playerName);
            UIManager.Instance.DestroyPanel(gameObject.name);

            if (confirmAction != null)
                confirmAction();
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
}
