using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// The "UnlockCustomerPanel": a new customer now comes to the store (portrait, name, wealth, description).
// UIManager opens it on the top canvas (it is not a common box), so the confirm button destroys it
// before running UIManager's action, which may open the next one under the same name.
public class UnlockCustomerScript : MonoBehaviour
{
    public int customerId;

    public Animator generalUIAnimator;
    public Text titleText;
    public Image customerImage;
    public Text customerNameText;
    public Text wealthTitleText;
    public Text wealthText;
    public Text customerInfoText;
    public Text confirmText;

    private UnityAction confirmAction;

    public void InitUnlockCustomer(UnityAction confirm)
    {
        confirmAction = confirm;

        titleText.text = LanguageManager.GetText("unlock_customer_title");
        customerImage.sprite = AssetManager.Instance.GetImage(customerId);
        customerNameText.text = LanguageManager.GetName(customerId);
        customerInfoText.text = LanguageManager.GetInfo(customerId);
        wealthTitleText.text = LanguageManager.GetText("wealth");

        FileData.CustomerRichData richData = DataManager.Instance.GetCustomerRichData(customerId, UserManager.Instance.PlayerBasicData.revenue_level);
        wealthText.text = LanguageManager.GetText("unit_hour", richData.rich.ToString());

        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");

        generalUIAnimator.SetTrigger("OnTrigger");
        AudioSourceManager.Instance.PlaySoundGetCustomer();
        Debug.Log("InitUnlockCustomer : " + customerId);
    }

    public void ClickConfirm()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);

        if (confirmAction != null)
            confirmAction();
    }
}
