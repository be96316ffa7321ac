/*
 * Lets the player look up another player by account. On load it shows the player's own account
 * split into groups of three for reading, and lets them copy it. Confirm rejects the player's own
 * account. It uses a cached id if there is one, otherwise it asks the server first, then goes to
 * that player's social page and removes this panel.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FindFriendPanel : MonoBehaviour
{
    public Text findTitleText;
    public Text copyText;
    public Text accountText;
    public Text hintText;
    public InputField findAccountInput;
    public Button confirmButton;
    public Text confirmText;
    public Text cancelText;

    private void Awake()
    {
        findTitleText.text = LanguageManager.GetText("find_friend");
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        cancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");
        copyText.text = LanguageManager.GetText("copy");
        hintText.text = LanguageManager.GetText("account_tip");
        findAccountInput.placeholder.GetComponent<Text>().text = LanguageManager.GetText("find_friend_input_holder");

        string account = AccountManager.Instance.Account;
        string draw = string.Empty;
        // Expects an account whose length is a multiple of three; a shorter last group would make
        // Substring(i, 3) throw. For example, "123456789" becomes "123 456 789".
        for(int i = 0; i < account.Length; i += 3)
        {
            if(draw.Length > 0)
            {
                draw += " ";
            }
            draw += account.Substring(i, 3);
        }
        accountText.text = LanguageManager.GetText("change_password_account") + draw;
    }

    /// <summary>
    /// Confirm can only be pressed while the typed text passes the account format check.
    /// </summary>
    private void OnInputChange()
    {
        bool bValid = DStore.Check.IsValidAccount(findAccountInput.text);
        confirmButton.interactable = bValid;
    }

    public void ClickCopyAccount()
    {
        UniClipboard.SetText(AccountManager.Instance.Account);
    }

    public void ClickConfirm()
    {
        string account = findAccountInput.text;
        // The player's own account is rejected with a popup error, and the panel stays open.
        if (account == AccountManager.Instance.Account)
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(91031));
            UIManager.Instance.PopUpMessage();
            return;
        }

        string id = SocialManager.Instance.GetIdByAccount(account);
        if (string.IsNullOrEmpty(id))
        {
            GeneralGetRequest req = new GeneralGetRequest("game/social/findFriend", "account", account);
            // After the server call the id is read from the social cache again, and navigation
            // uses whatever it now holds.
            req.SetCompleteAction(() =>
            {
                id = SocialManager.Instance.GetIdByAccount(account);
                SocialScript.GoTo(id);
                UIManager.Instance.DestroyPanel("FindFriendPanel");
            });
            DNetworkManager.Instance.PushRequest(req).StartSend();
        } else
        {
            id = SocialManager.Instance.GetIdByAccount(account);
            SocialScript.GoTo(id);
            UIManager.Instance.DestroyPanel("FindFriendPanel");
        }
    }

    public void ClickCancel()
    {
        UIManager.Instance.DestroyPanel("FindFriendPanel");
    }
}
