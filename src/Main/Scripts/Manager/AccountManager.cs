using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Facebook.Unity;
using Firebase.Auth;
using static GameData;

/// <summary>
/// 帳號管理
/// The player's account and the ways in:
/// - register (guest, phone, Facebook): Firebase signs the player in, the server finds or makes the
///   player for that Firebase user and answers the account and a custom token, the game signs in with
///   the token and loads MainScene;
/// - the next start: LogoScript sends the saved id and password hash (login/getCustomTokenWithPassword)
///   and signs in with the custom token it gets;
/// - the game login (login/login, LoginWithFirebase) that brings the player's data before the store opens;
/// - binding Facebook, changing account or password.
/// The account is saved with SaveManager without the player prefix: GlobalConsts.SAVE_ACCOUNT (the id),
/// SAVE_PASSWORD (the password hash from the server) and SAVE_ACCOUNT_DISPLAY (the account number);
/// SaveManager.ClearAccount forgets it.
/// A component on its own object, kept across scenes; Instance makes it when no scene holds one.
/// </summary>
public class AccountManager : MonoBehaviour
{
    public enum ActionType
    {
        LOGIN,
        BIND,
        REGISTER
    }

    private static AccountManager instance = null;
    public static bool IsInit
    {
        get { return instance != null; }
    }
    public static AccountManager Instance
    {
        get
        {
            if (instance == null)
            {
                new GameObject("AccountManager").AddComponent<AccountManager>();
            }
            return instance;
        }
    }

    // The account (id, password hash, account number) and what the server last told about it (initState)
    public static UserData userData;

    public string phoneNumber = string.Empty;   // the number login/checkPhoneNumber accepted, for the SMS
    public string bindingName = string.Empty;   // the name the server says the account is bound to (empty when not)

    private string customToken = string.Empty;
    private bool bLogin = false;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            LoadAccount();
            FB.Init();
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    #region Account
    public bool IsLogin
    {
        get { return bLogin; }
    }

    public string id
    {
        get { return userData._id; }
    }

    public string Account
    {
        get { return userData.account; }
    }

    // The account number in groups of three, "123 456 789"
    public string AccountDisplay
    {
        get
        {
            string draw = string.Empty;
            for (int i = 0; i < Account.Length; i += 3)
            {
                if (draw.Length > 0)
                {
                    draw += " ";
                }
                draw += Account.Substring(i, 3);
            }
            return draw;
        }
    }

    public string CustomToken
    {
        get { return customToken; }
    }

    private void LoadAccount()
    {
        userData = new UserData();
        userData._id = SaveManager.Load(false, GlobalConsts.SAVE_ACCOUNT, string.Empty);
        userData.passwordhash = SaveManager.Load(false, GlobalConsts.SAVE_PASSWORD, string.Empty);
        userData.account = SaveManager.Load(false, GlobalConsts.SAVE_ACCOUNT_DISPLAY, string.Empty);
    }

    // Saved id and password (read again: SaveManager.ClearAccount may have removed them)
    public bool HasAccountData()
    {
        LoadAccount();
        return !string.IsNullOrEmpty(userData._id) && !string.IsNullOrEmpty(userData.passwordhash);
    }

    // The server knows the account and has marked it initialised (user.initState; false for a new player until his first game login)
    public bool HasInitAccount()
    {
        return !string.IsNullOrEmpty(userData._id) && userData.initState;
    }

    public void UpdateAccount(UserData data)
    {
        userData = data;
        SaveManager.Save(false, GlobalConsts.SAVE_ACCOUNT, data._id);
        SaveManager.Save(false, GlobalConsts.SAVE_PASSWORD, data.passwordhash);
        SaveManager.Save(false, GlobalConsts.SAVE_ACCOUNT_DISPLAY, data.account);
    }

    public void SetCustomToken(string token)
    {
        customToken = token;
    }

    public void SetUserId(string _id)
    {
        userData._id = _id;
        SaveManager.Save(false, GlobalConsts.SAVE_ACCOUNT, _id);
    }

    public void SetUserAccount(string account)
    {
        userData.account = account;
        SaveManager.Save(false, GlobalConsts.SAVE_ACCOUNT_DISPLAY, account);
    }
    #endregion

    #region Register
    // After Firebase signed in (guest or phone): the server finds or makes the player for this Firebase user
    public void RegisterWithFirebase()
    {
        FirebaseManager.Instance.GetToken((uid, token) =>
        {
            LoginRequest request = new LoginRequest();
            request.userData = new UserData();
            request.userData.bindId = uid;
            request.userData.bindToken = token;
            EnterAccount(request, null);
        });
    }

