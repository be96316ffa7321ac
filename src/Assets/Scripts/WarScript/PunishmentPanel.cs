using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "PunishmentPanel", after a war win (WarScript.PunishmentPanel): the beaten opponent's
/// punishment list holds the items the winner may take from its store, one "PunishmentItem" each.
/// The choice goes with game/player/updatePunish?playerId=&punishment=; the server takes it from the
/// loser (a shield stops it and the answer's "punish_fail" shows war_punish_fail) and tells the loser.
/// Then, or on Leave, back home as after a loss.
/// </summary>
public class PunishmentPanel : MonoBehaviour
{
    public Animator generalUIAnimator;
    public Text titleText;
    public Text infoText;
    public Transform punishContent;
    public Text leaveText;

    private GameData.Opponent opponent;

    public void InitPunishmentPanel(GameData.Opponent _opponent)
    {
        opponent = _opponent;

        titleText.text = LanguageManager.GetText("war_punish");
        infoText.text = LanguageManager.GetText("war_punish_info", opponent.name);
        leaveText.text = LanguageManager.GetText("return");

        DStore.Utils.DestoryAllChildren(punishContent);
        GameObject prefab = AssetManager.Instance.GetPrefab("PunishmentItem");
        for (int i = 0; i < opponent.punishment.Count; i++)
        {
            int index = i;
            int itemId = opponent.punishment[i];
            GameObject go = Instantiate(prefab, punishContent);
            go.transform.Find("ItemImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(itemId);
            go.GetComponentInChildren<Text>().text = LanguageManager.GetName(itemId);
            go.GetComponent<Button>().onClick.AddListener(() => Punish(index));
        }

        generalUIAnimator.SetTrigger("OnTrigger");
    }

    public void Punish(int index)
    {
        var request = new GeneralGetRequest("game/player/updatePunish", "playerId", opponent._id, "punishment", opponent.punishment[index].ToString());
        request.SetCompleteAction(() =>
        {
            UIManager.Instance.ShowGetItem(false, Leave, 0);
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public void Leave()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
        UIManager.Instance.SetReturnButtonAction(null, LanguageManager.GetText("return"), true);
        UIManager.Instance.ReturnPanel(true);
    }
}
