/*
 * Shows the outcome of one war attack. InitWarResultPanel fills the texts and colours for a win or
 * a loss, then starts a coroutine that drives the animator through a processing step, a result
 * step and a reveal. The confirm button's ResultConfirm closes the panel. After a win it hands
 * over to the item display and then to the owning WarScript's punishment panel; after a loss it
 * returns home. The win flag stored at init is the state both paths share.
 */
using DataSchema;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WarResultPanel : MonoBehaviour
{
	/// <summary>
	/// Set by WarScript.BetAttack before InitWarResultPanel is called; it is read only on the win
	/// path of ResultConfirm.
	/// </summary>
	public WarScript warScript;

    public UIAction uiAction;
    public Animator generalUIAnimator;
    public Animator warAnimator;
    public Image slotImage;
    public Image slotArrowL;
    public Image slotArrowR;

    [Header("result Frame")]
    public GameObject resultFrame;
    public GameObject shiningStar;
    public Text resultText;
    public Text rankText;
    public Text rankValueText;
    public Text RankUpText;

    public Text confirmText;
    public Text warResultHintText;

    /// <summary>
    /// Copied from the init argument so the animation coroutine and ResultConfirm branch the same
    /// way.
    /// </summary>
    private bool _warWin;

    private void Awake()
    {
        // Plays the generic intro trigger when the shared UI action fires; the second argument is
        // left null.
        uiAction.SetAction(
          () =>
          {
              generalUIAnimator.SetTrigger("OnTrigger");
          }, null);
    }

    public void InitWarResultPanel(bool warWin, int oldRank, int newRank)
    {
        _warWin = warWin;

        // The frame starts hidden; the animator's later triggers are what bring it into view.
        resultFrame.SetActive(false);

        // text init
        rankText.text = LanguageManager.GetText("war_rank");
        rankValueText.text = newRank.ToString();
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        warResultHintText.text = LanguageManager.GetText("war_result_hint");

        if (warWin == true)
        {
            shiningStar.SetActive(true);
            resultText.text = LanguageManager.GetText("war_win");
            resultText.color = ConfigManager.GetColor("color_war_win");

            // Shows old minus new rank, e.g. oldRank 10 and newRank 7 give "↑ 3".
            RankUpText.text = "↑ " + (oldRank - newRank).ToString();
            RankUpText.color = ConfigManager.GetColor("color_rank_up");
        }
        else
        {
            shiningStar.SetActive(false);
            resultText.text = LanguageManager.GetText("war_fail");
            // A loss uses the same unchanged-rank colour for both the headline and the rank line.
            resultText.color = ConfigManager.GetColor("color_rank_no_change");

            RankUpText.text = LanguageManager.GetText("war_fail_rank_no_change");
            RankUpText.color = ConfigManager.GetColor("color_rank_no_change");
        }

        StartCoroutine(WarResultAnimation());
    }

    IEnumerator WarResultAnimation()
    {
        warAnimator.SetTrigger("processing");
        // play audio
        AudioSourceManager.Instance.PlaySoundWarResult();

        // The win or lose trigger and reel sprite come 1.5 seconds after the processing trigger,
        // and showResult another 1.5 seconds later, so the reveal lands about 3 seconds after
        // init.
        yield return new WaitForSeconds(1.5f);

        if (_warWin)
        {
            warAnimator.SetTrigger("resultWin");
            slotImage.sprite = AssetManager.Instance.GetImage("WarReelWin");
        }
        else
        {
            warAnimator.SetTrigger("resultLose");
            slotImage.sprite = AssetManager.Instance.GetImage("WarReelLose");
        }
        
        yield return new WaitForSeconds(1.5f);

        warAnimator.SetTrigger("showResult");
        yield break;
    }

    /// <summary>
    /// Undoes the social-coin display freeze that BetAttack applied before sending the attack, then
    /// removes this panel by name.
    /// </summary>
    public void ResultConfirm()
    {
        // 恢復資源顯示
        UIManager.Instance.RecoverResourceUpdate((int)Definition.ItemName.SOCIAL_COIN);

        UIManager.Instance.DestroyPanel("WarResultPanel");

        if (_warWin == true)
        {
            // The punishment panel opens from the item display's callback, for the opponent still
            // selected in warScript.
            UIManager.Instance.ShowGetItem(false, delegate
            {
                warScript.PunishmentPanel();
            }, 0);
        }
        else
        {
            // back to home
            UIManager.Instance.SetReturnButtonAction(null, LanguageManager.GetText("return"), true);
            // On the loss path the return button gets its plain label and default behaviour before
            // going home.
            UIManager.Instance.ReturnPanel(true);
        }
    }
}
