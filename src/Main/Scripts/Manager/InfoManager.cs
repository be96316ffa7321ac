using System;
using System.Collections.Generic;
using UnityEngine;
using static GameData;

/// <summary>
/// 通知管理
/// What the last answers brought until the UI shows it (items, unlocked customers, war attacks,
/// the customer bonus, the gift/friend/punish flags), and the "new" marks the notice dots read:
/// the announcement date, new workers and read events, kept per player with SaveManager.
/// DSceneManager.Awake adds it to its own object, which is kept across scenes.
/// </summary>
public class InfoManager : MonoBehaviour
{
    /// <summary>
    /// A notice dot: bNew is set when the server has something dated after the last time the player
    /// looked (ViewDate, saved per player).
    /// </summary>
    public class Notice
    {
        private string saveName;
        public bool bNew;

        public Notice(string _saveName)
        {
            saveName = _saveName;
            bNew = false;
        }

        public DateTime ViewDate
        {
            get
            {
                string date = SaveManager.Load(true, saveName, string.Empty);
                return string.IsNullOrEmpty(date) ? DateTime.MinValue : DStore.Date.ParseDateTime(date);
            }
            set
            {
                SaveManager.Save(true, saveName, DStore.Date.DateTimeToJsString(value));
            }
        }

        public void CheckNew(DateTime date)
        {
            bNew = date > ViewDate;
        }
    }

    static InfoManager instance = null;
    public static InfoManager Instance
    {
        get { return instance; }
    }

    private List<GetInfo> getInfos;
    private List<int> unlockInfos;
    private List<int> beAttacked;

    public Notice announceNotice;
    public Notice eventNotice;
    public Notice gachaAppearanceNotice;

    public bool bNewGift;
    public bool bUpdateSocial;
    public bool bNewSocialRecord;
    public bool bPunish;
    public int customerBonusInfo;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;

            getInfos = new List<GetInfo>();
            unlockInfos = new List<int>();
            beAttacked = new List<int>();

            announceNotice = new Notice(GlobalConsts.NEW_ANNOUNCE_DATE);
            eventNotice = new Notice(GlobalConsts.NOTIFICATION + "Event");
            gachaAppearanceNotice = new Notice(GlobalConsts.NOTIFICATION + "AppearanceGacha");
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    #region Get infos
    public List<GetInfo> GetInfos
    {
        get { return getInfos; }
    }

    public GetInfo GetInfo
    {
        set { getInfos.Add(value); }
    }

    // An event that came with the answer: its reward (business events have one) is shown with the items
    public GetEvent GetEvent
    {
        set
        {
            Debug.Log("GetEvent : " + value.id + " (" + value.type + ")");
            if (value.rewardId != 0)
            {
                getInfos.Add(GetInfo.GetItem(value.rewardId, value.num));
            }
            AudioSourceManager.Instance.PlaySoundGetEvent();
        }
    }

    public void ClearGetInfos()
    {
        getInfos.Clear();
    }

    public List<int> UnlockInfos
    {
        get { return unlockInfos; }
    }

    public int UnlockInfo
    {
        set { unlockInfos.Add(value); }
    }

    public void ClearUnlockInfos()
    {
        unlockInfos.Clear();
    }

    public IEnumerable<int> beAttackedInfos
    {
        get { return beAttacked; }
    }

    public int BeAttackedInfo
    {
        set { beAttacked.Add(value); }
    }

    public void ClearBeAttackedInfos()
    {
        beAttacked.Clear();
    }

    public void ClearCustomerBonusInfo()
    {
        customerBonusInfo = 0;
    }
    #endregion

    #region New marks
    // The most customer needs that became new at once, until the player has seen them
    public int NewCustomerNeed
    {
        get { return SaveManager.Load(true, GlobalConsts.NOTICE_NEW_CUSTOMER_NEED, 0); }
        set { SaveManager.Save(true, GlobalConsts.NOTICE_NEW_CUSTOMER_NEED, value); }
    }

    // New worker (or other item) until the player has looked at it
    public bool IsNew(int id)
    {
        return !SaveManager.HasKey(true, GlobalConsts.SAVE_NEW + id);
    }

    public void SaveNew(int id)
    {
        SaveManager.Save(true, GlobalConsts.SAVE_NEW + id, true);
    }

    // Mails, records, drama chapters, quests: new until read once
    public bool IsNewEvent(string id)
    {
        return !SaveManager.HasKey(true, GlobalConsts.NOTICE_NEW_EVENT + id);
    }

    public void UpdateNewEvent(string id)
    {
        SaveManager.Save(true, GlobalConsts.NOTICE_NEW_EVENT + id, true);
    }
    #endregion

    #region Store notices
    // A kind of shelf the player has none of yet and can build now
    public bool CheckShelfNew()
    {
        foreach (int shelfId in DataManager.Instance.GetShelfData().Keys)
        {
            if (UserManager.Instance.CheckShelfNew(shelfId) && UserManager.Instance.CheckCreateOrUpgradeShelf(shelfId, 1))
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckWorkerNew()
    {
        foreach (int workerId in UserManager.Instance.GetOwnWorkerList())
        {
            if (IsNew(workerId))
            {
                return true;
            }
        }
        return false;
    }

    // An open quest the player has not read yet (QuestPanel marks them with UpdateNewEvent("quest_" + quest_id))
    public bool CheckQuestNew()
    {
        foreach (string type in QuestTypes())
        {
            foreach (QuestData quest in UserManager.Instance.PlayerQuestData.GetQuestByType(type).Values)
            {
                if (!quest.state && !quest.forceClose && IsNewEvent("quest_" + quest.quest_id))
                {
                    return true;
                }
            }
        }
        return false;
    }

    // A quest whose reward can be taken
    public bool CheckQuestComplete()
    {
        foreach (string type in QuestTypes())
        {
            foreach (QuestData quest in UserManager.Instance.PlayerQuestData.GetQuestByType(type).Values)
            {
                if (StateManager.CheckQuestComplete(quest.id, quest.quest_id, type))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private string[] QuestTypes()
    {
        return new string[] {
            (string)ConfigManager.GetData("type_quest_new"),
            (string)ConfigManager.GetData("type_quest_level"),
            (string)ConfigManager.GetData("type_quest_drama"),
            (string)ConfigManager.GetData("type_quest_activity"),
            (string)ConfigManager.GetData("type_quest_daily"),
            (string)ConfigManager.GetData("type_quest_material")
        };
    }

    // Fansbook messages that came after the player last opened the fansbook
    public int GetFansbookNoticeCount()
    {
        int count = 0;
        foreach (FansbookData data in UserManager.Instance.PlayerFansbook)
        {
            if (data.UpdateDate > UserManager.Instance.fansbookOpenDate)
            {
                count++;
            }
        }
        return count;
    }
    #endregion
}
