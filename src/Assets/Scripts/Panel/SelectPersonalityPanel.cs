/*
 * Builds a grid of toggleable tag items from the interest or personality table, caps the selection
 * at a configured count, and posts the chosen ids. The two InitData overloads differ only in where
 * the starting selection comes from: the player's own personality record, or the labels this
 * player gave a friend. Both feed InitTags. The tagFrames list is the only record of the
 * selection: GetSelected reads each frame's bSelect flag for the counter, the cap check in
 * ClickTag, and Confirm.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SimpleJSON;

// The "SelectPersonalityPanel": pick tags, at most max_personality_tags of them.
// - INTEREST / PERSONALITY: the player's own interests ("InterestingTagItem") or own personality
//   ("PersonalityTagItem"); Confirm sends POST game/player/updatePersonality {interest:[ids]} or {myself:[ids]}
//   (answer tag 1450).
// - ABOUT: the personality tags the player gives a friend; Confirm sends POST game/social/setLabels
//   {playerId, labels:[ids]} (answer tag 1420 labels, select_labels).
// When the change is in, the caller's action runs; the panel closes on the answer, a refusal too.
public class SelectPersonalityPanel : MonoBehaviour
{
    public enum SelectType { INTEREST, PERSONALITY, ABOUT }

    public Text titleText;
    public Transform tagContent;
    public Text countText;
    public Text confirmText;
    public Text cancelText;

    private SelectType selectType;
    private string playerId;
    private UnityAction updateAction;
    /// <summary>
    /// Filled by InitTags in table key order. Each frame's bSelect flag is the live selection
    /// state.
    /// </summary>
    private List<PersonalityTagFrame> tagFrames = new List<PersonalityTagFrame>();

    public void InitData(SelectType type, GameData.PlayerPersonalityData personality, UnityAction action)
    {
        // INTEREST starts from personality.interest; any other type starts from
        // personality.myself. The record's _id is stored as playerId, though only ABOUT sends it.
        InitTags(type, personality._id, type == SelectType.INTEREST ? personality.interest : personality.myself, action);
    }

    public void InitData(SelectType type, string id, UnityAction action)
    {
        // The friend's my_labels become plain tag ids, and a null list leaves nothing selected.
        // The id must name a friend SocialManager knows, because my_labels is read straight from
        // GetFriend's result.
        List<int> selected = new List<int>();
        List<GameData.PersonalityTagData> labels = SocialManager.Instance.GetFriend(id).my_labels;
        if (labels != null)
            labels.ForEach(label => selected.Add(label.tag));
        InitTags(type, id, selected, action);
    }

    private void InitTags(SelectType type, string id, List<int> selected, UnityAction action)
    {
        selectType = type;
        playerId = id;
        updateAction = action;

        titleText.text = LanguageManager.GetText(type == SelectType.INTEREST ? "profile_interest" : type == SelectType.PERSONALITY ? "profile_i_think_me" : "profile_other_think_me");
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        cancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");

        // Old items and frames are removed first, so calling InitData again rebuilds the grid
        // instead of appending to it.
        DStore.Utils.DestoryAllChildren(tagContent);
        tagFrames.Clear();
        // Only INTEREST uses the interest table and the InterestingTagItem prefab; PERSONALITY and
        // ABOUT both use the personality ones.
        bool interest = type == SelectType.INTEREST;
        GameObject prefab = AssetManager.Instance.GetPrefab(interest ? "InterestingTagItem" : "PersonalityTagItem");
        foreach (int tag in (interest ? DataManager.Instance.GetInterestFileData() : DataManager.Instance.GetPersonalityFileData()).Keys)
        {
            PersonalityTagFrame frame = Instantiate(prefab, tagContent, false).GetComponent<PersonalityTagFrame>();
            // Every tag found in the starting list is selected, even if that exceeds the cap; the
            // cap is enforced only on clicks.
            frame.InitData(tag, selected != null && selected.Contains(tag), true);
            // The lambda captures this iteration's frame, so each button toggles its own tag.
            frame.button.onClick.AddListener(() => ClickTag(frame));
            tagFrames.Add(frame);
        }
        UpdateCount();
    }

    private List<int> GetSelected()
    {
        List<int> selected = new List<int>();
        foreach (PersonalityTagFrame frame in tagFrames)
        {
            if (frame.bSelect)
                selected.Add(frame.id);
        }
        return selected;
    }

    private void UpdateCount()
    {
        // Shows selected over cap; three chosen with a cap of 5 reads "3/5".
        countText.text = GetSelected().Count + "/" + ConfigManager.GetData("max_personality_tags").AsInt;
    }

    public void ClickTag(PersonalityTagFrame frame)
    {
        // Selecting beyond the cap plays the error sound and changes nothing. Deselecting always
        // goes through, even when the count is at or above the cap.
        if (!frame.bSelect && GetSelected().Count >= ConfigManager.GetData("max_personality_tags").AsInt)
        {
            AudioSourceManager.Instance.PlaySoundError();
            return;
        }
        frame.bSelect = !frame.bSelect;
        UpdateCount();
    }

    public void Confirm()
    {
        JSONArray tags = new JSONArray();
        // Ids are sent in tagFrames order, not in the order they were clicked.
        GetSelected().ForEach(tag => tags.Add(tag));

        JSONObject json = new JSONObject();
        string path = "game/player/updatePersonality";
        switch (selectType)
        {
            case SelectType.INTEREST:
                json["interest"] = tags;
                break;
            case SelectType.PERSONALITY:
                json["myself"] = tags;
                break;
            case SelectType.ABOUT:
                // ABOUT is the only type with its own path, and it adds the friend's playerId to
                // the body.
                path = "game/social/setLabels";
                json["playerId"] = playerId;
                json["labels"] = tags;
                break;
        }

        GeneralPostRequest request = new GeneralPostRequest(path, json.ToString());
        // updateAction runs inside the complete action, and closing is registered separately as
        // the finish action. The captured json logs the body that was sent.
        request.SetCompleteAction(() =>
        {
            Debug.Log("SelectPersonalityPanel " + selectType + " : " + json.ToString());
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
