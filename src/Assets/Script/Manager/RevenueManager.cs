/*
 * Works out the shop's coin income from the player's goods, customers, workers and active buffs,
 * and credits it to the player's coin. CalculateCustomerData and CalculatePrices each produce an
 * hourly figure, and CalculateRevenue(bool, DateTime) takes the smaller of the two and applies the
 * general buff. The interval overload splits a span at buff time points and sums rate times hours
 * per segment. Revenue() credits what was earned since the settle date, using revenueAdded so
 * coins are not added twice, and sets nextDate to the next buff change. Update calls Revenue()
 * whenever that time passes and, every 0.1 s of frame time, shows an estimate of coins gained
 * since the last credit.
 */
using UnityEngine;
using System.Collections.Generic;
using DataDefine;
using static GameData;
using static FileData;
using SimpleJSON;

/// <summary>
/// 管理收入
/// </summary>
public class RevenueManager : MonoBehaviour {

    #region singleton
    /// <summary>
    /// Set by the first Awake; any later instance destroys its own GameObject, so Instance keeps
    /// pointing at the first one.
    /// </summary>
    static RevenueManager instance = null;
    public static RevenueManager Instance { get { return instance; } }
    #endregion

    /// <summary>
    /// Hourly rate from the last Revenue() call; Update multiplies it by the hours elapsed since
    /// startDate to estimate coins not yet credited.
    /// </summary>
    private float earning;              // 目前每秒獲得收入
    /// <summary>
    /// Running total of coins Revenue() has added to the player's coin; GetEarning adds the
    /// uncredited estimate to it.
    /// </summary>
    public float earningBefore;         // 之前每秒獲得收益
    private PlayerBasicData revenueData;     // the player data whose coin holds revenueAdded
    private int revenueAdded;                // revenue since its settle date already added to that coin

    /// <summary>
    /// Reset to now on each Revenue() call, so Update's estimate only covers time after the last
    /// credit.
    /// </summary>
    private System.DateTime startDate;       // 計算開始日期
    /// <summary>
    /// Until the first Revenue() call this holds default(DateTime), so the first logged-in Update
    /// always triggers a recalculation.
    /// </summary>
    private System.DateTime nextDate;        // 下個時間點(Buff更新，來計算總收益)
    /// <summary>
    /// passTime accumulates frame time; once it exceeds updateTime, Update refreshes the displayed
    /// coin and sets it back to zero.
    /// </summary>
    private float passTime = 0.0f;
    private float updateTime = .1f; // Revenue Update時間
    /// <summary>
    /// Gates the diagnostic text appended to printStr, which RevenueCalculate and Revenue() print.
    /// </summary>
    bool bLogAll = false;
    string printStr = string.Empty;

    /// <summary>
    /// Hours since startDate scaled by the time_multiple config value; refreshed by Update and read
    /// by GetEarning.
    /// </summary>
    float calculateTimePass = 0.0f;                 // 利用運算，計算出上面的參數

    Dictionary<int, float> flowDict;

    public RevenueManager() {
    }

