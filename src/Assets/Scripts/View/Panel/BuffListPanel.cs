using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The "BuffListPanel" (StoreMainUI.OpenBuffListPanel, the store HUD's buff button): the buffs in force on the player,
// as BuffManager.GetCurrentBuff reads them from the player's status (tag 1160), each a "BuffItem" row ("NameText",
// "EffectText", "TimeText"): its status name, its effect and the time left, counting down. A buff that runs out
// leaves the list. Close destroys the panel (it is made anew each time it opens).
public class BuffListPanel : MonoBehaviour
{
    public Text titleText;
    public Transform buffList;
    public Text closeText;

    private List<GameData.Buff> buffs = new List<GameData.Buff>();
    private List<Text> timeTexts = new List<Text>();

    private void Awake()
    {
        titleText.text = LanguageManager.GetText("buff_list_title");
        closeText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        ShowBuff();
    }

    private void Update()
    {
        for (int i = 0; i < buffs.Count; i++)
        {
            if (DNetworkManager.Now >= buffs[i].dueDate)
            {
                ShowBuff();
                return;
            }
            timeTexts[i].text = GetTimeLeft(buffs[i]);
        }
    }

    /// <summary>A buff's effect: "+20%" for an addition, "x1.5" for a multiple.</summary>
    public static string GetEffectText(FileData.BuffData data)
    {
        if (data.operation == "*")
            return LanguageManager.GetText("buff_effect_multiple", (data.addition / 100f).ToString());
        return LanguageManager.GetText("buff_effect_add", data.addition.ToString());
    }

    private static string GetTimeLeft(GameData.Buff buff)
    {
        return DStore.Date.TimeToThreeDigital((int)DStore.Date.TimeDiff(buff.dueDate));
    }

    private void ShowBuff()
    {
        DStore.Utils.DestoryAllChildren(buffList);
        buffs = BuffManager.Instance.GetCurrentBuff(DNetworkManager.Now).list;
        timeTexts.Clear();
        foreach (GameData.Buff buff in buffs)
        {
            Transform item = Instantiate(AssetManager.Instance.GetPrefab("BuffItem"), buffList, false).transform;
            item.Find("NameText").GetComponent<Text>().text = LanguageManager.GetText(buff.data.status_name);
            item.Find("EffectText").GetComponent<Text>().text = GetEffectText(buff.data);
            Text timeText = item.Find("TimeText").GetComponent<Text>();
            timeText.text = GetTimeLeft(buff);
            timeTexts.Add(timeText);
        }
    }

    public void ClickClose()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
    }
}
