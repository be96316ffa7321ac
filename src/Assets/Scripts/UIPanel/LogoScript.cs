/*
 * Runs the title screen's account and terms flow. Start localizes every label, hides the login,
 * register and switch panels, and shows the terms panel with the saved "AgreeTerms" choice
 * restored, so continue can only be pressed after agreeing. ShowPanel signs in to Firebase with a
 * server-issued custom token when stored account data exists, then calls InitPanel in either case.
 * InitPanel shows the login panel for an initialized account or the register panel otherwise. The
 * bLogin flag keeps LoadStore and ClickLogin from loading the main scene twice until InitPanel
 * clears it again.
 */
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;

public class LogoScript : MonoBehaviour {
    public GameObject loginPanel;
    public GameObject registerPanel;

    public GameObject switchPanel;
	public GameObject accountPanel;
	public Text accountText;
    public Text switchAccountText;

    [Header("Login")]
	public Text loginAccountText;
    public Text loginFacebookText;
    public Text loginPhoneText;
	public Text returnText;

    [Header("Register")]
    public Text registerSwitchText;
    public Text registerAccountText;
    public Text registerFacebookText;
    public Text registerPhoneText;

    [Header("ToPlayerInfo")]
    public GameObject toPlayerInfoPanel;
    public Toggle agreeCheck;
    public Text toPlayerText;
    public Text agreeText;
    public Text termOfUseText;
    public Text privacyPolicyText;
    public Button continueBtn;
    public Text continueText;
    public GameObject agreementObj;

    /// <summary>
    /// Guard shared by LoadStore and ClickLogin: set after the first main scene load, cleared only
    /// by InitPanel.
    /// </summary>
    private bool bLogin = false;
	// Use this for initialization
	void Start () {
        this.loginPanel.SetActive(false);
        this.registerPanel.SetActive(false);
        this.switchPanel.SetActive(false);

        this.switchAccountText.text = LanguageManager.GetText("change_account");
        this.loginAccountText.text = LanguageManager.GetText("login_account");
        this.loginFacebookText.text = LanguageManager.GetText("login_facebook");
        this.loginPhoneText.text = LanguageManager.GetText("login_phone");
		this.returnText.text = LanguageManager.GetText("return");
        this.registerSwitchText.text = LanguageManager.GetText("change_account");
        this.registerAccountText.text = LanguageManager.GetText("register_account");
        this.registerFacebookText.text = LanguageManager.GetText("register_facebook");
        this.registerPhoneText.text = LanguageManager.GetText("register_phone");
        this.toPlayerText.text = LanguageManager.GetText("to_player_info");
        this.agreeText.text = LanguageManager.GetText("i_agree");
        this.termOfUseText.text = LanguageManager.GetText("terms_of_service");
        this.privacyPolicyText.text = LanguageManager.GetText("privacy_policy");
        this.continueText.text = LanguageManager.GetText("continue");

        // The terms panel is always shown. Returning players who already agreed only get the
        // agreement block hidden, with the toggle on and continue enabled.
        this.toPlayerInfoPanel.SetActive(true);
        bool isAccept = SaveManager.Load<bool>(false, "AgreeTerms", false);
        if (isAccept)
        {
            agreementObj.SetActive(false);
        }
        this.agreeCheck.isOn = isAccept;
        this.continueBtn.interactable = isAccept;
    }
	
	// Update is called once per frame
	void Update () {
	    
	}

    private void OnDestroy()
    {
    }

    public void ShowPanel()
    {
		// Every account panel is hidden first. On the signed-in path nothing is shown again until
		// the token request and Firebase sign-in callbacks reach InitPanel.
		this.accountPanel.SetActive(false);
		this.loginPanel.SetActive(false);
        this.registerPanel.SetActive(false);
        if (AccountManager.Instance.HasAccountData())
        {
            SimpleJSON.JSONObject postJson = new SimpleJSON.JSONObject();
            postJson["_id"] = AccountManager.userData._id;
            postJson["passwordhash"] = AccountManager.userData.passwordhash;

            // The stored id and password hash are posted to obtain a custom token. Only from the
            // request's completion callback does the Firebase sign-in run, and InitPanel runs only
            // from the sign-in's callback.
            GeneralPostRequest httpRequest = new GeneralPostRequest("login/getCustomTokenWithPassword", postJson.ToString());
            httpRequest.SetCompleteAction(() =>
            {
                FirebaseManager.Instance.SignInWithCustomeToken(() =>
                {
                    InitPanel();
                });
            });
            DNetworkManager.Instance.PushRequest(httpRequest).StartSend();
        }
        else
        {
            InitPanel();
        }
    }

