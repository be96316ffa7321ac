/*
 * Draws one slot on the social street in one of three modes: a friend card, an invite card or a
 * "no one followed" placeholder. InitData resets the animator state, stores the mode, player data,
 * click callback and street type, and toggles the matching subpanels. Click sends friend cards to
 * the callback. It opens the find-friend panel for the invite card, first fetching base data when
 * some bound players are not cached. The placeholder card does nothing when clicked.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FriendInfoPanel : MonoBehaviour
{
    public enum FriendType
    {
        FRIEND = 0,
        INVITE,
        NO_FOLLOW
    };

    public enum FriendInfoAnimatorState
    {
        /// <summary>
        /// Only this state is set in the shown code; its value 3 is written to the animator's
        /// integer parameter.
        /// </summary>
        FINISH = 3,
    };

    [Header("Friend")]
    public GameObject friendPanel;
    public Image backgroundImage;
    public Image pictureImage;
    public Text revenueText;
    public Text nameText;
    public Text noFollowText;
    public GameObject levelObj;
    public Text levelText;
    [Header("Invite")]
    public GameObject invitePanel;
    public Text inviteText;
    [Header("Loading")]
    public GameObject LoadingPanel;

    public Animator animator;

    /// <summary>
    /// Null for the invite and placeholder modes; only friend mode reads it.
    /// </summary>
    public GameData.PlayerBasicData data;
    public FriendType type;
    private SocialScript.StreetType streetType;
    /// <summary>
    /// Receives the friend's id and two flags; friend mode passes true and false. It is null in the
    /// placeholder mode, which Click never calls.
    /// </summary>
    private UnityAction<string, bool, bool> callback;

    public void InitFriend(GameData.PlayerBasicData _data, UnityAction<string, bool, bool> action, SocialScript.StreetType _streetType)
    {
        InitData(_data, FriendType.FRIEND, action, _streetType);
    }

    public void InitInvite(UnityAction<string, bool, bool> action)
    {
        InitData(null, FriendType.INVITE, action, SocialScript.StreetType.FRIEND);
    }

    public void InitNoFollow()
    {
        InitData(null, FriendType.NO_FOLLOW, null, SocialScript.StreetType.FOLLOW);
    }

    private void InitData(GameData.PlayerBasicData _data, FriendType _type, UnityAction<string, bool, bool> action, SocialScript.StreetType _streetType)
    {
        // The animator state is reset before the contents change, so a reused slot starts from the
        // same state.
        SetState(FriendInfoAnimatorState.FINISH);

        type = _type;
        data = _data;
        callback = action;
        streetType = _streetType;

        if (type == FriendType.FRIEND)
        {
            this.InitUI();
            friendPanel.SetActive(true);
            invitePanel.SetActive(false);
        }
        else if (type == FriendType.INVITE)
        {
            friendPanel.SetActive(false);
            invitePanel.SetActive(true);
            inviteText.text = LanguageManager.GetText("invite_text");
        }
        else if (type == FriendType.NO_FOLLOW)
        {
            // Reuses the friend layout but hides the revenue, name and level and shows the
            // placeholder text. The picture is left as it was.
            friendPanel.SetActive(true);
            invitePanel.SetActive(false);
            revenueText.gameObject.SetActive(false);
            nameText.gameObject.SetActive(false);
            levelObj.SetActive(false);
            noFollowText.gameObject.SetActive(true);
        }

        LoadingPanel.SetActive(false);
    }

    public void Click()
    {
        if (type == FriendType.FRIEND)
        {
            callback(data._id, true, false);
        }
        else if (type == FriendType.INVITE)
        {
            var list = new List<string>();
            // Joins the ids from both bind lists and checks whether any are missing from the
            // friend cache.
            list.AddRange(UserManager.Instance.PlayerSocialData.bind.account);
            list.AddRange(UserManager.Instance.PlayerSocialData.bind.bound);
            var inviteList = list.Where(x => SocialManager.Instance.GetFriend(x) == null).ToList();
            if (inviteList.Count > 0)
            {
                JSONObject req = new JSONObject();
                req["playerIds"] = new JSONArray();
                // The request sends the whole combined list, not just the uncached ids.
                list.ForEach(x =>
                {
                    req["playerIds"].Add(x);
                });
                GeneralPostRequest baseDataRequest = new GeneralPostRequest("game/social/getBaseData");
                baseDataRequest.data = req.ToString();
                baseDataRequest.SetCompleteAction(ShowInviteFriendPanel);
                DNetworkManager.Instance.PushRequest(baseDataRequest).StartSend();
            }
            else
            {
                ShowInviteFriendPanel();
            }
        }
    }

    void ShowInviteFriendPanel()
    {
        UIManager.Instance.ShowPanelOnTop("FindFriendPanel");
    }

    private void InitUI()
    {
        AssetManager.Instance.GetProfilePicture(data._id, pictureImage, 1f);
        noFollowText.gameObject.SetActive(false);
        // A distance is shown only on the neighbour street and only when it is positive; otherwise
        // the card shows revenue per hour. The distance is divided by a fixed constant, and the
        // quotient, named radian, is formatted. For example, 12.75 gives about 0.002.
        if (data.distance > 0 && streetType == SocialScript.StreetType.NEIGHBOR)
        {
            float radian = data.distance / 6378.1523f;
            revenueText.text = DStore.Utils.GetDistanceString(radian);
        }
        else
        {
            revenueText.text = LanguageManager.GetText("revenue_per_hour", new string[] { "" + data.revenue_per_hour });
        }
        nameText.text = data.Name;
        levelText.text = "" + data.revenue_level;
        revenueText.gameObject.SetActive(true);
        nameText.gameObject.SetActive(true);
        levelObj.SetActive(true);
    }

    public void SetState(FriendInfoAnimatorState state)
    {
        // Drives the animator through its integer "State" parameter.
        animator.SetInteger("State", (int)state);
    }

    public void SetStartFrame(float ratio)
    {
        // Jumps animator layer 1 to the "FriendInfoStart" state at the given normalized time, so
        // cards can start at different points of the same animation.
        animator.Play("FriendInfoStart", 1, ratio);
    }

    public void SetVisible(bool bVisible)
    {
        // Hides only the picture; the texts and panels stay as they are.
        pictureImage.gameObject.SetActive(bVisible);
    }

    public void SetClickActive(bool bActive)
    {
        if (bActive)
        {
            backgroundImage.color = ConfigManager.GetColor("color_friend_select");
        }
        else
        {
            backgroundImage.color = ConfigManager.GetColor("color_friend_not_select");
        }
    }
}
