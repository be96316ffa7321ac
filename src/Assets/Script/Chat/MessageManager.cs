using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static GameData;

/// <summary>
/// 聊天管理
/// Chat messages in and out of the open ChatPanel. What the server sends (tag 2000, through
/// GameResponseParser) is kept per conversation (a channel topic or the other player's id) for this
/// session; a channel message also goes to the marquee (UIManager.ReceiveMessage). The open panel gets
/// the messages of its conversation: new ones at the bottom, older ones (history) at the top.
/// Sending to a channel waits config "chat_channel_wait" seconds after the last one.
/// The game's live channel to the server (a socket, outside the request queue) is played by asking
/// game/chat/receive every few seconds for what the server holds for the player; the answer goes to the
/// parser as the socket's did.
/// A component on its own object, kept across scenes (Singleton).
/// </summary>
public class MessageManager : Singleton<MessageManager>
{
    private ChatPanel chatPanel = null;
    private Dictionary<string, List<ChatData>> messages = new Dictionary<string, List<ChatData>>();
    private float lastSendTime = float.MinValue;

    // A closed panel gets its conversation again when it opens
    private bool PanelOpen
    {
        get { return chatPanel != null && chatPanel.isActiveAndEnabled; }
    }

    protected MessageManager()
    {
    }

    IEnumerator Start()
    {
        while (true)
        {
            yield return new WaitForSeconds(5f);
            if (!AccountManager.IsInit || !AccountManager.Instance.IsLogin)
            {
                continue;
            }
            using (UnityWebRequest request = UnityWebRequest.Get(IPConsts.IP_GAME_SERVER + "chat/receive"))
            {
                request.SetRequestHeader("game-token", GameRequest.token);
                yield return request.SendWebRequest();
                if (!request.isNetworkError && !request.isHttpError)
                {
                    DNetworkManager.Instance.ParseData(request.downloadHandler.text);
                }
            }
        }
    }

    #region Panel
    // 頻道: the messages of this channel received so far
    public void InitChatPanel(ChatPanel panel, string topic)
    {
        chatPanel = panel;
        chatPanel.NewMessages(GetMessages(topic), false);
    }

    // 私聊: the messages kept with this player, or the last day of them from the server
    public void InitChatPanel(ChatPanel panel, string myId, string otherId)
    {
        chatPanel = panel;
        List<ChatData> list = GetMessages(otherId);
        if (list.Count > 0)
        {
            chatPanel.NewMessages(list, false);
        }
        else
        {
            GetHistory(myId, otherId, DNetworkManager.Now, 1);
        }
    }

    // Messages between the two players in the given days before date; the server answers
    // tag 2000 "updateList", or "over" when there are none left
    public void GetHistory(string myId, string otherId, DateTime date, int days)
    {
        GeneralGetRequest request = new GeneralGetRequest("game/chat/history",
            "from", myId,
            "to", otherId,
            "date", DStore.Date.DateTimeToJsString(date),
            "days", days.ToString());
        request.bMask = false;
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public bool CheckCanSend()
    {
        float wait = ConfigManager.GetData("chat_channel_wait").AsFloat;
        float pass = Time.unscaledTime - lastSendTime;
        if (pass < wait)
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("chat_channel_wait", Mathf.CeilToInt(wait - pass).ToString()));
            UIManager.Instance.PopUpMessage();
            return false;
        }
        lastSendTime = Time.unscaledTime;
        return true;
    }
    #endregion

    #region From the server
    // A message that just came (bNotice: a channel message also runs in the marquee)
    public void NewMessage(ChatData data, bool bNotice)
    {
        Keep(data, bNotice);
        if (PanelOpen)
        {
            chatPanel.NewMessage(data);
        }
    }

    // Older messages, newest first
    public void NewMessages(List<ChatData> list, bool bNotice)
    {
        foreach (ChatData data in list)
        {
            Keep(data, bNotice);
        }
        if (PanelOpen)
        {
            chatPanel.NewMessages(list, true);
        }
    }

    public void Voice(VoiceData data)
    {
        if (PanelOpen)
        {
            chatPanel.Voice(data);
        }
    }

    // No older messages between the two players
    public void GetOver(string from, string to)
    {
        if (PanelOpen)
        {
            chatPanel.GetOver(from, to);
        }
    }

    // A new session (AccountManager.InitFirstLogin)
    public void Clear()
    {
        messages.Clear();
    }
    #endregion

    private List<ChatData> GetMessages(string topic)
    {
        List<ChatData> list;
        if (!messages.TryGetValue(topic, out list))
        {
            list = new List<ChatData>();
            messages.Add(topic, list);
        }
        return list;
    }

    // Kept in date order, once; not a blocked player's
    private void Keep(ChatData data, bool bNotice)
    {
        List<ChatData> list = GetMessages(data.Topic);
        if (list.Exists(d => d._id == data._id) || data.block && !data.IsMeSent())
        {
            return;
        }
        list.Insert(list.FindLastIndex(d => d.UpdateDate <= data.UpdateDate) + 1, data);

        if (bNotice && data.bChannel)
        {
            UIManager.Instance.ReceiveMessage(data);
        }
    }
}