	/// <summary>
	/// Derives the visible panel from HasInitAccount. True shows the login panel plus the account
	/// panel with AccountDisplay; false shows only the register panel, and the account panel stays
	/// as ShowPanel left it.
	/// </summary>
	public void InitPanel() {
		this.bLogin = false;
		bool hasInitAccount = AccountManager.Instance.HasInitAccount();
		this.loginPanel.SetActive(hasInitAccount);
		this.registerPanel.SetActive(!hasInitAccount);
		if (hasInitAccount) {
			this.accountPanel.SetActive (true);
			this.accountText.text = AccountManager.Instance.AccountDisplay;
		}
	}

    #region load store
	/// <summary>
	/// Identical to ClickLogin: only the first call after InitPanel loads the main scene, and later
	/// calls do nothing.
	/// </summary>
	public void LoadStore() {
		if (!bLogin) {
			AccountManager.Instance.LoadMainScene();
			bLogin = true;
		}
	}
    #endregion load store

	/// <summary>
	/// Same start-up call that ContinueGame makes after hiding the terms panel.
	/// </summary>
	public void StartManager() {
		AssetManager.Instance.StartManager();
	}

    #region LoginPanel
	public void ClickLogin() {
		if (!bLogin) {
			AccountManager.Instance.LoadMainScene();
			bLogin = true;
		}
	}

    /// <summary>
    /// Each register handler logs a "Click" analytics event tagged with the method before starting
    /// that method.
    /// </summary>
    public void ClickRegisterGuset()
    {
        FirebaseAnalytics.LogEvent("Click", new Parameter("action", "register"), new Parameter("type", "guest"));

        FirebaseManager.Instance.SignInAnonymously();
    }

    public void ClickRegisterFacebook()
    {
        FirebaseAnalytics.LogEvent("Click", new Parameter("action", "register"), new Parameter("type", "facebook"));
        AccountManager.Instance.RegisterWithFacebook(null);

    }

    public void ClickRegisterPhone()
    {
        FirebaseAnalytics.LogEvent("Click", new Parameter("action", "register"), new Parameter("type", "phone"));

        // Phone registration is handed to an AccountPanel opened on top, set to PHONE_REGISTER.
        GameObject accountPanel = UIManager.Instance.ShowPanelOnTop("AccountPanel");
        AccountPanel panel = accountPanel.GetComponent<AccountPanel>();
        panel.InitData(AccountPanel.PanelType.PHONE_REGISTER);
    }
    #endregion LoginPanel

    #region SwitchPanel
    public void ClickSwitchAccount()
    {
        this.loginPanel.SetActive(false);
        this.registerPanel.SetActive(false);
        this.switchPanel.SetActive(true);
    }

    /// <summary>
    /// Restores the same login-or-register choice as InitPanel, but leaves bLogin and the account
    /// panel untouched.
    /// </summary>
    public void ClickCloseSwitch()
    {
        bool hasInitAccount = AccountManager.Instance.HasInitAccount();
        this.loginPanel.SetActive(hasInitAccount);
        this.registerPanel.SetActive(!hasInitAccount);
        this.switchPanel.SetActive(false);
    }

    public void ClickInputAccount()
    {
        GameObject accountPanel = UIManager.Instance.ShowPanelOnTop("AccountPanel");
        AccountPanel panel = accountPanel.GetComponent<AccountPanel>();
        panel.InitData(AccountPanel.PanelType.CHANGE_ACCOUNT);
    }

    public void ClickFacebookLogin()
    {
        AccountManager.Instance.LoginWithFacebook(null);
    }

    public void ClickLoginPhone()
    {
        GameObject accountPanel = UIManager.Instance.ShowPanelOnTop("AccountPanel");
        AccountPanel panel = accountPanel.GetComponent<AccountPanel>();
        panel.InitData(AccountPanel.PanelType.PHONE_LOGIN);
    }
    #endregion SwitchPanel

    #region PlayerInfoPanel
    public void ShowTermOfUse()
    {
        UIManager.Instance.PrepareScrollTextItem(LanguageManager.GetText("term_of_use"));
        UIManager.Instance.PopUpCheckMessage();
    }

    public void ShowPrivacyPolicy()
    {
        UIManager.Instance.PrepareScrollTextItem(LanguageManager.GetText("privacy_policy_info"));
        UIManager.Instance.PopUpCheckMessage();
    }

    /// <summary>
    /// Persists the toggle on every change, so the next Start restores it, and enables continue
    /// only while it is on.
    /// </summary>
    public void AgreeChanged()
    {
        SaveManager.Save<bool>(false, "AgreeTerms", agreeCheck.isOn);
        continueBtn.interactable = agreeCheck.isOn;
    }

    public void ContinueGame()
    {
        this.toPlayerInfoPanel.SetActive(false);
        AssetManager.Instance.StartManager();
    }
    #endregion ToPlayerInfo
}
