/*
 * Lists incoming friend invites, each with go, agree and delete buttons, and shows the friend
 * count against the configured limit. The first callback given to UIAction in Awake replays the
 * intro animation and rebuilds the list and count through InitData. Each row's buttons send their
 * own requests and remove only that row when the request completes.
 */
using DStore;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class InvitedPanel : MonoBehaviour
{
    public ScrollRect scrollRect;
    public Text inviteTitleText;
    public Text friendCountText;

    public UIAction uiAction;

    public Animator generalAnimator;

    private void Awake()
    {
        uiAction.SetAction(() =>
        {
            generalAnimator.SetTrigger("OnTrigger");
            InitData();
        },
        () =>
        {
        });
    }

    public void InitData()
    {
        inviteTitleText.text = LanguageManager.GetText("invite_friend_title");
        InitList();
        UpdateData();
    }

    private void UpdateData()
    {
        // The count comes from the player's friend data and the cap from the friend_limit config
        // value, so accepting an invite changes the first number only.
        int nowFriends = UserManager.Instance.PlayerSocialData.friend.count;
        int maxFriends = ConfigManager.GetData("friend_limit").AsInt;
        friendCountText.text = LanguageManager.GetText("friend_count", nowFriends.ToString(), maxFriends.ToString());
    }

    /// <summary>
    /// Destroys the old rows first, so repeated InitData calls do not duplicate invites.
    /// </summary>
    private void InitList()
    {
        DStore.Utils.DestoryAllChildren(scrollRect.content);

        GameObject prefab = AssetManager.Instance.GetPrefab("InvitedFrame");

        foreach(KeyValuePair<string,GameData.InviteData> data in UserManager.Instance.PlayerInvites)
        {
            // Skips invites the local player sent, so only invites received are listed.
            if (data.Value.sendId == UserManager.Instance.playerId) continue;
            GameObject go = Instantiate(prefab, scrollRect.content);
            Image picture = go.transform.Find("PictureImage").GetComponent<Image>();
            Text nameText = go.transform.Find("NameText").GetComponent<Text>();
            Button goButton = go.transform.Find("GoButton").GetComponent<Button>();
            Text goText = go.transform.Find("GoButton/GoText").GetComponent<Text>();
            Button agreeButton = go.transform.Find("AgreeButton").GetComponent<Button>();
            Text agreeText = go.transform.Find("AgreeButton/AgreeText").GetComponent<Text>();
            Button deleteButton = go.transform.Find("DeleteButton").GetComponent<Button>();
            Text deleteText = go.transform.Find("DeleteButton/DeleteText").GetComponent<Text>();

            AssetManager.Instance.GetProfilePicture(data.Value.sendId, picture, null);
            nameText.text = data.Value.sendName;
            goText.text = LanguageManager.GetText("popupui_buttoninfo_go");
            agreeText.text = LanguageManager.GetText("agree");
            deleteText.text = LanguageManager.GetText("delete");

            // The ids are copied into locals, so each row's listeners keep that row's invite and
            // sender ids.
            string sendId = data.Value.sendId;
            string inviteId = data.Value._id;
            // The go button is hidden when there is no sender id to visit.
            goButton.gameObject.SetActive(!string.IsNullOrEmpty(sendId));
            goButton.onClick.AddListener(() =>
            {
                // Moves to the sender's street, destroys this panel, then returns all other
                // panels.
                SocialScript.GoTo(sendId);
                ClickLeave();
                UIManager.Instance.ReturnAllPanel(true);
            });
            agreeButton.onClick.AddListener(() =>
            {
                GeneralGetRequest request = new GeneralGetRequest("game/social/acceptFriend/" + inviteId);
                request.SetCompleteAction(() =>
                {
                    // After accepting, the friend list and the count are refreshed and only this
                    // row is removed.
                    SocialScript.UpdateFriend();
                    UpdateData();
                    Destroy(go);
                });
                DNetworkManager.Instance.PushRequest(request).StartSend();
            });
            deleteButton.onClick.AddListener(() =>
            {
                GeneralGetRequest request = new GeneralGetRequest("game/social/rejectFriend/" + inviteId);
                request.SetCompleteAction(() =>
                {
                    // After rejecting, the friend list is refreshed and the row removed, but the
                    // count text is not updated.
                    SocialScript.UpdateFriend();
                    Destroy(go);
                });
                DNetworkManager.Instance.PushRequest(request).StartSend();
            });
        }
    }

    public void ClickLeave()
    {
        // Destroys the panel by the name InvitedPanel, so that name must match the one it was
        // opened under.
        UIManager.Instance.DestroyPanel("InvitedPanel");
    }
}
