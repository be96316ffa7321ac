using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// The "BeAttackedPanel": shown on entering the store, once for each "war_be_attacked" notice the server sent.
// eventId is the social record kind of the raid; the newest such record tells who took what, worded
// by the record table as in the social record list.
// The confirm button destroys the panel, then runs the next action (UIManager shows the next raid, if any).
public class BeAttackedPanel : MonoBehaviour
{
    public Animator generalUIAnimator;
    public Text titleText;
    public Text messageText;
    public Text dateText;
    public Text confirmText;

    private UnityAction nextAction;

    public void InitBeAttackedPanel(int eventId, UnityAction next)
    {
        nextAction = next;

        titleText.text = LanguageManager.GetText("war_be_attacked");
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        messageText.text = string.Empty;
        dateText.text = string.Empty;

        GameData.RecordData record = UserManager.Instance.PlayerSocialRecord.Find(x => x.eventId == eventId);
        if (record != null)
        {
            FileData.RecordData fileData = DataManager.Instance.GetRecordDataById(eventId);
            List<string> args = new List<string>();
            for (int i = 0; i < record.para.Length; i++)
            {
                if (i < fileData.paraName.Count && fileData.paraName[i])
                    args.Add(LanguageManager.GetName(record.para[i]));
                else
                    args.Add(record.para[i]);
            }
            messageText.text = LanguageManager.GetText(fileData.info_string, args.ToArray());
            dateText.text = DStore.Date.DateTimeToBeforeOneString(record.Date);
        }

        generalUIAnimator.SetTrigger("OnTrigger");
        AudioSourceManager.Instance.PlaySoundPopUp();
        Debug.Log("InitBeAttackedPanel : " + eventId);
    }

    public void ClickConfirm()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);

        if (nextAction != null)
            nextAction();
    }
}
