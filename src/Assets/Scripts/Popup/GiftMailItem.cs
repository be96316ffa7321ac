/*
 * Fills one row of the gift mail list from a GameData.Mail and handles its button. Init marks the
 * mail as seen and sets the button label, the send and due dates, the title, the icon with its
 * count and the received badge, then returns whether the reward was already taken. RecieveGiftMail
 * reloads the mail by id. A mail with removed set is claimed directly by a server request after a
 * bag space check, and any other mail opens GiftMailDetailPanel. The stored action is called with
 * the mail id after a claim and is passed on to the detail panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SimpleJSON;

// 郵件列表Item
public class GiftMailItem : MonoBehaviour
{
    public Image itemImage;
    public Image newHint;
    public Image receivedImage;
    public Text receivedText;
    public Text numberText;     // 數量
    public Text giftMailTitle;  // 郵件標題
    public Text getDate;        // 收到日期
    public Text dueDate;        // 到期時間
    public Text receivedBtnText; // 收領按鈕文字

    string id;  // 郵件ID
    UnityAction<string> action; // 移除道具後的行為

    System.DateTime expiredDate, sendDate; // 到期時間

    // 初始化
    public bool InitGiftMailItem(GameData.Mail mail)
    {        
        // Reuses the callback kept from an earlier call, which is null on the first one.
        return InitGiftMailItem(mail, action);
    }

    // 初始化
    public bool InitGiftMailItem(GameData.Mail mail, UnityAction<string> _action)
    {
        // ID設定
        id = mail._id;
        // 判斷是否為新消息
        action = _action;
        // The new hint is read before UpdateNewEvent marks the id as seen; swapping the two lines
        // would always hide it.
        newHint.gameObject.SetActive(InfoManager.Instance.IsNewEvent(id));
        InfoManager.Instance.UpdateNewEvent(id); // 已看過，更新一次。
        // 按鈕文字設定
        if (mail.removed)
        {
            receivedBtnText.text = LanguageManager.GetText("receive");
        }
        else
        {
            receivedBtnText.text = LanguageManager.GetText("mail_open");
        }
        // 時間設定
        sendDate = mail.SendDate;
        expiredDate = mail.ExpiredDate;
        UpdateDueDate();
        
        // UpdateDueDate leaves dueDate unchanged for a mail with no expiry, so the label is set
        // here.
        if (expiredDate == System.DateTime.MaxValue)
            dueDate.text = LanguageManager.GetText("no_due_date");

        // 抓出禮物物品
        List<int> item_array = mail.GetItems();

        // 郵件標題
        if (!string.IsNullOrEmpty(mail.title))
        {
            giftMailTitle.text = mail.title;
        }
        else
        {
            // Without a title, the gift type's text template is filled with the mail's NAME
            // parameters.
            FileData.GiftTypeFileData typeData = DataManager.Instance.GetGiftDataByType(mail.type);

            List<string> paraList = mail.GetParameters(GameData.Mail.ParaType.NAME);
            giftMailTitle.text = LanguageManager.GetText(typeData.name_string, paraList.ToArray());
        }

        // 郵件是盲盒的話顯示盲盒圖片,其他先顯示禮物圖片
        if (!mail.mask)
        {
            // Only a single pair (two entries) shows the item itself; several items or none show a
            // generic gift image with no count.
            if (item_array.Count != 2)
            {
                itemImage.sprite = AssetManager.Instance.GetImage("Gift");
                numberText.gameObject.SetActive(false);
            }
            else
            {
                int itemId = item_array[0];
                int itemNum = item_array[1];
                itemImage.sprite = AssetManager.Instance.GetImage(item_array[0]);

                // 外觀比例修正
                if (RallaLin.Check.IsAppearance(itemId))
                {
                    Vector3 panelSize = itemImage.GetComponent<RectTransform>().sizeDelta;
                    Vector3 spriteSize = itemImage.sprite.textureRect.size;
                    // The floor of 1 means the image only shrinks, never grows, and keeps its
                    // aspect: panel 100x100 and sprite 200x150 give scale 2 and size 100x75, while
                    // a 50x40 sprite stays 50x40.
                    float scale = Mathf.Max(spriteSize.x / panelSize.x, spriteSize.y / panelSize.y, 1f);
                    Debug.Log(itemId + " : scale " + scale + "(" + panelSize + " -- " + spriteSize + ")");
                    itemImage.rectTransform.sizeDelta = spriteSize / scale;
                }
                
                numberText.text = "x" + itemNum;
            }
        }
        else
        {
            itemImage.sprite = AssetManager.Instance.GetImage("RandomBox");
            // A masked mail hides its contents and always shows a count of 1.
            numberText.text = "x1";
        }


        receivedImage.gameObject.SetActive(mail.AlreadyGot);
        receivedText.text = LanguageManager.GetText("already_got_reward");

        return mail.AlreadyGot;
    }


    // 更新到期日
    public void UpdateDueDate()
    {
        // MinValue marks a missing send date and hides the label; MaxValue below marks no expiry
        // and leaves dueDate as the caller set it.
        if (sendDate != System.DateTime.MinValue)
        {
            var sendDayDiff = RallaLin.Date.DayDiff(sendDate);
            // When DayDiff is above 7, the absolute date is shown, otherwise a relative text.
            if (sendDayDiff > 7)
            {
                getDate.text = RallaLin.Date.DateTimeToDateString(sendDate);
            }
            else
            {
                getDate.text = RallaLin.Date.DateTimeToBeforeOneString(sendDate);
            }
        }
        else
        {
            getDate.gameObject.SetActive(false);
        }

        if (expiredDate != System.DateTime.MaxValue)
        {
            var expireDayDiff = RallaLin.Date.DayDiff(expiredDate);

            if (expireDayDiff > 7)
            {
                dueDate.text = LanguageManager.GetText("due_date") + " " + RallaLin.Date.DateTimeToDateString(expiredDate);
            }
            else if (expiredDate > DNetworkManager.Now)
            {
                dueDate.text = LanguageManager.GetText("due_date") + " " + RallaLin.Date.DateTimeToAfterOneString(expiredDate);
            }
            else
            {
                dueDate.text = LanguageManager.GetText("over_date");
            }
        }
    }

    // 打開禮物郵件
    public void RecieveGiftMail()
    {
        // The mail is fetched again by id, so it reflects UserManager's current data rather than
        // the object given to Init.
        GameData.Mail mail = UserManager.Instance.GetMail(id);

        List<int> item_array = mail.GetItems();

        if (mail.removed)
        {
            // 檢查剩餘格子數(是否超過倉庫空間)
            int totalLeftSpace = UserManager.Instance.PlayerBag.left_space;
            // Only material ids use slots; e.g. 10 free slots and pairs holding 4 and 8 materials
            // leave -2, which raises error 90120 and sends nothing. The i + 1 bound skips a
            // trailing unpaired entry.
            for (int i = 0; i + 1 < item_array.Count; i += 2)
            {
                int itemID = item_array[i];
                int itemNum = item_array[i + 1];

                // 僅素材有計算倉庫格子，角色只會進角色列表
                if (RallaLin.Check.IsMaterial(itemID))
                {
                    totalLeftSpace -= itemNum;                    
                }
            }

            if (totalLeftSpace < 0)
            {
                ErrorHandle.OnError(90120, null);
                return;
            }

            // Revenue - 離線收益計算
            JSONNode para = new JSONObject();
            Revenue.RevenueCalculateData revenueData = RevenueManager.Instance.RevenueCalculate();
            // The claim body carries revenue computed at this moment under the key "revenue".
            para["revenue"] = revenueData.GetJson();

            GeneralPostRequest request = new GeneralPostRequest("game/player/receiveGift/" + id, para.ToString());
            // Runs only after the request completes; the row's owner learns of the claim through
            // action.
            request.SetCompleteAction(() =>
            {
                // [itemId, num]
                List<int> selectArray = DataManager.Instance.GetSelectGiftIds(item_array);
                UIManager.Instance.Notice();
                UIManager.Instance.ShowGetItem();
                if (action != null)
                    action(id);
            });

            DNetworkManager.Instance.PushRequest(request).StartSend();
        }
        else
        {
            GameObject panelObj = UIManager.Instance.ShowPanelOnTop("GiftMailDetailPanel");
            GiftMailDetailPanel panel = panelObj.GetComponent<GiftMailDetailPanel>();
            // The detail panel receives the same callback.
            panel.InitGiftMailDetail(mail, action);
        }
    }
}
