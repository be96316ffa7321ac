/*
 * Holds promotion, shop, gacha, announcement, record and quest data. After deserialization,
 * DateData turns its trailer, start and end strings into DateTime values and, through DStore.Date,
 * expands the week and hour lists into period structures. Before serialization it writes
 * combinePeriod back out as bracketed text in periodStr. DiscountData and GiftPackageData reuse
 * that schedule. PlayerQuestData rebuilds its six serialized quest lists into dictionaries, which
 * GetQuestByType and GetQuestData choose between by comparing a type string with configured
 * values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SimpleJSON;

public static partial class GameData
{
	/// <summary>
	/// Empty trailer and start strings become DateTime.MinValue and an empty end becomes
	/// DateTime.MaxValue, so a missing bound leaves that side of the schedule open. Unlike the
	/// other records, these are parsed with ParseLocalDateTime.
	/// </summary>
	[Serializable]
	public class DateData : ISerializationCallbackReceiver
	{
		[SerializeField]
		private string trailer;
		[SerializeField]
		private string start;
		[SerializeField]
		public string end;
	    public DateTime trailerDate;
	    public DateTime startDate;
	    public DateTime endDate;
	    public List<int> week;
	    public List<int> hour;
	    public List<List<List<int>>> period;
		public List<List<List<int>>> combinePeriod;
		public string periodStr;

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this is true when an end date was given, or when
		/// both the week and hour lists are non-empty.
		/// </summary>
		public bool HasPeriod() {
			return endDate != DateTime.MaxValue || week.Count > 0 && hour.Count > 0;
		}

	    /// <summary>
	    /// Passes the server clock from DNetworkManager.Now to DStore.Date.CheckInPeriod, together
	    /// with the start and end dates and the period built from week and hour.
	    /// </summary>
	    public bool CheckInPeriod()
	    {
	        return DStore.Date.CheckInPeriod(DNetworkManager.Now, startDate, endDate, period);
	    }

	    public void OnAfterDeserialize()
	    {
			trailerDate = string.IsNullOrEmpty(trailer) ? DateTime.MinValue : DStore.Date.ParseLocalDateTime(trailer);
	        startDate = string.IsNullOrEmpty(start) ? DateTime.MinValue : DStore.Date.ParseLocalDateTime(start);
	        endDate = string.IsNullOrEmpty(end) ? DateTime.MaxValue : DStore.Date.ParseLocalDateTime(end);

	        period = DStore.Date.WeekAndHourToPeriod(week, hour);
			combinePeriod = DStore.Date.WeekAndHourToCombinePeriod (week, hour);

			// Cleared here, because only OnBeforeSerialize produces its content.
			periodStr = string.Empty;
	    }

		/// <summary>
		/// Writes combinePeriod as nested bracketed lists with comma-space separators: one group
		/// holding [1, 9] and [12, 18] becomes "[[[1, 9], [12, 18]]]". The string is rebuilt on
		/// every serialization pass.
		/// </summary>
		public void OnBeforeSerialize() {
			List<List<List<int>>> periods = combinePeriod;
			periodStr = "[";
			for (int i = 0; i < periods.Count; i++) {
				if (i != 0) {
					periodStr += ", ";
				}
				periodStr += "[";
				for (int j = 0; j < periods[i].Count; j++) {
					if (j != 0) {
						periodStr += ", ";
					}
					periodStr += "[";
					for (int k = 0; k < periods[i][j].Count; k++) {
						if (k != 0) {
							periodStr += ", ";
						}
						periodStr += periods[i][j][k];
					}
					periodStr += "]";
				}
				periodStr += "]";
			}
			periodStr += "]";
		}
	}

	[Serializable]
	public class DiscountData : DateData
	{
		public int id;
		public int discount;
	}

	[Serializable]
	public class ExchangeData 
	{
		public int soysauce;
		public int type;
		public int num;

		public ExchangeData(int _soysauce, int _type, int _num)
		{
			soysauce = _soysauce;
			type = _type;
			num = _num;
		}
	}

	[Serializable]
	public class GiftPackageData : DateData
	{
		public int id;
		public string gift_pack_string;
		public int priceType;
		public int price;
	}

	[Serializable]
	public class MarketData
	{
		public int type;
		public int num;
		public float discount;
		public List<int> cost_array;
		public bool sold;
		public bool free;
	}

	[Serializable]
	public class FansbookData : ISerializationCallbackReceiver
	{

		public void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// UpdateDate only exposes _updateDate, which is set here from the raw string; an empty
		/// string gives DateTime.MinValue.
		/// </summary>
		public void OnAfterDeserialize()
		{
			_updateDate = string.IsNullOrEmpty(updateDate) ? DateTime.MinValue : DStore.Date.ParseDateTime(updateDate);
		}

		/// <summary>
		/// Picks the language key for the finish comment. Any comment_type other than the
		/// configured friendly and speed values gets the material text.
		/// </summary>
		public string FinishText {
			get {
				if (comment_type == ConfigManager.GetData("fansbook_friendly")) {
					return "fansbook_finish_comment_friend";
				} else if (comment_type == ConfigManager.GetData("fansbook_speed")) {
					return "fansbook_finish_comment_speed";
				} else {
					return "fansbook_finish_comment_material";
				}
			}
		}

		public string _id;
		public int customer_id;
		public int comment_type;
		public int satisfy;
		public int favorable;
		public int comment_kind;

		public int serial_id;
		public int target;
		public bool finish;

		public List<FansbookMessageData> message;
		[SerializeField]
		private string updateDate;
		public DateTime _updateDate;
		public DateTime UpdateDate {
			get {
				return _updateDate;
			}
		}
	}

	[Serializable]
	public class FansbookMessageData {
		public int customer_id;
		public int serial_id;
	}

	[Serializable]
	public class PlayerGachaPoolData
	{
		public List<PoolContentData> pool;
		public List<GachaInsuranceData> insurance;
		public int novice_times;
		public bool novice;

		/// <summary>
		/// A linear search that returns the first pool with a matching gacha_id, or null when the
		/// list is missing or has no match; GetInsuranceDataById does the same on insurance.
		/// </summary>
		public PoolContentData GetPoolDataById(int id)
		{
			if (pool != null)
			{
				foreach (var data in pool)
				{
					if (data.gacha_id == id)
					{
						return data;
					}
				}
			}
			return null;
		}

		public GachaInsuranceData GetInsuranceDataById(int id)
		{
			if (insurance != null)
			{
				foreach (var data in insurance)
				{
					if (data.gacha_id == id)
					{
						return data;
					}
				}
			}
			return null;
		}
	}

	[Serializable]
	public class PoolContentData
	{
		public int gacha_id;
		public List<int> list;
	}

	[Serializable]
	public class GachaInsuranceData
	{
		public int gacha_id;
		public int rare_count;
		public int star_count;
		public int activity_count;
	}

	[Serializable]
	public class AnnounceData : ISerializationCallbackReceiver
	{
		public string _id;
		public int type;
		public string title;
		public string second_title;
		public bool top;
		[SerializeField]
		private string start;
		[NonSerialized]
		public DateTime startDate;
		[SerializeField]
		private string end;
		[NonSerialized]
		public DateTime endDate;
		public string content;
		public string image_id;

		public void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// An empty start maps to DateTime.MinValue and an empty end to DateTime.MaxValue, leaving
		/// that side of the announcement's range open.
		/// </summary>
		public void OnAfterDeserialize()
		{
			startDate = string.IsNullOrEmpty(start) ? DateTime.MinValue : DStore.Date.ParseDateTime(start);
			endDate = string.IsNullOrEmpty(end) ? DateTime.MaxValue : DStore.Date.ParseDateTime(end);
		}
	}

	[Serializable]
	public class RecordData : ISerializationCallbackReceiver
	{
		public enum RecordType {
			GACHA = 0,
			SOCIAL = 1,
			RESOURCE = 2
		}

		public string _id;
		public string playerId;
		public int eventId;
		public int gachaId;
		public int itemId;
		public int num;
		public int from;
		public string fromId;
		[SerializeField]
		private string date;
		public DateTime Date;
		public string[] para;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			Date = string.IsNullOrEmpty(date) ? DateTime.MinValue : DStore.Date.ParseDateTime(date);
		}
	}

	[Serializable]
	public class PlayerQuestData : ISerializationCallbackReceiver
	{
		[SerializeField]
		private List<QuestData> novice;
		[SerializeField]
		private List<QuestData> level;
		[SerializeField]
		private List<QuestData> drama;
		[SerializeField]
		private List<QuestData> activity;
		[SerializeField]
		private List<QuestData> daily;
		[SerializeField]
		private List<QuestData> material;

		[NonSerialized]
		public Dictionary<int, QuestData> noviceDict;
		[NonSerialized]
		public Dictionary<int, QuestData> levelDict;
		[NonSerialized]
		public Dictionary<int, QuestData> dramaDict;
		[NonSerialized]
		public Dictionary<int, QuestData> activityDict;
		[NonSerialized]
		public Dictionary<int, QuestData> dailyDict;
		[NonSerialized]
		public Dictionary<int, QuestData> materialDict;

		[SerializeField]
		private string dailyUpdate;
		[NonSerialized]
		public DateTime DailyUpdate;

		[SerializeField]
		private string materialUpdate;
		[NonSerialized]
		public DateTime MaterialUpdate;

		/// <summary>
		/// Compares the type string with each configured quest type name in turn. An unknown type
		/// logs an error and returns null.
		/// </summary>
		public Dictionary<int, QuestData> GetQuestByType(string type)
		{
			if (type == ConfigManager.GetData("type_quest_new"))
			{
				return noviceDict;
			}
			if (type == ConfigManager.GetData("type_quest_level"))
			{
				return levelDict;
			}
			if (type == ConfigManager.GetData("type_quest_drama"))
			{
				return dramaDict;
			}
			if (type == ConfigManager.GetData("type_quest_activity"))
			{
				return activityDict;
			}
			if (type == ConfigManager.GetData("type_quest_daily"))
			{
				return dailyDict;
			}
			if (type == ConfigManager.GetData("type_quest_material"))
			{
				return materialDict;
			}
			Debug.LogError("Get Quest Type Error : " + type);
			return null;
		}

		/// <summary>
		/// Returns null with an error log both for an unknown type and for an id missing from that
		/// type's dictionary.
		/// </summary>
		public QuestData GetQuestData(string type, int id)
		{
			Dictionary<int, QuestData> questDict = GetQuestByType(type);
			if (questDict != null && questDict.ContainsKey(id))
			{
				return questDict[id];
			}
			Debug.LogError("Get Quest Error type : " + type + " id: " + id);
			return null;
		}

		public void OnAfterDeserialize()
		{
			noviceDict = new Dictionary<int, QuestData>();
			levelDict = new Dictionary<int, QuestData>();
			dramaDict = new Dictionary<int, QuestData>();
			activityDict = new Dictionary<int, QuestData>();
			dailyDict = new Dictionary<int, QuestData>();
			materialDict = new Dictionary<int, QuestData>();

			// Dictionary.Add throws on a repeated key, so none of these four lists may hold two
			// quests with the same id.
			foreach (var data in novice)
			{
				noviceDict.Add(data.id, data);
			}
			foreach (var data in level)
			{
				levelDict.Add(data.id, data);
			}
			foreach (var data in drama)
			{
				dramaDict.Add(data.id, data);
			}
			foreach (var data in activity)
			{
				activityDict.Add(data.id, data);
			}
			// Daily and material quests are keyed by list position, and each one's id is
			// overwritten with that position. The third daily quest is therefore looked up with id
			// 2, whatever id it arrived with.
			for (int i = 0; i < daily.Count; i++)
			{
				daily[i].id = i;
				dailyDict.Add(i, daily[i]);
			}
			for (int i = 0; i < material.Count; i++)
			{
				material[i].id = i;
				materialDict.Add(i, material[i]);
			}

			DailyUpdate = string.IsNullOrEmpty(dailyUpdate) ? DateTime.MinValue : DStore.Date.ParseDateTime(dailyUpdate);
			MaterialUpdate = string.IsNullOrEmpty(materialUpdate) ? DateTime.MinValue : DStore.Date.ParseDateTime(materialUpdate);
		}

		public void OnBeforeSerialize()
		{
		}
	}

	[Serializable]
	public class QuestData
	{
		public int id;
		public int quest_id;
		public int index;
		public bool state;
		public bool forceClose;
		public List<QuestBenchmarkData> benchmark;
	}

	[Serializable]
	public class QuestBenchmarkData
	{
		public int level;
		public int target;
		public int num;
		public int baseNum;
	}

	[Serializable]
	public class AchieveData
	{
	}
}
