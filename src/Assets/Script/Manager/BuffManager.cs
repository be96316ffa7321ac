/*
 * Collects the buffs that change the player's numbers from two sources: timed status buffs stored
 * on the player, and skills unlocked by promoted workers placed in parties. Each buff gets its
 * BuffData from JSON tables loaded on first use, and that data sets its targets, its operation and
 * its amount. GetStatusEffect filters both sources by type, then AddEffect folds every buff into
 * one StatusEffect per target_assign key. The time-line and next-change queries return the moments
 * at which the set of active status buffs changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static GameData;

/// <summary>
/// 管理 Buff
///   狀態 : 玩家身上的 Buff (UserManager.PlayerStatusData)，有開始與結束時間
///   技能 : 上班店員已進階解開的技能 (UserManager.PlayerWorkerData.skill)
/// 每個 Buff 依 BuffData 的 target / assign 作用在對象 GetID(target, assign) 上
/// </summary>
public class BuffManager {

    /// <summary>
    /// 對象 id (GetID) : 效果
    /// </summary>
    public class StatusEffectDict : Dictionary<string, StatusEffect> {
        /// <summary>
        /// 套用所有對象(TARGET_ALL)的效果
        /// </summary>
        public float Calculate(float value) {
            // Only the all-targets entry is used here; effects on other keys leave value
            // unchanged, and with no such entry the input comes back as is.
            if (ContainsKey(StatusEffect.TARGET_ALL)) {
                StatusEffect effect = this[StatusEffect.TARGET_ALL];
                // Percent first, then factor: 100 with addition 30 and multiple 1.5 gives 100 ×
                // 130 / 100 × 1.5 = 195.
                return value * (100f + effect.addition) / 100f * effect.multiple;
            }
            return value;
        }
    }

    #region singleton
    /// <summary>
    /// Created on first access to Instance; the table caches below live as long as this one object.
    /// </summary>
    static BuffManager instance = null;
    public static BuffManager Instance {
        get {
            if (instance == null) {
                instance = new BuffManager();
            }
            return instance;
        }
    }
    #endregion

    /// <summary>
    /// Skills of this type count only while UserManager.CheckActiveSkill accepts them at the given
    /// time.
    /// </summary>
    const int SKILL_TYPE_CONDITION = 940000;      // 要達成條件才有效的技能 (UserManager.CheckActiveSkill)

    Dictionary<int, FileData.BuffData> buffDataDict;
    Dictionary<int, FileData.WorkerSkillData> skillDataDict;

    /// <summary>
    /// 對象 id
    /// </summary>
    /// <param name="target">目標 (客人、星座、店員...)，0 為全部</param>
    /// <param name="assign">指定 (物品、貨架...)，0 為全部</param>
    public static string GetID(int target, int assign) {
        // Key used in StatusEffectDict: target 3 and assign 7 give "3_7".
        return target + "_" + assign;
    }

    /// <summary>
    /// Buff 作用的所有對象 id，沒有 target 或 assign 時為全部(0)
    /// </summary>
    public static List<string> GetIDs(List<int> target, List<int> assign) {
        // A missing or empty list stands for 0 (all), so the result is never empty: target [1, 2]
        // with assign null gives "1_0", "2_0".
        List<int> targets = (target == null || target.Count == 0) ? new List<int>() { 0 } : target;
        List<int> assigns = (assign == null || assign.Count == 0) ? new List<int>() { 0 } : assign;
        List<string> ids = new List<string>();
        foreach (int t in targets) {
            foreach (int a in assigns) {
                string id = GetID(t, a);
                // Repeated numbers in either list would give the same key twice; each key is kept
                // once so one buff is not applied twice to a target.
                if (!ids.Contains(id)) {
                    ids.Add(id);
                }
            }
        }
        return ids;
    }

    /// <summary>
    /// 某時間點，狀態類型 statusType 的 Buff 與技能類型 skillType 的技能加總後的效果 (0 表示不算)
    /// </summary>
    public StatusEffectDict GetStatusEffect(int statusType, int skillType, DateTime now) {
        StatusEffectDict dict = new StatusEffectDict();

        // Passing 0 skips that source, so a caller can ask for status buffs only, skills only, or
        // both folded into one dictionary.
        if (statusType != 0) {
            foreach (Buff buff in GetCurrentBuff(now).list) {
                if (buff.statusType == statusType) {
                    AddEffect(dict, buff);
                }
            }
        }

        if (skillType != 0) {
            // Rebuilds worker skills on every call, which also overwrites PlayerWorkerData.skill.
            Dictionary<int, List<Buff>> skill = UpdateSkill(now);
            if (skill.ContainsKey(skillType)) {
                foreach (Buff buff in skill[skillType]) {
                    AddEffect(dict, buff);
                }
            }
        }
        return dict;
    }

    /// <summary>
    /// 某時間點身上的狀態 Buff
    /// </summary>
    public BuffListData GetCurrentBuff(DateTime now) {
        List<Buff> list = new List<Buff>();
        foreach (Buff buff in GetAllStatus()) {
            // Half-open span: a buff is in effect from getDate up to but not including dueDate.
            if (buff.getDate <= now && now < buff.dueDate) {
                list.Add(buff);
            }
        }
        return new BuffListData() { list = list };
    }

    /// <summary>
    /// start ~ end 之間 Buff 開始、結束的時間點 (依時間排序，頭是 start，尾是 end)
    /// </summary>
    public BuffTimeListData GetBuffTimeLine(DateTime start, DateTime end) {
        List<BuffTime> times = new List<BuffTime>();
        foreach (Buff buff in GetAllStatus()) {
            // Only changes strictly inside the span are listed; a change exactly at start or end
            // adds no entry of its own.
            if (buff.getDate > start && buff.getDate < end) {
                times.Add(new BuffTime(buff.id, buff.getDate, true));
            }
            if (buff.dueDate > start && buff.dueDate < end) {
                times.Add(new BuffTime(buff.id, buff.dueDate, false));
            }
        }

        List<BuffTime> list = new List<BuffTime>();
        // Boundary entries use id 0, so the list always has at least two items even with no buffs.
        list.Add(new BuffTime(0, start, true));
        // OrderBy is stable, so changes at the same moment keep the order GetAllStatus gave them.
        list.AddRange(times.OrderBy(x => x.time));
        list.Add(new BuffTime(0, end, false));
        return new BuffTimeListData() { list = list };
    }

    /// <summary>
    /// 下一個 Buff 開始或結束的時間 (沒有時為 DateTime.MaxValue)
    /// </summary>
    public DateTime GetNextStatus() {
        // Only times strictly after the network clock count; a buff starting right now is already
        // current.
        DateTime now = DNetworkManager.Now;
        DateTime next = DateTime.MaxValue;
        foreach (Buff buff in GetAllStatus()) {
            if (buff.getDate > now && buff.getDate < next) {
                next = buff.getDate;
            }
            if (buff.dueDate > now && buff.dueDate < next) {
                next = buff.dueDate;
            }
        }
        return next;
    }

    /// <summary>
    /// 玩家身上所有的狀態 Buff (補上 BuffData)
    /// </summary>
    List<Buff> GetAllStatus() {
        List<Buff> list = new List<Buff>();
        PlayerStatus playerStatus = UserManager.Instance.PlayerStatusData;
        if (playerStatus == null || playerStatus.status == null) {
            return list;
        }
        foreach (var kv in playerStatus.status) {
            foreach (Buff buff in kv.Value) {
                // When the id is not in the table, InitBuff does nothing and AddEffect later skips
                // this buff.
                if (buff.data == null) {
                    InitBuff(buff, GetBuffData(buff.id));
                }
                list.Add(buff);
            }
        }
        return list;
    }

    /// <summary>
    /// 上班店員的技能，依技能類型(BuffData.status)分開，存到 PlayerWorkerData.skill
    /// </summary>
    Dictionary<int, List<Buff>> UpdateSkill(DateTime now) {
        Dictionary<int, List<Buff>> skill = new Dictionary<int, List<Buff>>();
        PlayerWorkerData workerData = UserManager.Instance.PlayerWorkerData;
        PlayerPartyData partyData = UserManager.Instance.PlayerPartyData;
        // Without worker data no skill is found and PlayerWorkerData.skill is left as it was.
        if (workerData == null) {
            return skill;
        }
        if (partyData != null && partyData.parties != null) {
            foreach (PartyData party in partyData.parties) {
                foreach (int id in party.party_members) {
                    // -1 marks an empty party slot; workers the player does not own are skipped
                    // too.
                    if (id == -1 || !workerData.ownWorker.ContainsKey(id)) {
                        continue;
                    }
                    OwnWorkerData ownWorker = workerData.ownWorker[id];
                    FileData.WorkerData fileData = DataManager.Instance.GetWorkerDataById(id);

                    // Each stage whose promotion_level does not exceed the worker's promotion
                    // contributes its skill.
                    foreach (FileData.WorkerPromotionData promotion in fileData.arrayData) {
                        // 進階後才解開
                        if (promotion.promotion_level > ownWorker.promotion) {
                            continue;
                        }
                        // 沒有 config 的技能暫時忽略
                        FileData.WorkerSkillData skillData = GetWorkerSkillData(promotion.worker_skill);
                        if (skillData == null) {
                            continue;
                        }
                        if (skillData.type == SKILL_TYPE_CONDITION && !UserManager.Instance.CheckActiveSkill(skillData, now)) {
                            continue;
                        }
                        if (!skill.ContainsKey(skillData.status)) {
                            skill.Add(skillData.status, new List<Buff>());
                        }
                        // 不可重複的技能只算一次
                        if (!skillData.duplicate && skill[skillData.status].Exists(x => x.id == skillData.id)) {
                            continue;
                        }
                        // MinValue to MaxValue keeps skills inside any time filter; number is
                        // fixed at 1.
                        Buff buff = new Buff() {
                            statusType = skillData.status,
                            id = skillData.id,
                            number = 1,
                            getDate = DateTime.MinValue,
                            dueDate = DateTime.MaxValue,
                        };
                        // The skill row is passed as BuffData, so skills and status buffs share
                        // InitBuff and AddEffect.
                        InitBuff(buff, skillData);
                        skill[skillData.status].Add(buff);
                    }
                }
            }
        }
        workerData.skill = skill;
        return skill;
    }

    /// <summary>
    /// 依 BuffData 填入作用對象與數值
    /// </summary>
    void InitBuff(Buff buff, FileData.BuffData data) {
        // With no data the buff keeps a null data field, which makes AddEffect ignore it.
        if (data == null) {
            return;
        }
        buff.data = data;
        buff.target = data.target;
        buff.assign = data.assign;
        buff.all = GetIDs(data.target, data.assign).Contains(StatusEffect.TARGET_ALL);
        // The table amount is scaled by the buff's bonus, and both + and * read this scaled value.
        buff.addition = data.addition * buff.bonus;
    }

    /// <summary>
    /// 把 Buff 的效果加到它作用的對象上
    ///   + : addition 加上數值
    ///   * : multiple 乘上 數值 / 100
    /// </summary>
    void AddEffect(StatusEffectDict dict, Buff buff) {
        if (buff.data == null) {
            return;
        }
        // A buff with targets [1, 2] and no assign changes both "1_0" and "2_0".
        foreach (string id in GetIDs(buff.target, buff.assign)) {
            if (!dict.ContainsKey(id)) {
                // The entry is created even when the operation matches neither case, leaving
                // default StatusEffect values under that key.
                dict.Add(id, new StatusEffect());
            }
            if (buff.data.operation == "+") {
                // Additive buffs sum percentages: 10 and 20 give addition 30.
                dict[id].addition += buff.addition;
            } else if (buff.data.operation == "*") {
                // Amounts are in percent: 150 multiplies multiple by 1.5, and two such buffs give
                // 2.25 times the starting factor.
                dict[id].multiple *= buff.addition / 100.0f;
            }
        }
    }

    #region 資料表
    FileData.BuffData GetBuffData(int id) {
        if (buffDataDict == null) {
            string text = DataManager.LoadResourceTextfileFromAsset("BuffData.json");
            // A failed load returns null without setting the cache, so the next lookup tries
            // again.
            if (text == null) {
                return null;
            }
            buffDataDict = new Dictionary<int, FileData.BuffData>();
            foreach (FileData.BuffData data in JsonHelper.FromJson<FileData.BuffData>(text)) {
                buffDataDict[data.id] = data;
            }
        }
        // An unknown id gives null rather than throwing.
        return buffDataDict.ContainsKey(id) ? buffDataDict[id] : null;
    }

    FileData.WorkerSkillData GetWorkerSkillData(int id) {
        if (skillDataDict == null) {
            string text = DataManager.LoadResourceTextfileFromAsset("WorkerSkillData.json");
            if (text == null) {
                return null;
            }
            skillDataDict = new Dictionary<int, FileData.WorkerSkillData>();
            foreach (FileData.WorkerSkillData data in JsonHelper.FromJson<FileData.WorkerSkillData>(text)) {
                skillDataDict[data.id] = data;
            }
        }
        // UpdateSkill treats a null here as a skill without config and skips it.
        return skillDataDict.ContainsKey(id) ? skillDataDict[id] : null;
    }
    #endregion
}
