using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

// The "ReportPanel": the player reports another player (from the player popup or a chat) with a reason
// typed in. Confirm sends POST game/social/report {playerId, reason}; when it is in, "send_success" shows
// and the panel closes.
public class ReportPanel : MonoBehaviour
{
    public Text titleText;
    public InputField reasonInput;
    public Text confirmText;
    public Text cancelText;

    private string playerId;

    public void InitPlayerReport(string _playerId)
    {
        playerId = _playerId;
        titleText.text = LanguageManager.GetText("report");
        confirmText.text = LanguageManager.GetText("report");
        cancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");
        reasonInput.text = string.Empty;
    }

    public void ClickConfirm()
    {
        JSONObject json = new JSONObject();
        json["playerId"] = playerId;
        json["reason"] = reasonInput.text.Trim();
        GeneralPostRequest request = new GeneralPostRequest("game/social/report", json.ToString());
        request.SetCompleteAction(() =>
        {
            Debug.Log("Report " + playerId);
            UIManager.Instance.PopUpMessage(LanguageManager.GetText("send_success"));
            ClickCancel();
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public void ClickCancel()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
    }
}
