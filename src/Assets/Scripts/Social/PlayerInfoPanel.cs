/*
 * Profile popup for another player. InitPlayer stores the id, loads the picture, sets the friend
 * button label, and fills in the name and revenue level from SocialManager. The friend button has
 * three looks: remove when already a friend, waiting when an invite is pending, and add otherwise.
 * ClickAddFriend hands SocialManager.AddFriend two callbacks; both relabel the button, and the
 * second also refreshes SocialScript's friend list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PlayerInfoPanel : MonoBehaviour {
    public Image pictureImage;
    public Text nameText;
    public Text levelText;
    public Text addFriendText;
    public Text reportText;
    

    /// <summary>
    /// Set by InitPlayer and used by every button handler, so InitPlayer must run before any click.
    /// </summary>
    string playerId;
    
    private void Awake() {
        // Default labels, which InitPlayer overwrites through UpdateAddFriendButton.
        addFriendText.text = LanguageManager.GetText("interact_add_friend");
        reportText.text = LanguageManager.GetText("report");
    }

    public void InitPlayer(string _playerId) {
        playerId = _playerId;

        AssetManager.Instance.GetPicture(playerId, pictureImage);

        UpdateAddFriendButton();

        // The name and level come from SocialManager's cached basic data for this id.
        GameData.PlayerBasicData playerBasic = SocialManager.Instance.GetPlayerBasicData(playerId);
        nameText.text = playerBasic.NameDetail;
        levelText.text = LanguageManager.GetText("revenueui_info_revenuelv_color", new string[1] { playerBasic.revenue_level.ToString() });
    }

    void UpdateAddFriendButton() {
        // Friendship is checked first, so an existing friend shows "remove" even if an invite
        // record also exists.
        if (UserManager.Instance.PlayerSocialData.friend.account.IndexOf(playerId) >= 0) {
            addFriendText.color = ConfigManager.GetColor("color_social_brown");
            addFriendText.text = LanguageManager.GetText("interact_remove_friend");
        } else if (UserManager.Instance.GetInviteByReceiveId(playerId) != null) {
            addFriendText.color = ConfigManager.GetColor("color_social_light_brown");
            addFriendText.text = LanguageManager.GetText("interact_wait_invite");
        } else {
            addFriendText.color = ConfigManager.GetColor("color_social_blue");
            addFriendText.text = LanguageManager.GetText("interact_add_friend");
        }
    }

    public void ClickClose() {
        UIManager.Instance.DestroyPanel("PlayerInfoPanel");
    }

    public void ClickAddFriend() {
        // Both callbacks recompute the label from current data; the second also refreshes the
        // friend list.
        SocialManager.Instance.AddFriend(playerId, 
            delegate (){
                UpdateAddFriendButton();
            },
            delegate (){ 
                UpdateAddFriendButton();
                SocialScript.UpdateFriend();
            }
        );
    }

    public void ClickReport() {
        // The report panel is shown on top and given the same player id.
        GameObject canvas = UIManager.Instance.ShowPanelOnTop("ReportPanel");
        ReportPanel report = canvas.GetComponent<ReportPanel>();
        report.InitPlayerReport(playerId);
    }
}