    public void RegisterWithFacebook(UnityAction callback)
    {
        SignInWithFacebook(callback);
    }

    // 切換帳號: the player of that Facebook account (a new one when there is none yet)
    public void LoginWithFacebook(UnityAction callback)
    {
        SignInWithFacebook(callback);
    }

    private void SignInWithFacebook(UnityAction callback)
    {
        FacebookLogin(accessToken =>
        {
            Credential credential = FacebookAuthProvider.GetCredential(accessToken.TokenString);
            FirebaseManager.Instance.SignInWithCredential(credential, () =>
            {
                FirebaseManager.Instance.GetToken((uid, token) =>
                {
                    UserData data = new UserData();
                    data.bindId = uid;
                    data.bindToken = token;
                    data.fbid = accessToken.UserId;
                    data.fbToken = accessToken.TokenString;
                    EnterAccount(FacebookRequest.RegisterWithFacebook(data), callback);
                });
            });
        });
    }

    // The answer holds the account (tag 1000 user) and its custom token; sign in with it and go on to MainScene
    private void EnterAccount(GameRequest request, UnityAction callback)
    {
        request.SetCompleteAction(() =>
        {
            FirebaseManager.Instance.SignInWithCustomeToken(() =>
            {
                LoadMainScene();
                if (callback != null)
                {
                    callback();
                }
            });
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public void ChangeAccount(string account, string password)
    {
        SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
        json["account"] = account;
        json["password"] = password;
        EnterAccount(new GeneralPostRequest("login/changeAccount", json.ToString()), null);
    }

    public void ChangePassword(string password, UnityAction callback)
    {
        SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
        json["password"] = password;
        GeneralPostRequest request = new GeneralPostRequest("login/changePassword", json.ToString());
        request.SetCompleteAction(callback);
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
    #endregion

    #region Facebook
    private void FacebookLogin(Action<AccessToken> callback)
    {
        List<string> permissions = new List<string>() { "public_profile", "user_friends" };
        FB.LogInWithReadPermissions(permissions, result =>
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                Debug.Log("Facebook login fail : " + (result.Cancelled ? "cancelled" : result.Error));
                return;
            }
            callback(result.AccessToken);
        });
    }

    // 綁定 Facebook: link it to the player in Firebase, then tell the server (it answers binding and name)
    public void BindFacebook()
    {
        FacebookLogin(accessToken =>
        {
            Credential credential = FacebookAuthProvider.GetCredential(accessToken.TokenString);
            FirebaseManager.Instance.LinkWithCredential(credential, ActionType.BIND, () =>
            {
                FacebookRequest request = FacebookRequest.Facebook(FacebookRequest.RequestType.BIND_FACEBOOK, accessToken.UserId, accessToken.TokenString);
                DNetworkManager.Instance.PushRequest(request).StartSend();
            });
        });
    }

    public void LogoutFacebook()
    {
        FB.LogOut();
    }
    #endregion

    #region Login
    public void LoadMainScene()
    {
        DSceneManager.Instance.LoadMainSecene();
    }

    // MainScene is loaded (and the opening played for a new player): log in and open the store
    public void StartManager()
    {
        InitFirstLogin();
        LoginWithFirebase(true);
    }

    // A new session: forget the data of the last one, the login sends all of it again
    public void InitFirstLogin()
    {
        bLogin = false;
        UserManager.Instance.InitData();
        SocialManager.Instance.InitData();
        UIManager.Instance.ClearQueue();
        MessageManager.Instance.Clear();
    }

    // 遊戲登入: login/login with the account and the Firebase token; the answer brings the player's data.
    // bReload opens the store afterwards; without it the game goes on where it was (a silent login again).
    public void LoginWithFirebase(bool bReload = true)
    {
        bLogin = false;
        FirebaseManager.Instance.GetToken((uid, token) =>
        {
            LoginRequest request = new LoginRequest();
            request.userData = new UserData();
            request.userData._id = userData._id;
            request.userData.passwordhash = userData.passwordhash;
            request.userData.bindId = uid;
            request.userData.bindToken = token;
            request.SetCompleteAction(() =>
            {
                bLogin = true;
                if (bReload)
                {
                    // The store again from the new login's data, even when it is the scene now, and the raids suffered meanwhile
                    DSceneManager.Instance.LoadScene(DSceneManager.SceneType.STORE, true, string.Empty, UIManager.Instance.ShowBeAttackEvents);
                }
            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        });
    }
    #endregion
}
