/*
 * Shows one gift mail, with its title, text, send and due dates, receive state and gift list, and
 * claims it from the server. InitGiftMailDetail fills the view and stores the mail id, send date
 * and close callback. ReceiveGift uses that id for the request, then re-reads the mail by id to
 * redraw the view. ClosePanel passes the id back to the callback, and a one-second loop started on
 * open keeps the send-date text current.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RallaLin;
using static GameData;

public class GiftMailDetailPanel : MonoBehaviour
{
    public Text getDateText;
    public Text mailTitle;
    public Text dueDateText;
    public Text mailText;
    public Text receiveText;
    public Button receiveButton;
    public Transform giftListContent;
    public UIAction uiAction;
    public Animator generalAnimator;

    /// <summary>
    /// Set by InitGiftMailDetail; sendDate stays at DateTime.MinValue until then, which UpdateDate
    /// treats as unset.
    /// </summary>
    private string id;
    private UnityAction<string> action;
    private System.DateTime sendDate;

    private Coroutine updatePerSecond;

    private void Awake()
    {
        uiAction.SetAction(() =>
        {
            generalAnimator.SetTrigger("OnTrigger");
            if (updatePerSecond != null)
                StopCoroutine(updatePerSecond);
            updatePerSecond = StartCoroutine(UpdatePerSecond());
        }, null);
    }

    private void InitGiftMailDetail()
    {
        // Re-reads the mail by the stored id so the view shows the updated data; if the mail is no
        // longer in PlayerMails, nothing is redrawn.
        foreach (var mail in UserManager.Instance.PlayerMails)
        {
            if (mail._id == id)
            {
                InitGiftMailDetail(mail, action);
                break;
            }
        }
    }

    public void InitGiftMailDetail(Mail mail, UnityAction<string> _action)
    {
        Debug.Log("InitGiftMailDetail : " + JsonUtility.ToJson(mail));
        action = _action;

        id = mail._id;
        sendDate = mail.SendDate;
        UpdateDate();
        // A ReceiveDate of DateTime.MaxValue marks a mail not yet received; any other value
        // disables the receive button.
        if (mail.ReceiveDate != DateTime.MaxValue)
        {
            receiveText.text = LanguageManager.GetText("already_got_reward");
            receiveButton.interactable = false;
        }
        else
        {
            receiveText.text = LanguageManager.GetText("receive");
            receiveButton.interactable = true;
        }
        // An ExpiredDate of MaxValue likewise means there is no due date, and that line is left
        // blank.
        if (mail.ExpiredDate != DateTime.MaxValue)
            dueDateText.text = LanguageManager.GetText("due_date") + Date.DateTimeToFullDateString(mail.ExpiredDate);
        else
            dueDateText.text = string.Empty;
        var giftData = DataManager.Instance.GetGiftDataByType(mail.type);
        var name_param = mail.GetParameters(Mail.ParaType.NAME);
        var info_param = mail.GetParameters(Mail.ParaType.INFO);
        // The title falls back to the gift-type name template when it is null or empty, while the
        // body text falls back only when the description is null.
        mailTitle.text = (mail.title == null || mail.title.Length == 0) ? LanguageManager.GetText(giftData.name_string, name_param.ToArray()) : mail.title;
        mailText.text = mail.description != null ? mail.description : LanguageManager.GetText(giftData.info_string, info_param.ToArray());

        Utils.DestoryAllChildren(giftListContent);
        // A masked mail that has not been claimed shows a single RandomBox entry with count 1
        // instead of its real items.
        if (mail.mask && !mail.AlreadyGot)
        {
            var prefab = AssetManager.Instance.GetPrefab("GiftListItem", string.Empty);
            var _go = Instantiate(prefab, giftListContent, false);

            var image = _go.transform.Find("GiftImage").GetComponent<Image>();
            image.sprite = AssetManager.Instance.GetImage("RandomBox");

            var countText = _go.transform.Find("NumberText").GetComponent<Text>();
            countText.text = "1";
        }
        else
        {
            var items = mail.GetItems();
            // Items come as id/amount pairs; a trailing id without an amount is skipped.
            for (int i = 0; i + 1 < items.Count; i += 2)
            {
                int item_id = items[i];
                int amount = items[i + 1];

                var prefab = AssetManager.Instance.GetPrefab("GiftListItem", string.Empty);
                var _go = Instantiate(prefab, giftListContent, false);

                var image = _go.transform.Find("GiftImage").GetComponent<Image>();
                image.sprite = AssetManager.Instance.GetImage(item_id);

                var countText = _go.transform.Find("NumberText").GetComponent<Text>();
                countText.text = amount.ToString();

                if (Check.IsAppearance(item_id))
                {// 個別縮放圖
                    Vector3 fsize = _go.GetComponentInParent<GridLayoutGroup>().cellSize;
                    Vector3 isize = image.sprite.textureRect.size;
                    // Shrinks the sprite to fit the grid cell but never enlarges it. Example: a
                    // 100×100 cell and a 250×125 sprite give scale 2.5 and a size of 100×50; a
                    // 50×40 sprite gets scale 1 and keeps its own size.
                    float scale = Mathf.Max(isize.x / fsize.x, isize.y / fsize.y, 1);
                    Debug.Log(item_id + " : scale " + scale + "(" + fsize + " -- " + isize + ")");
                    image.rectTransform.sizeDelta = isize / scale;
                }
            }
        }
    }

    public void ReceiveGift()
    {
        var mail = UserManager.Instance.GetMail(id);
        // Same free-space check as receive-all, but for this mail alone: material amounts are
        // subtracted from left_space, and a negative result shows error 90120 without sending.
        var space = UserManager.Instance.PlayerBag.left_space;
        var items = mail.GetItems();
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
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90120));
            UIManager.Instance.PopUpMessage();
            return;
        }

        SimpleJSON.JSONNode _json = new SimpleJSON.JSONObject();
        var revenueData = RevenueManager.Instance.RevenueCalculate();
        _json["revenue"] = revenueData.GetJson();

        var request = new GeneralPostRequest("game/player/receiveGift/" + id, _json.ToString());
        // On completion, notices are refreshed and the items are shown, then the view is redrawn
        // from the stored id.
        request.SetCompleteAction(() =>
        {
            UIManager.Instance.Notice();
            UIManager.Instance.ShowGetItem(false, () =>
            {
                InitGiftMailDetail();
            }, 0);
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public void ClosePanel()
    {
        UIManager.Instance.DestroyPanel("GiftMailDetailPanel");
        // The panel is destroyed first, then the callback receives the mail id; a null callback is
        // skipped.
        action?.Invoke(id);
    }

    private IEnumerator UpdatePerSecond()
    {
        while (true)
        {
            UpdateDate();
            yield return new WaitForSeconds(1f);
        }
    }

    public void UpdateDate()
    {
        if (sendDate != System.DateTime.MinValue)
        {
            int dayDiff = Date.DayDiff(sendDate);
            // More than 7 days since sending shows the full date; 7 days or fewer use the text
            // from DateTimeToBeforeOneString.
            if (dayDiff > 7)
            {
                getDateText.text = Date.DateTimeToDateString(sendDate);
            }
            else
            {
                getDateText.text = Date.DateTimeToBeforeOneString(sendDate);
            }
        }
    }
}
