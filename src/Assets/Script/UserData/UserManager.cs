/*
 * Keeps one persistent instance that holds the player's state and answers game queries over it:
 * owned workers and parties, buffed stat totals, bag quantities, shelf placements, customers,
 * appearances, discounts and whether costs can be paid. Awake runs Init on the first instance to
 * allocate the collections, and InitData later empties those same collections for reuse, so Init
 * must come first. The stat totals group workers by zodiac and zodiac type and add BuffManager
 * effects to each group. The resource checks classify each cost and then open a UI box, raise an
 * error code, or push a revenue-settle request before reporting success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DStore;
using static GameData;
using System.Linq;

public class UserManager : UserDataManager {
    /// <summary>
    /// Result of CheckResourceEnoughWithState. SETTLE means coin is covered only when unsettled
    /// earnings are counted. BUY_COIN and BUY_SOYSAUCE mark a shortage of those two currencies, and
    /// NOT_ENOUGH marks a shortage of anything else.
    /// </summary>
    public enum ResourceEnoughState {
        ENOUGH = 1,
        BUY_COIN = 2,
        BUY_SOYSAUCE = 3,
        NOT_ENOUGH = 4,
		SETTLE = 5
    }

	public List<string> PlayerList;

	#region Instance
	/// <summary>
	/// Set by the first Awake and returned by Instance; it stays null until that Awake has run.
	/// </summary>
	static UserManager instance = null;
	public static UserManager Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// The first instance claims the singleton and allocates its collections. Any later instance
	/// destroys its own GameObject, so only one manager's data exists, and it survives scene loads.
	/// </summary>
	private void Awake()
	{
		if (instance == null) {
			instance = this;
			Init();
		}else if (instance != this) {
			Destroy(gameObject);
		}
		DontDestroyOnLoad(gameObject);
	}
	#endregion


	/// <summary>
	/// Only clears the collections created by Init, so it throws if Init never ran. Record lists
	/// are emptied but keep one key per RecordType. Customer needs are then reloaded from the save.
	/// </summary>
	public void InitData(){
		_chatInfo.Clear();
		_playerMails.Clear();
		_announces.Clear();
		_playerInvites.Clear();

		foreach(KeyValuePair<RecordData.RecordType, List<RecordData>> pair in _playerRecord) {
			pair.Value.Clear();
		}

		_playerBuyGiftData.Clear();
		_unlocks.Clear();
		_playerFansbook.Clear();

		_blockDict.Clear();

		_stateDict.Clear();

        InitCustomerData();

	}
	/// <summary>
	/// Adds one empty list for every RecordType value, so later lookups by any enum value find a
	/// list instead of a missing key.
	/// </summary>
	public void Init(){
		_chatInfo = new Dictionary<string, ChatInfoData>();
		_playerMails = new List<Mail>();
		_announces = new List<AnnounceData>();
		_playerInvites = new Dictionary<string, InviteData>();

		// Init record
		_playerRecord = new Dictionary<RecordData.RecordType, List<RecordData>>();
		Array types = Enum.GetValues(typeof(RecordData.RecordType));
		foreach(RecordData.RecordType type in types) {
			_playerRecord.Add(type, new List<RecordData>());
		}

		_playerBuyGiftData = new Dictionary<string, BuyGiftData>();
		_unlocks = new List<int>();

		_playerFansbook = new List<FansbookData>();

		_blockDict = new Dictionary<string, bool>();
		_stateDict = new Dictionary<int, int>();

        InitCustomerData();
	}




    // Revenue
    public void SetRevenue(int revenue) {
        // The level comes from the revenue table; a looked-up level below 1 (for example 0) is
        // stored as 1, so revenue_level is at least 1 after this call.
        FileData.RevenueLevelData revenueData = DataManager.Instance.GetRevenueLevelDataByRevenue(revenue);

        _playerBasicData.revenue_per_hour = revenue;
        _playerBasicData.revenue_level = revenueData.level;

        if(_playerBasicData.revenue_level < 1) {
            _playerBasicData.revenue_level = 1;
        }
    }


    // Basic
    public long GetPlayerCoin() {
        // Returns only coin, without revenue_coin, unlike GetOwnResourceByType, which adds the two
        // together.
        return _playerBasicData.coin;
    }


    // Worker
    public void PlayerWorkerUpdate(int workerId, OwnWorkerData data){
		// Adds the worker if its id is new, or replaces the stored data if it exists.
		_playerWorkerData.ownWorker[workerId] = data ;
	}

	public bool HasWorker(int id) {
		return _playerWorkerData.ownWorker.ContainsKey(id);
	}

	/// <summary>
	/// Logs an error and returns null when the id is not owned, so callers must check for null.
	/// </summary>
	public OwnWorkerData GetPlayerWorkerDataById(int id){
		if(_playerWorkerData.ownWorker.ContainsKey(id))
			return _playerWorkerData.ownWorker[id];
		else{
			Debug.LogError("worker id not exist");
			return null;
		}
	}

	/// <summary>
	/// Worker ids are taken from the values in dictionary enumeration order; an empty dictionary
	/// gives an empty list.
	/// </summary>
	public List<int> GetOwnWorkerList(){
		List<int> workers = new List<int>();
		workers.Clear();

		foreach(OwnWorkerData data in _playerWorkerData.ownWorker.Values){
			workers.Add(data.worker_id);
		}
		return workers;
	}

    /// <summary>
    /// For every owned worker that has dramas, walks each related drama's chapters and counts those
    /// whose chapter number, as a string, is found in LittleGameData.drama_book. One chapter found
    /// in two related dramas is counted twice.
    /// </summary>
    public int NeedHandleEventCount() {
        int count = 0;

        List<int> workers = GetOwnWorkerList();
        for (int i = 0; i < workers.Count; i++) {
            if (DataManager.Instance.CheckWorkerHasDrama(workers[i])) {
                int workerid = workers[i];
                List<int> dramalist = DataManager.Instance.GetWorkerRelateDramaId(workerid);
                for (int j = 0; j < dramalist.Count; j++) {
                    FileData.DramaData dramaData = DataManager.Instance.GetDramaDataById(dramalist[j]);
                    foreach (FileData.ChapterData data in dramaData.arrayData) {
                        if (LittleGameData.drama_book.IndexOf(data.chapter.ToString()) >= 0) {
                            count++;
                        }
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// A target equal to the configured quest_target_all id matches every worker; any other target
    /// can match at most one key. For example, with workers at levels 3, 5 and 7, target all and
    /// level 5, the result is 2.
    /// </summary>
    public int GetWorkerCount(int target, int level) {
        Debug.Log("GetWorkerCount : " + target + " , level : " + level);
        int count = 0;
        int allid = (int)ConfigManager.GetData("quest_target_all");
        foreach (KeyValuePair<int, OwnWorkerData> pair in _playerWorkerData.ownWorker) {
            if(target == allid || pair.Key == target) {
                if (pair.Value.worker_level >= level) {
                    count += 1;
                }
            }
        }
        return count;
    }

	/// <summary>
	/// sale_lv and sale are read as parallel lists up to the shorter length. Each entry whose
	/// unlock level the worker has reached adds the worker's flat bonus to that category. For
	/// example, with bonus 0.1, sale_lv [1,5], sale [10,20] and worker level 3, the result is {10:
	/// 0.1}.
	/// </summary>
	public Dictionary<int, float> GetWorkerSales() {
		Dictionary<int, float> sales = new Dictionary<int, float>();

		foreach(KeyValuePair<int, OwnWorkerData> pair in _playerWorkerData.ownWorker) {
			FileData.WorkerData data = DataManager.Instance.GetWorkerDataById(pair.Key);

			int level = pair.Value.worker_level;

			for(int i = 0; i < data.sale_lv.Count && i < data.sale.Count; i += 1) {
				int sale_level = data.sale_lv[i];
				int category = data.sale[i];	// sale category id

				if(level >= sale_level) {		// if worker's level meets the sale skill level limitation

					if(!sales.ContainsKey(category)) {
						sales.Add(category, 0);
					}

					sales[category] += data.bonus;		// add the bonus

				}
			}
		}

		return sales;
	}


	public bool CheckWorkerPromotion(int workerId){
		Debug.Log("Check Promotion : " + workerId);

		if (!_playerWorkerData.ownWorker.ContainsKey (workerId))
			return false;

		OwnWorkerData data = _playerWorkerData.ownWorker[workerId];

        FileData.WorkerData workerData = DataManager.Instance.GetWorkerDataById(workerId);

        // Looks up the requirements for the next promotion rank. A null list means there is no
        // further rank, so promotion is refused.
        List<FileData.PromotionNeedData> promotionList = workerData.GetPromotionDataByPromotion(data.promotion + 1);

        if (promotionList == null)
            return false;

        foreach (FileData.PromotionNeedData pp in promotionList) {
            Debug.Log("\t|_ : " + pp.promotion_item + " : " + pp.promotion_item_count + "/" + GetOwnQuantity(pp.promotion_item));
            // GetOwnQuantity checks materials first and then inventory. Every listed item must be
            // held in its full count, or the check fails on the first shortfall.
            if (GetOwnQuantity (pp.promotion_item) < pp.promotion_item_count) {
				return false;
			}
		}

		Debug.Log("\t|_ true ");
		return true;
	}

	public bool CheckWorkerCanLevelUp(int workerId){
		if (!_playerWorkerData.ownWorker.ContainsKey (workerId))
			return false;

		OwnWorkerData data = _playerWorkerData.ownWorker[workerId];
        FileData.WorkerData workerData = DataManager.Instance.GetWorkerDataById(workerId);

        // A worker may level up only while its level is below the player's revenue_level. A worker
        // that is not owned is rejected earlier.
        if (data.worker_level >= PlayerBasicData.revenue_level)
            return false;
		
		return true;
	}

	public bool CheckAllWorkerPromotionAndLevelUp(){
		foreach(OwnWorkerData ownWorkerData in PlayerWorkerData.ownWorker.Values){
			// Uses the same level rule as CheckWorkerCanLevelUp inline and returns on the first
			// worker that can either level up or promote; with no workers it returns false.
			if(ownWorkerData.worker_level < PlayerBasicData.revenue_level || CheckWorkerPromotion(ownWorkerData.worker_id))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Sums the chapter index of each drama entry's current chapter. Indexing ownWorker directly
	/// throws KeyNotFoundException when the worker is not owned.
	/// </summary>
	public int GetWorkerEventProgress(int workerId) {
		int progress = 0;

        Debug.Log("workerId: " + workerId);

        foreach (KeyValuePair<int, OwnWorkerData> pair in _playerWorkerData.ownWorker) {
            Debug.Log("v.key: " + pair.Key);
        }


        Debug.Log("_playerWorkerData.ownWorker[workerId].drama.Count: " + _playerWorkerData.ownWorker[workerId].drama.Count);

        if (_playerWorkerData.ownWorker[workerId].drama.Count > 0) {
            foreach (WorkerDramaData data in _playerWorkerData.ownWorker[workerId].drama) {
                progress += DataManager.Instance.GetDramaDataById(data.drama_id).GetChapterIndex(data.chapter) + (data.bNext ? 0 : 0);
            }
        }

		return progress;
	}

	public int GetLeaderIdByNumber(int number) {
		// Out-of-range numbers give -1. A party whose first slot is empty also gives -1, since
		// empty slots hold -1.
		if (number >= 0 && number < _playerPartyData.parties.Count) {

			return (_playerPartyData.parties[number].party_members[0]);
		}

		return -1;
	}

	public void AddWorkerToParty(int partyNumber, int workerId) {
		// Puts the worker into the first empty (-1) slot within party_member_limit. When the party
		// is full, nothing changes and nothing is reported.
		for (int i = 0; i < ConfigManager.GetData("party_member_limit").AsInt; i++) {
			if (_playerPartyData.parties [partyNumber].party_members [i] == -1) {
				_playerPartyData.parties [partyNumber].party_members [i] = workerId;
				return;
			}
		}
	}

	/// <summary>
	/// Empties only the first slot holding the worker and logs when the worker is not in the party.
	/// </summary>
	public void RemoveWorkerFromParty(int partyNumber, int workerId) {
		for (int i = 0; i < ConfigManager.GetData("party_member_limit").AsInt; i++) {
			if (_playerPartyData.parties [partyNumber].party_members [i] == workerId) {
				_playerPartyData.parties [partyNumber].party_members [i] = -1;
				return;
			}
		}
		Debug.Log ("worker does not in this party");
	}

	public void ClearParty(int partyNumber) {
		// The bound is party_numbers rather than parties.Count, so the two must agree; a negative
		// number passes this test.
		if (partyNumber < _playerPartyData.party_numbers) {
			for (int i = 0; i < ConfigManager.GetData("party_member_limit").AsInt; i++) {
				_playerPartyData.parties [partyNumber].party_members [i] = -1;
			}
		}
		else {
			Debug.Log ("partyNumber out of range");
		}
	}

	public void ReplaceParty(int partyNumber, List<int> party) {
		if (partyNumber < _playerPartyData.party_numbers) {
			// Stores the caller's list object itself, so later changes the caller makes to that
			// list also change the party.
			_playerPartyData.parties [partyNumber].party_members = party;
		}
		else {
			Debug.Log ("partyNumber out of range");
		}
	}

	/// <summary>
	/// Scans the first party_numbers parties and returns the index of the first one containing the
	/// id, or -1.
	/// </summary>
	public int WorkAtWhatParty(int id) {
		for (int i = 0; i < _playerPartyData.party_numbers; ++i) {
			if (_playerPartyData.parties [i].party_members.Contains (id)) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Full means none of the first party_member_limit slots holds -1.
	/// </summary>
	public bool IsPartyFull(int partyNumber) {
		for (int i = 0; i < ConfigManager.GetData("party_member_limit").AsInt; i++) {
			if (_playerPartyData.parties [partyNumber].party_members [i] == -1) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Zodiac ids and zodiac type ids are counted in the same dictionary, so the two id ranges must
	/// not overlap. For example, two party workers with zodiac 5 and type 100 give {5: 2, 100: 2}.
	/// Missing party data gives an empty dictionary.
	/// </summary>
	public Dictionary<int, int> GetZodiacDict() {
		Dictionary<int, int> zodiac = new Dictionary<int, int>();

		if (_playerPartyData != null) {

			// Loop all parties
			foreach (PartyData party in _playerPartyData.parties) {

				// Loop all workers in party
				foreach (int id in party.party_members) {
					// if this worker is in the party
					if (id != -1) {
						// Get WorkerData from File Data
						FileData.WorkerData workerData = DataManager.Instance.GetWorkerDataById (id);

						// Zodiac
						if (!zodiac.ContainsKey (workerData.zodiac))
							zodiac.Add (workerData.zodiac, 0);
						zodiac [workerData.zodiac]++;

						// Zodiac Type
						if (!zodiac.ContainsKey (workerData.zodiac_type))
							zodiac.Add (workerData.zodiac_type, 0);
						zodiac [workerData.zodiac_type]++;
					}
				}
			}

		}

		return zodiac;
	}

	public bool CheckActiveSkill(FileData.WorkerSkillData skill_data, DateTime now_date) {
		// Get Sky Activities
		Dictionary<int, int> zodiac = GetZodiacDict();
		int buff_amount = BuffManager.Instance.GetCurrentBuff(now_date).list.Count;

		// Sky Buff
		if (skill_data.type == 940000 && skill_data.skillParaArray.Count == 5) {
			if (skill_data.skillParaArray [1] == 0) {
				// Any Zodiac is acceptable
				return buff_amount >= skill_data.skillParaArray [0];
			} else {
				// Only specific Zodiac accepted
				int test_zodiac = skill_data.skillParaArray [1];
				return (zodiac.ContainsKey (test_zodiac)
						&& zodiac [test_zodiac] >= skill_data.skillParaArray [0]);
			}
		}

		return false;
	}

	/// <summary>
	/// Base total is the sum of worker_sp. Each group (every zodiac, every zodiac type, and key 0
	/// for all workers) then adds only its bonus: group sum × ((100 + addition) / 100 × multiple −
	/// 1), using effects from both dictionaries. For example, a group sum of 200 with addition 10
	/// and multiple 1 adds 20. Passing bStatus false sends 0 as the first effect id.
	/// </summary>
	public int GetTotalSpeed(DateTime now_date, bool bStatus = true) {
		Dictionary<string, StatusEffect> zodiac = BuffManager.Instance.GetStatusEffect(bStatus?811000:0, 681000, now_date);
		Dictionary<string, StatusEffect> residence = BuffManager.Instance.GetStatusEffect(bStatus?812500:0, 681300, now_date);
		float total = 0;

		int workerTotal = 0;
		Dictionary<int, int> typeSpeeds = new Dictionary<int, int>();
		foreach(KeyValuePair<int, OwnWorkerData> pair in _playerWorkerData.ownWorker) {
			workerTotal += pair.Value.worker_sp;
			if(!typeSpeeds.ContainsKey(pair.Value.zodiac)) {
				typeSpeeds.Add(pair.Value.zodiac, 0);
			}

			typeSpeeds[pair.Value.zodiac] += pair.Value.worker_sp;

			if(!typeSpeeds.ContainsKey(pair.Value.zodiac_type)) {
				typeSpeeds.Add(pair.Value.zodiac_type, 0);
			}

			typeSpeeds[pair.Value.zodiac_type] += pair.Value.worker_sp;
		}
		// Key 0 holds the overall total, so no worker's zodiac or zodiac_type may be 0:
		// Dictionary.Add throws on a key that already exists.
		typeSpeeds.Add(0, workerTotal);

		total += workerTotal;

		foreach(KeyValuePair<int, int> pair in typeSpeeds) {
			// Effects are keyed by BuffManager.GetID of the group id, so a group with no matching
			// effect contributes nothing.
			string key = BuffManager.GetID(pair.Key, 0);

			StatusEffect statusEffect = new StatusEffect();

			if(zodiac.ContainsKey(key)) {
				StatusEffect tempStatus = zodiac[key];
				statusEffect.addition += tempStatus.addition;
				statusEffect.multiple *= tempStatus.multiple;
			}

			if (residence.ContainsKey (key)) {
				StatusEffect tempStatus = residence [key];
				statusEffect.addition += tempStatus.addition;
				statusEffect.multiple *= tempStatus.multiple;
			}
			total += typeSpeeds[pair.Key] * (((100.0f + statusEffect.addition) / 100.0f) * statusEffect.multiple - 1);
		}

		// The sum of fractional bonuses is floored only once, at the end.
		return Mathf.FloorToInt(total);
	}

	/// <summary>
	/// Same grouping and bonus formula as GetTotalSpeed, using worker_int and the intelligence
	/// effect ids; the residence effects are shared by all three totals.
	/// </summary>
	public int GetTotalIntelligence(DateTime now_date, bool bStatus = true) {
		Dictionary<string, StatusEffect> zodiac = BuffManager.Instance.GetStatusEffect(bStatus ? 811500 : 0, 681100, now_date);
		Dictionary<string, StatusEffect> residence = BuffManager.Instance.GetStatusEffect(bStatus ? 812500 : 0, 681300, now_date);
		float total = 0;

		int workerTotal = 0;
		Dictionary<int, int> typeIntelligences = new Dictionary<int, int>();
		foreach(KeyValuePair<int, OwnWorkerData> pair in _playerWorkerData.ownWorker) {
			workerTotal += pair.Value.worker_int;
			if(!typeIntelligences.ContainsKey(pair.Value.zodiac)) {
				typeIntelligences.Add(pair.Value.zodiac, 0);
			}

			typeIntelligences[pair.Value.zodiac] += pair.Value.worker_int;

			if(!typeIntelligences.ContainsKey(pair.Value.zodiac_type)) {
				typeIntelligences.Add(pair.Value.zodiac_type, 0);
			}

			typeIntelligences[pair.Value.zodiac_type] += pair.Value.worker_int;
		}
		typeIntelligences.Add(0, workerTotal);

		total += workerTotal;

		foreach(KeyValuePair<int, int> pair in typeIntelligences) {
			string key = BuffManager.GetID(pair.Key, 0);

			StatusEffect statusEffect = new StatusEffect();

			if(zodiac.ContainsKey(key)) {
				StatusEffect tempStatus = zodiac[key];
				statusEffect.addition += tempStatus.addition;
				statusEffect.multiple *= tempStatus.multiple;
			}

			if (residence.ContainsKey (key)) {
				StatusEffect tempStatus = residence [key];
				statusEffect.addition += tempStatus.addition;
				statusEffect.multiple *= tempStatus.multiple;
			}

			total += typeIntelligences[pair.Key] * (((100.0f + statusEffect.addition) / 100.0f) * statusEffect.multiple - 1);
		}

		return Mathf.FloorToInt(total);
	}

	/// <summary>
	/// Same grouping and bonus formula as GetTotalSpeed, using worker_fri and the friendliness
	/// effect ids.
	/// </summary>
	public int GetTotalFriendly(DateTime now_date, bool bStatus = true) {
		Dictionary<string, StatusEffect> zodiac = BuffManager.Instance.GetStatusEffect(bStatus ? 812000 : 0, 681200, now_date);
		Dictionary<string, StatusEffect> residence = BuffManager.Instance.GetStatusEffect(bStatus ? 812500 : 0, 681300, now_date);
		float total = 0;

		int workerTotal = 0;
		Dictionary<int, int> typeFriendlinesss = new Dictionary<int, int>();
		foreach(KeyValuePair<int, OwnWorkerData> pair in _playerWorkerData.ownWorker) {
			workerTotal += pair.Value.worker_fri;
			if(!typeFriendlinesss.ContainsKey(pair.Value.zodiac)) {
				typeFriendlinesss.Add(pair.Value.zodiac, 0);
			}

			typeFriendlinesss[pair.Value.zodiac] += pair.Value.worker_fri;

			if(!typeFriendlinesss.ContainsKey(pair.Value.zodiac_type)) {
				typeFriendlinesss.Add(pair.Value.zodiac_type, 0);
			}

			typeFriendlinesss[pair.Value.zodiac_type] += pair.Value.worker_fri;
		}
		typeFriendlinesss.Add(0, workerTotal);

		total += workerTotal;

		foreach(KeyValuePair<int, int> pair in typeFriendlinesss) {
			string key = BuffManager.GetID(pair.Key, 0);

			StatusEffect statusEffect = new StatusEffect();

			if(zodiac.ContainsKey(key)) {
				StatusEffect tempStatus = zodiac[key];
				statusEffect.addition += tempStatus.addition;
				statusEffect.multiple *= tempStatus.multiple;
			}

			if (residence.ContainsKey (key)) {
				StatusEffect tempStatus = residence [key];
				statusEffect.addition += tempStatus.addition;
				statusEffect.multiple *= tempStatus.multiple;
			}

			total += typeFriendlinesss[pair.Key] * (((100.0f + statusEffect.addition) / 100.0f) * statusEffect.multiple - 1);
		}

		return Mathf.FloorToInt(total);
	}

	/// <summary>
	/// Materials are checked before inventory, so an id present in both reports the material count;
	/// an id in neither reports 0.
	/// </summary>
	public int GetOwnQuantity(int id) {
		if (_playerBag.ownMaterial.ContainsKey (id))
			return _playerBag.ownMaterial [id].quantity;
		else if (_playerBag.ownInventory.ContainsKey (id))
			return _playerBag.ownInventory [id].quantity;
		else
			return 0;
	}

	/// <summary>
	/// Keeps only entries that Check.IsMaterial accepts and that have a positive quantity.
	/// </summary>
	public List<OwnMaterial> GetOwnMaterial(){
		List<OwnMaterial> ownMaterial = new List<OwnMaterial>();

		Dictionary<int, OwnMaterial> source = PlayerBag.ownMaterial;
		foreach (OwnMaterial om in source.Values) {
            if (Check.IsMaterial(om.material_id) && om.quantity > 0)
                ownMaterial.Add(om);
        }

		return ownMaterial;
	}

	/// <summary>
	/// GetOwnPiece and GetOwnItem split the positive-quantity inventory by whether the material's
	/// feature is "piece".
	/// </summary>
	public List<OwnMaterial> GetOwnPiece(){
		List<OwnMaterial> ownPiece = new List<OwnMaterial>();

		Dictionary<int, OwnMaterial> source = PlayerBag.ownInventory;
        foreach (OwnMaterial om in source.Values) {
            if (Check.IsInventory(om.material_id) && om.quantity > 0 && DataManager.Instance.GetMaterialData(om.material_id).feature == "piece"){
                ownPiece.Add(om);
            }
        }

		return ownPiece;
	}
    public List<OwnMaterial> GetOwnItem() {
        List<OwnMaterial> ownPiece = new List<OwnMaterial>();

        Dictionary<int, OwnMaterial> source = PlayerBag.ownInventory;
        foreach (OwnMaterial om in source.Values) {
            if (Check.IsInventory(om.material_id) && om.quantity > 0 && DataManager.Instance.GetMaterialData(om.material_id).feature != "piece") {
                ownPiece.Add(om);
            }
        }

        return ownPiece;
    }

    // Placement
    public void RemovePlacement(int floor, int placement_id) {
        FloorData floorData = _playerPlacementData.GetPlacementByFloor(floor);
        Placement placement = floorData.GetPlacementById(placement_id);
        floorData.placement.Remove(placement);
    }

    public void RemovePlacementFromStockpile(int placement_id) {
        Placement placement = _playerPlacementData.GetStockpilePlacementByPlacementId(placement_id);
        _playerPlacementData.stockpile.Remove(placement);
    }

    /// <summary>
    /// When no placement with this id exists on the floor, one is created with the id and shelf
    /// from data. Then the position, level and rotation are copied onto the stored object, and that
    /// object is passed to PlacementInit.
    /// </summary>
    public void UpdatePlacement(int floor, int placement_id, Placement data) {
        FloorData floorData = _playerPlacementData.GetPlacementByFloor(floor);
        Placement placement = floorData.GetPlacementById(placement_id);
        if (placement == null) {
            placement = new Placement();
            placement.placement_id = data.placement_id;
            placement.shelf_id = data.shelf_id;
            floorData.placement.Add(placement);
        }

        placement.shelf_level = data.shelf_level;
        placement.place = data.place;
        placement.position_x = data.position_x;
        placement.position_y = data.position_y;
        placement.rotation = data.rotation;

        InitialManger.Instance.PlacementInit(placement);
    }
	// Placement End


	#region Customers
	public List<int> GetCustomerlockButReachLv() {
		List<int> locks = new List<int> ();
		Dictionary<int, FileData.CustomerData> customers = DataManager.Instance.GetCustomerData ();

		foreach (KeyValuePair<int, FileData.CustomerData> pair in customers) {
			if (!PlayerCustomerData.ContainsKey (pair.Value.id)
				&& PlayerBasicData.revenue_level >= pair.Value.GetLevelDataByLv (1).revenue_level) {
				locks.Add(pair.Value.id);
			}
		}

		return locks;
	}

	/// <summary>
	/// Checks only the level requirement; customers the player already has are included when under
	/// the level.
	/// </summary>
	public List<int> GetCustomerlockAndNotReachLv() {
		List<int> locks = new List<int> ();
		Dictionary<int, FileData.CustomerData> customers = DataManager.Instance.GetCustomerData ();

		foreach (KeyValuePair<int, FileData.CustomerData> pair in customers) {
			if (PlayerBasicData.revenue_level < pair.Value.GetLevelDataByLv (1).revenue_level) {
				locks.Add(pair.Value.id);
			}
		}

		return locks;
	}

	public List<int> GetCustomerReachLv() {
		List<int> locks = new List<int> ();
		Dictionary<int, FileData.CustomerData> customers = DataManager.Instance.GetCustomerData ();

		foreach (KeyValuePair<int, FileData.CustomerData> pair in customers) {
			if (PlayerBasicData.revenue_level >= pair.Value.GetLevelDataByLv (1).revenue_level) {
				locks.Add(pair.Value.id);
			}
		}

		return locks;
	}
	#endregion

    /// <summary>
    /// Only floor placements are searched; stockpiled shelves do not count.
    /// </summary>
    public bool CheckShelfOnPlacement(int shelf_id) {
            foreach (FloorData floor in _playerPlacementData.floor) {
                foreach (Placement placement in floor.placement) {
                    if (placement.shelf_id == shelf_id) {
                        return true;
                    }
                }
            }

        return false;
    }

    public bool CheckShelfOnPlacement(int shelf_id, int shelf_level) {
            foreach (FloorData floor in _playerPlacementData.floor) {
                foreach (Placement placement in floor.placement) {
                    if (placement.shelf_id == shelf_id && placement.shelf_level == shelf_level) {
                        return true;
                    }
                }
            }

        return false;
    }

    /// <summary>
    /// A shelf is new only when no floor placement and no stockpile entry uses its id.
    /// </summary>
    public bool CheckShelfNew(int shelf_id) {
        bool isnew = true;

        foreach (FloorData floor in _playerPlacementData.floor) {
            foreach (Placement placement in floor.placement) {
                if (placement.shelf_id == shelf_id) {
                    isnew = false;
                    break;
                }
            }
        }
        if (isnew) {
            foreach (Placement placement in _playerPlacementData.stockpile) {
                if (placement.shelf_id == shelf_id) {
                    isnew = false;
                    break;
                }
            }
        }


        return isnew;
    }

	/// <summary>
	/// Counts every copy, both on floors and in the stockpile.
	/// </summary>
	public int GetShelfOwnCount(int shelf_id){
		int own = 0;

		foreach (FloorData floor in _playerPlacementData.floor) {
			foreach (Placement placement in floor.placement) {
				if (placement.shelf_id == shelf_id)
					own++;
			}
		}

		foreach (Placement placement in _playerPlacementData.stockpile) {
			if (placement.shelf_id == shelf_id)
				own++;
		}

        return own;
	}

    /// <summary>
    /// A shelf_id equal to quest_target_all counts shelves of any id. Shelves with shelf_type
    /// 979000 or above are never counted, and only those at or above shelf_level are.
    /// </summary>
    public int GetQuestShelfOwnCount(int shelf_id,int shelf_level)
    {
        int own = 0;

        int QsuetAllSetId = ConfigManager.GetData("quest_target_all").AsInt;

        foreach (FloorData floor in _playerPlacementData.floor)
        {
            foreach (Placement placement in floor.placement)
            {
                if (placement.shelf_id == shelf_id || QsuetAllSetId == shelf_id)
                {
					if(placement.shelfData.shelf_type < 979000)
					{
						if (placement.shelf_level >= shelf_level)
							own++;
					}
				}
            }
        }

        foreach (Placement placement in _playerPlacementData.stockpile)
        {
            if (placement.shelf_id == shelf_id || QsuetAllSetId == shelf_id)
            {
				if (placement.shelfData.shelf_type < 979000)
				{
					if (placement.shelf_level >= shelf_level)
						own++;
				}
			}
		}

		return own;
	}

	public bool CheckCreateOrUpgradeShelf(int shelf_id) {
		// Tries levels from 1 upward while level data exists and succeeds as soon as any level can
		// be built.
		for (int level = 1; DataManager.Instance.GetShelfDataById (shelf_id).HasLevelData (level); level++)
			if (CheckCreateOrUpgradeShelf (shelf_id, level)) return true;
		return false;
	}

	public bool CheckCreateOrUpgradeShelf(int shelf_id, int shelf_level) {
		FileData.ShelfFileData shelfData = DataManager.Instance.GetShelfDataById (shelf_id);

		// Check if Limit Level
		if (!shelfData.HasLevelData (shelf_level))
			return false;

		// Above level 1, a shelf at the previous level must be on a floor; a stockpiled one does
		// not qualify.
		if (shelf_level > 1 && !CheckShelfOnPlacement (shelf_id, shelf_level - 1))
			return false;
		
		foreach (FileData.ShelfNeedData need in shelfData.GetNeedData(shelf_level)) {
			if (GetOwnQuantity (need.shelf_item) < need.shelf_count) {
				return false;
			}
        }

        return true;
    }

    public int GetShelfRevenueLimit() {
        int limit = 0;

        // Adds the revenue of each placement at its own level, for every placement that
        // GetAllPlacement returns.
        foreach (Placement placement in PlacementData.GetAllPlacement()) {

            limit += DataManager.Instance.GetShelfDataById(placement.shelf_id).GetShelfRevenue(placement.shelf_level);

        }

        return limit;

    }

	public void UpdateGoods(PlayerGood data) {
		// Merges by key: incoming goods overwrite existing ones, and goods not in data are kept.
		foreach (KeyValuePair<int, Good> pair in data.goodDict) {
			_playerGoodData.goodDict [pair.Key] = pair.Value;

        }
	}


	public void RemoveGood(int material_id){
        _playerGoodData.goodDict.Remove(material_id);
	}

	public void UpdateCustomers(Dictionary<int, int> data) {
		foreach(KeyValuePair<int, int> pair in data) {
			_playerCustomerData[pair.Key] = pair.Value;
		}
	}

	public void RemoveCustomer(int customer_id) {
		_playerCustomerData.Remove (customer_id);
	}

	#region Appearance
	public GameData.PlayerAppearanceData GetPlayerAppearanceData() {
		return PlayerAppearanceData;
	}

	public int GetOwnAppearanceCount(int id) {
		int count = 0;

		// Counts owned appearances sharing the template id, since ownAppearance is keyed by
		// something else.
		foreach (OwnAppearance ownAppearance in _playerAppearanceData.ownAppearance.Values) {
			if (ownAppearance.appearance_id == id)
				count++;
		}

		return count;
	}

    public List<int> GetOwnAppearnceTypeList() {
        List<int> types = new List<int>();
        foreach (KeyValuePair<int, OwnAppearance> kv in PlayerAppearanceData.ownAppearance) {
            if (!types.Contains(kv.Value.appearance_type)) {
                types.Add(kv.Value.appearance_type);
            }
        }

        // Distinct types are sorted by ascending configured order.
        types.Sort(delegate (int a, int b) {
            int orderA = DataManager.Instance.GetAppearanceTypeOrder(a);
            int orderB = DataManager.Instance.GetAppearanceTypeOrder(b);
			return (orderA - orderB);
        });
        return types;
    }

    public List<OwnAppearance> GetOwnAppearanceByType(int type) {
        List<OwnAppearance> res = new List<OwnAppearance>();
        foreach (OwnAppearance ownAppearance in PlayerAppearanceData.ownAppearance.Values) {
            if (ownAppearance.appearance_type == type)
                res.Add(ownAppearance);
        }
        return res;
    }

    /// <summary>
    /// Linear search by arrangement_id; returns null when nothing matches.
    /// </summary>
    public OwnAppearance GetOwnAppearanceById(int arrangement_id) {
        foreach (OwnAppearance ownAppearance in PlayerAppearanceData.ownAppearance.Values) {
            if (ownAppearance.arrangement_id == arrangement_id)
                return ownAppearance;
        }
        return null;
    }

	public ArrangeSave GetArrangeSaveByNumber(int number) {
		// A number at or beyond the saved count logs and returns null; a negative number throws
		// from the list indexer.
		if (_playerAppearanceData.arrange_save.Count > number) {
			return _playerAppearanceData.arrange_save[number];
		}
		Debug.LogError("Empty Arrangements Save!");
		return null;
	}
	#endregion

	#region Exchange
	public long GetOwnResourceByType(int type) {
		long ownResource = 0;
		switch (type) {
			// Both ids count coin plus unsettled revenue_coin. 990010 counts free plus paid soy
			// sauce, 990011 paid only, and any other id falls back to bag quantity.
			case 990001:
			case 990002:
				ownResource = _playerBasicData.coin + _playerBasicData.revenue_coin;
				break;
            case 990004:
                ownResource = _playerBasicData.social_coin;
                break;
            case 990010:
				ownResource = _playerBasicData.free_soy_sauce + _playerBasicData.paid_soy_sauce;
				break;
			case 990011:
				ownResource = _playerBasicData.paid_soy_sauce;
				break;
			default:
				ownResource = GetOwnQuantity(type);
				break;
		}
		return ownResource;
	}

	public bool CanExchangeBySoysauce(int type) {
		return type == 990001;	// Only Throw Coins
	}

	public int ExchangeResource(int type, long cost) {
		if (type == 990001) {
			// The cost is divided by the configured rate and rounded up; for example, a cost of
			// 250 at rate 100 needs 3. Types other than 990001 return -1.
			return Mathf.CeilToInt(cost / ConfigManager.GetData("coin_exchangerate").AsFloat);	// To Throw Coins
		}
		return -1;
	}
	#endregion

	#region Roulette
	public bool CanUseRouletteTicket() {
		// The ticket is usable when the inventory holds this item with a positive quantity.
		int ticketId = 617001;
		bool canUse = (PlayerBag.ownInventory.ContainsKey (ticketId)
		              && PlayerBag.ownInventory [ticketId].quantity > 0);
		if (canUse) {
			Debug.Log ("Free Roulette : " + PlayerBag.ownInventory [ticketId].quantity);
		}
		return canUse;
	}
	#endregion

	#region Resource Check
	private UserManager.ResourceEnoughState CheckResourceEnoughWithState(int type, int cost) {
		long own = 0;
		// Negative costs are made positive, so cost signs do not matter to the check.
		cost = Mathf.Abs(cost);
		// Get Num
		if (DStore.Check.IsMaterial (type) || DStore.Check.IsEvolutionMaterial(type)) {
			if (_playerBag.ownMaterial.ContainsKey (type))
				own = _playerBag.ownMaterial [type].quantity;
		} else if (DStore.Check.IsInventory (type.ToString())) {
			if (_playerBag.ownInventory.ContainsKey (type))
				own = _playerBag.ownInventory [type].quantity;
		} else if (DStore.Check.IsResource (type)) {
			if (type == 990002) {
				Debug.LogError ("需要改成coin");
			}
			own = GetOwnResourceByType (type);
		} else {
			// An unknown type logs an error and keeps own at 0, so any positive cost reports a
			// shortage.
			Debug.LogError ("Error Resource Type : " + type);
		}

		// Compare
		if (own >= cost) {	// Own Enough
			// Check Coins : Own >= Cost >= Own - Revenue
			float coinDelta = own - RevenueManager.Instance.GetEarning();
			if (type != 990001 || coinDelta >= cost) {	// If not coin, push Enough. If coin, check if Coin Own Count Enough
				return ResourceEnoughState.ENOUGH;
			}

            return ResourceEnoughState.SETTLE;
        } else {				// Own Short
			if (type == 990001) {		// Not Enough Coin -> +SoySauce
                return ResourceEnoughState.BUY_COIN;
            } else if (type == 990010 || type == 990011) {		// Not Enough SoySauce -> +SoySauce
                return ResourceEnoughState.BUY_SOYSAUCE;
            } else {
                return ResourceEnoughState.NOT_ENOUGH;
            }
        }
    }

	/// <summary>
	/// Flattens each need into type, count pairs and reports through the list overload with error
	/// display enabled.
	/// </summary>
	public bool CheckResourceEnoughWithError(List<FileData.ShelfNeedData> needs) {
		List<int> lacks = new List<int> ();
		foreach (FileData.ShelfNeedData need in needs) {
			lacks.Add (need.shelf_item);
			lacks.Add (need.shelf_count);
			ResourceEnoughState result = CheckResourceEnoughWithState(need.shelf_item, need.shelf_count);
		}
		return CheckResourceEnoughWithError (lacks, false);
    }

    public bool CheckResourceEnough(int type, int cost, bool bPushRequest) {
		return CheckResourceEnough (false, bPushRequest, type, cost);
	}

	public bool CheckResourceEnoughWithError(int type, int cost, bool bPushRequest = false) {
		return CheckResourceEnough (true, bPushRequest, type, cost);
	}

	public bool CheckResourceEnough(List<int> list, bool bPushRequest) {
		return CheckResourceEnough (false, bPushRequest, list.ToArray ());
	}

	public bool CheckResourceEnoughWithError(List<int> list, bool bPushRequest = false) {
		return CheckResourceEnough (true, bPushRequest, list.ToArray ());
	}

	/// <summary>
	/// cost_array holds type, cost pairs; an odd trailing element is ignored, and an empty array
	/// returns true. Priority is NOT_ENOUGH, then BUY_SOYSAUCE, then BUY_COIN. For example,
	/// [990001, 500, X, 3] giving SETTLE and ENOUGH pushes a settle request and returns true.
	/// </summary>
	private bool CheckResourceEnough(bool bError, bool bPushRequest, params int[] cost_array) {
		List<ResourceEnoughState> states = new List<ResourceEnoughState> ();

		// Aggregate Results
		for (int i = 0; i * 2 + 1 < cost_array.Length; i += 1) {
			int type = cost_array [i * 2];
			int cost = cost_array [i * 2 + 1];
			ResourceEnoughState state = CheckResourceEnoughWithState (type, cost);
			states.Add (state);
		}

		// Logic
		if (states.IndexOf (ResourceEnoughState.NOT_ENOUGH) >= 0) {
			// Not Enough
			List<int> lacks = new List<int> ();
			for (int i = 0; i < states.Count; i += 1) {
				int type = cost_array [i * 2];
				if (states [i] == ResourceEnoughState.NOT_ENOUGH) {
					lacks.Add (type);
				}
			}
			if (bError) {
				UIManager.Instance.PushResourceNotEnoughBox (lacks);
			}
		} else if (states.IndexOf (ResourceEnoughState.BUY_SOYSAUCE) >= 0) {
			if (bError) {
                ErrorHandle.OnError(90110, new string[] { 990010.ToString() });
			}
			return false;
		} else if (states.IndexOf (ResourceEnoughState.BUY_COIN) >= 0) {
			if (bError) {
                ErrorHandle.OnError(90110, new string[] { 990001.ToString() });
            }
			return false;
		} else {
			if(states.IndexOf(ResourceEnoughState.SETTLE) >= 0) {
				// Settle
				GeneralPostRequest req = GeneralPostRequest.CalculateRevenue();
				DNetworkManager.Instance.PushRequest(req);
			}
			return true;
		}
		return false;
	}
	#endregion

	#region Discount
	public bool HasDiscountData(int id) {
		return PlayerDiscountData.ContainsKey(id);
	}
	public bool IsDiscount(int id) {
		if (PlayerDiscountData.ContainsKey (id)) {
			DiscountData data = PlayerDiscountData [id];

			// Having discount data is not enough; the date check against its start, end and period
			// decides.
			return DStore.Date.CheckInPeriod (data.startDate, data.endDate, data.period);
		}
		return false;
	}

	public DiscountData GetDiscountData(int id) {
		// Indexes directly, so an id without discount data throws.
		return _playerDiscountData[id];
	}

	public DateTime GetDiscountUpdateDate() {
		// Returns the earliest update date across all discounts, or DateTime.MaxValue when there
		// are none.
		DateTime updateDate = DateTime.MaxValue;
		foreach (KeyValuePair<int, DiscountData> kv in _playerDiscountData) {
			DateTime date = Date.GetUpdateDate (kv.Value);
			if (date < updateDate) {
				updateDate = date;
			}
		}
		return updateDate;
	}

    #endregion

	/// <summary>
	/// Restores customer needs from the JSON save when the key exists; otherwise starts with an
	/// empty set.
	/// </summary>
	void InitCustomerData() {
		// Load Customer Needs
		if(SaveManager.HasKey(true, GlobalConsts.SAVE_CUSTOMER)) {
			_customerNeed = JsonUtility.FromJson<SerializableDictionary<int, int>>(SaveManager.Load<string>(true, GlobalConsts.SAVE_CUSTOMER, string.Empty));
		} else {
			_customerNeed = new SerializableDictionary<int, int>();
		}
	}

    #region CustomerNeed

    /// <summary>
    /// Returns an empty dictionary without saving when basic or good data is missing. Otherwise it
    /// walks each available customer's levels from 1 up to its appear level and records the first
    /// favorite good the player lacks.
    /// </summary>
    public SerializableDictionary<int, int> UpdateCustomerNeeds() {
        SerializableDictionary<int, int> newDict = new SerializableDictionary<int, int>();

        if (PlayerBasicData == null || PlayerGoodData == null) {
            return newDict;
        }

        int level = PlayerBasicData.revenue_level;

        List<FileData.CustomerData> customers = DataManager.Instance.GetCustomerDataByRevenue(level);

        foreach (FileData.CustomerData data in customers) {
            FileData.CustomerLevelData levelData = data.GetLevelDataByAppear(level);
            for (int i = 1; i <= levelData.lv; i += 1) {

                // Check for First Unlockable Need
                FileData.CustomerLevelData lvData = data.GetLevelDataByLv(i);
                foreach (int needId in lvData.favorite) {
                    if (!PlayerGoodData.goodDict.ContainsKey(needId)) {
                        // Only the first missing favorite in level order is kept for each
                        // customer.
                        if (!newDict.ContainsKey(data.id)) {
                            newDict.Add(data.id, needId);
                        }
                    }
                }
            }
        }
        SaveManager.Save<string>(true, GlobalConsts.SAVE_CUSTOMER, JsonUtility.ToJson(newDict));  // Save the need info

        // Counts customers that have a need now but had none before; the info counter is only ever
        // raised, never lowered here.
        int newNeedCount = 0;
        foreach (var pair in newDict) {
            if (!_customerNeed.ContainsKey(pair.Key)) {
                newNeedCount++;
            }
        }

        // Update Customer Need Info
        _customerNeed = newDict;
        if (newNeedCount > InfoManager.Instance.NewCustomerNeed) {
            InfoManager.Instance.NewCustomerNeed = newNeedCount;
        }

        return newDict;
    }

    public int GetWarRankScore() {
        Debug.Log("Fri : " + GetTotalFriendly(DNetworkManager.Now, true) + " , Int : " + GetTotalIntelligence(DNetworkManager.Now, true) + " , Spd : " + GetTotalSpeed(DNetworkManager.Now, true));
        // Weighted sum of revenue level and the three buffed totals, each multiplied by its
        // configured weight; the totals are computed again after the log line.
        return (PlayerBasicData.revenue_level * ConfigManager.GetData("war_level_weight").AsInt + 
            GetTotalFriendly(DNetworkManager.Now, true) * ConfigManager.GetData("war_fri_weight").AsInt +
            GetTotalIntelligence(DNetworkManager.Now, true) * ConfigManager.GetData("war_int_weight").AsInt +
            GetTotalSpeed(DNetworkManager.Now, true) * ConfigManager.GetData("war_spd_weight").AsInt);
    }

    #endregion


    /// <summary>
    /// Filters PlayerGachaRecord by gacha id, keeping the record order.
    /// </summary>
    public List<RecordData> GetGachaHistory(int gachaId) {
        List<RecordData> historyList = new List<RecordData>();
        historyList.Clear();
        foreach (RecordData data in PlayerGachaRecord) {
            if (data.gachaId == gachaId) {
                historyList.Add(data);
            }
        }

        return historyList;
    }
}
