using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The "QuestPanel" (StoreMainUI.ShowQuest): the player's open quests of every kind, each a "QuestItem" row
// ("NameText", "ProgressText", "RewardImage", "RewardImage/RewardText", "GetButton"): its progress ("completed"
// once the goal is reached), its reward, and the button that claims it (the server refuses an unfinished one).
// A quest shown is read. UpdateQuest refreshes an open panel and the store's notice marks after something the
// quests count has changed.
public class QuestPanel : MonoBehaviour
{
    private static readonly string[] QUEST_TYPES = { "type_quest_new", "type_quest_level", "type_quest_drama", "type_quest_activity", "type_quest_daily", "type_quest_material" };
    private static QuestPanel instance;

    public UIAction uiAction;
    public Transform questList;

    private void Awake()
    {
        instance = this;
        uiAction.SetAction(ShowQuest, UIManager.Instance.Notice);
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public static void UpdateQuest()
    {
        if (instance != null && instance.gameObject.activeInHierarchy)
            instance.ShowQuest();
        UIManager.Instance.Notice();
    }

    private void ShowQuest()
    {
        DStore.Utils.DestoryAllChildren(questList);
        foreach (string typeKey in QUEST_TYPES)
        {
            string type = (string)ConfigManager.GetData(typeKey);
            foreach (GameData.QuestData quest in UserManager.Instance.PlayerQuestData.GetQuestByType(type).Values)
            {
                if (quest.state || quest.forceClose)
                    continue;
                FileData.QuestFileData file = DataManager.Instance.GetQuestDataById(quest.quest_id);
                Transform item = Instantiate(AssetManager.Instance.GetPrefab("QuestItem"), questList, false).transform;
                item.Find("NameText").GetComponent<Text>().text = LanguageManager.GetName(quest.quest_id);

                GameData.QuestBenchmarkData goal = quest.benchmark[0];
                int need = Mathf.Max(file.questType == 700401 ? goal.level : goal.num, 1);
                item.Find("ProgressText").GetComponent<Text>().text = StateManager.CheckQuestComplete(quest.id, quest.quest_id, type)
                    ? LanguageManager.GetText("completed") : Mathf.Min(StateManager.GetNowAmount(goal, file.questType), need) + "/" + need;

                List<int> reward = file.GetReward();
                item.Find("RewardImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(reward[0]);
                item.Find("RewardImage/RewardText").GetComponent<Text>().text = reward[1].ToString();
                item.Find("GetButton/GetText").GetComponent<Text>().text = LanguageManager.GetText("receive");
                int id = quest.id;
                string questType = type;
                item.Find("GetButton").GetComponent<Button>().onClick.AddListener(() => GetReward(questType, id));
                InfoManager.Instance.UpdateNewEvent("quest_" + quest.quest_id);
            }
        }
    }

    private void GetReward(string type, int id)
    {
        GeneralGetRequest request = new GeneralGetRequest("game/activity/getQuestReward", "type", type, "id", id.ToString());
        request.SetCompleteAction(UpdateQuest);
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
}
