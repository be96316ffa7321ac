/*
 * A rule popup: Start fills the localized title and rule text, the intro plays when uiAction
 * fires, and CloseRulePanel destroys the panel by name.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarRulePanel : MonoBehaviour
{
    public UIAction uiAction;
    public Animator generalUIAnimator;

    [Header("Rule")]
    public Text ruleTitleText;
    public Text ruleText;

    private void Awake()
    {
        uiAction.SetAction(
            () =>
            {
                generalUIAnimator.SetTrigger("OnTrigger");
            }, null);
    }

    private void Start()
    {
        ruleTitleText.text = LanguageManager.GetText("war_title");
        ruleText.text = LanguageManager.GetText("war_rule");
    }

    public void CloseRulePanel()
    {
        UIManager.Instance.DestroyPanel("WarRulePanel");
    }
}