    void Awake() {
        if (instance == null) {
            instance = this;

            earning = 0;
            startDate = DNetworkManager.Now;
            flowDict = new Dictionary<int, float>();
        } else if (instance != this) {
            Destroy(this.gameObject);
        }
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Expands an id into the ids a buff may be keyed by, most specific first. A material id also
    /// yields itself rounded down to the hundred and to the thousand (123456 gives 123456, 123400,
    /// 123000); a customer id yields itself and its hundred (5678 gives 5678, 5600); a worker id
    /// yields its zodiac and zodiac_type from its data. Zero and any other id give just themselves,
    /// which lets callers pass 0 for an unused side.
    /// </summary>
    public int[] GetAllIDs(int id) {
        if (id == 0) {
            return new int[] { id };
        } else if (DStore.Check.IsMaterial(id)) {
            return new int[] { id, id - (id % 100), id - (id % 1000) };
        } else if (DStore.Check.IsCustomer(id)) {
            return new int[] { id, id - (id % 100) };
        } else if (DStore.Check.IsWorker(id)) {
            var tmp = DataManager.Instance.GetWorkerDataById(id);
            return new int[] { id, tmp.zodiac, tmp.zodiac_type } ;
        } else {
            return new int[] { id };
        }
    }
    /// <summary>
    /// Note the argument order: assign is looked up as the material side and target as the customer
    /// side.
    /// </summary>
    public StatusEffect GetStatusEffect(Dictionary<string, StatusEffect> status, int target, int assign) {
        return GetMaterialAndCustomerStatusEffect(status, assign, target);
    }
    public StatusEffect GetTargetStatusEffect(Dictionary<string, StatusEffect> status, int target) {
        return GetMaterialAndCustomerStatusEffect(status, 0, target);
    }
    public StatusEffect GetAssignStatusEffect(Dictionary<string, StatusEffect> status, int assign) {
        return GetMaterialAndCustomerStatusEffect(status, assign, 0);
    }
    /// <summary>
    /// Tries every pairing of the material's expanded ids with the customer's, looking each up
    /// under BuffManager.GetID(customer, material); every match adds its addition and multiplies in
    /// its multiple. A material giving three ids and a customer giving two make six lookups;
    /// passing 0 for one side pairs the other side's ids with 0 only.
    /// </summary>
    public StatusEffect GetMaterialAndCustomerStatusEffect(Dictionary<string, StatusEffect> status, int material_id, int customer_id) {
        bool bLog = false;
        StatusEffect res = new StatusEffect();
        var material_ids = GetAllIDs(material_id);
        var customer_ids = GetAllIDs(customer_id);

        // Logging here needs both the local bLog and bLogAll to be true.
        if (bLog && bLogAll) {
            printStr += "\t|\t|_ GetMaterialAndCustomerStatusEffect : " + material_id + " : " + customer_id + "\n";
        }

        for (int i = 0; i < material_ids.Length; ++i) {
            var m_id = material_ids[i];
            for (int j = 0; j < customer_ids.Length; ++j) {
                var c_id = customer_ids[j];
                var id = BuffManager.GetID(c_id, m_id);
                if (bLog && bLogAll) {
                    printStr += "\t|\t|\t|_ id " + id;
                }
                if (status.ContainsKey(id)) {
                    if (bLog && bLogAll) {
                        printStr += " ContainsKey";
                    }
                    res.addition += status[id].addition;
                    res.multiple *= status[id].multiple;

                }
                if (bLog && bLogAll) {
                    printStr += "\n";
                }
            }
        }
        return res;
    }
    /// <summary>
    /// Same accumulation with the customer side fixed at 0, so only entries keyed to the material,
    /// its hundred or its thousand group count.
    /// </summary>
    public StatusEffect GetMaterialStatusEffect(Dictionary<string, StatusEffect> status, int material_id) {
        bool bLog = false;
        StatusEffect res = new StatusEffect();
        var material_ids = GetAllIDs(material_id);

        if (bLog && bLogAll) {
            printStr += "\t|\t|_ GetMaterialStatusEffect : \n";
        }
        for (int i = 0; i < material_ids.Length; ++i) {
            var m_id = material_ids[i];

            var id = BuffManager.GetID(0, m_id);
            if (bLog && bLogAll) {
                printStr += "\t|\t|\t|_ id " + id;
            }
            if (status.ContainsKey(id)) {
                if (bLog && bLogAll) {
                    printStr += " ContainsKey";
                }
                res.addition += status[id].addition;
                res.multiple *= status[id].multiple;
            }
            if (bLog && bLogAll) {
                printStr += "\n";
            }
        }
        return res;
    }
    /// <summary>
    /// Customer-side counterpart: each expanded customer id is paired with material 0.
    /// </summary>
    public StatusEffect GetCustomerStatusEffect(Dictionary<string, StatusEffect> status, int customer_id) {
        StatusEffect res = new StatusEffect();
        var customer_ids = GetAllIDs(customer_id);

        for (int j = 0; j < customer_ids.Length; ++j) {
            var c_id = customer_ids[j];
            var id = BuffManager.GetID(c_id, 0);
            if (status.ContainsKey(id)) {
                res.addition += status[id].addition;
                res.multiple *= status[id].multiple;
            }
        }
        return res;
    }

    /// <summary>
    /// Parallel to customer_skills: entry i of each list is passed together to
    /// BuffManager.GetStatusEffect, and results are keyed by the customer_buffs entry.
    /// CalculateCustomerData uses the three pairs for speed, friend and visits, in that order.
    /// </summary>
    static List<int> customer_buffs = new List<int>() { 
        814500,
        815000,
        815500,
    };
    static List<int> customer_skills = new List<int>() { 
        684500,
        685000,
        685500,
    };

    /// <summary>
    /// For each buff pair, keeps only the TARGET_ALL entry, the part that applies to every
    /// customer; a pair without one stays at addition 0 and multiple 1.
    /// </summary>
    public BuffEffect AllCustomerEffect(System.DateTime now) {
        var add = new Dictionary<int, float>();
        var mul = new Dictionary<int, float>();

        // A length mismatch is only logged; the loop then stops at the shorter list.
        if( customer_buffs.Count != customer_skills.Count ) {
            Debug.LogError("customer_buffs and customer_skills is diff" );
        }
        for(int i = 0; i < customer_buffs.Count && i < customer_skills.Count; ++i ) {
            var c_id = customer_buffs[i];
            var s_id = customer_skills[i];
            var customerStatus = BuffManager.Instance.GetStatusEffect(c_id, s_id, now);
            add[c_id] = 0f;
            mul[c_id] = 1f;

            if (customerStatus.ContainsKey(StatusEffect.TARGET_ALL)) {
                add[c_id] += customerStatus[StatusEffect.TARGET_ALL].addition;
                mul[c_id] *= customerStatus[StatusEffect.TARGET_ALL].multiple;
            }
        }

        return new BuffEffect() { addition = add, multiple = mul };
    }
    /// <summary>
    /// Like AllCustomerEffect, but each pair's statuses are filtered through
    /// GetCustomerStatusEffect, so only entries keyed to this customer id or its hundred group
    /// count.
    /// </summary>
    public BuffEffect CustomerEffect(System.DateTime now, int customer_id) {
        var add = new Dictionary<int, float>();
        var mul = new Dictionary<int, float>();

        if( customer_buffs.Count != customer_skills.Count ) {
            Debug.LogError("customer_buffs and customer_skills is diff" );
        }
        for (int i = 0; i < customer_buffs.Count && i < customer_skills.Count; ++i) {
            var c_id = customer_buffs[i];
            var s_id = customer_skills[i];
            var customerStatus = BuffManager.Instance.GetStatusEffect(c_id, s_id, now);
            var customerEffect = GetCustomerStatusEffect(customerStatus, customer_id);
            add[c_id] = customerEffect.addition;
            mul[c_id] = customerEffect.multiple;
        }
        return new BuffEffect() { addition = add, multiple = mul };
    }

    /// <summary>
    /// Adds the additions and multiplies the multiples found under either id in both effects, then
    /// returns a percentage, (100 + add) * multiple. With add 20 and multiple 1.5 the result is
    /// 180; with no entries it is 100, the same value used when buffs are off.
    /// </summary>
    public float EffectCombine(int statusType, int skillType, BuffEffect allCustomerEffect, BuffEffect customerEffect) {
        float add = 0f;
        if (customerEffect.addition.ContainsKey(statusType)) {
            add += customerEffect.addition[statusType];
        }
        if (customerEffect.addition.ContainsKey(skillType)) {
            add += customerEffect.addition[skillType];
        }
        if (allCustomerEffect.addition.ContainsKey(statusType)) {
            add += allCustomerEffect.addition[statusType];
        }
        if (allCustomerEffect.addition.ContainsKey(skillType)) {
            add += allCustomerEffect.addition[skillType];
        }

        float multiple = 1.0f;
        if (customerEffect.multiple.ContainsKey(statusType)) {
            multiple *= customerEffect.multiple[statusType];
        }
        if (customerEffect.multiple.ContainsKey(skillType)) {
            multiple *= customerEffect.multiple[skillType];
        }
        if (allCustomerEffect.multiple.ContainsKey(statusType)) {
            multiple *= allCustomerEffect.multiple[statusType];
        }
        if (allCustomerEffect.multiple.ContainsKey(skillType)) {
            multiple *= allCustomerEffect.multiple[skillType];
        }
        return (100 + add) * multiple;
    }

    /// <summary>
    /// 計算物品的價格
    /// </summary>
    ///   true : 套Buff算
    ///   false : 不套Buff算
    /// <returns></returns>
    Revenue.PriceData CalculatePrices(bool bStatus, System.DateTime now_date) {
        // Prices each owned good as round(price * (100 + add) / 100 * multiple), where add and
        // multiple gather the TARGET_ALL price buff, material-group price buffs and the worker
        // sales bonus for that good. A good priced 50 with add 20 and multiple 1.5 gives 90. The
        // sum of all prices is the goods-side figure CalculateRevenue compares with customer
        // revenue.
        int totalPrice = 0;
        if (bLogAll) {
            printStr += "\tCalculatePrices\n";
        }
        var prices = new Dictionary<int, int>();

        // 玩家的物品
        var playerGood = UserManager.Instance.PlayerGoodData;
        // 商品價格的Buff
        var priceStatus = BuffManager.Instance.GetStatusEffect(813500, 683500, now_date);
        // 店員的Sales
        var sales = UserManager.Instance.GetWorkerSales();

        foreach (var kv in playerGood.goodDict) {
            int id = kv.Key;
            Good good = kv.Value;
            float basePrice = good.price;
            float add = 0.0f;
            float multiple = 1.0f;

            // Buffs and sales apply only when bStatus is set and at least one price status exists;
            // with no price status, worker sales are not added either.
            if (bStatus && priceStatus.Count > 0) {


                if (priceStatus.ContainsKey(StatusEffect.TARGET_ALL)) {
                    var tmp = priceStatus[StatusEffect.TARGET_ALL];
                    add += tmp.addition;
                    multiple *= tmp.multiple;
                }


                // Only material-side keys are checked, so price entries keyed to a customer are
                // not counted for goods.
                var tmpStatus = GetMaterialStatusEffect(priceStatus, id);

                add += tmpStatus.addition;
                multiple *= tmpStatus.multiple;

                if (sales.ContainsKey(id)) {
                    add += sales[id];
                }
            }

            if (bLogAll) {
                printStr += "\t|_" + id + " : " + basePrice + " * (100 + " + add + ") / 100 * " + multiple + " = " + Mathf.RoundToInt(basePrice * (100 + add) / 100f * multiple) + "\n";
            }
            int tmpPrice = Mathf.RoundToInt(basePrice * (100 + add) / 100f * multiple);
            totalPrice += tmpPrice;
            // Keys come from goodDict, so each good id is added once.
            prices.Add(id, tmpPrice);
        }
        return new Revenue.PriceData() { dict = prices, sales = sales, revenue = totalPrice };
    }
    /// <summary>
    /// 計算客人的參數
    /// </summary>
    /// <param name="bStatus"></param>
    /// <param name="now_date"></param>
    /// <returns></returns>
    public Revenue.AllCustomerCalculateData CalculateCustomerData(bool bStatus, System.DateTime now_date) {
        // For each customer the player has, derives flow and rich values from customer buffs, then
        // scales the totals by the workers' total speed and friendliness against the revenue
        // level's need_spd and need_fri. The product of the four is the customer-side hourly
        // revenue.
        var revenue_level = UserManager.Instance.PlayerBasicData.revenue_level;
        var datas = new Dictionary<int, Revenue.CustomerCalculateData>();
        var customerBuff = AllCustomerEffect(now_date);
        var playerCustomers = UserManager.Instance.PlayerCustomerData;
        RevenueLevelData revenueLevelData = DataManager.Instance.GetRevenueLevelDataByLevel(revenue_level);
        int totalSpeed = UserManager.Instance.GetTotalSpeed(now_date, bStatus);
        int totalFriendly = UserManager.Instance.GetTotalFriendly(now_date, bStatus);
        float sum_visits = 0f;
        if (bLogAll) {
            printStr += "\tCalculateCustomerData\n";
        }
        if (bLogAll) {
            printStr += "\t|_total speed: " + totalSpeed + "\n";
        }
        if (bLogAll) {
            printStr += "\t|_total friend: " + totalFriendly + "\n";
        }



        // base_flow is shared by every customer; only buffs make their flows differ.
        float base_flow = ConfigManager.GetData("customer_flow");
        float all_flow = 0.0f;
        float all_rich = 0.0f;
        foreach (var kv in playerCustomers) {
            int customerId = kv.Key;
            int playerCustomerLevel = kv.Value;

            var richData = DataManager.Instance.GetCustomerRichData(customerId, revenue_level);
            var customerData = DataManager.Instance.GetCustomerDataById(customerId);
            // Customers without data or level data are logged and left out of every total and of
            // dict.
            if (customerData == null) {
                Debug.Log("Empty customer data : " + customerId);
                continue;
            }
            CustomerLevelData customerLevelData = customerData.GetLevelDataByLv(playerCustomerLevel);
            if (customerLevelData == null) {
                Debug.Log("Empty customer level data : " + playerCustomerLevel);
                continue;
            }
            var customer = CustomerEffect(now_date, customerId);
            // Without buffs all three are 100, so flow is base_flow and rich is the level's rich
            // value.
            float speed = bStatus ? EffectCombine(814500, 684500, customerBuff, customer) : 100;
            float friend = bStatus ? EffectCombine(815000, 685000, customerBuff, customer) : 100;
            float visits = bStatus ? EffectCombine(815500,685500, customerBuff, customer) : 100;
            // The percentages become factors: base_flow 10 with visits 120 and speed 150 gives 10
            // * 1.2 * 1.5 = 18. Using 1.0 when a value is exactly 100 gives the same result as
            // dividing.
            float flow = base_flow * ((visits != 100) ? visits / 100 : 1.0f) * ((speed != 100) ? speed / 100 : 1.0f);
            float rich = richData.rich * ((friend != 100) ? friend / 100 : 1.0f);

            Revenue.CustomerCalculateData data = new Revenue.CustomerCalculateData() { id = customerId, lv = playerCustomerLevel, flow = flow, rich = rich };
            all_flow += flow;
            all_rich += rich;
            // sum_visits collects the same values as all_flow, so people equals the total flow.
            sum_visits += flow;
            if (bLogAll) {
                printStr += "\t|\t|_ customer : " + data.id + "(" + data.lv + ") = " + data.rich + " x " + data.flow + "\n";
            }
            datas.Add(customerId, data);
        }

        var revenueLevelData2 = DataManager.Instance.GetRevenueLevelDataByLevel(UserManager.Instance.PlayerBasicData.revenue_level);

        int need_spd = revenueLevelData.need_spd;
        int need_fri = revenueLevelData.need_fri;

        // Worker totals enter through a square root, so doubling totalSpeed raises flow_mul by
        // about 1.41 rather than 2; when coefficient * totalSpeed equals need_spd the factor is 1.
        float flow_mul = Mathf.Sqrt(revenueLevelData.coefficient * totalSpeed / need_spd);
        float rich_mul = Mathf.Sqrt(revenueLevelData.coefficient * totalFriendly / need_fri);
        return new Revenue.AllCustomerCalculateData() {
            dict = datas,
            flow = all_flow,
            flow_mul = flow_mul,
            rich = all_rich,
            rich_mul = rich_mul,
            revenue = all_flow * flow_mul * all_rich * rich_mul,
            people = sum_visits,
        };
    }
    /// <summary>
    /// 計算營收 Base Revenue Calculation
    /// </summary>
    Revenue.RevenueCalculateData CalculateRevenue(bool bStatus, System.DateTime now_date) {
        // Hourly revenue at one moment: the lower of customer revenue and goods revenue, so the
        // smaller side limits income. With customers 500 and goods 300 the base is 300; a general
        // buff with addition 10 and multiple 2 then gives 300 * 110 / 100 * 2 = 660. With bStatus
        // false every buff is skipped, which RevenueCalculate uses for the unbuffed figure.
        if (bLogAll) {
            printStr += "CalculateRevenue: status(" + bStatus + ") date : " + now_date + "\n";
        }
        float individualEarning = 0;

        var generalStatus = BuffManager.Instance.GetStatusEffect(813000, 683000, now_date);
        var customerDatas = CalculateCustomerData(bStatus, now_date);
        var prices = CalculatePrices(bStatus, now_date);

        float earningPerHour = Mathf.Min(customerDatas.revenue, prices.revenue);
        if (bLogAll) {
            printStr += "earningPerHour : " + earningPerHour + "\n";
        }
        
        individualEarning += earningPerHour;
        if (bStatus && generalStatus.ContainsKey(StatusEffect.TARGET_ALL)) {
            var tmpStatus = generalStatus[StatusEffect.TARGET_ALL];
            individualEarning = individualEarning * (100 + tmpStatus.addition) / 100 * tmpStatus.multiple;
        }
        // Records the inputs behind this figure; the interval overload copies these parts into
        // each segment's entry.
        JSONNode outputDetail = new JSONObject();
        outputDetail["status"] = BuffManager.Instance.GetCurrentBuff(now_date).GetJson();
        outputDetail["customerData"] = customerDatas.GetJson();
        outputDetail["prices"] = prices.GetPriceJson();
        outputDetail["sales"] = prices.GetSalesJson();
        outputDetail["worker"] = new JSONObject();
        outputDetail["worker"]["spd"] = UserManager.Instance.GetTotalSpeed(now_date, bStatus);
        outputDetail["worker"]["fri"] = UserManager.Instance.GetTotalFriendly(now_date, bStatus);
        outputDetail["skill"] = UserManager.Instance.PlayerWorkerData.GetSkillJson();

        if (bLogAll) {
            printStr += "Revenue : " + (Mathf.RoundToInt(individualEarning)) + "\n";
        }
        if (bLogAll) {
            printStr += "flow : " + customerDatas.flow + " / " + customerDatas.flow_mul + "\n";
        }
        if (bLogAll) {
            printStr += "rich : " + customerDatas.rich + " / " + customerDatas.rich_mul + "\n";
        }

        // earning and revenue carry the same value; flow and rich already include the worker
        // multipliers.
        return new Revenue.RevenueCalculateData() {
            earning = individualEarning,
            revenue = individualEarning,
            flow = customerDatas.flow * customerDatas.flow_mul,
            rich = customerDatas.rich * customerDatas.rich_mul,
            people = customerDatas.people,
            detail = outputDetail,
        };
    }
    /// <summary>
    /// 計營收 By PlayerBasic.SettleDate - now_date
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <returns></returns>
    Revenue.RevenueCalculateData CalculateRevenue(System.DateTime start, System.DateTime end) {
        // Integrates the hourly rate over start to end: the buff timeline splits the span at its
        // time points, and each segment's rate with buffs on is multiplied by its length in hours.
        // Segments of 2 h at 100 and 1 h at 160 give earning 360. flow and rich come back as
        // time-weighted averages. Any exception is logged and a default-constructed result
        // returned.
        try {
            JSONNode outputDetail = new JSONObject();
            float allEarning = 0.0f;
            float allTimePass = 0.0f;

            float allFlow = 0.0f;
            float allRich = 0.0f;

            BuffTimeListData buffLine = BuffManager.Instance.GetBuffTimeLine(start, end);
            List<GameData.BuffTime> dataList = buffLine.list;

            outputDetail["timeline"] = buffLine.GetJson();
            outputDetail["detail"] = new JSONArray();

            // Adjacent points are paired, so fewer than two points leave every total at zero;
            // equal times make an empty segment and are skipped.
            for (int i = 0; i < dataList.Count - 1; ++i) {
                if (dataList[i].time == dataList[i + 1].time) {
                    continue;
                }

                // Sampling at the midpoint rather than at a boundary keeps the evaluation inside
                // the segment, away from the points where the buff set changes.
                System.DateTime now_date = new System.DateTime((dataList[i].time.Ticks + dataList[i + 1].time.Ticks) / 2);

                float totalSecond = DStore.Date.TimeDiff(dataList[i].time, dataList[i + 1].time);
                // TimeDiff's result is treated as seconds; dividing by 3600 gives hours, matching
                // the hourly rate.
                float timePass = System.Convert.ToSingle(totalSecond / 3600.0f);
                allTimePass += timePass;

                Debug.Log("TimePass : " + totalSecond + ", Float : " + timePass + " ,  total : " + allTimePass);
                var individualRve = CalculateRevenue(true, now_date);

                if (bLogAll) {
                    Debug.Log("\t|_ get " + individualRve + " between " + dataList[i].time + " to " + dataList[i + 1].time);
                }


                allEarning += individualRve.revenue * timePass;

                allFlow += individualRve.flow * timePass;
                allRich += individualRve.rich * timePass;

                JSONObject tmp = new JSONObject();
                tmp["startDate"] = DStore.Date.DateTimeToJsString(dataList[i].time);
                tmp["endDate"] = DStore.Date.DateTimeToJsString(dataList[i + 1].time);
                tmp["time_pass"] = totalSecond;
                tmp["revenue"] = individualRve.revenue;
                tmp["earning"] = individualRve.revenue * timePass;
                tmp["status"] = individualRve.detail["status"];
                tmp["customerData"] = individualRve.detail["customerData"];
                tmp["prices"] = individualRve.detail["prices"];
                tmp["sales"] = individualRve.detail["sales"];
                tmp["worker"] = individualRve.detail["worker"];
                tmp["skill"] = individualRve.detail["skill"];

                outputDetail["detail"].Add(tmp);
            }
            // The threshold is one second in hours (1/3600); shorter spans report zero instead of
            // dividing by a near-zero total. Flows of 10 over 2 h and 16 over 1 h average to (20 +
            // 16) / 3 = 12.
            float flow = (Mathf.Abs(allTimePass) < 0.0002777777777777f) ? 0.0f : (allFlow / allTimePass);
            float rich = (Mathf.Abs(allTimePass) < 0.0002777777777777f) ? 0.0f : (allRich / allTimePass);
            // A NaN from any segment would carry through the sums, so it is replaced by zero.
            if (float.IsNaN(flow)) {
                flow = 0.0f;
            }
            if (float.IsNaN(rich)) {
                rich = 0.0f;
            }

            return new Revenue.RevenueCalculateData() {
                earning = allEarning,
                flow = flow,
                rich = rich,
                detail = outputDetail,
            };
        } catch (System.Exception ex) {
            Debug.LogError(ex);
            return new Revenue.RevenueCalculateData();
        }
    }

    /// <summary>
    /// Scores popularity without buffs: for each customer, counts its favorite goods that the
    /// player owns with a price above zero, and adds round(60 * owned / favorites * flow * rich).
    /// Entries come from CalculateCustomerData, which only keeps customers whose data and level
    /// data were found. 60 * owned / favorites is integer arithmetic done first: 2 of 3 favorites
    /// gives 40, 2 of 7 gives 17, and the favorite list must not be empty.
    /// </summary>
    public int GetPopularity() {
        int total = 0;
        var datas = CalculateCustomerData(false, DNetworkManager.Now);
        var playerGood = UserManager.Instance.PlayerGoodData;
        foreach ( var kv in datas.dict) {
            var customerData = DataManager.Instance.GetCustomerDataById(kv.Value.id);
            var lvData = customerData.GetLevelDataByLv(kv.Value.lv);
            //#.# GoodHot = int整數[ 60 *（消費者偏好品項數量/消費者偏好品項上限）* 消費者客流 * 受歡迎程度(奇怪的100不要在乘進來）]
            int GoodHot = 0;
            foreach (var good in lvData.favorite) {
                if( playerGood.goodDict.ContainsKey(good)){
                    if(playerGood.goodDict[good].price > 0) {
                        ++GoodHot;
                    }
                }
            }
            total += Mathf.RoundToInt(60 * GoodHot / lvData.favorite.Count * kv.Value.flow * kv.Value.rich);
        }
        return total;
    }
    /// <summary>
    /// Builds a settlement summary: the current hourly rate with and without buffs, and the
    /// earnings from SettleDate onward. When more than offline_max_day days have passed, the span
    /// ends at SettleDate plus that many days, so 10 days away with a limit of 3 counts 3 days.
    /// Per-segment detail is included only when revenue_calculate matches revenue_debug or
    /// revenue_verify; otherwise detail is an empty object.
    /// </summary>
    public Revenue.RevenueCalculateData RevenueCalculate() {
        // Cleared so the log printed below covers only this calculation.
        printStr = string.Empty;
        var client_date = DNetworkManager.Now;
        float hour_limit = ConfigManager.GetData("offline_max_day").AsFloat;
        var startString = DStore.Date.DateTimeToJsString(UserManager.Instance.PlayerBasicData.SettleDate);
        var lastDate = ((client_date - UserManager.Instance.PlayerBasicData.SettleDate).TotalDays > hour_limit) ?
            UserManager.Instance.PlayerBasicData.SettleDate.AddDays(hour_limit) : client_date;
        var endString = DStore.Date.DateTimeToJsString(lastDate);

        var currentCalculate = CalculateRevenue(true, client_date);
        var origCalculate = CalculateRevenue(false, client_date);
        var offlineCalculate = CalculateRevenue(UserManager.Instance.PlayerBasicData.SettleDate, lastDate);

        float earning = offlineCalculate.earning;

        JSONNode outputDetail = new JSONObject();
        int calstats = ConfigManager.GetData("revenue_calculate").AsInt;
        Debug.Log("RevenueCalculate stats : " + calstats);
        if( calstats == ConfigManager.GetData("revenue_debug").AsInt || 
            calstats == ConfigManager.GetData("revenue_verify").AsInt) 
        {
            outputDetail = offlineCalculate.detail;
        }
        if(bLogAll) {
            Debug.Log(printStr);
        }

        return new Revenue.RevenueCalculateData() {
            startDate = startString,
            endDate = endString,
            earning = offlineCalculate.earning,
            revenue = currentCalculate.revenue,
            revenue_no_buff = origCalculate.revenue,
            people = currentCalculate.people,
            flow = offlineCalculate.flow,
            rich = offlineCalculate.rich,
            detail = outputDetail,
        };
    }

    // 營收更新
    public void Revenue() {
        // Recomputes the hourly rate, schedules the next recalculation at the next buff change,
        // and credits coins earned since SettleDate.
        try {
            // 目前每小時收益
            earning = CalculateRevenue(true, DNetworkManager.Now).revenue;
            UIManager.Instance.RevenueChange(Mathf.RoundToInt(earning));

            // 下次更新時間
            nextDate = BuffManager.Instance.GetNextStatus();
            printStr = string.Empty;
            if (bLogAll) {
                var data = BuffManager.Instance.GetCurrentBuff(DNetworkManager.Now);
                foreach (var buff in data.list) {
                    printStr += "GameData.Buff :\n";
                    printStr += "\t|_" + buff.id + " type(" + buff.statusType + ") , all(" + buff.all + ")\n";
                    printStr += "\t|\t|_ assign : ";
                    foreach (var id in buff.assign) {
                        printStr += id + ", ";
                    }
                    printStr += "\n";
                    printStr += "\t|\t|_ target : ";
                    foreach (var id in buff.target) {
                        printStr += id + ", ";
                    }
                    printStr += "\n";
                }
            }
            if (bLogAll) {
                Debug.Log(printStr);
            }
            // revenueAdded only counts against the data object it was accumulated for.
            if (UserManager.Instance.PlayerBasicData != revenueData) {
                revenueData = UserManager.Instance.PlayerBasicData;     // a coin from the server holds none of it yet
                revenueAdded = 0;
            }
            System.DateTime start = UserManager.Instance.PlayerBasicData.SettleDate;
            // startDate moves to now, restarting Update's estimate from this credit.
            startDate = DNetworkManager.Now;

            // The whole span from SettleDate is recomputed on every call, and only the part not
            // yet credited is added: totals of 120 and then 150 credit 120 and then 30.
            var dataInSecond = CalculateRevenue(start, startDate);
            int tmp = Mathf.RoundToInt(dataInSecond.earning) - revenueAdded;   // only what the coin does not hold yet
            revenueAdded += tmp;

            if (bLogAll) {
                printStr += "get " + tmp + " between " + start + " to " + startDate + " , earning : " + earning + "\n";
            }
            UserManager.Instance.PlayerBasicData.coin += tmp;
            earningBefore += tmp;
        } catch (System.Exception ex) {
            // Errors are logged and swallowed; a failure before nextDate is set leaves it in the
            // past, so Update calls this again on the next frame.
            Debug.LogError(ex);
        }
    }
    // Update is called once per frame
    public void Update() {
        // Nothing runs until the account is logged in.
        if (AccountManager.Instance.IsLogin) {
            // Full recalculation happens only once a buff change time has passed, not every frame.
            if (DNetworkManager.Now > nextDate) {
                Revenue(); // 會影響收入，滿麻煩的
            }

            passTime += Time.deltaTime;
            // With 30 minutes since startDate, time_multiple 1 and earning 200, revenue_coin
            // becomes floor(0.5 * 200) = 100.
            if (passTime > updateTime) {
                calculateTimePass = System.Convert.ToSingle(DStore.Date.TimeDiff(DNetworkManager.Now, startDate) / 3600.0f) * ConfigManager.GetData("time_multiple").AsInt;
                UserManager.Instance.PlayerBasicData.revenue_coin = Mathf.FloorToInt(calculateTimePass * earning);
                // The displayed coin is credited coin plus pre_coin plus the estimate, minus the
                // offline earning held in PlayerOfflineData.
                UIManager.Instance.MainCoinChange(UserManager.Instance.PlayerBasicData.coin + UserManager.Instance.PlayerBasicData.pre_coin + UserManager.Instance.PlayerBasicData.revenue_coin - UserManager.Instance.PlayerOfflineData.earning);
                passTime = 0f;
            }
        }
    }

    /// <summary>
    /// Credited coins plus the estimate since the last credit; calculateTimePass comes from the
    /// last Update refresh, so the estimate can trail by up to one refresh interval.
    /// </summary>
    public float GetEarning() {
        return earningBefore + calculateTimePass * earning;
    }
}
