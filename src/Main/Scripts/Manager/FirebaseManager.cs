using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Firebase.Analytics;
using Firebase.Auth;
using Firebase.DynamicLinks;
using Firebase.Extensions;

/// <summary>
/// Firebase 管理
/// Signs the player in to Firebase (as a guest, with the custom token the server gave, or with a phone or
/// Facebook credential), links a credential to the signed-in player, logs analytics events and makes the
/// share links. A plain singleton over FirebaseAuth.DefaultInstance; every callback runs on the game's
/// thread (ContinueWithOnMainThread). A Firebase error is shown to the player as Firebase words it.
/// </summary>
public class FirebaseManager
{
    private const string LINK_DOMAIN = "https://dstore.page.link";
    private const string LINK_HOST = "https://app.example/";

    static FirebaseManager instance = null;
    public static FirebaseManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new FirebaseManager();
            }
            return instance;
        }
    }

    private FirebaseManager()
    {
    }

    #region Sign in
    // 訪客註冊: a new guest user, then the server makes the player for it
    public void SignInAnonymously()
    {
        UIManager.Instance.SetWaitingFirebase(true);
        FirebaseAuth.DefaultInstance.SignInAnonymouslyAsync().ContinueWithOnMainThread(task =>
        {
            UIManager.Instance.SetWaitingFirebase(false);
            if (task.IsFaulted || task.IsCanceled)
            {
                ShowError("SignInAnonymously", task.Exception);
                return;
            }
            Debug.Log("SignInAnonymously : " + task.Result.UserId);
            AccountManager.Instance.RegisterWithFirebase();
        });
    }

    // Signs in as the player the server's custom token names (AccountManager.SetCustomToken)
    public void SignInWithCustomeToken(Action callback)
    {
        UIManager.Instance.SetWaitingFirebase(true);
        FirebaseAuth.DefaultInstance.SignInWithCustomTokenAsync(AccountManager.Instance.CustomToken).ContinueWithOnMainThread(task =>
        {
            UIManager.Instance.SetWaitingFirebase(false);
            if (task.IsFaulted || task.IsCanceled)
            {
                ShowError("SignInWithCustomToken", task.Exception);
                return;
            }
            Debug.Log("SignInWithCustomToken : " + task.Result.UserId);
            callback();
        });
    }

    // Phone register or login: the user that credential belongs to, then the server finds (or makes) its player
    public void SignInWithCredential(Credential credential)
    {
        SignInWithCredential(credential, AccountManager.Instance.RegisterWithFirebase);
    }

    public void SignInWithCredential(Credential credential, Action callback)
    {
        UIManager.Instance.SetWaitingFirebase(true);
        FirebaseAuth.DefaultInstance.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(task =>
        {
            UIManager.Instance.SetWaitingFirebase(false);
            if (task.IsFaulted || task.IsCanceled)
            {
                ShowError("SignInWithCredential", task.Exception);
                return;
            }
            Debug.Log("SignInWithCredential : " + credential.Provider + " -> " + task.Result.UserId);
            callback();
        });
    }

    // 綁定: adds the credential to the signed-in player, so it signs in to this player from now on
    public void LinkWithCredential(Credential credential, AccountManager.ActionType type, UnityAction callback)
    {
        UIManager.Instance.SetWaitingFirebase(true);
        FirebaseAuth.DefaultInstance.CurrentUser.LinkWithCredentialAsync(credential).ContinueWithOnMainThread(task =>
        {
            UIManager.Instance.SetWaitingFirebase(false);
            if (task.IsFaulted || task.IsCanceled)
            {
                ShowError("LinkWithCredential " + type, task.Exception);
                return;
            }
            Debug.Log("LinkWithCredential " + type + " : " + credential.Provider + " -> " + task.Result.UserId);
            if (callback != null)
            {
                callback();
            }
        });
    }

    // The signed-in user's id and ID token, for the game login (signs in with the custom token first when no one is)
    public void GetToken(Action<string, string> callback)
    {
        FirebaseUser user = FirebaseAuth.DefaultInstance.CurrentUser;
        if (user == null)
        {
            SignInWithCustomeToken(() => GetToken(callback));
            return;
        }
        user.TokenAsync(false).ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted || task.IsCanceled)
            {
                ShowError("GetToken", task.Exception);
                return;
            }
            callback(user.UserId, task.Result);
        });
    }

    // Whether the player is bound to a phone number or a Facebook account
    public bool IsBinding()
    {
        FirebaseUser user = FirebaseAuth.DefaultInstance.CurrentUser;
        return user != null && user.ProviderData.Any();
    }

    private void ShowError(string action, AggregateException exception)
    {
        string message = exception.GetBaseException().Message;
        Debug.Log(action + " fail : " + message);
        UIManager.Instance.PreparePopUpMessageItem(message);
        UIManager.Instance.PopUpCheckMessage();
    }
    #endregion

    #region Analytics
    public void LevelUp()
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLevelUp);
    }
    #endregion

    #region Share links
    // The link a friend opens to join the game as this player's invitee
    public void GetInviteFriendUri(Action<Uri> callback)
    {
        GetShortLink(LINK_HOST + "invite?playerId=" + UserManager.Instance.playerId, callback);
    }

    // The link that binds a friend to this player with the player's bind code
    public void GetBindingSharingUri(Action<Uri> callback)
    {
        GetShortLink(LINK_HOST + "bind?playerId=" + UserManager.Instance.playerId + "&token=" + UserManager.Instance.PlayerSocialData.bind.token, callback);
    }

    private void GetShortLink(string link, Action<Uri> callback)
    {
        DynamicLinkComponents components = new DynamicLinkComponents(new Uri(link), LINK_DOMAIN);
        components.AndroidParameters = new AndroidParameters(Application.identifier);
        components.IOSParameters = new IOSParameters(Application.identifier);

        DynamicLinks.GetShortLinkAsync(components).ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.Log("GetShortLink fail : " + task.Exception.GetBaseException().Message);
                return;
            }
            callback(task.Result.Url);
        });
    }
    #endregion
}
