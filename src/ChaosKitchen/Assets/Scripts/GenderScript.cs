using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SimpleJSON;

// The "SelectGenderPanel": the player picks the store owner's gender (the config tags male_tag / female_tag).
// Confirm sends it (POST game/player/updateGender {gender}); the answer brings the player data (tag 1010).
// When it is in, the panel is destroyed and the caller's action runs.
public class GenderScript : MonoBehaviour
{
    public Animator generalUIAnimator;
    public Text titleText;
    public Toggle maleToggle;
    public Text maleText;
    public Toggle femaleToggle;
    public Text femaleText;
    public Text confirmText;

    private UnityAction confirmAction;

    public void InitGenderScript(UnityAction confirm)
    {
        confirmAction = confirm;

        titleText.text = LanguageManager.GetText("profile_gender");
        maleText.text = LanguageManager.GetText("male_tag");
        femaleText.text = LanguageManager.GetText("female_tag");
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");

        maleToggle.isOn = true;
        femaleToggle.isOn = false;

        generalUIAnimator.SetTrigger("OnTrigger");
    }

    public void ClickConfirm()
    {
        int gender = femaleToggle.isOn ? ConfigManager.GetData("female_tag").AsInt : ConfigManager.GetData("male_tag").AsInt;

        JSONObject json = new JSONObject();
        json["gender"] = gender;
        GeneralPostRequest request = new GeneralPostRequest("game/player/updateGender", json.ToString());
        request.SetCompleteAction(() =>
        {
            Debug.Log("Gender updated : " + gender);
            UIManager.Instance.DestroyPanel(gameObject.name);

            if (confirmAction != null)
                confirmAction();
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
}
