/*
 * Shows one of four edit sections for the player's own profile and turns the player's choice into
 * either a callback or a server request. Each public Init* method goes through the shared private
 * Init, which records the edit type and the caller's action. It then fills its own controls from
 * UserManager data, and must run before any button is used, because Confirm reads editType and
 * those controls. The picture flow never reaches Confirm: PickPicture and DeletePicture close the
 * panel and hand a texture or null to pictureAction. For the other types, Confirm builds one JSON
 * body, sends it through DNetworkManager, runs updateAction on completion and closes the panel in
 * the finish action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SimpleJSON;

// The "ProfileEditPanel" ProfilePanel opens to change one thing of the player's own profile; only that part shows.
// - Picture: pick one from the gallery, or delete it (after a confirm). The caller gets the texture, or null
//   for a delete, and crops, uploads or deletes it itself.
// - Gender: POST game/player/updateGender {gender} (answer tag 1010).
// - Birthday, month and day: POST game/player/updatePersonality {birthday:"2000-MM-dd"} (answer tag 1450).
// - Self-introduction: POST game/player/updatePersonality {instruction} (answer tag 1450).
// When the change is in, the caller's action runs; the panel closes on the answer, a refusal too.
public class ProfileEditPanel : MonoBehaviour
{
    /// <summary>
    /// Set by whichever Init* entry point ran. It decides which section Init shows and which path
    /// and JSON key Confirm uses.
    /// </summary>
    private enum EditType { PICTURE, GENDER, BIRTHDAY, INSTRUCTION }

    public Text titleText;
    [Header("Picture")]
    public GameObject pictureObj;
    public Text pickPictureText;
    public Text deletePictureText;
    [Header("Gender")]
    public GameObject genderObj;
    public Toggle maleToggle;
    public Text maleText;
    public Toggle femaleToggle;
    public Text femaleText;
    [Header("Birthday")]
    public GameObject birthdayObj;
    public Dropdown monthDropdown;
    public Dropdown dayDropdown;
    [Header("Instruction")]
    public GameObject instructionObj;
    public InputField instructionInput;
    [Header("Button")]
    public GameObject confirmButton;
    public Text confirmText;
    public Text cancelText;

    private EditType editType;
    /// <summary>
    /// The caller's action for gender, birthday and instruction edits, run from the request's
    /// complete action. InitPicture passes null here, so the picture flow never calls it.
    /// </summary>
    private UnityAction updateAction;
    /// <summary>
    /// Set only by InitPicture. PickPicture and DeletePicture call it directly, so those buttons
    /// depend on InitPicture having run first.
    /// </summary>
    private UnityAction<Texture2D> pictureAction;

    public void InitPicture(UnityAction<Texture2D> action)
    {
        pictureAction = action;
        Init(EditType.PICTURE, "profile_edit", null);
        pickPictureText.text = LanguageManager.GetText("profile_change");
        deletePictureText.text = LanguageManager.GetText("delete");
    }

    public void InitGender(UnityAction action)
    {
        Init(EditType.GENDER, "profile_gender", action);
        maleText.text = LanguageManager.GetText("male_tag");
        femaleText.text = LanguageManager.GetText("female_tag");
        // The stored gender is compared with the configured female_tag number. Any other value,
        // including an unset one, shows the male toggle on.
        bool female = UserManager.Instance.PlayerBasicData.gender == ConfigManager.GetData("female_tag").AsInt;
        femaleToggle.isOn = female;
        maleToggle.isOn = !female;
    }

    public void InitBirthday(UnityAction action)
    {
        Init(EditType.BIRTHDAY, "profile_birthday", action);
        // One loop fills months 1..12 and days 1..31. Dropdown index i stands for the number i+1,
        // which Confirm reverses by adding 1.
        List<string> months = new List<string>();
        List<string> days = new List<string>();
        for (int i = 1; i <= 31; i++)
        {
            if (i <= 12)
                months.Add(i.ToString());
            days.Add(i.ToString());
        }
        // Clearing first removes any options already on the dropdowns, so index-to-number mapping
        // holds exactly for the generated lists.
        monthDropdown.ClearOptions();
        monthDropdown.AddOptions(months);
        dayDropdown.ClearOptions();
        dayDropdown.AddOptions(days);

        string birthday = UserManager.Instance.PlayerPersonalityData.birthday;
        // With no stored birthday the dropdowns keep their current index, and that is what Confirm
        // would send.
        if (!string.IsNullOrEmpty(birthday))
        {
            System.DateTime date = DStore.Date.ParseDateTime(birthday);
            // Stored month and day become zero-based indices; month 3, day 15 selects indices 2
            // and 14.
            monthDropdown.value = date.Month - 1;
            dayDropdown.value = date.Day - 1;
        }
    }

    public void InitInstruction(UnityAction action)
    {
        Init(EditType.INSTRUCTION, "introduction", action);
        instructionInput.text = UserManager.Instance.PlayerPersonalityData.instruction;
    }

    /// <summary>
    /// Sections are shown by type, and only the matching one stays active. The confirm button is
    /// hidden for pictures because that flow finishes through PickPicture or DeletePicture instead.
    /// </summary>
    private void Init(EditType type, string titleKey, UnityAction action)
    {
        editType = type;
        updateAction = action;
        titleText.text = LanguageManager.GetText(titleKey);
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        cancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");

        pictureObj.SetActive(type == EditType.PICTURE);
        genderObj.SetActive(type == EditType.GENDER);
        birthdayObj.SetActive(type == EditType.BIRTHDAY);
        instructionObj.SetActive(type == EditType.INSTRUCTION);
        confirmButton.SetActive(type != EditType.PICTURE);
    }

    public void PickPicture()
    {
        // The picker answers through this callback. A null path means nothing was chosen, and a
        // texture that fails to load is only logged, so in both cases the panel stays open.
        NativeGallery.GetImageFromGallery((path) =>
        {
            if (path == null)
                return;
            Texture2D texture = NativeGallery.LoadImageAtPath(path);
            if (texture == null)
            {
                Debug.Log("Couldn't load texture from " + path);
                return;
            }
            // The panel is destroyed before pictureAction runs, so the caller receives the texture
            // with this panel already gone.
            Close();
            pictureAction(texture);
        }, string.Empty, "image/*", -1);
    }

    public void DeletePicture()
    {
        // The delete goes ahead only if the confirm box runs its action; passing null tells the
        // caller it is a delete rather than a new picture.
        UIManager.Instance.PushCommonBox(LanguageManager.GetText("delete_picture"), () =>
        {
            Close();
            pictureAction(null);
        });
    }

    public void Confirm()
    {
        JSONObject json = new JSONObject();
        // This default path serves BIRTHDAY and INSTRUCTION; only GENDER switches to its own path.
        string path = "game/player/updatePersonality";
        switch (editType)
        {
            case EditType.GENDER:
                path = "game/player/updateGender";
                json["gender"] = femaleToggle.isOn ? ConfigManager.GetData("female_tag").AsInt : ConfigManager.GetData("male_tag").AsInt;
                break;
            case EditType.BIRTHDAY:
                // Year 2000 is a leap year, so February allows day 29. A day past the month's end
                // is clamped: month 4 with day 31 is sent as day 30, so the DateTime constructor
                // never gets an invalid day.
                int month = monthDropdown.value + 1;
                int day = Mathf.Min(dayDropdown.value + 1, System.DateTime.DaysInMonth(2000, month));
                // InvariantCulture keeps the yyyy-MM-dd text fixed whatever the device locale is.
                json["birthday"] = new System.DateTime(2000, month, day).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                break;
            case EditType.INSTRUCTION:
                // Surrounding spaces are trimmed before sending; inner text is sent as typed.
                json["instruction"] = instructionInput.text.Trim();
                break;
        }

        GeneralPostRequest request = new GeneralPostRequest(path, json.ToString());
        // The log and updateAction sit in the complete action, while closing is left to the
        // separate finish action below. The json captured here logs exactly the body that was
        // sent.
        request.SetCompleteAction(() =>
        {
            Debug.Log("ProfileEditPanel " + editType + " : " + json.ToString());
            if (updateAction != null)
                updateAction();
        });
        request.SetFinishAction(Close);
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public void Close()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
    }
}
