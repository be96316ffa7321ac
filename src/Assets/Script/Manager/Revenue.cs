/*
 * Holds the results of the revenue calculation as plain fields and turns them into SimpleJSON.
 * Each GetJson method copies fields one by one; per-item dictionaries become JSON objects keyed by
 * the id as a string.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// 營收計算的資料 (RevenueManager 算出，送給 Server 結算)
/// </summary>
public static class Revenue {

    /// <summary>
    /// 物品價格 (CalculatePrices)
    /// </summary>
    public class PriceData {
        public Dictionary<int, int> dict;       // 物品 id : 套用 Buff 後的價格
        public Dictionary<int, float> sales;    // 店員 Sales 類別 : 加成
        public int revenue;                     // 價格總和 (每小時可賣出的上限)

        /// <summary>
        /// JSON object keys are strings, so item id 12 becomes key "12" with its buffed price as
        /// value.
        /// </summary>
        public JSONNode GetPriceJson() {
            JSONNode json = new JSONObject();
            foreach (var kv in dict) {
                json[kv.Key.ToString()] = kv.Value;
            }
            return json;
        }

        /// <summary>
        /// Same layout for sales bonuses: class number as string key, bonus as value.
        /// </summary>
        public JSONNode GetSalesJson() {
            JSONNode json = new JSONObject();
            foreach (var kv in sales) {
                json[kv.Key.ToString()] = kv.Value;
            }
            return json;
        }
    }

    /// <summary>
    /// 一種客人的參數
    /// </summary>
    public class CustomerCalculateData {
        public int id;          // 客人 id
        public int lv;          // 客人等級
        public float flow;      // 客流
        public float rich;      // 財力
    }

    /// <summary>
    /// 所有客人的參數 (CalculateCustomerData)
    /// </summary>
    public class AllCustomerCalculateData {
        public Dictionary<int, CustomerCalculateData> dict;
        public float flow;          // 客流總和
        public float flow_mul;      // 客流倍率(店員速度)
        public float rich;          // 財力總和
        public float rich_mul;      // 財力倍率(店員親和)
        public float revenue;       // flow * flow_mul * rich * rich_mul
        public float people;        // 每小時人數

        /// <summary>
        /// Totals sit at the top level, and each customer type becomes an object under "customers"
        /// keyed by the dictionary key.
        /// </summary>
        public JSONNode GetJson() {
            JSONNode json = new JSONObject();
            json["flow"] = flow;
            json["flow_mul"] = flow_mul;
            json["rich"] = rich;
            json["rich_mul"] = rich_mul;
            json["revenue"] = revenue;
            json["people"] = people;
            json["customers"] = new JSONObject();
            foreach (var kv in dict) {
                JSONNode customer = new JSONObject();
                customer["id"] = kv.Value.id;
                customer["lv"] = kv.Value.lv;
                customer["flow"] = kv.Value.flow;
                customer["rich"] = kv.Value.rich;
                // Writing through json["customers"] fills the object created above rather than
                // replacing it.
                json["customers"][kv.Key.ToString()] = customer;
            }
            return json;
        }
    }

    /// <summary>
    /// 營收計算結果 (RevenueCalculate)，GetJson() 放在 request 的 "revenue"
    /// </summary>
    public class RevenueCalculateData {
        public string startDate;            // 結算開始 (SettleDate)
        public string endDate;              // 結算結束
        public float earning;               // startDate ~ endDate 間的收入
        public float revenue;               // 目前每小時收入 (套 Buff)
        public float revenue_no_buff;       // 目前每小時收入 (不套 Buff)
        public float flow;
        public float rich;
        public float people;
        /// <summary>
        /// Starts as an empty object, so GetJson sends {} for detail unless a caller fills or
        /// replaces it.
        /// </summary>
        public JSONNode detail = new JSONObject();

        /// <summary>
        /// Keys match the field names one to one.
        /// </summary>
        public JSONNode GetJson() {
            JSONNode json = new JSONObject();
            json["startDate"] = startDate;
            json["endDate"] = endDate;
            json["earning"] = earning;
            json["revenue"] = revenue;
            json["revenue_no_buff"] = revenue_no_buff;
            json["flow"] = flow;
            json["rich"] = rich;
            json["people"] = people;
            json["detail"] = detail;
            return json;
        }
    }
}
