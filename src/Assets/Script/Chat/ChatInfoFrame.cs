/*
 * Fills one row of the chat list from a chat summary and opens the full conversation when that row
 * is used. `InitData` stores the entry's `_id` and sets the picture, name, preview text, unread
 * badge and date. `Chat` later passes that same `_id` to the `ChatPanel` it opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatInfoFrame : MonoBehaviour
{
    //****************************************************************
    //  Variables
    //****************************************************************
    public Image    pictureImage;
    public Text     nameText;
    public Text     msgText;
    public GameObject newObject;
    public Text     newText;
    public Text     dateText;
    
    private string id;

    //****************************************************************
    //  Methods
    //****************************************************************
    public void InitData(GameData.ChatInfoData data) {
        id = data._id;
        Debug.Log("Chat Info Frame id : " + id);
        
        // Looks up the name by the stored `_id`, while the picture below is loaded from
        // `data.from`.
        GameData.PlayerBasicData playerData = SocialManager.Instance.GetPlayerBasicData(id);
        bool bMeSent = data.IsMeSent();

        // picture
        AssetManager.Instance.GetProfilePicture(data.from, pictureImage, null);
        // name
        nameText.text = playerData.NameDetail;
        // Only plain chats show their text; stickers and voice notes show a localized label,
        // chosen by whether the local player sent them.
        switch (data.Type) {
            case GameData.ChatType.CHAT: {
                string msg = string.Copy(data.msg);
                // Long messages are cut to 15 characters plus "...". A 20-character message
                // therefore shows as 18 characters.
                if (msg.Length > 15) {
                    msg = msg.Substring(0, 15);
                    msg += "...";
                }
                msgText.text = msg;
                break;
            }
            case GameData.ChatType.STICKER:
                msgText.text = LanguageManager.GetText(bMeSent ? "chat_send_sticker" : "chat_receive_sticker");
                break;
            case GameData.ChatType.VOICE:
                msgText.text = LanguageManager.GetText(bMeSent ? "chat_send_voice" : "chat_receive_voice");
                break;
        }
        // The badge appears only for a positive unread count; zero or negative hides it.
        if (data.count > 0) {
            newObject.SetActive(true);
            newText.text = data.count.ToString();
        } else {
            newObject.SetActive(false);
        }

        dateText.text = RallaLin.Date.DateTimeToDateString(data.UpdateDate);
    }

    //****************************************************************
    //  Button Events
    //****************************************************************
    public void Chat() {
        // Hides the badge before the panel opens, so the row looks read at once.
        newObject.SetActive(false);

        var value = UIManager.Instance.ShowPanel("ChatPanel", true, false);
        ChatPanel chatPanel = value.GetComponent<ChatPanel>();
        chatPanel.InitData(id);
    }
}
