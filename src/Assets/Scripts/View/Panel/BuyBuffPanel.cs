using UnityEngine;
using UnityEngine.UI;

// The "BuyBuffPanel" (GotoManager's buff go-to, GotoTypeInfo.BUY_BUF): the buffs of the buff table (BuffData.json),
// each a "BuyBuffItem" row ("NameText", "EffectText", "TimeText", "BuyButton" with "CostImage" and "CostText"): its
// status name, its effect, how long it lasts and its cost in coins. Buy sends GET game/player/buyBuff/{id}: the
// server takes the coins (refusing a cost the player lacks) and adds the buff to the player's status (tag 1160),
// which the store's buff list and its revenue then count. Closed by the return button.
public class BuyBuffPanel : MonoBehaviour
{
    private const int COST_TYPE = 990001;   // coins

    public UIAction uiAction;
    public Text titleText;
    public Transform buffList;

    private void Awake()
    {
        uiAction.SetAction(ShowBuff);
    }

    private void ShowBuff()
    {
        titleText.text = LanguageManager.GetText("buy_buff_title");
        DStore.Utils.DestoryAllChildren(buffList);
        foreach (FileData.BuffData data in DataManager.Instance.GetBuffData())
        {
            Transform item = Instantiate(AssetManager.Instance.GetPrefab("BuyBuffItem"), buffList, false).transform;
            item.Find("NameText").GetComponent<Text>().text = LanguageManager.GetText(data.status_name);
            item.Find("EffectText").GetComponent<Text>().text = BuffListPanel.GetEffectText(data);
            item.Find("TimeText").GetComponent<Text>().text = DStore.Date.TimeToThreeDigital(data.time);
            item.Find("BuyButton/CostImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(LanguageManager.GetResourceImageName(COST_TYPE));
            item.Find("BuyButton/CostText").GetComponent<Text>().text = data.cost.ToString();
            FileData.BuffData buff = data;
            item.Find("BuyButton").GetComponent<Button>().onClick.AddListener(() => BuyBuff(buff));
        }
    }

    private void BuyBuff(FileData.BuffData data)
    {
        GeneralGetRequest request = new GeneralGetRequest("game/player/buyBuff/" + data.id);
        request.SetCompleteAction(() =>
        {
            Debug.Log("BuyBuff " + data.id + " finish");
            UIManager.Instance.PopUpMessage(LanguageManager.GetText("buff_bought", LanguageManager.GetText(data.status_name)));
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
}
