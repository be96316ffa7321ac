using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// The "ExchangeBox" common box: a resource is short and soy sauce can make up the difference.
// Shows a title, the question and the missing resource (icon and amount).
// Cancel runs the close action (UIManager pops this box); confirm closes it too, then runs the exchange action.
public class ExchangeBox : MonoBehaviour
{
    public Text titleText;
    public Text messageText;
    public Image resourceImage;
    public Text resourceNumText;
    public Text confirmText;
    public Text cancelText;

    private UnityAction closeAction;
    private UnityAction exchangeAction;

    public void InitExchangeBox(string title, string message, int type, int num, UnityAction close, UnityAction exchange)
    {
        closeAction = close;
        exchangeAction = exchange;

        titleText.text = title;
        messageText.text = message;
        resourceImage.sprite = AssetManager.Instance.GetImage(LanguageManager.GetResourceImageName(type));
        resourceNumText.text = LanguageManager.GetText("amount_format", num.ToString());
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        cancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");
    }

    public void ClickConfirm()
    {
        if (closeAction != null)
            closeAction();

        if (exchangeAction != null)
            exchangeAction();
    }

    public void ClickCancel()
    {
        if (closeAction != null)
            closeAction();
    }
}
