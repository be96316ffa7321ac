/*
 * Static helpers that decide whether a quest is complete: each benchmark's current value is read
 * from UserManager, chosen by quest type, and compared with the benchmark's target.
 */
using UnityEngine;
using System.Collections.Generic;
using static GameData;
using SimpleJSON;
using StateComplete;
using static FileData;
using Firebase.Analytics;


public class StateManager{

	public StateManager ()
	{

	}

	/// <summary>
	/// A zero num or level counts as 1. For quest types not listed, the value is the progress since
	/// the benchmark's baseNum: 12 state times with baseNum 7 gives 5.
	/// </summary>
	public static int GetNowAmount(QuestBenchmarkData benchmark, int questType){
		
		int targetId = benchmark.target;
		int pnum = benchmark.num == 0 ? 1 : benchmark.num;
		int plevel = benchmark.level == 0 ? 1 : benchmark.level;

		switch (questType) {
		case 700101:
		case 700201:
			return UserManager.Instance.GetQuestShelfOwnCount (targetId, plevel);
		case 700301:
			return UserManager.Instance.PlayerBasicData.revenue_per_hour;
		case 700401:
			return UserManager.Instance.PlayerBasicData.revenue_level;
		case 700601:
			return UserManager.Instance.GetWorkerCount(targetId, plevel);
		default:
			int count = UserManager.Instance.GetStateTimes (targetId);
			return count - benchmark.baseNum;
		}
	}

	public static bool CheckCompleteBenchmark(QuestBenchmarkData benchmark, int questType){
	
		int nowValue = GetNowAmount (benchmark, questType);

		int pnum = benchmark.num == 0 ? 1 : benchmark.num;
		int plevel = benchmark.level == 0 ? 1 : benchmark.level;

		// Revenue-level quests compare against the level; all others compare against num, so a
		// benchmark with num 0 needs a value of at least 1.
		if (questType == 700401)
			return nowValue >= plevel;
		return nowValue >= pnum;
	}

	/// <summary>
	/// Returns false when the quest is missing, already in the true state, or force-closed.
	/// Otherwise every benchmark must pass, and a quest with no benchmarks counts as complete.
	/// </summary>
	public static bool CheckQuestComplete(int id, int quest_id, string type){
		QuestFileData questFileData = DataManager.Instance.GetQuestDataById (quest_id);
		Dictionary<int, QuestData> list = UserManager.Instance.PlayerQuestData.GetQuestByType (type);
		if (!list.ContainsKey (id))
			return false;
		if ((list [id].state || list[id].forceClose))
			return false;
		foreach(QuestBenchmarkData benchmark in list[id].benchmark){
			if(!CheckCompleteBenchmark(benchmark, questFileData.questType)) return false;
		}
		return true;
	}
}
