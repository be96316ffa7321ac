/*
 * Reads every game data table from text assets once, then answers lookups against them for the
 * rest of the session. loadAllData must run before any getter except GetAudioDataByName, because
 * the other getters read the collections it fills. It ends by handing control to LogoScript. Each
 * table is parsed by JsonHelper into rows. Most rows go into dictionaries keyed by an id;
 * level-based tables become lists sorted once at load and later scanned for the last row whose
 * threshold fits. Last, pictureDict and prefabDict merge picture and prefab names from several
 * tables into one id space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using static FileData;

/// <summary>
/// 檔案資料管理: 讀入 asset bundle 內的資料表(JsonUtility 格式, {"arrayData":[...]}), 提供查詢
/// </summary>
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// PriceData row id whose levels are worker rarities; GetWorkerCompoundPiece passes the rarity
    /// as the level.
    /// </summary>
    private const string WORKER_COMPOUND_PRICE = "worker_compound";

    /// <summary>
    /// 價格表的一列: 第 i 個數值是等級 i+1 的價格
    /// </summary>
    [Serializable]
    private class PriceRow
    {
        public string id;
        public List<int> price;
    }

    /// <summary>
    /// 薪資表的一列: 第 i 個數值是等級 i+1 的薪資
    /// </summary>
    [Serializable]
    private class SalaryRow
    {
        public int salary_id;
        public List<int> salary;
    }

    /// <summary>
    /// 排名獎勵: 此名次(含)之後的獎勵 [itemId, num]
    /// </summary>
    [Serializable]
    private class RankRewardRow
    {
        public int rank;
        public List<int> reward;
    }

    /// <summary>
    /// Raw WarRankSectionData row. At load, ToRewardDict turns its daily and weekly reward lists
    /// into dictionaries keyed by starting rank.
    /// </summary>
    [Serializable]
    private class WarRankSectionRow
    {
        public string id;
        public int section;
        public int stage;
        public int level_start;
        public int level_end;
        public List<RankRewardRow> daily_reward;
        public List<RankRewardRow> weekly_reward;
    }

    /// <summary>
    /// Set by the first Awake. Later copies destroy their own game object, so the first instance is
    /// the one that persists across scenes.
    /// </summary>
    private static DataManager instance = null;

    /// <summary>
    /// True once Awake has run, not once the tables are loaded; loadAllData fills those later.
    /// </summary>
    public static bool IsInit { get { return instance != null; } }

    public static DataManager Instance { get { return instance; } }

    private List<RevenueLevelData> revenueLevelList;
    private Dictionary<int, ShelfFileData> shelfDict;
    private ShelfTypeData[] shelfTypeArray;
    /// <summary>
    /// Built by loadAllData from PriceRow: each id maps levels 1..n to prices.
    /// </summary>
    private Dictionary<string, PirceFileData> priceDict;
    private Dictionary<int, DecorateData> floorDecorateDict;
    private Dictionary<int, DecorateData> wallDecorateDict;
    private Dictionary<int, WorkerData> workerDict;
    private Dictionary<int, SalaryData> salaryDict;
    private Dictionary<int, ZodiacData> zodiacDict;
    private Dictionary<int, WorkerTalkData> workerTalkDict;
    private Dictionary<int, CustomerData> customerDict;
    private List<FansbookFileData> fansbookList;
    /// <summary>
    /// Each customer id maps to its rich rows sorted by level ascending, which GetCustomerRichData
    /// relies on.
    /// </summary>
    private Dictionary<int, List<CustomerRichData>> customerRichDict;
    private Dictionary<int, CustomerTalkData> customerTalkDict;
    private Dictionary<int, MaterialData> materialDict;
    private Dictionary<int, GachaData> workerGachaDict;
    private Dictionary<int, GachaData> appearanceGachaDict;
    private List<GachaItemTypeData> gachaItemTypeList;
    private Dictionary<string, GachaInsuranceData> gachaInsuranceDict;
    private Dictionary<int, AppearanceData> appearanceDict;
    private AppearanceTypeData[] appearanceTypeArray;
    private Dictionary<int, DramaData> dramaDict;
    private Dictionary<int, TutorialData> tutorialDict;
    private Dictionary<int, PurchaseData> purchaseDict;
    private Dictionary<int, PurchaseGiftData> purchaseGiftDict;
    private BuyShopFileData[] buyShopArray;
    private BuffData[] buffArray;
    private List<SocialLevelData> socialLevelList;
    private Dictionary<int, SocialBindingReward> socialBindingRewardDict;
    private Dictionary<int, PersonalityTagFile> interestDict;
    private Dictionary<int, PersonalityTagFile> personalityDict;
    private Dictionary<int, StickerFile> stickerDict;
    private Dictionary<int, RecordData> recordDict;
    private Dictionary<int, GiftTypeFileData> giftTypeDict;
    private OpenCostData[] friendShopCostArray;
    private Dictionary<int, OpenCostData> needCostDict;
    private List<WarReward> warRewardList;
    private List<WarSectionRankFile> warSectionRankList;
    private List<WarRankSectionFile> warRankSectionList;
    private List<SlotFileData> slotList;
    private List<RouletteData> rouletteList;
    private List<RouletteCostData> rouletteCostList;
    private List<BagCapacityData> bagCapacityList;
    private Dictionary<int, QuestFileData> questDict;
    private Dictionary<string, AudioData> audioDict;
    private Dictionary<string, RegionData> regionDict;

    // 依編號找圖板與場景物件(店員、道具、外觀、抽卡、貨架、顧客、貼圖)
    private Dictionary<int, string> pictureDict;
    /// <summary>
    /// Only workers, customers and shelves add prefab names; pictures come from more tables.
    /// </summary>
    private Dictionary<int, string> prefabDict;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            Debug.Log("DataManager Awake Finish");
        }
        else if (instance != this)
        {
            // A second DataManager removes its own object, keeping a single instance across scene
            // loads.
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    #region 讀檔
    public static JSONNode ParseJson(string text)
    {
        return JSON.Parse(text);
    }

    /// <summary>
    /// 取得已載入 asset bundle 中該名稱的文字檔內容(還沒載入時為 null)
    /// </summary>
    public static string LoadResourceTextfileFromAsset(string name)
    {
        // The bundle is tried first. Resources is the fallback, using the file name without its
        // extension, so "ShelfData.json" is looked up as "ShelfData". Null is returned when
        // neither source has the asset.
        TextAsset textAsset = AssetManager.Instance.GetTextAsset(name) ?? Resources.Load<TextAsset>(System.IO.Path.GetFileNameWithoutExtension(name));
        return textAsset != null ? textAsset.text : null;
    }

    public static string GetPackageVersion()
    {
        return Application.version;
    }

    private static T[] LoadTable<T>(string name)
    {
        // The text goes straight to JsonHelper; a missing asset passes null to it.
        return JsonHelper.FromJson<T>(LoadResourceTextfileFromAsset(name));
    }

    /// <summary>
    /// The indexer assignment means a repeated key keeps the last row instead of throwing.
    /// </summary>
    private static Dictionary<TKey, T> ToDict<TKey, T>(T[] rows, Func<T, TKey> key)
    {
        Dictionary<TKey, T> dict = new Dictionary<TKey, T>();
        foreach (T row in rows)
        {
            dict[key(row)] = row;
        }
        return dict;
    }

    /// <summary>
    /// 讀入所有資料表, 完成後交給登入畫面
    /// </summary>
    public void loadAllData()
    {
        revenueLevelList = new List<RevenueLevelData>(LoadTable<RevenueLevelData>("RevenueLevelData.json"));
        // Ascending level order lets GetRevenueLevelDataByRevenue keep the last row whose revenue
        // threshold is reached.
        revenueLevelList.Sort((a, b) => a.level - b.level);
        shelfDict = ToDict(LoadTable<ShelfFileData>("ShelfData.json"), d => d.shelf_id);
        shelfTypeArray = LoadTable<ShelfTypeData>("ShelfTypeData.json");
        priceDict = new Dictionary<string, PirceFileData>();
        foreach (PriceRow row in LoadTable<PriceRow>("PriceData.json"))
        {
            PirceFileData data = new PirceFileData() { id = row.id, dict = new Dictionary<int, int>() };
            // List index i becomes level i+1: a price list [100, 250] gives level 1 → 100 and
            // level 2 → 250. A repeated row id replaces the earlier row.
            for (int i = 0; i < row.price.Count; i++)
            {
                data.dict.Add(i + 1, row.price[i]);
            }
            priceDict[row.id] = data;
        }
        floorDecorateDict = ToDict(LoadTable<DecorateData>("FloorDecorateData.json"), d => d.id);
        wallDecorateDict = ToDict(LoadTable<DecorateData>("WallDecorateData.json"), d => d.id);

        workerDict = ToDict(LoadTable<WorkerData>("WorkerData.json"), d => d.worker_id);
        salaryDict = new Dictionary<int, SalaryData>();
        foreach (SalaryRow row in LoadTable<SalaryRow>("SalaryData.json"))
        {
            // maxLevel is the salary list length: a ten-entry list caps GetWorkerPayMax at level
            // 10. Index i is again level i+1.
            SalaryData data = new SalaryData() { salary_id = row.salary_id, dict = new Dictionary<int, int>(), maxLevel = row.salary.Count };
            for (int i = 0; i < row.salary.Count; i++)
            {
                data.dict.Add(i + 1, row.salary[i]);
            }
            salaryDict[row.salary_id] = data;
        }
        zodiacDict = ToDict(LoadTable<ZodiacData>("ZodiacData.json"), d => d.id);
        workerTalkDict = ToDict(LoadTable<WorkerTalkData>("WorkerTalkData.json"), d => d.id);

        customerDict = ToDict(LoadTable<CustomerData>("CustomerData.json"), d => d.id);
        fansbookList = new List<FansbookFileData>(LoadTable<FansbookFileData>("FansbookData.json"));
        customerRichDict = new Dictionary<int, List<CustomerRichData>>();
        // Rows that share an id are grouped into one list. Each group is then sorted by level so
        // later lookups can scan in order.
        foreach (CustomerRichData row in LoadTable<CustomerRichData>("CustomerRichData.json"))
        {
            if (!customerRichDict.ContainsKey(row.id))
            {
                customerRichDict.Add(row.id, new List<CustomerRichData>());
            }
            customerRichDict[row.id].Add(row);
        }
        foreach (List<CustomerRichData> list in customerRichDict.Values)
        {
            list.Sort((a, b) => a.level - b.level);
        }
        customerTalkDict = ToDict(LoadTable<CustomerTalkData>("CustomerTalkData.json"), d => d.id);

        materialDict = ToDict(LoadTable<MaterialData>("MaterialData.json"), d => d.id);
        workerGachaDict = ToDict(LoadTable<GachaData>("WorkerGachaData.json"), d => d.gacha_id);
        appearanceGachaDict = ToDict(LoadTable<GachaData>("AppearanceGachaData.json"), d => d.gacha_id);
        gachaItemTypeList = new List<GachaItemTypeData>(LoadTable<GachaItemTypeData>("GachaItemTypeData.json"));
        gachaInsuranceDict = ToDict(LoadTable<GachaInsuranceData>("GachaInsuranceData.json"), d => d.insurance);
        appearanceDict = ToDict(LoadTable<AppearanceData>("AppearanceData.json"), d => d.appearance_id);
        appearanceTypeArray = LoadTable<AppearanceTypeData>("AppearanceTypeData.json");
        // Sorting by order lets GetAppearanceTypeData return types in display order without
        // sorting again.
        Array.Sort(appearanceTypeArray, (a, b) => a.order - b.order);
        dramaDict = ToDict(LoadTable<DramaData>("DramaData.json"), d => d.id);
        tutorialDict = ToDict(LoadTable<TutorialData>("TutorialData.json"), d => d.step);

        purchaseDict = ToDict(LoadTable<PurchaseData>("PurchaseData.json"), d => d.id);
        purchaseGiftDict = ToDict(LoadTable<PurchaseGiftData>("PurchaseGiftData.json"), d => d.id);
        buyShopArray = LoadTable<BuyShopFileData>("BuyShopData.json");
        buffArray = LoadTable<BuffData>("BuffData.json");

        socialLevelList = new List<SocialLevelData>(LoadTable<SocialLevelData>("SocialLevelData.json"));
        // Ascending lv order is relied on by GetSocialLevelByExp, GetSocialLevelByGiftCount and by
        // the last-row reads for the maximum.
        socialLevelList.Sort((a, b) => a.lv - b.lv);
        socialBindingRewardDict = ToDict(LoadTable<SocialBindingReward>("SocialBindingRewardData.json"), d => d.id);
        interestDict = ToDict(LoadTable<PersonalityTagFile>("InterestTagData.json"), d => d.id);
        personalityDict = ToDict(LoadTable<PersonalityTagFile>("PersonalityTagData.json"), d => d.id);
        stickerDict = ToDict(LoadTable<StickerFile>("StickerData.json"), d => d.id);
        recordDict = ToDict(LoadTable<RecordData>("RecordData.json"), d => d.id);
        giftTypeDict = ToDict(LoadTable<GiftTypeFileData>("GiftTypeData.json"), d => d.gift_type);
        friendShopCostArray = LoadTable<OpenCostData>("FriendShopCostData.json");
        needCostDict = ToDict(LoadTable<OpenCostData>("NeedCostData.json"), d => d.id);

        warRewardList = new List<WarReward>(LoadTable<WarReward>("WarRewardData.json"));
        // Ascending revenue_level lets GetWarRewardDataByLevel keep the last row at or under the
        // level.
        warRewardList.Sort((a, b) => a.revenue_level - b.revenue_level);
        // Left unsorted; GetWarSectionData filters and sorts a copy per query.
        warSectionRankList = new List<WarSectionRankFile>(LoadTable<WarSectionRankFile>("WarSectionRankData.json"));
        warRankSectionList = new List<WarRankSectionFile>();
        // Each raw row is copied field by field, with both reward lists converted to rank-keyed
        // dictionaries.
        foreach (WarRankSectionRow row in LoadTable<WarRankSectionRow>("WarRankSectionData.json"))
        {
            warRankSectionList.Add(new WarRankSectionFile()
            {
                id = row.id,
                section = row.section,
                stage = row.stage,
                level_start = row.level_start,
                level_end = row.level_end,
                daily_reward = ToRewardDict(row.daily_reward),
                weekly_reward = ToRewardDict(row.weekly_reward)
            });
        }

        slotList = new List<SlotFileData>(LoadTable<SlotFileData>("SlotData.json"));
        // slotList, rouletteCostList and bagCapacityList are each sorted by their level field for
        // the same last-row-that-fits lookups.
        slotList.Sort((a, b) => a.revenue_lv - b.revenue_lv);
        rouletteList = new List<RouletteData>(LoadTable<RouletteData>("RouletteData.json"));
        rouletteCostList = new List<RouletteCostData>(LoadTable<RouletteCostData>("RouletteCostData.json"));
        rouletteCostList.Sort((a, b) => a.revenue_lv - b.revenue_lv);
        bagCapacityList = new List<BagCapacityData>(LoadTable<BagCapacityData>("BagCapacityData.json"));
        bagCapacityList.Sort((a, b) => a.level - b.level);
        questDict = ToDict(LoadTable<QuestFileData>("QuestData.json"), d => d.id);
        audioDict = ToDict(LoadTable<AudioData>("AudioData.json"), d => d.name);
        regionDict = ToDict(LoadTable<RegionData>("RegionData.json"), d => d.id);

        // Later loops overwrite earlier ones for the same id. If ids ever collide, the order
        // decides which name wins: materials, workers, customers, shelves, appearances, worker
        // gacha, appearance gacha, then stickers. Shelves use their prefab name as the picture
        // name too.
        pictureDict = new Dictionary<int, string>();
        prefabDict = new Dictionary<int, string>();
        foreach (MaterialData data in materialDict.Values)
        {
            pictureDict[data.id] = data.picture;
        }
        foreach (WorkerData data in workerDict.Values)
        {
            pictureDict[data.worker_id] = data.picture;
            prefabDict[data.worker_id] = data.prefab;
        }
        foreach (CustomerData data in customerDict.Values)
        {
            pictureDict[data.id] = data.ProfilePic;
            prefabDict[data.id] = data.prefab;
        }
        foreach (ShelfFileData data in shelfDict.Values)
        {
            pictureDict[data.shelf_id] = data.prefab;
            prefabDict[data.shelf_id] = data.prefab;
        }
        foreach (AppearanceData data in appearanceDict.Values)
        {
            pictureDict[data.appearance_id] = data.picture;
        }
        foreach (GachaData data in workerGachaDict.Values)
        {
            pictureDict[data.gacha_id] = data.picture;
        }
        foreach (GachaData data in appearanceGachaDict.Values)
        {
            pictureDict[data.gacha_id] = data.picture;
        }
        foreach (StickerFile data in stickerDict.Values)
        {
            pictureDict[data.id] = data.picture;
        }

        Debug.Log("DataManager load all data finish");
        // Needs a LogoScript in the loaded scene; FindObjectOfType returns null otherwise and the
        // ShowPanel call throws.
        FindObjectOfType<LogoScript>().ShowPanel();
    }

    /// <summary>
    /// Each reward row becomes starting rank → reward list. Rows with the same rank keep the last
    /// one, and GetRankReward resolves any rank in between.
    /// </summary>
    private static Dictionary<int, List<int>> ToRewardDict(List<RankRewardRow> rows)
    {
        Dictionary<int, List<int>> dict = new Dictionary<int, List<int>>();
        foreach (RankRewardRow row in rows)
        {
            dict[row.rank] = row.reward;
        }
        return dict;
    }
    #endregion

    #region 營收等級
    public RevenueLevelData GetRevenueLevelDataByLevel(int level)
    {
        // Exact level match; an unknown level gives null.
        return revenueLevelList.Find(d => d.level == level);
    }

    /// <summary>
    /// 取得此營收可達到的最高等級(未達第一級時為第一級)
    /// </summary>
    public RevenueLevelData GetRevenueLevelDataByRevenue(int revenue)
    {
        // Starts from the first row, so revenue below every threshold still returns it. With
        // thresholds 0, 100, 300 and revenue 150, the loop ends on the 100 row. An empty table
        // throws here.
        RevenueLevelData result = revenueLevelList[0];
        foreach (RevenueLevelData data in revenueLevelList)
        {
            if (revenue >= data.revenue)
            {
                result = data;
            }
        }
        return result;
    }
    #endregion

    #region 貨架與價格
    public ShelfFileData GetShelfDataById(int id)
    {
        ShelfFileData data;
        // Unknown ids return null rather than throwing; the other TryGetValue getters below follow
        // the same rule.
        return shelfDict.TryGetValue(id, out data) ? data : null;
    }

    public Dictionary<int, ShelfFileData> GetShelfData()
    {
        // Returns the loaded dictionary itself, not a copy, so caller changes alter the table for
        // everyone.
        return shelfDict;
    }

    public ShelfTypeData[] GetShelfTypeData()
    {
        return shelfTypeArray;
    }

    private PirceFileData GetPriceData(string id)
    {
        PirceFileData data;
        // The null check comes first because Dictionary throws on a null key.
        return id != null && priceDict.TryGetValue(id, out data) ? data : null;
    }

    public bool HasPriceData(string id, int lv)
    {
        PirceFileData data = GetPriceData(id);
        return data != null && data.dict.ContainsKey(lv);
    }

    public int GetMaxLevel(string id)
    {
        // An unknown id gives 0. Otherwise it is the largest level key, which by the loader equals
        // the price list length.
        int max = 0;
        PirceFileData data = GetPriceData(id);
        if (data != null)
        {
            foreach (int lv in data.dict.Keys)
            {
                max = Mathf.Max(max, lv);
            }
        }
        return max;
    }

    public int GetPriceByIdAndLevel(string id, int lv)
    {
        PirceFileData data = GetPriceData(id);
        if (data == null)
        {
            // An unknown id is logged as an error and priced at 0.
            Debug.LogError("Not found price : " + id);
            return 0;
        }
        return data.GetPrice(lv);
    }

    public DecorateData GetFloorDecorateDataById(int id)
    {
        DecorateData data;
        return floorDecorateDict.TryGetValue(id, out data) ? data : null;
    }

    public DecorateData GetWallDecorateDataById(int id)
    {
        DecorateData data;
        return wallDecorateDict.TryGetValue(id, out data) ? data : null;
    }

    public IEnumerable<DecorateData> GetDecorateData(bool floor)
    {
        // Returns the live values of the floor or wall table, in dictionary order.
        return (floor ? floorDecorateDict : wallDecorateDict).Values;
    }
    #endregion

    #region 店員
    public WorkerData GetWorkerDataById(int id)
    {
        WorkerData data;
        return workerDict.TryGetValue(id, out data) ? data : null;
    }

    /// <summary>
    /// 所有店員編號(新的清單, 呼叫端可排序或移除)
    /// </summary>
    public List<int> GetAllWorkerList()
    {
        // Sorted ascending by worker id.
        List<int> list = new List<int>(workerDict.Keys);
        list.Sort();
        return list;
    }

    public ZodiacData GetZodiacDataById(int id)
    {
        ZodiacData data;
        return zodiacDict.TryGetValue(id, out data) ? data : null;
    }

    /// <summary>
    /// 升到此等級所需的薪資
    /// </summary>
    public int GetWorkerLevelSalary(int salaryId, int lv)
    {
        // Uses the indexer, so an unknown salaryId throws KeyNotFoundException instead of
        // returning 0.
        return salaryDict[salaryId].GetSalary(lv);
    }

    /// <summary>
    /// 以目前金幣一次最多可升幾級(不超過營收等級與薪資表上限)
    /// </summary>
    public int GetWorkerPayMaxLevelUp(int salaryId, int lv)
    {
        // The total is computed but discarded; only the level count is returned.
        long total;
        return GetWorkerPayMax(salaryId, lv, out total);
    }

    /// <summary>
    /// 以目前金幣一次升到最高可升等級所需的薪資總和
    /// </summary>
    public long GetWorkerPayMaxSalary(int salaryId, int lv)
    {
        long total;
        GetWorkerPayMax(salaryId, lv, out total);
        return total;
    }

    /// <summary>
    /// Both public pay getters share this scan. It stops at the lower of the salary table's
    /// maxLevel and the player's revenue level.
    /// </summary>
    private int GetWorkerPayMax(int salaryId, int lv, out long total)
    {
        SalaryData salaryData = salaryDict[salaryId];
        long coin = UserManager.Instance.GetPlayerCoin();
        int limit = Mathf.Min(salaryData.maxLevel, UserManager.Instance.PlayerBasicData.revenue_level);
        int count = 0;
        total = 0;
        // Adds each next level's salary while the running total stays within the coin, and stops
        // at the first level that cannot be afforded. With coin 500 and salaries 100, 200, 300 for
        // the next three levels: 100 and 200 fit (total 300), adding 300 would make 600, so count
        // is 2 and total is 300. A worker already at the limit gets count 0 and total 0.
        for (int next = lv + 1; next <= limit; next++)
        {
            int salary = salaryData.GetSalary(next);
            if (total + salary > coin)
            {
                break;
            }
            total += salary;
            count++;
        }
        return count;
    }

    /// <summary>
    /// 此稀有度的店員合成所需碎片數
    /// </summary>
    public int GetWorkerCompoundPiece(int rate)
    {
        // The rarity is passed as the level of the worker_compound price row, so an unknown rarity
        // follows GetPrice's handling.
        return GetPriceByIdAndLevel(WORKER_COMPOUND_PRICE, rate);
    }

    public List<WorkerTalkInfoData> GetWorkerEventTalkIds(int workerId)
    {
        WorkerTalkData data;
        // An unknown worker gets a new empty list, so callers can iterate without a null check.
        return workerTalkDict.TryGetValue(workerId, out data) ? data.workerTalkInfoData : new List<WorkerTalkInfoData>();
    }

    public TutorialData GetTutorialDataByStep(int step)
    {
        TutorialData data;
        return tutorialDict.TryGetValue(step, out data) ? data : null;
    }
    #endregion

    #region 劇情
    public DramaData GetDramaDataById(int id)
    {
        DramaData data;
        return dramaDict.TryGetValue(id, out data) ? data : null;
    }

    public bool CheckWorkerHasDrama(int workerId)
    {
        // Runs the full drama scan each call.
        return GetWorkerRelateDramaId(workerId).Count > 0;
    }

    /// <summary>
    /// 此店員的劇情編號(依編號排序)
    /// </summary>
    public List<int> GetWorkerRelateDramaId(int workerId)
    {
        List<int> list = new List<int>();
        // Scans every drama for the matching relate_worker, then sorts the ids ascending.
        foreach (DramaData data in dramaDict.Values)
        {
            if (data.relate_worker == workerId)
            {
                list.Add(data.id);
            }
        }
        list.Sort();
        return list;
    }

    /// <summary>
    /// 此店員的劇情章節總數
    /// </summary>
    public int GetDramaCount(int workerId)
    {
        int count = 0;
        foreach (int id in GetWorkerRelateDramaId(workerId))
        {
            // Counts the entries of each related drama's arrayData; the ids come from dramaDict
            // itself, so the indexer finds them.
            count += dramaDict[id].arrayData.Count;
        }
        return count;
    }

    /// <summary>
    /// 所有劇情章節總數
    /// </summary>
    public int GetDramaCount()
    {
        int count = 0;
        foreach (DramaData data in dramaDict.Values)
        {
            count += data.arrayData.Count;
        }
        return count;
    }
    #endregion

    #region 顧客
    public Dictionary<int, CustomerData> GetCustomerData()
    {
        return customerDict;
    }

    public CustomerData GetCustomerDataById(int id)
    {
        CustomerData data;
        return customerDict.TryGetValue(id, out data) ? data : null;
    }

    /// <summary>
    /// 此營收等級已會出現的顧客
    /// </summary>
    public List<CustomerData> GetCustomerDataByRevenue(int revenueLevel)
    {
        List<CustomerData> list = new List<CustomerData>();
        foreach (CustomerData data in customerDict.Values)
        {
            if (data.GetLevelDataByAppear(revenueLevel) != null)
            {
                list.Add(data);
            }
        }
        return list;
    }

    public CustomerLevelData GetCustomerLevelData(int id, int lv)
    {
        // The id must exist: GetCustomerDataById returns null otherwise, and the call on that null
        // throws.
        return GetCustomerDataById(id).GetLevelDataByLv(lv);
    }

    /// <summary>
    /// 顧客在此營收等級的富有度(取不超過此等級的最高一筆)
    /// </summary>
    /// <summary>
    /// 顧客對此評價的評論
    /// </summary>
    public FansbookFileData GetFansbookFileData(int customerId, int commentType)
    {
        // First row matching both customer and comment type; null when none.
        return fansbookList.Find(d => d.customer_id == customerId && d.comment_type == commentType);
    }

    /// <summary>
    /// Relies on the load-time sort by level. The last row with level at or under revenueLevel
    /// wins; when every row is above it, the first (lowest) row is returned. With levels 1, 5, 10
    /// and revenue level 7, the level 5 row is used. A customer with no rich rows gives null.
    /// </summary>
    public CustomerRichData GetCustomerRichData(int id, int revenueLevel)
    {
        List<CustomerRichData> list;
        if (!customerRichDict.TryGetValue(id, out list))
        {
            return null;
        }
        CustomerRichData result = list[0];
        foreach (CustomerRichData data in list)
        {
            if (data.level <= revenueLevel)
            {
                result = data;
            }
        }
        return result;
    }

    /// <summary>
    /// 此營收等級會出現的顧客富有度總和
    /// </summary>
    public int GetCustomerRichDataByLevel(int revenueLevel)
    {
        int rich = 0;
        foreach (CustomerData data in GetCustomerDataByRevenue(revenueLevel))
        {
            // Every customer that appears at this level needs rich rows; a null result from
            // GetCustomerRichData would throw on .rich.
            rich += GetCustomerRichData(data.id, revenueLevel).rich;
        }
        return rich;
    }

    /// <summary>
    /// 隨機一句顧客閒聊(無條件的對話)
    /// </summary>
    public string GetCustomerRandomTalkId(int customerId)
    {
        return GetCustomerTalkId(customerId, true);
    }

    /// <summary>
    /// 隨機一句顧客事件對話(有條件的對話)
    /// </summary>
    public string GetCustomerEventTalkId(int customerId)
    {
        return GetCustomerTalkId(customerId, false);
    }

    /// <summary>
    /// Both public talk getters use this filter, differing only in which kind of line they keep.
    /// </summary>
    private string GetCustomerTalkId(int customerId, bool random)
    {
        CustomerTalkData data;
        if (!customerTalkDict.TryGetValue(customerId, out data))
        {
            return string.Empty;
        }
        List<string> talks = new List<string>();
        foreach (CustomerTalkInfoData info in data.customerTalkInfoData)
        {
            // condition_type 0 marks unconditional lines. random = true keeps those, and false
            // keeps every other condition type.
            if ((info.condition_type == 0) == random)
            {
                talks.Add(info.talk_id_string);
            }
        }
        // Random.Range with int arguments excludes the upper bound, so every index 0..Count-1 can
        // be picked. No matching line, or an unknown customer, gives string.Empty.
        return talks.Count > 0 ? talks[UnityEngine.Random.Range(0, talks.Count)] : string.Empty;
    }
    #endregion

    #region 道具
    public MaterialData GetMaterialData(int id)
    {
        MaterialData data;
        return materialDict.TryGetValue(id, out data) ? data : null;
    }

    /// <summary>
    /// 可訂貨的商品(有計價類型的商品), 新的清單
    /// </summary>
    public List<MaterialData> GetMaterialCanOrder()
    {
        List<MaterialData> list = new List<MaterialData>();
        foreach (MaterialData data in materialDict.Values)
        {
            // A row must pass DStore.Check.IsMaterial and have a positive price_type. The result
            // is a new list sorted by id.
            if (DStore.Check.IsMaterial(data.id) && data.price_type > 0)
            {
                list.Add(data);
            }
        }
        list.Sort((a, b) => a.id - b.id);
        return list;
    }

    /// <summary>
    /// 取出禮物中的自選禮包 [itemId, num, ...]
    /// </summary>
    public List<int> GetSelectGiftIds(List<int> itemArray)
    {
        List<int> list = new List<int>();
        // Reads [itemId, num] pairs, and the i + 1 < Count test drops a trailing id with no count.
        // Only items whose feature is "select" are copied with their count: [a, 2, b, 1] where
        // only b is selectable gives [b, 1].
        for (int i = 0; i + 1 < itemArray.Count; i += 2)
        {
            MaterialData data = GetMaterialData(itemArray[i]);
            if (data != null && data.feature == "select")
            {
                list.Add(itemArray[i]);
                list.Add(itemArray[i + 1]);
            }
        }
        return list;
    }

    public string GetPictureName(int id)
    {
        string name;
        return pictureDict.TryGetValue(id, out name) ? name : null;
    }

    public string GetPrefabName(int id)
    {
        string name;
        return prefabDict.TryGetValue(id, out name) ? name : null;
    }

    public BagCapacityData GetCapacityData(int id)
    {
        // Searches by row id, not level; an unknown id gives null.
        return bagCapacityList.Find(d => d.id == id);
    }

    /// <summary>
    /// 下一級倉庫容量(已是最高級時為 null)
    /// </summary>
    public BagCapacityData GetNextCapacityData(int id)
    {
        // An unknown current id counts as level 0, which returns the lowest row. Otherwise,
        // because the list is sorted by level, the first higher row is the next level, and null
        // means the top.
        BagCapacityData now = GetCapacityData(id);
        int level = now != null ? now.level : 0;
        return bagCapacityList.Find(d => d.level > level);
    }
    #endregion

    #region 外觀
    public AppearanceData GetAppearanceDataById(int id)
    {
        AppearanceData data;
        return appearanceDict.TryGetValue(id, out data) ? data : null;
    }

    public Dictionary<int, AppearanceData> GetAppearanceData()
    {
        return appearanceDict;
    }

    /// <summary>
    /// Builds a new list in dictionary order; callers sort it themselves if needed.
    /// </summary>
    public List<AppearanceData> GetAppearancesByType(int type)
    {
        List<AppearanceData> list = new List<AppearanceData>();
        foreach (AppearanceData data in appearanceDict.Values)
        {
            if (data.appearance_type == type)
            {
                list.Add(data);
            }
        }
        return list;
    }

    /// <summary>
    /// 外觀類型(依順序)
    /// </summary>
    public AppearanceTypeData[] GetAppearanceTypeData()
    {
        return appearanceTypeArray;
    }

    public int GetAppearanceTypeOrder(int type)
    {
        AppearanceTypeData data = Array.Find(appearanceTypeArray, d => d.appearance_type == type);
        // An unknown type gets order 0.
        return data != null ? data.order : 0;
    }
    #endregion

    #region 抽卡
    public Dictionary<int, GachaData> GetWorkerGachaData()
    {
        return workerGachaDict;
    }

    public Dictionary<int, GachaData> GetAppearanceGachaData()
    {
        return appearanceGachaDict;
    }

    public GachaData GetGachaDataById(int id)
    {
        GachaData data;
        // Worker gacha is searched first, so an id present in both tables resolves to the worker
        // entry.
        if (workerGachaDict.TryGetValue(id, out data) || appearanceGachaDict.TryGetValue(id, out data))
        {
            return data;
        }
        return null;
    }

    public List<GachaItemTypeData> GetGachaItemTypeData()
    {
        return gachaItemTypeList;
    }

    /// <summary>
    /// 抽卡池中此道具的類型
    /// </summary>
    public string GetWorkerGachaItemType(int gachaId, int itemId)
    {
        GachaData gacha = GetGachaDataById(gachaId);
        if (gacha != null)
        {
            // The first item with a matching itemId decides the type. An unknown gacha or item
            // gives string.Empty.
            foreach (GachaItemData item in gacha.GachaItemData())
            {
                if (item.itemId == itemId)
                {
                    return item.item_type;
                }
            }
        }
        return string.Empty;
    }

    public GachaInsuranceData GetGachaInsuranceDataByType(string insurance)
    {
        GachaInsuranceData data;
        // The null check avoids the Dictionary exception for a null key.
        return insurance != null && gachaInsuranceDict.TryGetValue(insurance, out data) ? data : null;
    }
    #endregion

    #region 購買
    public Dictionary<int, PurchaseData> GetPurchaseData()
    {
        // Live dictionaries; callers share the loaded data.
        return purchaseDict;
    }

    public Dictionary<int, PurchaseGiftData> GetPurchaseGiftData()
    {
        return purchaseGiftDict;
    }

    public PurchaseGiftData GetPurchaseGiftData(int id)
    {
        PurchaseGiftData data;
        return purchaseGiftDict.TryGetValue(id, out data) ? data : null;
    }

    /// <summary>
    /// 每日可兌換次數: 兌換表中得到此貨幣的筆數(第 n 次用第 n 筆)
    /// </summary>
    public IEnumerable<BuyShopFileData> GetBuyShopData()
    {
        return buyShopArray;
    }

    /// <summary>
    /// 可購買的 Buff (BuyBuffPanel)
    /// </summary>
    public IEnumerable<BuffData> GetBuffData()
    {
        return buffArray;
    }

    public int GetShopMaxTimes(BuyShopFileData.ShopType type)
    {
        // COIN counts rows with one fixed reward_type code; every other ShopType counts rows with
        // the other code.
        int rewardType = type == BuyShopFileData.ShopType.COIN ? 990001 : 990004;
        int count = 0;
        foreach (BuyShopFileData data in buyShopArray)
        {
            if (data.reward_type == rewardType)
            {
                count++;
            }
        }
        return count;
    }

    public GiftTypeFileData GetGiftDataByType(int type)
    {
        GiftTypeFileData data;
        return giftTypeDict.TryGetValue(type, out data) ? data : null;
    }

    /// <summary>
    /// Reads the player's current revenue level itself. It returns the last slot row with
    /// revenue_lv at or under it, or the first row when all are above.
    /// </summary>
    public SlotFileData GetSlotDataByLv()
    {
        int level = UserManager.Instance.PlayerBasicData.revenue_level;
        SlotFileData result = slotList[0];
        foreach (SlotFileData data in slotList)
        {
            if (data.revenue_lv <= level)
            {
                result = data;
            }
        }
        return result;
    }

    /// <summary>
    /// 輪盤的格子
    /// </summary>
    public List<RouletteData> GetRouletteData()
    {
        return rouletteList;
    }

    /// <summary>
    /// 此等級輪盤的花費
    /// </summary>
    public RouletteCostData GetRouletteCostByLv(int level)
    {
        // FindLast over the revenue_lv-sorted list gives the highest row not above the level, and
        // a level below every row falls back to the first. With rows at 1, 10, 20 and level 15,
        // the row at 10 is returned.
        return rouletteCostList.FindLast(d => d.revenue_lv <= level) ?? rouletteCostList[0];
    }

    public QuestFileData GetQuestDataById(int id)
    {
        QuestFileData data;
        return questDict.TryGetValue(id, out data) ? data : null;
    }
    #endregion

    #region 社交
    public int GetSocialLevelMaxExp()
    {
        // Reads the experience of the highest-lv row after the load-time sort.
        return socialLevelList[socialLevelList.Count - 1].experience;
    }

    public SocialLevelData GetSocialLevelByExp(int exp)
    {
        // Same scan as the revenue lookup: the last row whose experience threshold is reached.
        // Experience below every row gives the first row.
        SocialLevelData result = socialLevelList[0];
        foreach (SocialLevelData data in socialLevelList)
        {
            if (exp >= data.experience)
            {
                result = data;
            }
        }
        return result;
    }

    public SocialLevelData GetSocialLevelByLv(int lv)
    {
        return socialLevelList.Find(d => d.lv == lv);
    }

    /// <summary>
    /// 可送出第 count 份禮物所需的等級(表中沒有時為最高等級的下一級)
    /// </summary>
    public int GetSocialLevelByGiftCount(int count)
    {
        // Returns the first level, in lv order, whose socialGiftCount reaches count. With gift
        // counts 1, 1, 2, 3 for levels 1 to 4 and count 2, level 3 is returned. Past the table it
        // returns the top lv + 1, a level no row has.
        foreach (SocialLevelData data in socialLevelList)
        {
            if (data.socialGiftCount >= count)
            {
                return data.lv;
            }
        }
        return socialLevelList[socialLevelList.Count - 1].lv + 1;
    }

    public Dictionary<int, SocialBindingReward> GetSocialBindingRewardData()
    {
        return socialBindingRewardDict;
    }

    public SocialBindingReward GetSocialBindingRewardById(int id)
    {
        SocialBindingReward data;
        return socialBindingRewardDict.TryGetValue(id, out data) ? data : null;
    }

    public Dictionary<int, PersonalityTagFile> GetInterestFileData()
    {
        return interestDict;
    }

    public Dictionary<int, PersonalityTagFile> GetPersonalityFileData()
    {
        return personalityDict;
    }

    public Dictionary<int, StickerFile> GetAllSticker()
    {
        return stickerDict;
    }

    public RecordData GetRecordDataById(int id)
    {
        RecordData data;
        return recordDict.TryGetValue(id, out data) ? data : null;
    }

    /// <summary>
    /// 好友商店格數
    /// </summary>
    public int FriendShopCount()
    {
        // One cost row per friend shop slot, so the slot count is the array length.
        return friendShopCostArray.Length;
    }

    /// <summary>
    /// 需求格數
    /// </summary>
    public int NeedCount()
    {
        // Distinct ids in NeedCostData; repeated ids were collapsed at load.
        return needCostDict.Count;
    }

    /// <summary>
    /// 開啟此需求格的條件
    /// </summary>
    public OpenCostData GetNeedCost(int block)
    {
        OpenCostData data;
        return needCostDict.TryGetValue(block, out data) ? data : null;
    }

    public RegionData GetRegionDataById(string id)
    {
        RegionData data;
        // The null check avoids the Dictionary exception for a null key.
        return id != null && regionDict.TryGetValue(id, out data) ? data : null;
    }

    public IEnumerable<RegionData> GetRegionData()
    {
        return regionDict.Values;
    }
    #endregion

    #region 對戰
    public WarReward GetWarRewardDataByLevel(int revenueLevel)
    {
        // The last reward row whose revenue_level is at or under the given level, or the first row
        // when every row is above it.
        WarReward result = warRewardList[0];
        foreach (WarReward data in warRewardList)
        {
            if (data.revenue_level <= revenueLevel)
            {
                result = data;
            }
        }
        return result;
    }

    /// <summary>
    /// 此人數適用的名次區間: upper 不小於人數的最小一組(都小於時取最大一組)
    /// </summary>
    public List<WarSectionRankFile> GetWarSectionData(int total)
    {
        // Picks the smallest upper that is at least total, or the largest upper when none is. It
        // then returns every row with that upper, sorted by max. With uppers 10, 50, 100, a total
        // of 30 chooses 50 and a total of 200 chooses 100. An empty table leaves upper at
        // int.MinValue and returns an empty list.
        int upper = int.MaxValue;
        int maxUpper = int.MinValue;
        foreach (WarSectionRankFile data in warSectionRankList)
        {
            if (data.upper >= total && data.upper < upper)
            {
                upper = data.upper;
            }
            maxUpper = Mathf.Max(maxUpper, data.upper);
        }
        if (upper == int.MaxValue)
        {
            upper = maxUpper;
        }
        List<WarSectionRankFile> list = warSectionRankList.FindAll(d => d.upper == upper);
        list.Sort((a, b) => a.max - b.max);
        return list;
    }

    public List<int> GetWarRankDailyReward(int section, int stage, int rank)
    {
        // GetWarRankSection returns null for an unknown section and stage pair, and reading its
        // reward field then throws.
        return GetRankReward(GetWarRankSection(section, stage).daily_reward, rank);
    }

    public List<int> GetWarRankWeeklyReward(int section, int stage, int rank)
    {
        return GetRankReward(GetWarRankSection(section, stage).weekly_reward, rank);
    }

    private WarRankSectionFile GetWarRankSection(int section, int stage)
    {
        return warRankSectionList.Find(d => d.section == section && d.stage == stage);
    }

    /// <summary>
    /// 名次(或名次區間起點)對應的獎勵: 取不超過此名次的最大起點
    /// </summary>
    private static List<int> GetRankReward(Dictionary<int, List<int>> rewards, int rank)
    {
        // Picks the largest starting rank not above rank. With starts 1, 4, 11 and rank 7, the
        // entry at 4 is used. A rank below every start gives null.
        int key = int.MinValue;
        foreach (int start in rewards.Keys)
        {
            if (start <= rank && start > key)
            {
                key = start;
            }
        }
        return key != int.MinValue ? rewards[key] : null;
    }
    #endregion

    /// <summary>
    /// 音效設定(資料尚未讀入時也會被呼叫, 此時為 null)
    /// </summary>
    public AudioData GetAudioDataByName(string name)
    {
        AudioData data;
        // The audioDict null check lets this run before loadAllData, returning null then.
        return audioDict != null && audioDict.TryGetValue(name, out data) ? data : null;
    }
}
