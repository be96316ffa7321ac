/*
 * Displays one bound player with picture, level and name. Click asks for two confirmations in a
 * row. Only after the second does it send the unbind request for the stored id, and when that
 * request completes it runs the update callback given to InitData.
 */
using DStore;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class InviteFriendFrame : MonoBehaviour
{
    [Header("Game Object")]
    public Image pictureImage;
    public Text levelText;
    public Text nameText;
    public Text unbindText;

    /// <summary>
    /// Copied from player._id in InitData. It is used for the profile picture and for the unbind
    /// request path.
    /// </summary>
    string id;

    UnityAction update;

    public void InitData(GameData.PlayerBasicData player, UnityAction _update)
    {
        id = player._id;
        levelText.text = player.revenue_level.ToString();
        nameText.text = player.Name;
        update = _update;
        AssetManager.Instance.GetProfilePicture(id, pictureImage, 0f);
    }

    public void Click()
    {
        UIManager.Instance.PushCommonBox(LanguageManager.GetText("unbind_check_msg_one", nameText.text), () =>
        {
            UIManager.Instance.PushCommonBox(LanguageManager.GetText("unbind_check_msg_two"), () =>
            {
                GeneralGetRequest request = new GeneralGetRequest("game/social/unbind/" + id);
                request.SetCompleteAction(() =>
                {
                    update();
                });
                DNetworkManager.Instance.PushRequest(request).StartSend();
            });

        });

    }
}
