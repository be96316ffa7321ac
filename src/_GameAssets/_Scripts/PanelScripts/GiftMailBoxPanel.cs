/*
 * Lists the player's gift mails, keeps one GiftMailItem per mail id, and can claim them all at
 * once. Opening the panel rebuilds the list from UserManager.PlayerMails, restarts a one-second
 * loop that refreshes due dates, and clears the new-gift flag. UpdateGiftMail lets single entries
 * be redrawn or dropped by id after they change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static GameData;
using RallaLin;
using System.Collections;

public class GiftMailBoxPanel : MonoBehaviour
{
    public Text giftMailTitle;
    public Transform boxContent;
    public Text giftMailCountText;
    public Text receiveAllText;
    public Animator generalAnimator;
    public UIAction uiAction;
    public Button receiveAllButton;

    /// <summary>
    /// Keyed by mail _id; shared by the rebuild, UpdateGiftMail and the per-second loop.
    /// </summary>
    Dictionary<string, GiftMailItem> dict;
    private Coroutine updatePerSecond;

    private void Awake()
    {
        dict = new Dictionary<string, GiftMailItem>();
        uiAction.SetAction(() => {
            SetLanguageText();
            generalAnimator.SetTrigger("OnTrigger");
            InitGiftMailBoxPanel();
            // Stops any earlier loop so that reopening never runs two loops at once.
            if (updatePerSecond != null)
                StopCoroutine(updatePerSecond);
            updatePerSecond = StartCoroutine(UpdatePerSecond());
            InfoManager.Instance.bNewGift = false;
            UIManager.Instance.Notice();
        }, null);
    }

    public void SetLanguageText()
    {
        giftMailTitle.text = LanguageManager.GetText("gift_mail_box");
        receiveAllText.text = LanguageManager.GetText("receive_all");
    }

    public void InitGiftMailBoxPanel()
    {
        Debug.Log("InitGiftMailBoxPanel : " + UserManager.Instance.PlayerMails.Count);
        // The count shows every mail, whether claimed or not.
        giftMailCountText.text = UserManager.Instance.PlayerMails.Count.ToString();

        Utils.DestoryAllChildren(boxContent);
        dict.Clear();
        int remainGetMail = 0;

        var maxValue = System.DateTime.MinValue;
        foreach (var mail in UserManager.Instance.PlayerMails)
        {
            GameObject _go2 = Instantiate(AssetManager.Instance.GetPrefab("GiftMailItem", string.Empty), boxContent, false);
            var scrip = _go2.GetComponent<GiftMailItem>();
            // A false return counts the mail as still to claim; the receive-all button is enabled
            // only when at least one such mail exists.
            if (!scrip.InitGiftMailItem(mail, UpdateGiftMail))
            {
                remainGetMail++;
            }
            // Dictionary.Add throws if two mails share an _id.
            dict.Add(mail._id, scrip);

            if (mail.SendDate > maxValue)
                maxValue = mail.SendDate;
        }
        Debug.Log("Get Mail : " + remainGetMail);
        receiveAllButton.interactable = remainGetMail > 0;
    }

    public void UpdateGiftMail(string id)
    {
        if (dict.ContainsKey(id))
        {
            var mail = UserManager.Instance.GetMail(id);
            // An entry is destroyed when its mail is gone, or has been both received and removed;
            // otherwise it is redrawn from the current mail.
            if (mail == null || (mail.AlreadyGot && mail.removed))
            { // remove!!
                Destroy(dict[id].gameObject);
                dict.Remove(id);
            }
            else
            {
                dict[id].InitGiftMailItem(mail);
            }
        }
    }

    public void UpdateGiftMail(List<string> list)
    {
        foreach (var id in list)
        {
            UpdateGiftMail(id);
        }
    }

    public void ReceiveAll()
    {
        if (UserManager.Instance.PlayerMails.Count > 0)
        {
            // Only the last mail in PlayerMails is checked against free bag space, and only
            // material amounts use space. Example: items [101, 3, 202, 5], both materials, with
            // left_space 6 leave -2, so error 90120 stops the request.
            var last = UserManager.Instance.PlayerMails[UserManager.Instance.PlayerMails.Count - 1];
            var space = UserManager.Instance.PlayerBag.left_space;
            var items = last.GetItems();
            // Items form a flat list of id/amount pairs; the i + 1 < Count bound skips a trailing
            // id that has no amount.
            for (int i = 0; i + 1 < items.Count; i += 2)
            {
                int item_id = items[i];
                int amount = items[i + 1];
                if (Check.IsMaterial(item_id))
                {
                    space -= amount;
                }
            }
            if (space < 0)
            {
                ErrorHandle.OnError(90120, null);
                return;
            }

            SimpleJSON.JSONNode _json = new SimpleJSON.JSONObject();
            var revenueData = RevenueManager.Instance.RevenueCalculate();
            _json["revenue"] = revenueData.GetJson();

            var request = new GeneralPostRequest("game/player/receiveAllGift", _json.ToString());
            // After the server answers, notices are refreshed and the received items are shown;
            // the list is rebuilt only in ShowGetItem's callback.
            request.SetFinishAction(() =>
            {
                UIManager.Instance.Notice();
                UIManager.Instance.ShowGetItem(true, ()=>
                {
                    InitGiftMailBoxPanel();
                }, 0); 
            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        }
        else
        {
            // With no mails there is nothing to request, so the list is simply rebuilt.
            InitGiftMailBoxPanel();
        }
    }

    public void ClosePanel()
    {
        UIManager.Instance.DestroyPanel("GiftMailBoxPanel");
    }

    private IEnumerator UpdatePerSecond()
    {
        // Runs until stopped; Unity also stops it when this object is disabled or destroyed.
        while (true)
        {
            foreach (var item in dict)
            {
                item.Value.UpdateDueDate();
            }
            yield return new WaitForSeconds(1f);
        }
    }
}
