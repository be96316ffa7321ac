/*
 * Chooses which prompt and buttons to show before the player enters the social scene. The panel's
 * show action fills in the texts and starts its animation. Players at or above a configured
 * revenue level are asked to bind an account, and the continue button is hidden unless an account
 * is already bound.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnterSocialRestrictPanel : MonoBehaviour
{
    public Text toPlayerSocialText;
    public Text phoneText;
    public Text fbText;
    public Text continueText;
    public GameObject continueBtn;

    public Animator generalUIAnimator;
    public UIAction uiAction;

    public void Awake()
    {
        uiAction.SetAction(
            () =>
            {
                InitPanel();
                generalUIAnimator.SetTrigger("OnTrigger");
            },
            null
        );
    }

    private void InitPanel()
    {
        phoneText.text = LanguageManager.GetText("register_phone");
        fbText.text = LanguageManager.GetText("register_facebook");
        continueText.text = LanguageManager.GetText("continue");
        // At or above the configured level, the panel shows the binding prompt and hides continue;
        // below it, the panel shows the social intro with continue.
        if (UserManager.Instance.PlayerBasicData.revenue_level >= ConfigManager.GetData("social_restrict_level").AsInt)
        {
            toPlayerSocialText.text = LanguageManager.GetText("to_player_binding");
            continueBtn.SetActive(false);
        }
        else
        {
            toPlayerSocialText.text = LanguageManager.GetText("to_player_about_social");
            continueBtn.SetActive(true);
        }
        // Runs after the level check, so an existing binding shows continue at any level.
        if (FirebaseManager.Instance.IsBinding())
        {
            continueBtn.SetActive(true);
        }
    }

    public void BindPhone()
    {
        var obj = UIManager.Instance.ShowPanelOnTop("AccountPanel");
        var script = obj.GetComponent<AccountPanel>();
        script.InitData(AccountPanel.PanelType.PHONE_BIND);
    }

    public void BindFB()
    {
        AccountManager.Instance.BindFacebook();
    }

    public void ContinueToSocial()
    {
        DSceneManager.Instance.LoadSocial();
    }
}
