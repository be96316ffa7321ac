/*
 * Drives one popup that shows one of three sub-views (account login, password change, or phone
 * sign-in, registration and binding). InitData picks the sub-view and must run before any click
 * handler, because it also sets the action type that the phone flow reads later. The On*Change
 * handlers enable or disable the shared confirm buttons, and the Click* handlers pass the input on
 * to AccountManager. In the phone flow, ClickSend asks the server to check the number.
 * VerifyPhoneNumber then sends an SMS through Firebase and stores the verification id, and
 * ClickVerifyPhone turns that id and the typed code into a credential that LinkWithCredential uses
 * to sign in or to link.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using Firebase;
using Firebase.Auth;

public class AccountPanel : MonoBehaviour
{
    /// <summary>
    /// CHANGE_ACCOUNT shares the login view. The three PHONE_* values share the phone view and
    /// differ only in their title and in the action type that InitData records.
    /// </summary>
    public enum PanelType
    {
        CHANGE_PASSWORD,
        CHANGE_ACCOUNT,
        LOGIN,
        PHONE_LOGIN,
        PHONE_REGISTER,
        PHONE_BIND,
    }

    [Header("Change Password")]
    public GameObject changePasswordObj;
    public Text changePwdTitleText;
    public Text copyText;
    public Text accountText;
    public Text hintText;
    public InputField passwordInput;
    public InputField passwordCheckInput;

    [Header("Login")]
    public GameObject loginObj;
    public Text loginTitleText;
    public InputField loginAccountInput;
    public InputField loginPasswordInput;

    [Header("Phone")]
    public GameObject phoneObj;
    public Text phoneTitleText;
    public Text selectRegionText;
    public InputField regionInput;
    public InputField phoneNumberInput;
    public InputField phoneVerifyInput;
    public Button sendCancelButton;
    public Button sendButton;
    public Text waitText;
    public Text sendButtonText;

    /// <summary>
    /// The confirm buttons are shared across the views. Each On*Change handler sets all of them at
    /// once, so whichever handler ran last decides what the visible view allows.
    /// </summary>
    public GameObject verifyButtonPanel;
    public Button[] confirmButton;
    public Text[] confirmText;
    public Text[] cancelText;


    private PanelType _type;
    /// <summary>
    /// Only the phone flow reads this. InitData leaves it unchanged for CHANGE_PASSWORD and
    /// CHANGE_ACCOUNT, because its second switch has no case for them.
    /// </summary>
    private AccountManager.ActionType actionType;
    /// <summary>
    /// Null until the region picker calls UpdateRegion. ClickSend refuses to send while it is null
    /// or empty.
    /// </summary>
    private string regionCode = null;
    private static PhoneAuthProvider.CodeAutoRetrievalTimeOut ra;

    /// <summary>
    /// The cancel labels are localized once here rather than in InitData, because they are the same
    /// for every view.
    /// </summary>
    private void Awake() {
        for(int i = 0; i < cancelText.Length; i++) {
            cancelText[i].text = LanguageManager.GetText("popupui_buttoninfo_cancel");
        }
    }

    /// <summary>
    /// The first switch activates and fills a sub-view. The second records which account action a
    /// phone credential will perform: LOGIN and PHONE_LOGIN both map to ActionType.LOGIN.
    /// </summary>
    public void InitData(PanelType type)
    {
        _type = type;
        switch (type)
        {
            case PanelType.CHANGE_PASSWORD: InitChangePasswordPanel(); break;
            case PanelType.CHANGE_ACCOUNT:
            case PanelType.LOGIN: InitLoginPanel(); break;
            case PanelType.PHONE_BIND:
            case PanelType.PHONE_LOGIN:
            case PanelType.PHONE_REGISTER: InitPhone(); break;
        }
        switch (type) {
            case PanelType.LOGIN:
            case PanelType.PHONE_LOGIN: actionType = AccountManager.ActionType.LOGIN; break;
            case PanelType.PHONE_BIND: actionType = AccountManager.ActionType.BIND; break;
            case PanelType.PHONE_REGISTER: actionType = AccountManager.ActionType.REGISTER; break;
        }
    }

    private void SetConfirmText(string text) {
        for(int i = 0; i < confirmText.Length; i++) {
            confirmText[i].text = text;
        }
    }

    private void SetCancelText(string text) {
        for (int i = 0; i < cancelText.Length; i++)
        {
            cancelText[i].text = text;
        }
    }



    private void InitLoginPanel()
    {
        changePasswordObj.SetActive(false);
        loginObj.SetActive(true);
        phoneObj.SetActive(false);

        // LOGIN gets the login title and button text; CHANGE_ACCOUNT gets the change_account
        // strings for both.
        loginTitleText.text = LanguageManager.GetText(_type == PanelType.LOGIN ? "login_title" : "change_account");
        loginAccountInput.placeholder.GetComponent<Text>().text = LanguageManager.GetText("account_input_holder");
        loginPasswordInput.placeholder.GetComponent<Text>().text = LanguageManager.GetText("password_input_holder");

        SetConfirmText(LanguageManager.GetText(_type == PanelType.LOGIN ? "login" : "change_account"));
    }

    private void InitChangePasswordPanel()
    {
        changePasswordObj.SetActive(true);
        loginObj.SetActive(false);
        phoneObj.SetActive(false);

        string id = AccountManager.Instance.Account;
        string account = AccountManager.Instance.AccountDisplay;

        hintText.text = LanguageManager.GetText("password_hint");
        copyText.text = LanguageManager.GetText("copy");
        // Shows AccountDisplay, while ClickCopyAccount copies Account instead.
        accountText.text = LanguageManager.GetText("change_password_account") + account;
        changePwdTitleText.text = LanguageManager.GetText("change_password_title");

        passwordInput.placeholder.GetComponent<Text>().text = LanguageManager.GetText("password_input_holder");
        passwordCheckInput.placeholder.GetComponent<Text>().text = LanguageManager.GetText("password_check_input_holder");

        SetConfirmText(LanguageManager.GetText("change_password_title"));

        // Runs once so the confirm buttons match the current field contents, not the state the
        // previous view left behind.
        OnPasswordChange();
    }

    private void InitPhone(){
        changePasswordObj.SetActive(false);
        loginObj.SetActive(false);
        phoneObj.SetActive(true);

        // Starts in the send-number step, with the code field, the verify buttons and the
        // countdown hidden.
        InitVerifyPanel(false);

        selectRegionText.text = LanguageManager.GetText("select_region");
        // PHONE_BIND and PHONE_REGISTER both use the register_phone title.
        phoneTitleText.text = LanguageManager.GetText(_type == PanelType.PHONE_LOGIN ? "login_phone" : "register_phone");
        phoneNumberInput.placeholder.GetComponent<Text>().text = LanguageManager.GetText("phone_input_holder");
        phoneVerifyInput.placeholder.GetComponent<Text>().text = LanguageManager.GetText("verify_input_holder");

        SetConfirmText(LanguageManager.GetText("popupui_buttoninfo_yes"));

        OnPhoneChange();
        // With an empty code field, this leaves the confirm buttons disabled until six characters
        // are typed.
        OnVerifyChange();
    }




    public void ClickCancel()
    {
        // Also passed as the success callback to ChangePassword and to the BIND link, so a
        // successful change closes the panel.
        UIManager.Instance.DestroyPanel("AccountPanel");
    }

    public void ClickLogin()
    {
        string account = loginAccountInput.text;
        string password = loginPasswordInput.text;
        // No validation happens here. The click relies on OnLoginChange having disabled the
        // confirm buttons for invalid input.
        AccountManager.Instance.ChangeAccount(account, password);
    }

    public void ClickChangePassword()
    {
        // Repeats the OnPasswordChange check, so a click cannot submit mismatched or invalid
        // passwords even if the buttons were enabled by another handler.
        if(passwordInput.text == passwordCheckInput.text && RallaLin.Check.IsValidPassword(passwordInput.text))
        {
            AccountManager.Instance.ChangePassword(passwordInput.text, ClickCancel);
        }
    }

    public void OnPasswordChange()
    {
        bool valid = passwordInput.text == passwordCheckInput.text && RallaLin.Check.IsValidPassword(passwordInput.text);
        for(int i = 0; i < confirmButton.Length; i++) {
            confirmButton[i].interactable = valid;
        }

    }

    public void OnLoginChange()
    {
        bool valid = RallaLin.Check.IsValidPassword(loginPasswordInput.text) && RallaLin.Check.IsValidAccount(loginAccountInput.text);
        for(int i = 0; i < confirmButton.Length; i++) {
            confirmButton[i].interactable = valid;
        }
    }

    public void OnVerifyChange()
    {
        // Only the length is checked. For example, "12345" disables the buttons and "123456"
        // enables them, whatever the characters are.
        bool valid =  phoneVerifyInput.text.Length == 6;
        for(int i = 0; i < confirmButton.Length; i++) {
            confirmButton[i].interactable = valid;
        }
    }

    public void OnPhoneChange()
    {
        string phone =  phoneNumberInput.text;
    }

    public void TogglePasswordVisible(bool bVisible)
    {
        // ForceLabelUpdate redraws the existing text straight away, with or without masking.
        passwordInput.inputType = bVisible ? InputField.InputType.Standard : InputField.InputType.Password ;
        passwordInput.ForceLabelUpdate();
    }

    public void TogglePasswordCheckVisible(bool bVisible)
    {
        passwordCheckInput.inputType = bVisible ?  InputField.InputType.Standard : InputField.InputType.Password ;
        passwordCheckInput.ForceLabelUpdate();
    }

    public void ToggleLoginPasswordVisible(bool bVisible)
    {
        loginPasswordInput.inputType = bVisible ? InputField.InputType.Standard : InputField.InputType.Password ;
        loginPasswordInput.ForceLabelUpdate();
    }

    public void ClickCopyAccount()
    {
        UniClipboard.SetText(AccountManager.Instance.Account);
    }

    private void VerifyPhoneNumber(string phoneNumber)
    {
        Debug.Log("VerifyPhoneNumber : " + phoneNumber);
        FirebaseAuth auth = FirebaseAuth.DefaultInstance;
        // The send button stays disabled until the failure callback re-enables it, or until the
        // code-sent path's countdown finishes.
        sendButton.interactable = false;
        PhoneAuthProvider provider = PhoneAuthProvider.GetInstance(auth);
        // The arguments are a 300000 ms auto-verify timeout and no force-resend token. Automatic
        // verification goes straight to LinkWithCredential. A failure shows the error and
        // re-enables sending. Code-sent opens the verify step and stores the id. The
        // auto-retrieval timeout is ignored.
        provider.VerifyPhoneNumber(
          phoneNumber,
          300000,
          null,
          credential =>
        {
            LinkWithCredential(credential);
        },
        error =>
        {
            UIManager.Instance.PreparePopUpMessageItem(error);
            UIManager.Instance.PopUpCheckMessage();
            sendButton.interactable = true;
        },
        (id, token) =>
        {
            InitVerifyPanel(true);
            // The id is persisted under "phoneId" for ClickVerifyPhone. If it is missing there,
            // the user gets an error popup and the phone view is reset.
            SaveManager.Save(false,"phoneId", id);
        },
        id=>{}
        );
    }

    /// <summary>
    /// true switches to the code-entry step: it hides the cancel button, shows the code field,
    /// verify buttons and countdown, and relabels the send button as a resend.
    /// </summary>
    private void InitVerifyPanel(bool canVerify) {
        sendCancelButton.gameObject.SetActive(!canVerify);
        phoneVerifyInput.gameObject.SetActive(canVerify);
        verifyButtonPanel.SetActive(canVerify);
        sendButtonText.text = LanguageManager.GetText(canVerify ? "send_sms_again" : "popupui_buttoninfo_yes");
        waitText.gameObject.SetActive(canVerify);

        if(canVerify) {
            // Stopping first means a resend restarts the countdown instead of running two, which
            // would both write waitText and toggle sendButton.
            StopAllCoroutines();
            StartCoroutine(WaitForSendAgain());
        }

    }

    IEnumerator WaitForSendAgain() {
        // The wait is in seconds from config, with 30 used when the value is zero or negative. For
        // example, with wait 30 and 12.4 s passed, CeilToInt(17.6) shows 18. Time.deltaTime is
        // scaled, so the countdown stalls while timeScale is 0.
        float wait = ConfigManager.GetData("register_phone_wait").AsInt;
        if(wait <= 0) { wait = 30; }
        float timaPass = 0;
        sendButton.interactable = false;
        while(timaPass < wait) {
            timaPass += Time.deltaTime;
            waitText.text = RallaLin.Date.TimeToTwoDigital(Mathf.CeilToInt(wait - timaPass));
            yield return null;
        }
        sendButton.interactable = true;
    }

    public void ClickSend() {
        if ( string.IsNullOrEmpty(regionCode) )
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("region_empty"));
            UIManager.Instance.PopUpMessage();
        }
        else
        {
            string phoneNumber = phoneNumberInput.text;
            string regionNumber = regionInput.text;
            // regionNumber is the free-entry region field, which UpdateRegion shows only for the
            // "ZZ" code.
            var req = new GeneralGetRequest("login/checkPhoneNumber", "region", regionCode, "number", phoneNumber , "regionNumber" , regionNumber);
            // Cleared first so that the completion callback cannot verify a number left over from
            // an earlier attempt.
            AccountManager.Instance.phoneNumber = string.Empty;
            req.SetCompleteAction(()=>{
                VerifyPhoneNumber(AccountManager.Instance.phoneNumber);
            });
            DNetworkManager.Instance.PushRequest(req).StartSend();
        }
    }

    public void ClickSelectRegion() {
        GameObject panel = UIManager.Instance.ShowPanelOnTop("RegionSelectPanel");
        var script = panel.GetComponent<RegionSelectPanel>();
        // The picker reports its choice through UpdateRegion, which sets regionCode.
        script.callback = UpdateRegion;
    }

    public void ClickVerifyPhone() { 
        FirebaseAuth auth = FirebaseAuth.DefaultInstance;
        PhoneAuthProvider provider = PhoneAuthProvider.GetInstance(auth);
        // Loads an empty string when no SMS has been sent, which sends the click to the error
        // branch.
        string id = SaveManager.Load(false,"phoneId", string.Empty);
        string verifyCode = phoneVerifyInput.text;
        if ( !string.IsNullOrEmpty(id) )
        {
            // GetCredential is wrapped so that any exception becomes a verify_error popup instead
            // of propagating.
            try
            {
                Credential phoneCredential = provider.GetCredential(id, verifyCode);
                Debug.Log("credential : " + phoneCredential);
                LinkWithCredential(phoneCredential);
            }
            catch (System.Exception e)
            {
                UIManager.Instance.PreparePopUpMessageItem( LanguageManager.GetText("verify_error") );
                UIManager.Instance.PopUpMessage();
                Debug.LogError(e);
            }
        }
        else
        {
            UIManager.Instance.PreparePopUpMessageItem( LanguageManager.GetText("verify_error") );
            // After the user acknowledges, InitPhone resets the view to the send-number step.
            UIManager.Instance.PopUpCheckMessage(InitPhone);
        }
    }

    private void LinkWithCredential( Credential credential){
        if(credential == null){
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("verify_error"));
            UIManager.Instance.PopUpMessage();
            return;
        }

        // REGISTER and LOGIN both sign in with the credential. Only BIND links it, passing
        // ClickCancel as the callback.
        switch (actionType)
        {
            case AccountManager.ActionType.REGISTER:
                FirebaseManager.Instance.SignInWithCredential(credential);
                break;
            case AccountManager.ActionType.BIND:
                FirebaseManager.Instance.LinkWithCredential(credential , actionType , this.ClickCancel);
                break;
            case AccountManager.ActionType.LOGIN:
                FirebaseManager.Instance.SignInWithCredential(credential);
                break;
        }
    }

    private void UpdateRegion( string _regionCode){
        regionCode = _regionCode;
        var data = DataManager.Instance.GetRegionDataById(regionCode);
        selectRegionText.text = LanguageManager.GetText(data.id);
        // The free-entry region field is shown only for the "ZZ" code. ClickSend still reads its
        // text either way.
        regionInput.gameObject.SetActive(regionCode == "ZZ");
    }

}
