/*
 * Shows the player's social event history and the invite notice. Awake sets the static texts and
 * gives uiAction two callbacks: one plays the animation, rebuilds the record list and updates the
 * notice, and the other marks every record as seen and clears the new-record flag. While the panel
 * is enabled it also listens to the shared notice event, so the invite badge and button follow
 * changes made elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SocialRecordPanel : MonoBehaviour
{
    public ScrollRect scrollRect;
    public Button inviteButton;
    public Text inviteTitleText;
    public Text noRecordText;
    public GameObject noticeObj;
    public UIAction uiAction;
    public Animator generalAnimator;

    void Awake()
    {
        noRecordText.text = LanguageManager.GetText("social_record_empty");
        inviteTitleText.text = LanguageManager.GetText("invite_friend_button");
        uiAction.SetAction(() => {
            generalAnimator.SetTrigger("OnTrigger");
            InitData();
            UpdateNotice();
        }, () => {
            // Each record id is registered with InfoManager, so the new-event hints are hidden the
            // next time the list is built.
            foreach (var record in UserManager.Instance.PlayerSocialRecord)
                InfoManager.Instance.UpdateNewEvent(record._id);
            InfoManager.Instance.bNewSocialRecord = false;
            UIManager.Instance.Notice();
        });
    }
    void OnEnable()
    {
        // The handler is added and removed in pairs with OnDisable, so a disabled panel does not
        // stay attached to the static event.
        UIManager.noticeEvent += UpdateNotice;
    }
    void OnDisable()
    {
        UIManager.noticeEvent -= UpdateNotice;
    }
    public void UpdateNotice()
    {
        noticeObj.SetActive(UserManager.Instance.CheckInvite());
        UpdateInvite();
    }

    public void InitData()
    {
        InitList();
    }
    void InitList()
    {
        DStore.Utils.DestoryAllChildren(scrollRect.content);
        GameObject sritemPrefab = AssetManager.Instance.GetPrefab("SocialRecordItem");
        // The empty-state text appears only when there are no records; the loop below then builds
        // no rows.
        noRecordText.gameObject.SetActive(UserManager.Instance.PlayerSocialRecord.Count == 0);
        for(int i=0; i< UserManager.Instance.PlayerSocialRecord.Count; i++)
        {
            var recordData = UserManager.Instance.PlayerSocialRecord[i];
            var fileData = DataManager.Instance.GetRecordDataById(recordData.eventId);
            
            GameObject go = Instantiate(sritemPrefab, scrollRect.content);
            Image markColorImage = go.transform.Find("MarkColorImage").GetComponent<Image>();
            Text recordInfoText = go.transform.Find("RecordInfo").GetComponent<Text>();
            Text recordDateText = go.transform.Find("RecordDate").GetComponent<Text>();
            Button goButton = go.transform.Find("GoButton").GetComponent<Button>();
            Text goText = go.transform.Find("GoButton/GoText").GetComponent<Text>();
            var newHint = go.transform.Find("NewEventHint").gameObject;
            newHint.SetActive(InfoManager.Instance.IsNewEvent(recordData._id));
            markColorImage.color = fileData.Color;
            //convert para
            List<string> args = new List<string>();
            // A parameter is turned into a localized name only when the record type marks that
            // position as a text id. For example, with para ["123", "5"] and paraName [true], the
            // first becomes a name lookup and "5" passes through unchanged. Positions past
            // paraName's length always pass through raw.
            for(int p=0; p <recordData.para.Length; p++)
            {
                //check is text id 
                if(p < fileData.paraName.Count && fileData.paraName[p])
                    args.Add(LanguageManager.GetName(recordData.para[p]));
                else
                    args.Add(recordData.para[p]);
            }
            recordInfoText.text = LanguageManager.GetText(fileData.info_string, args.ToArray());
            recordDateText.text = DStore.Date.DateTimeToBeforeOneString(recordData.Date);
            goText.text = LanguageManager.GetText("popupui_buttoninfo_go");
            // The go button appears only for records that name a source player. Each closure
            // captures the recordData of its own iteration, because the variable is declared
            // inside the loop.
            goButton.gameObject.SetActive(!string.IsNullOrEmpty(recordData.fromId));
            goButton.onClick.AddListener(() => {
                SocialScript.GoTo(recordData.fromId);
                UIManager.Instance.ReturnPanel();
            });
        }
    }

    public void ClickInvited()
    {
        UIManager.Instance.ShowPanelOnTop("InvitedPanel");
    }

    public void UpdateInvite()
    {
        // The button becomes usable as soon as any invite was sent by someone other than the local
        // player. If there are no invites, or all were sent by the local player, it stays
        // disabled.
        foreach (var invite in UserManager.Instance.PlayerInvites)
        {
            //if not me
            if(invite.Value.sendId != UserManager.Instance.playerId)
            {
                inviteButton.interactable = true;
                return;
            }
        }
        inviteButton.interactable = false;
    }

}
