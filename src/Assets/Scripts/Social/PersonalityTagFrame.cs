/*
 * Displays one personality or interest tag as a localized name, a background color taken from the
 * tag's index, and a selection marker. Setting bSelect or canSelect refreshes the button and
 * marker through UpdateSelect. InitData writes the backing fields directly and calls UpdateSelect
 * once. The marker shows only when the tag is both selected and selectable.
 */
using UnityEngine;
using UnityEngine.UI;
using DStore;

public class PersonalityTagFrame : MonoBehaviour {
    public Text tagText;
    public GameObject selectObj;
    public Button button;
    public Image backgroundImage;


    bool _bSelect;
    int _id;
    bool _canSelect;

    /// <summary>
    /// Read-only; the id is set only through InitData.
    /// </summary>
    public int id {
        get {
            return _id;
        }
    }

    public bool bSelect {
        get {
            return _bSelect;
        }
        set {
            _bSelect = value;
            UpdateSelect();
        }

    }

    public bool canSelect {
        get {
            return _canSelect;
        }
        set {
            _canSelect = value;
            UpdateSelect();
        }
    }

    void Awake() {
        canSelect = false;
        bSelect = false;
    }

    /// <summary>
    /// The button is clickable only when selectable, and a selected tag that cannot be selected
    /// shows no marker.
    /// </summary>
    void UpdateSelect() {
        button.interactable = canSelect;
        selectObj.SetActive(_bSelect && _canSelect);
    }

    public void InitData(int __id, bool __bSelect = false, bool __canSelect = false) {
        _id = __id;
        _bSelect = __bSelect;
        _canSelect = __canSelect;

        UpdateSelect();
        
        // The label is the localized name looked up by tag id.
        tagText.text = LanguageManager.GetName(id);

        InitColor();
    }

    public void InitColor() {
        // Only interest or personality tags are recolored; other ids keep the prefab's color.
        if (Check.IsInterestTag(id)) {
            FileData.PersonalityTagFile fileData = DataManager.Instance.GetInterestFileData()[id];
            int colorNum = GetColorNum(fileData.index);
            if (backgroundImage != null) {
                // The color key is the color_tag_head config string followed by the color number,
                // for example with a suffix of 3.
                backgroundImage.color = ConfigManager.GetColor((string)ConfigManager.GetData("color_tag_head") + colorNum);
            }
        } else if (Check.IsPersonalityTag(id)) {
            FileData.PersonalityTagFile fileData = DataManager.Instance.GetPersonalityFileData()[id];
            int colorNum = GetColorNum(fileData.index);
            if (backgroundImage != null) {
                backgroundImage.color = ConfigManager.GetColor((string)ConfigManager.GetData("color_tag_head") + colorNum);
            }
        }
    }

    /// <summary>
    /// Example: with maxColor 4 and repeat 2 the cycle is 8, so index 5 gives 5/2 = 2 plus 1 = 3,
    /// and index 9 wraps to 1 and gives 1. Results run from 1 to maxColor, and both config values
    /// must be non-zero or the modulo throws.
    /// </summary>
    int GetColorNum(int index) {
        int maxColor = ConfigManager.GetData("max_tag_color_count").AsInt;
        int repeatTimes = ConfigManager.GetData("tag_color_repeat_times").AsInt;

        int newIndex = index % (repeatTimes * maxColor);
        int colorNum = Mathf.FloorToInt(newIndex / repeatTimes) + 1;

        return colorNum;
    }
}
