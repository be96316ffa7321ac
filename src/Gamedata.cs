/*
 * Holds reward descriptors and the player's stored records: login, social, shop, placement, bag,
 * market, purchase, buff, roulette, bingo and appearance data. Most classes are filled by Unity
 * deserialization. Their OnAfterDeserialize parses date strings into DateTime fields, and for
 * worker, bag, good and appearance data it rebuilds keyed dictionaries from serialized lists that
 * OnBeforeSerialize writes back. The helper methods combine these stored counters with
 * ConfigManager settings, DataManager tables, BuffManager status effects and the server clock
 * DNetworkManager.Now, so their results change with time and buffs while the stored fields stay
 * the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using SimpleJSON;

public static partial class GameData
{
	/// <summary>
	/// The shorter constructor leaves name and roulette_id at their defaults; neither constructor
	/// sets degreeStart or degreeEnd.
	/// </summary>
	public class EventData
	{
		public int type;
		public int roulette_id;
		public string name;
		public int ratio;
		public int number;
		public float degreeStart;
		public float degreeEnd;
		public static int max = 0;
		private static int count = 0;

		public EventData(int _type, int _ratio, int _number)
		{
			type = _type;
			ratio = _ratio;
			number = _number;
		}

		public EventData(int _type, int _ratio, int _id, string _name, int _number)
		{
			type = _type;
			name = _name;
			ratio = _ratio;
			roulette_id = _id;
			number = _number;
		}

		public static void init()
		{
			count = 0;
		}
	}

	[Serializable]
	public class Item
	{
		public int id;
		public int num;
		public bool get;

		/// <summary>
		/// Marks the item as obtained by default; the three-argument form sets the flag explicitly.
		/// </summary>
		public Item(int _id, int _num)
		{
			id = _id;
			num = _num;
			get = true;
		}

		public Item(int _id, int _num, bool _get)
		{
			id = _id;
			num = _num;
			get = _get;
		}
	}

	[Serializable]
	public class GetInfo
	{
		public enum GetInfoType
		{
			ITEM = 1,
			BUFF = 2,
			BUSINESS_EVENT = 3,
			WORKER_EVENT = 4,
			SKILL = 5,
			WORKER = 6,
			APPEARANCE = 7
		}

		public int id;
		public long num;
		public bool get;
		public int cover;
		public int worker_id;

		public int skillType;
		public string target;

		public GetInfoType type;

		/// <summary>
		/// Classifies the id as WORKER when DStore.Check.IsWorker accepts it and as ITEM otherwise;
		/// in both cases the result is marked obtained.
		/// </summary>
		public static GetInfo GetItem(int _id, int _num)
		{
			GetInfo data = new GetInfo();
			data.id = _id;
			data.num = _num;
			data.get = true;
			if (DStore.Check.IsWorker(_id))
			{
				data.type = GetInfoType.WORKER;
			}
			else
			{
				data.type = GetInfoType.ITEM;
			}
			return data;
		}

		/// <summary>
		/// Sets only id and cover, so num stays 0 and get stays false.
		/// </summary>
		public static GetInfo GetBuff(int _id, int _cover)
		{
			return new GetInfo() { id = _id, cover = _cover, type = GetInfoType.BUFF };
		}

		public static GetInfo GetSkill(int _skillType, string _target)
		{
			return new GetInfo() { skillType = _skillType, target = _target, type = GetInfoType.SKILL };
		}

		public static GetInfo GetAppearance(int _id, int _num)
		{
			return new GetInfo() { id = _id, num = _num, get = true, type = GetInfoType.APPEARANCE };
		}

		/// <summary>
		/// Unlike GetItem, this leaves get false.
		/// </summary>
		public static GetInfo GetWorkerGacha(int itemId, int itemNum, int workerId)
		{
			return new GetInfo() { id = itemId, num = itemNum,  worker_id = workerId, type = GetInfoType.WORKER };
		}
	}

	[Serializable]
	public class GetEvent
	{
		public int id;
		public int rewardId;
		public int num;
		public GetInfo.GetInfoType type;

		public GetEvent(int _id, GetInfo.GetInfoType _type)
		{
			id = _id;
			rewardId = 0;
			num = 0;
			type = _type;
		}

		public GetEvent(int _id, int _rewardId, int _num, GetInfo.GetInfoType _type)
		{
			id = _id;
			rewardId = _rewardId;
			num = _num;
			type = _type;
		}
	}

	[Serializable]
	public class UserData
	{
		public string _id;
		public string account;
		public string name;
		public string passwordhash;
		public bool initState;
		public int salt;
		public int language;
		public string createAt;
		public string lastLogin;
		public int total_login_days;
		public string bindToken;
		public string bindId;

		public string fbToken;
		public string fbid;
		public int gender;
	}

	[Serializable]
	public class PlayerBasicData : ISerializationCallbackReceiver {
		public string _id;
		[SerializeField]
		private string name;
		/// <summary>
		/// The display name without the suffix after the last '#': "Amy#12" gives "Amy" and "a#b#c"
		/// gives "a#b". NameDetail returns the stored name unchanged.
		/// </summary>
		public string Name {
			get {
				if (!string.IsNullOrEmpty(name) && name.IndexOf("#") >= 0) {
					return name.Substring(0, name.LastIndexOf("#"));
				} else {
					return name;
				}
			}
		}
		public string NameDetail {get{return name;}}
		public int address;
		public int gender;
		public long coin;
		/// <summary>
		/// pre_coin and revenue_coin are runtime-only values and are never read from serialized
		/// data.
		/// </summary>
		[NonSerialized]
		public long pre_coin;
		public string topic;
		public float distance;
		public DateTime date;
		[NonSerialized]
		public long revenue_coin;
		public int social_coin;
		public int war_coin = 0;
		public int piece_coin = 0;
		public int free_soy_sauce;
		[SerializeField]
		private string last_update;
		[NonSerialized]
		public DateTime LastUpdate;
		public int paid_soy_sauce;
		[SerializeField]
		private string settle_date;
		[NonSerialized]
		public DateTime SettleDate;
		public int shield_quantity;
		public int active_point;
		public int tutorial;
		public int revenue_level;
		public int experience;
		public int people_per_hour;
		public int revenue_per_hour;
		public int happy_value;
		public int environmental_value;
		[SerializeField]
		private string customer_update;
		public DateTime CustomerUpdate;
		[SerializeField]
		private int customer_bonus_left;
		/// <summary>
		/// The stored bonus count passed through the current status effect and floored, so it can
		/// differ from customer_bonus_left as buffs start and end.
		/// </summary>
		public int CustomerBonusLeft {
			get {
				BuffManager.StatusEffectDict dict = BuffManager.Instance.GetStatusEffect(0, 681400, DNetworkManager.Now);
				return Mathf.FloorToInt(dict.Calculate(customer_bonus_left));
			}
		}

		/// <summary>
		/// An empty settle date becomes the server time at load, not DateTime.MinValue as the other
		/// dates do.
		/// </summary>
		public void OnAfterDeserialize() {
			SettleDate = string.IsNullOrEmpty(settle_date) ? DNetworkManager.Now : DStore.Date.ParseDateTime(settle_date);
			LastUpdate = string.IsNullOrEmpty(last_update) ? DateTime.MinValue : DStore.Date.ParseDateTime(last_update);

			CustomerUpdate = string.IsNullOrEmpty(customer_update) ? DateTime.MinValue : DStore.Date.ParseDateTime(customer_update);
		}

		public void OnBeforeSerialize() {
		}

		/// <summary>
		/// Equality and hash code use only _id, so two records for the same player match in
		/// List.Contains, HashSet and Dictionary lookups even when their other fields differ.
		/// </summary>
		public override bool Equals(object obj) {
			PlayerBasicData p = obj as PlayerBasicData;
			if (p == null) {
				return false;
			}
			return _id.Equals(p._id);
		}

		public override int GetHashCode() {
			return _id.GetHashCode();
		}
	}

	[Serializable]
	public class PlayerLoginData : ISerializationCallbackReceiver
	{
		[SerializeField]
		private string last_login;
		[NonSerialized]
		public DateTime LastLogin;
		public int login_days;
		public int login_continued_days;
		public int max_continued_days;
		public int login_bonus;
		[SerializeField]
		private string share_date;
		[NonSerialized]
		public DateTime ShareDate;

		/// <summary>
		/// DateTime.MinValue marks a missing date and counts as not today. Otherwise
		/// DStore.Date.IsToday decides, using the configured default update hour.
		/// </summary>
		public bool IsShareToday() {
			return ShareDate != DateTime.MinValue && DStore.Date.IsToday(ShareDate, (int)ConfigManager.GetData("default_update_hour"));
		}

		public bool IsLoginToday() {
			return LastLogin != DateTime.MinValue && DStore.Date.IsToday(LastLogin, (int)ConfigManager.GetData("default_update_hour"));
		}

		public void OnAfterDeserialize() {
			LastLogin = string.IsNullOrEmpty(last_login) ? DateTime.MinValue : DStore.Date.ParseDateTime(last_login);
			ShareDate = string.IsNullOrEmpty(share_date) ? DateTime.MinValue : DStore.Date.ParseDateTime(share_date);
		}

		public void OnBeforeSerialize() {
		}
	}

	[Serializable]
	public class PlayerOfflineData : ISerializationCallbackReceiver
	{
		public int earning;
		public float flow;
		public float rich;
		public int seconds;
		public int total;
		public int used;
		[SerializeField]
		private string updateDate;
		[SerializeField]
		private string watchedDate;
		[NonSerialized]
		public DateTime UpdateDate;
		[NonSerialized]
		public DateTime WatchedDate;
		public int rank;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			UpdateDate = string.IsNullOrEmpty(updateDate) ? DateTime.MinValue : DStore.Date.ParseDateTime(updateDate);
			WatchedDate = string.IsNullOrEmpty(watchedDate) ? DateTime.MinValue : DStore.Date.ParseDateTime(watchedDate);
		}
	}

	[Serializable]
	public class PlayerSocialData : ISerializationCallbackReceiver {
		public string _id;
		public GpsData gps_data;

		public List<string> send;
		[SerializeField]
		private string sendUpdate;
		[NonSerialized]
		public DateTime SendUpdate;
		/// <summary>
		/// socialLevel and socialExp are derived in OnAfterDeserialize from the decayed experience
		/// rather than copied from the raw fields.
		/// </summary>
		[SerializeField]
		private int social_level;
		[NonSerialized]
		public int socialLevel;
		[SerializeField]
		private int social_exp;
		[NonSerialized]
		public int socialExp;

		public SocialFriendData friend;
		public SocialFollowData follow;
		public SocialBindData bind;
		public SocialGiftData gift;

		public List<ShopBlockData> need;
		public List<int> needSelect;
		public List<string> invited_account;
		public int invited_count;

		public void OnBeforeSerialize() {
		}

		/// <summary>
		/// Social experience is recomputed only when a send date exists and configuration is
		/// loaded; otherwise socialExp and socialLevel keep their default of 0.
		/// </summary>
		public void OnAfterDeserialize() {
			SendUpdate = string.IsNullOrEmpty(sendUpdate) ? DateTime.MinValue : DStore.Date.ParseDateTime(sendUpdate);

			if (!string.IsNullOrEmpty(sendUpdate) && ConfigManager.IsInit) {
				int dayDiff = DStore.Date.FriendGiftDayDiff(SendUpdate);
				socialExp = social_exp;

				// Each day past the first costs social_exp_lose. From the third day, an extra
				// penalty grows by social_exp_lose_plus per day for up to social_exp_lose_plus_day
				// days and then stays at that cap. With lose 10, plus 5, plus-day 3 and dayDiff 7:
				// 10 * 6 = 60, ramp (5 + 15) * 3 / 2 = 30, capped days (5 - 3) * 5 * 3 = 30, for a
				// total of 120.
				if (dayDiff > 1) {
					int loseData = ConfigManager.GetData("social_exp_lose").AsInt * (dayDiff - 1);

					int plusDay = ConfigManager.GetData("social_exp_lose_plus_day").AsInt;
					int plusData = ConfigManager.GetData("social_exp_lose_plus").AsInt;
					if (dayDiff > 2) {
						int endDay = Math.Min(ConfigManager.GetData("social_exp_lose_plus_day").AsInt, dayDiff - 2);
						loseData += (plusData + (endDay * plusData)) * endDay / 2;
					}

					if (dayDiff - 2 > plusDay) {
						loseData += ((dayDiff - 2) - plusDay) * plusData * plusDay;
					}

					socialExp -= loseData;
				}

				// Clamped to the range from 0 to the maximum social experience before the level is
				// looked up from it.
				socialExp = Math.Min(Math.Max(0, socialExp), DataManager.Instance.GetSocialLevelMaxExp());
				socialLevel = DataManager.Instance.GetSocialLevelByExp(socialExp).lv;
			}
		}

		/// <summary>
		/// Exact string match against the friend account list.
		/// </summary>
		public bool IsFriend(string id) {
			return friend.account.IndexOf(id) >= 0;
		}

		public ShopBlockData GetNeed(int block) {
			foreach (ShopBlockData data in need) {
				if (data.id == block) {
					return data;
				}
			}
			return null;
		}

		/// <summary>
		/// True as soon as one need block has type 0; HasNeed instead looks for a block whose type
		/// equals the given item id.
		/// </summary>
		public bool NeedEmpty() {
			foreach (ShopBlockData data in need) {
				if (data.type == 0) {
					return true;
				}
			}
			return false;
		}

		public bool HasNeed(int itmeId) {
			foreach (ShopBlockData data in need) {
				if (data.type == itmeId) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Allowed while the send list is shorter than both the friend list and the configured
		/// friend_gift_limit.
		/// </summary>
		public bool CanSendSocialGift() {
			return friend.account.Count > send.Count && send.Count < ConfigManager.GetData("friend_gift_limit").AsInt;
		}
	}

	[Serializable]
	public class SocialFriendData {
		public List<string> account;
		public int count;
	}

	[Serializable]
	public class SocialFollowData {
		public List<string> today;
		public string update_date;
	}

	[Serializable]
	public class SocialBindData {
		public string token;
		public List<string> account;
		public int count;
		public List<RewardListData> reward_get;
		public int purchase;
		public List<string> bound;

		/// <summary>
		/// Returns the first entry for reward_id, or null when none exists or the list is missing.
		/// </summary>
		public RewardListData GetRewardGet(int reward_id) {
			if (reward_get != null) {
				return reward_get.FirstOrDefault(
					x => x.reward_id == reward_id
				);
			}
			return null;
		}
	}

	[Serializable]
	public class RewardListData {
		public int reward_id;
		public List<string> list;
	}

	[Serializable]
	public class SocialGiftData : ISerializationCallbackReceiver {
		[SerializeField]
		private string update;
		public DateTime updateDate;
		public int refresh;
		public List<SocialGiftPriceData> list;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			updateDate = string.IsNullOrEmpty(update) ? DateTime.MinValue : DStore.Date.ParseDateTime(update);
		}
	}

	[Serializable]
	public class SocialGiftPriceData {
		public int type;
		public int num;
		public List<int> price;
		public bool sent;
	}

	[Serializable]
	public class PlayerPersonalityData
	{
		public string _id;
		public string birthday;
		public int zodiac;
		public string instruction;
		public string city;

		public List<int> myself;
		public List<int> interest;
		public FortuneData fortune;
	}

	[Serializable]
	public class FortuneData : ISerializationCallbackReceiver
	{
		public int wealth;
		public int love;
		public int business;
		[SerializeField]
		private string update;
		[NonSerialized]
		public DateTime Update;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			Update = string.IsNullOrEmpty(update) ? DateTime.MinValue : DStore.Date.ParseDateTime(update);
		}
	}

	[Serializable]
	public class PersonalityTagData
	{
		public string from;
		public string to;
		public int tag;
		public int score;
	}

	[Serializable]
	public class PlayerFriendShopData : ISerializationCallbackReceiver {
		public string _id;
		public List<ShopBlockData> shop;
		[SerializeField]
		private string shopUpdate;
		[NonSerialized]
		public DateTime shopUpdateDate;

		public void OnAfterDeserialize() {
			shopUpdateDate = string.IsNullOrEmpty(shopUpdate) ? DateTime.MinValue : DStore.Date.ParseDateTime(shopUpdate);
		}

		/// <summary>
		/// Null when the list is missing or no block has that id.
		/// </summary>
		public ShopBlockData GetShop(int block) {
			if (shop != null) {
				foreach (ShopBlockData data in shop) {
					if (data.id == block) {
						return data;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The next block id after the highest existing one: ids 0, 1 and 4 give 5, and an empty
		/// shop gives 0.
		/// </summary>
		public int GetLastNotOpenBlock() {
			int maxId = -1;
			foreach (ShopBlockData data in shop) {
				if (maxId < data.id) {
					maxId = data.id;
				}
			}
			return maxId + 1;
		}

		public void OnBeforeSerialize()
		{
		}
	}

	[Serializable]
	public class ShopBlockData {
		public int id;
		public bool open;
		public int type;
		public int num;
		public int price;
	}

	[Serializable]
	public class GpsData
	{
		public List<float> coordinates;
		public string last_update;
	}

	[Serializable]
	public class PlayerNeedData
	{
		public string _id;
		public string action_id;
		public int need_material;
		public DateTime need_date;
		public int times;
	}

	[Serializable]
	public class PlayerWorkerData : ISerializationCallbackReceiver
	{
		public int worker_capacity;

		public List<int> skill_speed;
		public List<int> skill_intelligence;
		public List<int> skill_friendly;

		/// <summary>
		/// Unity's serializer does not handle Dictionary fields, so own_worker is the serialized
		/// form. ownWorker is rebuilt from it after loading and written back into it before saving.
		/// </summary>
		[SerializeField]
		private List<OwnWorkerData> own_worker;
		public Dictionary<int, OwnWorkerData> ownWorker;

		[NonSerialized]
		public Dictionary<int, List<Buff>> skill;

		/// <summary>
		/// Builds an object keyed by skill key, then by each id that BuffManager.GetIDs expands
		/// from a buff's target and assign lists. Each id entry holds addition and multiple,
		/// starting at 0 and 1. A "+" buff adds its data addition, and a "*" buff multiplies by
		/// addition / 100, so "*" buffs of 120 and 150 on one id give 1.8. Any other operation is
		/// ignored.
		/// </summary>
		public JSONObject GetSkillJson ()
		{
			JSONObject json = new JSONObject ();
			foreach (KeyValuePair<int, List<Buff>> buffList in skill) {
				string key = buffList.Key.ToString ();
				if (json [key] == null) {
					json [key] = new JSONObject ();
				}
				foreach (Buff buff in buffList.Value) {
					List<string> ids = BuffManager.GetIDs (buff.target, buff.assign);
					foreach (string id in ids) {
						if (json[key][id] == null) {
							json[key][id] = new JSONObject();
							json[key][id]["addition"] = 0;
							json[key][id]["multiple"] = 1;
						}
						if (buff.data.operation == "+") {
							json[key][id]["addition"] = json[key][id]["addition"] + buff.data.addition;
						} else if (buff.data.operation == "*") {
							json[key][id]["multiple"] = json[key][id]["multiple"] * (buff.data.addition / 100.0f);
						}
					}
				}
			}
			return json;
		}

		/// <summary>
		/// A repeated worker_id overwrites the earlier entry instead of throwing, and the list is
		/// released once the dictionary is built.
		/// </summary>
		public void OnAfterDeserialize()
		{
			int size = own_worker.Count;
			ownWorker = new Dictionary<int, OwnWorkerData>(size);
			for (int i = 0; i < size; i++)
			{
				ownWorker[own_worker[i].worker_id] = own_worker[i];
			}
			own_worker = null;
		}

		/// <summary>
		/// Writes each key back into worker_id so that the list rebuilds the same dictionary on the
		/// next load.
		/// </summary>
		public void OnBeforeSerialize()
		{
			own_worker = new List<OwnWorkerData>();
			int i = 0;
			if (ownWorker != null)
			{
				foreach (KeyValuePair<int, OwnWorkerData> entry in ownWorker)
				{
					entry.Value.worker_id = entry.Key;
					own_worker.Add(entry.Value);
					i++;
				}
			}
		}
	}

	[Serializable]
	public class OwnWorkerData
	{
		public int worker_level;
		public int worker_exp;
		public int promotion;
		public DateTime gain_date;
		public List<WorkerDramaData> drama;

		public int worker_id;
		/// <summary>
		/// This field and those below are runtime-only and are not filled by deserialization.
		/// </summary>
		[NonSerialized]
		public string worker_name;
		[NonSerialized]
		public int worker_rate;
		[NonSerialized]
		public int worker_salary;
		[NonSerialized]
		public int zodiac;
		[NonSerialized]
		public int zodiac_type;

		[NonSerialized]
		public int worker_sp = 0;
		[NonSerialized]
		public int worker_int = 0;
		[NonSerialized]
		public int worker_fri = 0;

		[NonSerialized]
		public List<int> worker_skill;
	}

	[Serializable]
	public class WorkerDramaData {
		public int drama_id;
		public int chapter;
		public bool bNext;
	}

	[Serializable]
	public class PlayerPartyData
	{
		public string _id;
		public int party_numbers;
		public int manager;
		public List<PartyData> parties;

		/// <summary>
		/// Zero-based; an out-of-range number returns null.
		/// </summary>
		public PartyData GetPartyByNumber(int number)
		{
			return (number >= 0 && number < parties.Count) ? parties[number] : null;
		}
	}

	[Serializable]
	public class PartyData
	{
		public List<int> party_members;
	}

	[Serializable]
	public class PlayerPlacement
	{
		public string _id;
		public int floor_open_numbers;
		public int last_number = 0;
		public int max_width;
		public int max_height;

		public List<FloorData> floor;
		public List<Placement> stockpile;

		public List<int> own_floor;
		public List<int> own_wall;

		/// <summary>
		/// Floor numbers start at 1, so floor 1 is floor[0]; 0, negatives and numbers past the list
		/// return null.
		/// </summary>
		public FloorData GetPlacementByFloor (int _floor)
		{
			if (_floor <= 0 || _floor > floor.Count) {
				return null;
			}
			return floor [_floor - 1];
		}

		/// <summary>
		/// Scans the whole stockpile, so when ids repeat, the last match wins.
		/// </summary>
		public GameData.Placement GetStockpilePlacementByPlacementId(int id) {
			Placement data = null;
			foreach (Placement placeData in stockpile) {
				if (placeData.placement_id == id) {
					data = placeData;
				}
			}
			return data;
		}

		/// <summary>
		/// Among the stockpile entries for the shelf, returns the one with the highest shelf_level;
		/// on equal levels the first one found is kept.
		/// </summary>
		public GameData.Placement GetStockpilePlacementByShelfId(int id) {
			Placement data = null;
			foreach (Placement placeData in stockpile) {
				if (placeData.shelf_id == id) {
					if (data == null || data.shelf_level < placeData.shelf_level) {
						data = placeData;
					}
				}
			}
			return data;
		}

		/// <summary>
		/// Returns the first entry matching both shelf and level, or null.
		/// </summary>
		public GameData.Placement GetStockpilePlacementByShelfId(int id, int level) {
			foreach (Placement placeData in stockpile) {
				if (placeData.shelf_id == id && placeData.shelf_level == level) {
					return placeData;
				}
			}
			return null;
		}

		/// <summary>
		/// Collects placements from every floor whose shelf type code is "shelf". shelfTypeData is
		/// not serialized, so it must be assigned on each placement before this runs.
		/// </summary>
		public List<Placement> GetAllPlacement() {
			List<Placement> placementList = new List<Placement>();
			placementList.Clear();
			for (int j = 0; j < floor.Count; j++) {
				for (int k = 0; k < floor[j].placement.Count; k++) {
					if (floor[j].placement[k].shelfTypeData.shelf_type_code == "shelf") {
						placementList.Add(floor[j].placement[k]);
					}
				}
			}
			return placementList;
		}
	}

	[Serializable]
	public class FloorData {
		public int floor_number;
		public List<string> open_grid;
		public List<Placement> placement;

		public int floor_image;
		public int wall_image;

		public Placement GetPlacementById(int id) {
			foreach (Placement placeData in placement) {
				if (placeData.placement_id == id) {
					return placeData;
				}
			}
			return null;
		}
	}

	[Serializable]
	public class Placement {
		public int placement_id;
		public int shelf_id;
		public int shelf_level;
		public float position_x;
		public float position_y;
		public int rotation;
		public bool place;

		[NonSerialized]
		public FileData.ShelfTypeData shelfTypeData;
		[NonSerialized]
		public FileData.ShelfFileData shelfData;
		[NonSerialized]
		public float wallSize;
		[NonSerialized]
		public float offset;

		public int GetRevenue () {
			return GetRevenue (shelf_level);
		}

		/// <summary>
		/// Sums price * count * level over the shelf's needs that are materials: a material priced
		/// 20 and needed 3 times at level 2 adds 120.
		/// </summary>
		public int GetRevenue (int level) {
			int result = 0;
			foreach (FileData.ShelfNeedData need in shelfData.GetNeedData ()) {
				if (DStore.Check.IsMaterial (need.shelf_item)) {
					result += DataManager.Instance.GetMaterialData (need.shelf_item).price * need.shelf_count * level;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns flat material/count pairs. Needs repeat in cycles of used_gap + shelf_space
		/// levels, counted from start_level, and the first used_gap levels of each cycle add one
		/// item each. With used_gap 2, shelf_space 3, start_level 1 and shelf_level 7: needLevel 7,
		/// section 5, 7 / 5 = 1 full cycle worth 2, plus min(2, 2), giving 4.
		/// </summary>
		public List<int> GetItemCount() {
			List<int> itemCount = new List<int>();
			List<FileData.ShelfNeedData> needList = shelfData.GetNeedData ();
			for (int i = 0; i < needList.Count; i++) {
				FileData.ShelfNeedData need = needList [i];

				int material = need.shelf_item;

				int section = need.used_gap + need.shelf_space;
				int needLevel = 1 + shelf_level - need.start_level;
				int remainder = needLevel % section;
				int count = (int)Mathf.FloorToInt (needLevel / section) * need.used_gap + Mathf.Min (remainder, need.used_gap);

				itemCount.Add (material);
				itemCount.Add (count);

				Debug.Log (material + " : " + count);
			}
			return itemCount;
		}
	}

	public class PlayerBag : ISerializationCallbackReceiver {
		[SerializeField]
		private int capacity_id;
		public int own_amount;

		[SerializeField]
		private List<OwnMaterial> own_material;
		[SerializeField]
		private List<OwnMaterial> own_inventory;

		public Dictionary<int, OwnMaterial> ownMaterial;
		public Dictionary<int, OwnMaterial> ownInventory;

		public int CapacityId {
			get {
				return capacity_id;
			}
			set {
				capacity_id = value;
			}
		}

		/// <summary>
		/// 0 when the capacity id has no table entry. GetBagCapacity then applies the current
		/// status effect and floors the result.
		/// </summary>
		public int GetBagCapacityWithoutEffect() {
			FileData.BagCapacityData capacityData = DataManager.Instance.GetCapacityData(capacity_id);
			if (capacityData == null) {
				return 0;
			} else {
				return capacityData.capacity;
			}
		}

		public int GetBagCapacity() {
			int capacity = GetBagCapacityWithoutEffect();
			return Mathf.FloorToInt(BuffManager.Instance.GetStatusEffect(0, 689550, DNetworkManager.Now).Calculate(capacity));
		}

		/// <summary>
		/// Can go negative when own_amount exceeds the buffed capacity, for example after a
		/// capacity buff ends.
		/// </summary>
		public int left_space {
			get {
				return GetBagCapacity() - own_amount;
			}
		}

		/// <summary>
		/// The same list-to-dictionary rebuild as the worker data, done for both the material and
		/// inventory lists and keyed by material_id; a repeated id overwrites the earlier entry.
		/// </summary>
		public void OnAfterDeserialize()
		{
			int size = own_material.Count;
			ownMaterial = new Dictionary<int, OwnMaterial>(size);
			for (int i = 0; i < size; i++)
			{
				ownMaterial[own_material[i].material_id] = own_material[i];
			}
			own_material = null;

			int size2 = own_inventory.Count;
			ownInventory = new Dictionary<int, OwnMaterial>(size2);
			for (int i = 0; i < size2; i++)
			{
				ownInventory[own_inventory[i].material_id] = own_inventory[i];
			}
			own_inventory = null;
		}

		public void OnBeforeSerialize()
		{
			own_material = new List<OwnMaterial>();
			int i = 0;
			if (ownMaterial != null)
			{
				foreach (KeyValuePair<int, OwnMaterial> entry in ownMaterial)
				{
					entry.Value.material_id = entry.Key;
					own_material.Add(entry.Value);
					i++;
				}
			}

			own_inventory = new List<OwnMaterial>();
			i = 0;
			if (ownInventory != null)
			{
				foreach (KeyValuePair<int, OwnMaterial> entry in ownInventory)
				{
					entry.Value.material_id = entry.Key;
					own_inventory.Add(entry.Value);
					i++;
				}
			}
		}
	}

	[Serializable]
	public class PlayerMarket : ISerializationCallbackReceiver {
		public int videoTimes;

		public List<MarketData> video;

		public int videoSoysauce;

		[SerializeField]
		private string videoUpdateDate;
		public DateTime VideoUpdateDate;

		public int refreshTimes;

		public List<MarketData> data;
		[SerializeField]
		private string updateDate;
		public DateTime UpdateDate;

		public int coinShopTimes;
		public int coinShopCostTimes;
		[SerializeField]
		private string coinShopUpdate;
		public DateTime CoinShopUpdate;

		public int socialCoinShopTimes;
		public int socialCoinShopCostTimes;
		[SerializeField]
		private string socialCoinShopUpdate;
		public DateTime SocialCoinShopUpdate;

		public int pieceShopRefreshTimes;
		public List<MarketData> pieceShop;
		[SerializeField]
		private string pieceShopUpdate;
		public DateTime PieceShopUpdate;

		[SerializeField]
		private int orderTimes;
		[SerializeField]
		private int orderLimit;
		[SerializeField]
		private int orderCost;
		[SerializeField]
		private int orderIncreaseCost;
		[SerializeField]
		private string orderUpdate;
		public DateTime OrderUpdate;

		/// <summary>
		/// Order counters hold for one order day. When OrderUpdate is not today by
		/// order_update_hour, the getters below report 0 uses and the configured limit and costs
		/// instead of the stored values.
		/// </summary>
		public bool IsOrderToday() {
			return DStore.Date.IsToday(OrderUpdate, (int)ConfigManager.GetData("order_update_hour"));
		}

		public int OrderTimes {
			get {
				return IsOrderToday() ? orderTimes : 0;
			}
		}

		public int OrderLimit {
			get {
				return IsOrderToday() ? orderLimit : ConfigManager.GetData("order_times").AsInt;
			}
		}

		public int OrderCost {
			get {
				return IsOrderToday() ? orderCost : ConfigManager.GetData("order_basic_cost").AsInt;
			}
		}

		public int OrderIncreaseCost {
			get {
				return IsOrderToday() ? orderIncreaseCost : ConfigManager.GetData("order_times_increase_basic_cost").AsInt;
			}
		}

		/// <summary>
		/// Buying is allowed while under GetShopMaxTimes, or when the last purchase was not today,
		/// because the stored counter then belongs to an earlier day. Other shop types return
		/// false.
		/// </summary>
		public bool CheckBuyShop(FileData.BuyShopFileData.ShopType type) {
			switch (type) {
				case FileData.BuyShopFileData.ShopType.COIN:
					return coinShopTimes < DataManager.Instance.GetShopMaxTimes (type)
					|| !DStore.Date.IsToday (CoinShopUpdate);
				case FileData.BuyShopFileData.ShopType.SOCIAL_COIN:
					return socialCoinShopTimes < DataManager.Instance.GetShopMaxTimes (type)
					|| !DStore.Date.IsToday (SocialCoinShopUpdate);
			}

			return false;
		}

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			VideoUpdateDate = string.IsNullOrEmpty(videoUpdateDate) ? DateTime.MinValue : DStore.Date.ParseDateTime(videoUpdateDate);
			UpdateDate = string.IsNullOrEmpty(updateDate) ? DateTime.MinValue : DStore.Date.ParseDateTime(updateDate);
			CoinShopUpdate = string.IsNullOrEmpty(coinShopUpdate) ? DateTime.MinValue : DStore.Date.ParseDateTime(coinShopUpdate);
			SocialCoinShopUpdate = string.IsNullOrEmpty(socialCoinShopUpdate) ? DateTime.MinValue : DStore.Date.ParseDateTime(socialCoinShopUpdate);
			PieceShopUpdate = string.IsNullOrEmpty(pieceShopUpdate) ? DateTime.MinValue : DStore.Date.ParseDateTime(pieceShopUpdate);
			OrderUpdate = string.IsNullOrEmpty(orderUpdate) ? DateTime.MinValue : DStore.Date.ParseDateTime(orderUpdate);
		}
	}

	[Serializable]
	public class PlayerPurchase : ISerializationCallbackReceiver {
		public List<PlayerDoubleData> soysauceDouble;

		[SerializeField]
		private string fbShopBuyDate;
		[NonSerialized]
		public DateTime FbShopBuyDate;

		public List<GiftBoxData> giftBox;

		/// <summary>
		/// Returns null when no purchase with that id is recorded.
		/// </summary>
		public GiftBoxData GetGiftBoxData(int purchaseId) {
			return this.giftBox.Find(d => d.purchase_id == purchaseId);
		}

		/// <summary>
		/// A limited box that cannot refresh is blocked once no purchases remain; otherwise only
		/// the weekday check applies.
		/// </summary>
		public bool CheckGiftBoxCanBuy(int purchaseId) {
			FileData.PurchaseGiftData data = DataManager.Instance.GetPurchaseGiftData(purchaseId);
			if (data.HasLimit () && !data.CanRefresh () && GetGiftBoxLeftTimes (purchaseId) <= 0) {
				return false;
			}
			return CheckGiftBoxInWeek (purchaseId);
		}

		/// <summary>
		/// Inclusive at both ends, checked against the server clock.
		/// </summary>
		public bool CheckStartAndEnd(int purchaseId) {
			FileData.PurchaseGiftData data = DataManager.Instance.GetPurchaseGiftData(purchaseId);
			return data.startDate <= DNetworkManager.Now && DNetworkManager.Now <= data.endDate;
		}

		/// <summary>
		/// Same as CheckGiftBoxCanBuy, except that a sold-out box stays visible until at least one
		/// day has passed since its purchase day; with no record the day difference is -1, so the
		/// box shows.
		/// </summary>
		public bool CheckGiftBoxDisplay(int purchaseId) {
			FileData.PurchaseGiftData data = DataManager.Instance.GetPurchaseGiftData(purchaseId);
			if (data.HasLimit () && !data.CanRefresh () && GetGiftBoxLeftTimes (purchaseId) <= 0 && GetGiftBoxBuyDayDiff(purchaseId) >= 1) {
				return false;
			}
			return CheckGiftBoxInWeek (purchaseId);
		}

		public bool CheckGiftBoxInWeek(int purchaseId) {
			FileData.PurchaseGiftData data = DataManager.Instance.GetPurchaseGiftData(purchaseId);

			// The weekday comes from the server time adjusted by the configured update hour.
			// DayOfWeek's Sunday value 0 is remapped to 7, so week uses 1 for Monday through 7 for
			// Sunday.
			DateTime nowBeforeDay = DStore.Date.BeforeDay (DNetworkManager.Now, (int)ConfigManager.GetData ("default_update_hour") - 8).AddHours (8);
			int nowWeek = (int)nowBeforeDay.DayOfWeek;
			if (nowWeek == 0) {
				nowWeek = 7;
			}
			return data.week.IndexOf (nowWeek) >= 0;
		}

		/// <summary>
		/// 0 when there is no record or the current day is past the end day; otherwise the day
		/// difference between them from DStore.Date.DateDiff.
		/// </summary>
		public int GetGiftBoxLeftDays(int purchaseId) {
			GameData.GiftBoxData data = GetGiftBoxData(purchaseId);
			if (data == null) {
				return 0;
			}
			DateTime endBeforeDay = DStore.Date.BeforeDay (data.EndDate, (int)ConfigManager.GetData ("default_update_hour") - 8);
			DateTime nowBeforeDay = DStore.Date.BeforeDay (DNetworkManager.Now, (int)ConfigManager.GetData ("default_update_hour") - 8);

			if (nowBeforeDay > endBeforeDay) {
				return 0;
			}
			int dayDiff = DStore.Date.DateDiff (endBeforeDay, nowBeforeDay, "days");
			Debug.Log ("EndDate : " + data.EndDate + " , endBeforeDay : " + endBeforeDay + " , nowBeforeDay : " + nowBeforeDay + " , dayDiff : " + dayDiff);
			return dayDiff;
		}

		/// <summary>
		/// Purchases count against the limit only while no refresh is due: a limit of 3 with 2
		/// bought gives 1, or 3 once CheckGiftBoxRefresh is true.
		/// </summary>
		public int GetGiftBoxLeftTimes(int purchaseId) {
			GameData.GiftBoxData data = GetGiftBoxData (purchaseId);
			FileData.PurchaseGiftData fileData = DataManager.Instance.GetPurchaseGiftData(purchaseId);

			return fileData.limit - ((data == null || CheckGiftBoxRefresh(purchaseId)) ? 0 : data.times);
		}

		/// <summary>
		/// True when there is no record. Otherwise true only when the box can refresh and at least
		/// refresh_num units of refresh_unit have passed since the purchase day.
		/// </summary>
		public bool CheckGiftBoxRefresh(int purchaseId) {
			GameData.GiftBoxData data = GetGiftBoxData (purchaseId);
			if (data == null) {
				return true;
			}

			FileData.PurchaseGiftData fileData = DataManager.Instance.GetPurchaseGiftData(purchaseId);
			DateTime dataBeforeDay = DStore.Date.BeforeDay (data.BuyDate, (int)ConfigManager.GetData ("default_update_hour") - 8);

			return fileData.CanRefresh() && !(DStore.Date.DateDiff(dataBeforeDay, fileData.refresh_unit) < fileData.refresh_num);
		}

		/// <summary>
		/// -1 without a record; otherwise the time since the purchase day in refresh_unit units.
		/// GetGiftBoxBuyDayDiff below returns the same measured in days.
		/// </summary>
		public int GetGiftBoxBuyDateDiff(int purchaseId) {
			GameData.GiftBoxData data = GetGiftBoxData (purchaseId);
			if (data == null) {
				return -1;
			}
			FileData.PurchaseGiftData fileData = DataManager.Instance.GetPurchaseGiftData(purchaseId);
			DateTime dataBeforeDay = DStore.Date.BeforeDay (data.BuyDate, (int)ConfigManager.GetData ("default_update_hour") - 8);
			return DStore.Date.DateDiff(dataBeforeDay, fileData.refresh_unit);
		}

		public int GetGiftBoxBuyDayDiff(int purchaseId) {
			GameData.GiftBoxData data = GetGiftBoxData (purchaseId);
			if (data == null) {
				return -1;
			}
			FileData.PurchaseGiftData fileData = DataManager.Instance.GetPurchaseGiftData(purchaseId);
			DateTime dataBeforeDay = DStore.Date.BeforeDay (data.BuyDate, (int)ConfigManager.GetData ("default_update_hour") - 8);
			return DStore.Date.DateDiff(dataBeforeDay, "days");
		}

		/// <summary>
		/// Returns the date of the next refresh, not a difference. That is the purchase day plus
		/// refresh_num months when refresh_unit is "months", and plus refresh_num days for any
		/// other unit. Without a record it returns DateTime.MinValue.
		/// </summary>
		public DateTime GetGiftBoxNextBuyDayDiff(int purchaseId) {
			GameData.GiftBoxData data = GetGiftBoxData (purchaseId);
			if (data == null) {
				return DateTime.MinValue;
			}
			FileData.PurchaseGiftData fileData = DataManager.Instance.GetPurchaseGiftData(purchaseId);
			DateTime dataBeforeDay = DStore.Date.BeforeDay (data.BuyDate, (int)ConfigManager.GetData ("default_update_hour") - 8);

			switch (fileData.refresh_unit) {
				case "months":
					return dataBeforeDay.AddMonths(fileData.refresh_num);
				default:
					return dataBeforeDay.AddDays(fileData.refresh_num);
			}
		}

		/// <summary>
		/// Copies every entry with a different purchase_id into a new list and appends the given
		/// one, so that id ends up with exactly one entry, placed last.
		/// </summary>
		public void UpdateGiftBox(GameData.GiftBoxData data) {
			giftBox = (from gift in giftBox
				where gift.purchase_id != data.purchase_id
				select gift).ToList();

			giftBox.Add (data);
		}

		public void OnBeforeSerialize() {
		}

		public void OnAfterDeserialize() {
			FbShopBuyDate = string.IsNullOrEmpty(fbShopBuyDate) ? DateTime.MinValue : DStore.Date.ParseDateTime(fbShopBuyDate);
		}
	}

	[Serializable]
	public class PlayerDoubleData {
		public int purchase_id;
		public int times;
	}

	[Serializable]
	public class GiftBoxData : ISerializationCallbackReceiver {
		public int purchase_id;
		public int times;

		[SerializeField]
		private string update;
		[NonSerialized]
		public DateTime Update;
		[SerializeField]
		private string buyDate;
		[NonSerialized]
		public DateTime BuyDate;
		[SerializeField]
		private string endDate;
		[NonSerialized]
		public DateTime EndDate;

		public void OnBeforeSerialize() {
		}

		public void OnAfterDeserialize() {
			Update = string.IsNullOrEmpty(update) ? DateTime.MinValue : DStore.Date.ParseDateTime(update);
			BuyDate = string.IsNullOrEmpty(buyDate) ? DateTime.MinValue : DStore.Date.ParseDateTime(buyDate);

			EndDate = string.IsNullOrEmpty(endDate) ? DateTime.MinValue : DStore.Date.ParseDateTime(endDate);
			Debug.Log ("endDate : " + endDate + " , parse : " + EndDate);
		}
	}

	[Serializable]
	public class OwnMaterial
	{
		public int material_id;
		public int quantity;

		public OwnMaterial(int _id, int _q)
		{
			material_id = _id;
			quantity = _q;
		}
	}

	public class PlayerGood : ISerializationCallbackReceiver
	{
		[SerializeField]
		private List<Good> material;
		public Dictionary<int, Good> goodDict;

		/// <summary>
		/// An entry whose price is 0 or below counts as not owned.
		/// </summary>
		public bool HasOwnGood(int material_id) {
			return goodDict.ContainsKey(material_id) && goodDict[material_id].price > 0;
		}

		/// <summary>
		/// The same list-to-dictionary rebuild, keyed by material_id, with the list released
		/// afterwards.
		/// </summary>
		public void OnAfterDeserialize()
		{
			int size = material.Count;
			goodDict = new Dictionary<int, Good>(size);
			for (int i = 0; i < size; i++)
			{
				goodDict[material[i].material_id] = material[i];
			}
			material = null;
		}

		public void OnBeforeSerialize()
		{
			material = new List<Good>();
			int i = 0;
			if (goodDict != null)
			{
				foreach (KeyValuePair<int, Good> entry in goodDict)
				{
					entry.Value.material_id = entry.Key;
					material.Add(entry.Value);
					i++;
				}
			}
		}
	}

	[Serializable]
	public class Good
	{
		public int material_id;
		public float price;
	}

	[Serializable]
	public class PlayerStatus
	{
		public int amount;
		public Dictionary<int, List<Buff>> status;
	}

	[Serializable]
	public class Buff : ISerializationCallbackReceiver
	{
		public int statusType;
		public int id;
		public int number;
		public float bonus = 1.0f;
		[NonSerialized]
		public DateTime getDate;
		[NonSerialized]
		public DateTime dueDate;
		[SerializeField]
		private string get_date;
		[SerializeField]
		private string due_date;

		/// <summary>
		/// This field and those below are not serialized.
		/// </summary>
		[NonSerialized]
		public FileData.BuffData		data;
		[NonSerialized]
		public bool						all;
		[NonSerialized]
		public List<int>				assign;
		[NonSerialized]
		public List<int>				target;
		[NonSerialized]
		public float					addition;

		public void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// An empty due date becomes DateTime.MaxValue, so dueDate lies after any real time.
		/// </summary>
		public void OnAfterDeserialize()
		{
			getDate = string.IsNullOrEmpty(get_date) ? DateTime.MinValue : DStore.Date.ParseDateTime(get_date);
			dueDate = string.IsNullOrEmpty(due_date) ? DateTime.MaxValue : DStore.Date.ParseDateTime(due_date);
		}
	}

	[Serializable]
	public class BuffTime
	{
		public int id;
		[SerializeField]
		private string date;
		public DateTime time;
		public bool bStart;

		/// <summary>
		/// Also keeps the string form in date, because Unity's serializer does not handle DateTime
		/// fields.
		/// </summary>
		public BuffTime(int _id, DateTime _time, bool _bStart)
		{
			id = _id;
			time = _time;
			date = DStore.Date.DateTimeToJsString(time);
			bStart = _bStart;
		}
	}

	[Serializable]
	public class LittleGame
	{
		public Roulette roulette;
		public Bingo bingo;
		public List<int> buffBox;
		public Memgame memgame;
		public List<int> material_box;
		public List<Opponent> opponents;
		public SlotData slot;
		public DramaStepData drama;
		public List<string> drama_book;
		public bool warWin;
	}

	[Serializable]
	public class Roulette : ISerializationCallbackReceiver
	{
		public int revenue_level;
		public int last_roulette;
		public int last_index;
		public int last_event;
		public int times;
		public int reward;

		[SerializeField]
		private string update;
		public DateTime Update;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			// An empty update string becomes DateTime.MaxValue here, not DateTime.MinValue.
			Update = string.IsNullOrEmpty(update) ? DateTime.MaxValue : DStore.Date.ParseDateTime(update);
		}

		/// <summary>
		/// Not a pure check: when Update is not today by the configured reset hour, it sets times
		/// and reward on this object to 0. reward indexes the configured tiers, and a tier's first
		/// number is the times needed. With tiers [[3, ...], [6, ...]], reward 1 and times 7, the
		/// result is true.
		/// </summary>
		public bool HasReward()
		{
			int update_hour = ConfigManager.GetData("roulette_daily_reward_update").AsInt;
			JSONArray rewardSetting = ConfigManager.GetData("roulette_daily_reward").AsArray;

			if (!DStore.Date.IsToday(Update, DNetworkManager.Now, update_hour))
			{
				times = 0;
				reward = 0;
			}

			return reward < rewardSetting.Count && rewardSetting[reward].Count > 0 && times >= rewardSetting[reward].AsArray[0].AsInt;
		}
	}

	[Serializable]
	public class DramaStepData {
		public int eventId;
		public int dramaId;
		public int chapter;
		public int talk_id;
		public List<int> nextTalk;
	}

	[Serializable]
	public class Memgame
	{
		public int times;
		public List<MemoryCardData> reward;
		public List<MemoryCardData> content;
	}

	[Serializable]
	public class Bingo
	{
		public List<BingoData> arrayData;
		public DateTime bingo_update;
		public List<Item> bingo_reward;
		public List<Item> bingo_collect_reward;

		/// <summary>
		/// Returns the first bingo cell whose index string matches, or null.
		/// </summary>
		public BingoData GetDataByIndex(string str)
		{
			foreach (BingoData data in arrayData)
			{
				if (data.index == str)
				{
					return data;
				}
			}
			return null;
		}
	}

	[Serializable]
	public class BingoData
	{
		public string index;
		public int num;
		public bool get;
	}

	[Serializable]
	public class MemoryCardData {
		public int id;
		public int num;
		public int pos;
		public bool open;

		public MemoryCardData(int _id, int _num, int _pos, bool _open) {
			id = _id;
			num = _num;
			pos = _pos;
			open = _open;
		}
	}

	[Serializable]
	public class Opponent
	{
		public string _id;
		public string name;
		public int bet;
		public float winRate;
		public List<int> score;
		public List<int> punishment;
		public bool bWin;
		public bool bLose;
	}

	[Serializable]
	public class SlotData
	{
		public int reward;
		public int number1;
		public string operation;
		public int number2;
	}

	[Serializable]
	public class PlayerAppearanceData : ISerializationCallbackReceiver
	{
		public string _id;
		public int visits;
		public int thumbs_up;
		public int follow;
		public int background;
		public int last_number;
		public List<ArrangeSave> arrange_save;

		[SerializeField]
		private List<OwnAppearance> own_appearance;
		public Dictionary<int, OwnAppearance> ownAppearance;
		public Dictionary<int, int> ownAppearanceId;

		/// <summary>
		/// ownAppearance is keyed by arrangement_id, while ownAppearanceId counts entries per
		/// appearance_id, so three arrangements of one appearance give a count of 3. Only
		/// ownAppearance is written back in OnBeforeSerialize; the counts are derived here.
		/// </summary>
		public void OnAfterDeserialize()
		{
			int size = own_appearance.Count;
			ownAppearance = new Dictionary<int, OwnAppearance>(size);
			ownAppearanceId = new Dictionary<int, int>();
			for (int i = 0; i < size; i++)
			{
				ownAppearance[own_appearance[i].arrangement_id] = own_appearance[i];
				if (ownAppearanceId.ContainsKey(own_appearance[i].appearance_id))
				{
					ownAppearanceId[own_appearance[i].appearance_id]++;
				}
				else
				{
					ownAppearanceId.Add(own_appearance[i].appearance_id, 1);
				}
			}
			own_appearance = null;
		}

		public void OnBeforeSerialize()
		{
			own_appearance = new List<OwnAppearance>();
			int i = 0;
			if (ownAppearance != null)
			{
				foreach (KeyValuePair<int, OwnAppearance> entry in ownAppearance)
				{
					entry.Value.arrangement_id = entry.Key;
					own_appearance.Add(entry.Value);
					i++;
				}
			}
		}
	}

	[Serializable]
	public class ArrangeSave
	{
		public int scale;
		public List<Arrangement> arrangements;
	}

	[Serializable]
	public class Arrangement
	{
		public int arrangement_id;
		public int appearance_id;
		public float position_x;
		public float position_y;
		public bool bFlip;
		public int scale;
		public int prior;

		public Arrangement Clone()
		{
			return new Arrangement() { arrangement_id = arrangement_id, appearance_id = appearance_id, position_x = position_x, position_y = position_y, bFlip = bFlip, scale = scale, prior = prior };
		}
	}

	[Serializable]
	public class OwnAppearance
	{
		public int arrangement_id;
		public int appearance_id;
		public int appearance_type;
		public int layer_order;
		public int zOrder;
		public string picture;
		public bool bFlip;
		public int scale;
		public int prior;

		public OwnAppearance() { }

		/// <summary>
		/// Copies type, layer order and picture from the appearance table. This form sets scale to
		/// 0 and takes the given zOrder; the two-argument form sets scale to 1 and leaves zOrder at
		/// 0.
		/// </summary>
		public OwnAppearance(int _arrangement_id, int _appearance_id, int _zOrder)
		{
			arrangement_id = _arrangement_id;
			appearance_id = _appearance_id;
			FileData.AppearanceData data = DataManager.Instance.GetAppearanceDataById(appearance_id);
			appearance_type = data.appearance_type;
			layer_order = data.layer_order;
			picture = data.picture;
			bFlip = false;
			scale = 0;
			prior = 0;
			zOrder = _zOrder;
		}

		public OwnAppearance(int _arrangement_id, int _appearance_id)
		{
			arrangement_id = _arrangement_id;
			appearance_id = _appearance_id;
			FileData.AppearanceData data = DataManager.Instance.GetAppearanceDataById(appearance_id);
			appearance_type = data.appearance_type;
			layer_order = data.layer_order;
			picture = data.picture;
			bFlip = false;
			scale = 1;
			prior = 0;
		}

		/// <summary>
		/// Copies every display field from _d under the new arrangement id.
		/// </summary>
		public OwnAppearance(int _arrangement_id, OwnAppearance _d)
		{
			arrangement_id = _arrangement_id;
			appearance_id = _d.appearance_id;
			appearance_type = _d.appearance_type;
			layer_order = _d.layer_order;
			picture = _d.picture;
			bFlip = _d.bFlip;
			scale = _d.scale;
			prior = _d.prior;
			zOrder = _d.zOrder;
		}
	}

	[Serializable]
	public class PlayerWarRankData {
		public int rank = 0;
		public string season;
		public int section = 0;
		public int stage = 0;
		public WarRankSettleData daily;
		public WarRankSettleData week;
	}

	[Serializable]
	public class WarRankSettleData {
		public string match_key;
		public string now;
		public int rank;
		public bool get = false;
	}

	[Serializable]
	public class WarRankListData {
		public string _id;
		public int rank;
		public int score;
		public string name;
	}

	[Serializable]
	public class WarRankKeyData {
		public string season;
		public int section;
		public int stage;
	}

	/// <summary>
	/// TEXT is another name for CHAT and shares its value, 0.
	/// </summary>
	public enum ChatType {
		CHAT = 0,
		TEXT = CHAT,
		VOICE = 1,
		STICKER = 2,
	}
}
