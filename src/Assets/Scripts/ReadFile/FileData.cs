using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 檔案封裝
/// </summary>
public static class FileData
{
    /// <summary>
    /// 營收等級資料
    /// </summary>
    [Serializable]
    public class RevenueLevelData
    {
        /// <summary>
        /// 等級
        /// </summary>
        public int level;
        /// <summary>
        /// 升到這級所需的經驗
        /// </summary>
        public int experience;
        /// <summary>
        /// 每秒營收
        /// </summary>
        public int revenue;
        /// <summary>
        /// 營收上限
        /// </summary>
        public int revenue_limit;
        /// <summary>
        /// 加乘(尚不知運用方式)
        /// </summary>
        public float coefficient;
        /// <summary>
        /// 顧客解鎖速度
        /// </summary>
        public int need_spd;
        /// <summary>
        /// 店員速度上限
        /// </summary>
        public int max_spd;
        /// <summary>
        /// 解鎖速度所需乘數
        /// </summary>
        public float spd_mul;
        /// <summary>
        /// 顧客解鎖親切度
        /// </summary>
        public int need_fri;
        /// <summary>
        /// 店員親切度上限
        /// </summary>
        public int max_fri;
        /// <summary>
        /// 解鎖親切度所需乘數
        /// </summary>
        public float fri_mul;
    }
    /// <summary>
    /// 抽卡與對話池資料主檔
    /// </summary>
    [Serializable]
    public class RewardData
    {
        public int itemId;
        public int num;
        /// <summary>
        /// This gives output such as {itemId:5, num:2}. The doubled braces are literal braces in an
        /// interpolated string.
        /// </summary>
        public override string ToString() => $"{{itemId:{itemId}, num:{num}}}";
    }
    /// <summary>
    /// 貨架檔案資料
    /// </summary>
    [Serializable]
    public class ShelfFileData : ISerializationCallbackReceiver
    {
        /// <summary>
        /// id
        /// </summary>
        public int shelf_id;
        /// <summary>
        /// 場景上的物件
        /// </summary>
        public string prefab;
        /// <summary>
        /// 貨架寬度(grid)
        /// </summary>
        public int shelf_width;
        /// <summary>
        /// 貨架高度(grid)
        /// </summary>
        public int shelf_height;
        /// <summary>
        /// 面向(已用數字代替三軸，使用swtich case判斷)
        /// </summary>
        public List<int> shelf_forward;
        /// <summary>
        /// 貨架種類(PermissionSetting.ini Order by ShelfType ASC)
        /// 0 飲料區
        /// 1 零食區
        /// 2 餅乾區
        /// 3 麵包區
        /// 4 生鮮區
        /// 5 隨機位置，盒型
        /// 6 遵照設定位置，盒型
        /// 7 回收機用，不算入總貨架空間
        /// </summary>
        public int shelf_type;
        /// <summary>
        /// 貨架種類代號代稱
        /// </summary>
        public string shelf_typename;
        /// <summary>
        /// 貨價與貨架進化ID
        /// </summary>
        public string shelf_price;
        /// <summary>
        /// 1.一般 2.稀有 3.無法購買 4.其他
        /// </summary>
        public int shelf_class;
        /// <summary>
        /// 貨架類型
        /// </summary>
        public int shelf_rarity;
        /// <summary>
        /// 通用物品
        /// </summary>
        public int common_item;
        /// <summary>
        /// 通用物品數量上限
        /// </summary>
        public int common_count;
        /// <summary>
        /// 通用物品間隔
        /// </summary>
        public int common_spacing;
        /// <summary>
        /// 註冊序列化
        /// </summary>
        [SerializeField]
        private List<ShelfNeedData> arrayData;
        /// <summary>
        /// 是否有此等級的資料
        /// </summary>
        /// <param name="shelf_lv"></param>
        /// <returns></returns>
        public bool HasLevelData(int shelf_lv)
        {
            // The level data lives in the price table named by shelf_price, not in this row.
            return DataManager.Instance.HasPriceData(shelf_price, shelf_lv);
        }
        /// <summary>
        /// 取得貨架等級最大值
        /// </summary>
        /// <returns></returns>
        public int GetMaxLevel()
        {
            // The maximum level comes from the same shelf_price table.
            return DataManager.Instance.GetMaxLevel(shelf_price);
        }
        /// <summary>
        /// 取得目前貨架上所有原料的起始營收
        /// </summary>
        /// <param name="shelf_lv"></param>
        /// <returns></returns>
        public int GetShelfRevenue(int shelf_lv)
        {
            int total_spacing = 0;
            foreach (ShelfNeedData item in arrayData)
            {
                var data = DataManager.Instance.GetMaterialData(item.shelf_item);
                // This adds up every entry in arrayData, whatever its start_level window is,
                // unlike GetNeedData(int). For example, an entry with price 10, count 2 at shelf
                // level 3 adds 60.
                total_spacing += data.price * shelf_lv * item.shelf_count;
            }
            return total_spacing;
        }
        /// <summary>
        /// 取得此貨架的物品售價
        /// </summary>
        /// <param name="shelf_lv"></param>
        /// <returns></returns>
        public int GetShelfPrice(int shelf_lv)
        {
            int total_price = 0;
            foreach(ShelfNeedData item in arrayData)
            {
                var data = DataManager.Instance.GetMaterialData(item.shelf_item);
                // Only items that pass the material check add to the price. Other entries in
                // arrayData are skipped, and their shelf_count does not count.
                if(DStore.Check.IsMaterial(data.id))
                {
                    // The price table id is "section_" followed by the material's section number,
                    // looked up at the shelf level. For example, section 3 reads table
                    // "section_3".
                    var price = DataManager.Instance.GetPriceByIdAndLevel("section_"+data.section, shelf_lv);
                    total_price += item.shelf_count * price;
                }
            }
            // Level 1 and below return the plain table sum, and status effects are only applied
            // from level 2 up.
            if(shelf_lv > 1)
            {
                var all_buff = BuffManager.Instance.GetStatusEffect(819100, 681500, DNetworkManager.Now);
                var buff = RevenueManager.Instance.GetMaterialStatusEffect(all_buff, this.shelf_id);
                var id = BuffManager.GetID(0, this.shelf_id);
                // The TARGET_ALL effect and the per-shelf effect are applied one after the other,
                // each as (100 + addition) / 100 * multiple. For example, a base of 200 with
                // TARGET_ALL addition 10 and multiple 1 gives 220, and a shelf effect of addition
                // 50 and multiple 1 then gives 330. Without a TARGET_ALL entry, that factor is 1.
                var value = total_price * (all_buff.ContainsKey(StatusEffect.TARGET_ALL) ? (100f + all_buff[StatusEffect.TARGET_ALL].addition) / 100f * all_buff[StatusEffect.TARGET_ALL].multiple : 1f) * (100f + buff.addition) / 100f * buff.multiple;
                return Mathf.FloorToInt(value);
            } else
            {
                return total_price;
            }
        }
        /// <summary>
        /// 取得此貨架需求
        /// </summary>
        /// <returns></returns>
        public List<ShelfNeedData> GetNeedData()
        {
            // This returns the serialized list itself, including entries that are not active at
            // any given level.
            return arrayData;
        }
        /// <summary>
        /// 取得目前貨架上的物品細項
        /// </summary>
        /// <param name="now_shelf_level"></param>
        /// <returns></returns>
        public List<ShelfNeedData> GetNeedData(int now_shelf_level)
        {
            // A new list is built on each call. The entries in it are the same ShelfNeedData
            // objects held in arrayData.
            var shelf_data = new List<ShelfNeedData>();
            foreach (ShelfNeedData item in arrayData)
            {
                // An entry is active when now_shelf_level >= start_level and (now_shelf_level -
                // start_level) % (used_gap + shelf_space) < used_gap. For example, start_level 2,
                // used_gap 1 and shelf_space 2 give a period of 3, so the entry is active at
                // levels 2, 5, 8 and so on. With used_gap 2 and the same start and space, the
                // period is 4 and the entry is active at levels 2, 3, 6, 7 and so on.
                var diff = now_shelf_level - item.start_level;
                // If used_gap and shelf_space are both 0, the modulo below divides by zero and
                // throws DivideByZeroException.
                var shelfDiv = item.used_gap + item.shelf_space;
                var shelfMod = diff % shelfDiv;
                // In C# the % of a negative number is negative. Below start_level, shelfMod can be
                // negative, so both the sign test and the explicit level test keep those levels
                // out.
                if(shelfMod >= 0 && shelfMod < item.used_gap && now_shelf_level >=  item.start_level)
                {
                    shelf_data.Add(item);
                }
            }
            return shelf_data;
        }
        /// <summary>
        /// 取得該貨架需求物件細項資料(index only level 1+)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="now_shelf_level"></param>
        /// <returns></returns>
        public ShelfNeedData GetNeedDataByIndex(int index, int now_shelf_level)
        {
            var shelf_data = GetNeedData(now_shelf_level);
            // index is 1-based over the entries active at now_shelf_level. An index of 0, a
            // negative index or one past the count gives null.
            return index > 0 && index <= shelf_data.Count ? shelf_data[index-1] : null;
        }
        /// <summary>
        /// 序列化呼叫(空的也沒關係)
        /// </summary>
        public void OnBeforeSerialize()
        {
            
        }
        /// <summary>
        /// 反序列化呼叫
        /// </summary>
        public void OnAfterDeserialize()
        {

        }
    }
    /// <summary>
    /// 貨架需求資料
    /// </summary>
    [Serializable]
    public class ShelfNeedData
    {
        /// <summary>
        /// 品項
        /// </summary>
        public int shelf_item;
        /// <summary>
        /// 數量
        /// </summary>
        public int shelf_count;
        /// <summary>
        /// 加入需求開始等級
        /// </summary>
        public int start_level;
        /// <summary>
        /// 加入需求後這東西佔多久(1代表同一格)
        /// </summary>
        public int used_gap;
        /// <summary>
        /// 加入需求後間隔多久再放入新的
        /// </summary>
        public int shelf_space;
    }
    /// <summary>
    /// 貨架和盒子的種類
    /// </summary>
    [Serializable]
    public class ShelfTypeData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int shelf_type;
        /// <summary>
        /// 代稱
        /// </summary>
        public string shelf_type_code;
    }

    #region 升級價格
    /// <summary>
    /// This is a level-to-price table stored under one string id.
    /// </summary>
    [Serializable]
    public class PirceFileData
    {
        public string id;
        public Dictionary<int, int> dict;
        public int GetPrice(int lv)
        {
            // A level missing from dict logs an error and returns 0, so callers cannot tell it
            // apart from a real price of 0.
            if(dict.ContainsKey(lv))
            {
                return dict[lv];
            } else
            {
                Debug.LogError("Not found lv");
                return 0;
            }
        }
    }
    #endregion
    #region 商店格位建構
    /// <summary>
    /// 整層格位資料(目前獨立存放)
    /// </summary>
    [Serializable]
    public class GridData
    {
        /// <summary>
        /// 樓層
        /// </summary>
        public int floor;
        /// <summary>
        /// 存放格位
        /// </summary>
        public List<GridBlockData> arrayData;
        /// <summary>
        /// 根據id取得格位資料
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public GridBlockData GetBlockData(int grid)
        {
            // This is a linear scan that returns the first block whose grid matches, so duplicate
            // grid numbers hide the later rows. It returns null when nothing matches.
            foreach (var item in arrayData)
            {
                if(item.grid == grid)
                {
                    return item;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// 格位資料
    /// </summary>
    [Serializable]
    public class GridBlockData
    {
        /// <summary>
        /// 格子編號
        /// </summary>
        public int grid;
        /// <summary>
        /// 購買格子所需的貨幣
        /// </summary>
        public int cost_type;
        /// <summary>
        /// 購買格子所需的貨幣數量
        /// </summary>
        public int cost;
    }
    /// <summary>
    /// 裝飾物資料
    /// </summary>
    [Serializable]
    public class DecorateData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int id;
        /// <summary>
        /// 購買需求貨幣
        /// </summary>
        public int cost_type;
        /// <summary>
        /// 購買需求數量
        /// </summary>
        public int cost;
        /// <summary>
        /// 圖板
        /// </summary>
        public string picture;
        /// <summary>
        /// 顏色(預設顏色)
        /// </summary>
        public int[] color;
        /// <summary>
        /// 佔空間大小(寬)
        /// </summary>
        public int width;
        /// <summary>
        /// 佔空間大小(高)
        /// </summary>
        public int height;
    }
    #endregion
    #region 店員
    /// <summary>
    /// 店員資料
    /// </summary>
    [Serializable]
    public class WorkerData
    {
        public int worker_id;
        public string picture;
        public string prefab;
        public int size;
        public int pieceId;
        public int worker_rate;
        public int worker_salary;
        public int zodiac_type; //interval_type
        public int zodiac;
        public int initial_spd;
        public int initial_int;
        public int initial_fri;
        public float grow_spd;
        public float grow_int;
        public float grow_fri;
        public List<int> sale_lv;       // cell< int >  
        public List<int> sale;          // cell< int >  
        public int bonus;
        public int part;
        public List<WorkerPromotionData> arrayData;
        /// <summary>
        /// 取得這個角色最高可進階的次數
        /// </summary>
        /// <returns></returns>
        public int GetPromotionLimit()
        {
            // The promotion limit is simply the number of promotion rows.
            return arrayData.Count;
        }
        /// <summary>
        /// 取得該次進階資料
        /// </summary>
        /// <param name="promotion"></param>
        /// <returns></returns>
        public List<PromotionNeedData> GetPromotionDataByPromotion(int promotion)
        {
            // promotion is a 0-based index into arrayData, and callers pass a non-negative value.
            // An index at or past the count gives null.
            if (promotion < arrayData.Count)
            {
                // The result is a new one-element list holding copied item id and count values, so
                // changing it does not touch this table row.
                var data = new List<PromotionNeedData>();
                data.Add(new PromotionNeedData()
                {
                    promotion_item = arrayData[promotion].promotion_item,
                    promotion_item_count = arrayData[promotion].promotion_item_count
                });
                return data;
            }
            return null;
        }
        /// <summary>
        /// 取得該講師的背包id
        /// </summary>
        public int GetPieceId()
        {
            // The piece id is taken from the first promotion row's item, and only when that item
            // passes the inventory check. Otherwise, including when there are no rows, it returns
            // 0.
            if(arrayData.Count > 0 && DStore.Check.IsInventory(arrayData[0].promotion_item))
            {
                return arrayData[0].promotion_item;
            }
            return 0;
        }
    }
    /// <summary>
    /// 店員進化所需的道具
    /// </summary>
    [Serializable]
    public class WorkerPromotionData
    {
        /// <summary>
        /// 進化次數
        /// </summary>
        public int promotion_level;
        /// <summary>
        /// 技能解開
        /// </summary>
        public int worker_skill;
        /// <summary>
        /// 道具編號
        /// </summary>
        public int promotion_item;
        /// <summary>
        /// 道具數量
        /// </summary>
        public int promotion_item_count;
    }
    /// <summary>
    /// 進化選擇結構體
    /// </summary>
    [Serializable]
    public class PromotionNeedData
    {
        /// <summary>
        /// 道具編號
        /// </summary>
        public int promotion_item;
        /// <summary>
        /// 道具數量
        /// </summary>
        public int promotion_item_count;
    }
    /// <summary>
    /// 店員技能資料
    /// 沒有config的技能暫時忽略
    /// </summary>
    [Serializable]
    public class WorkerSkillData : BuffData
    {
        public string description;
        /// <summary>
        /// 技能表
        /// 1:時間定時 (增加客人等級_拿上限物,關燈30秒)
        /// 2:連鎖型技能 (清潔全貨架_貨架擺滿，得到能量)
        /// 3:機率性技能 (有較低的機率增加新客人)
        /// 4:消耗貨幣觸發道具技能 ()
        /// 5:固定型技能(親密度、速度)
        /// 6:貨架技能效果
        /// 7:裝飾物技能
        /// </summary>
        public int type;
        /// <summary>
        /// buff相關參數
        /// 達標人數
        /// </summary>
        public List<int> skillParaArray;
    }
    #endregion
    #region 薪資
    /// <summary>
    /// 薪資存放結構體
    /// </summary>
    [Serializable]
    public class SalaryData
    {
        /// <summary>
        /// 取得此營收等級所需薪資
        /// </summary>
        public int salary_id;
        /// <summary>
        /// 等級與對應薪資的表
        /// </summary>
        public Dictionary<int, int> dict;
        /// <summary>
        /// 最大上限等級
        /// </summary>
        public int maxLevel;
        /// <summary>
        /// 取得正確的薪資
        /// </summary>
        /// <param name="lv"></param>
        /// <returns></returns>
        public int GetSalary(int lv)
        {
            if (dict.ContainsKey(lv))
            {
                var data = BuffManager.Instance.GetStatusEffect(0, 681450, DNetworkManager.Now);
                // The table salary is scaled by the TARGET_ALL effect as (100 + addition) / 100 *
                // multiple and then floored. For example, 1000 with addition -20 and multiple 1
                // gives 800. Without a TARGET_ALL entry, the table value is returned unchanged.
                var value = dict[lv] * (data.ContainsKey(StatusEffect.TARGET_ALL) ? (100f + data[StatusEffect.TARGET_ALL].addition) / 100f * data[StatusEffect.TARGET_ALL].multiple : 1f);
                return Mathf.FloorToInt(value);
            }else
            {
                // A level missing from dict logs an error and returns 0 instead of throwing.
                Debug.LogError("Not found lv");
                return 0;
            }
        }
    }
    #endregion
    #region 顧客
    [Serializable]
    public class CustomerData
    {
        /// <summary>
        /// 顧客
        /// </summary>
        /// <returns></returns>
        public int id;
        /// <summary>
        /// 場景上的物件
        /// </summary>
        public string prefab;
        /// <summary>
        /// 顧客資訊(實名)
        /// </summary>
        public string richInfo_string;
        public int need_spd;
        public int need_fri;
        /// <summary>
        /// 包含客戶清單的集合
        /// </summary>
        public List<CustomerLevelData> arrayData;
        /// <summary>
        /// 頭貼圖板
        /// </summary>
        public string ProfilePic
        {
            get
            {
                // The profile picture name is derived from prefab. For example, prefab "C01" gives
                // "C01_ProfilePic".
                return prefab + "_ProfilePic";
            }
        }
        /// <summary>
        /// 取得此客人特徵(營收成長顧客)
        /// </summary>
        /// <returns></returns>
        public List<CustomerLevelData> GetLevelData()
        {
            return arrayData;
        }
        /// <summary>
        /// 取得對應等級的資料
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public CustomerLevelData GetLevelDataByLv(int level)
        {
            // Levels are 1-based and read by position, so the list order decides which row is
            // level N, not the lv field. Out-of-range levels give null.
            return level > 0 && level <= arrayData.Count ? arrayData[level - 1] : null;
        }
        /// <summary>
        /// 取得目前營收可取得的最大等級的顧客特徵
        /// </summary>
        /// <param name="revenue_level"></param>
        /// <returns></returns>
        public CustomerLevelData GetLevelDataByAppear(int revenue_level)
        {
            // This picks the entry with the highest revenue_level that does not exceed the given
            // level. If two entries tie, the first one is kept. For example, entries at 1, 5 and
            // 10 with revenue_level 7 return the 5 entry. The result is null when no entry
            // qualifies or the list is empty.
            CustomerLevelData data = null;
            foreach (var item in arrayData)
            {
                if(revenue_level >= item.revenue_level)
                {
                    if(data == null || data.revenue_level < item.revenue_level)
                    {
                        data = item;
                    }
                }
            }
            return data;
        }
    }
    /// <summary>
    /// 顧客營收等級對應的特徵
    /// </summary>
    [Serializable]
    public class CustomerLevelData
    {
        /// <summary>
        /// 等級
        /// </summary>
        public int lv;
        /// <summary>
        /// 對應營收等級
        /// </summary>
        public int revenue_level;
        /// <summary>
        /// 顯示icon
        /// </summary>
        public List<int> appear_item;
        /// <summary>
        /// 口味特徵
        /// </summary>
        public List<int> favorite;
    }

    /// <summary>
    /// 顧客富有度資料
    /// </summary>
    [Serializable]
    public class CustomerRichData
    {
        /// <summary>
        /// 顧客id
        /// </summary>
        public int id;
        /// <summary>
        /// 顧客等級
        /// </summary>
        public int level;
        /// <summary>
        /// 富有度
        /// </summary>
        public int rich;
    }
    #endregion
    #region buff
    /// <summary>
    /// Buff資料
    /// </summary>
    [Serializable]
    public class BuffData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int id;
        /// <summary>
        /// 圖板
        /// </summary>
        public string picture;
        /// <summary>
        /// 更新間隔類型
        /// once
        /// persistent
        /// period
        /// </summary>
        public string type;
        /// <summary>
        /// 花費金幣(該buff)
        /// 營收等級會依此計算
        /// </summary>
        public int cost;
        /// <summary>
        /// 是否重複(同時)
        /// </summary>
        public bool duplicate;
        /// <summary>
        /// 狀態ID
        /// 是否重複
        /// 沒有加到狀態，就是節奏要隨機挑一個空的位置放入的時候
        /// </summary>
        public int status;
        /// <summary>
        /// 短命字串
        /// </summary>
        public string status_name;
        /// <summary>
        /// 技能對象
        /// 對象效果
        /// </summary>
        public List<int> assign;
        /// <summary>
        /// 目標效果
        /// </summary>
        public List<int> target;
        /// <summary>
        /// 乘或加
        /// multiple
        /// isolated
        /// </summary>
        public string operation;
        /// <summary>
        /// 乘數or加數
        /// </summary>
        public float addition;
        /// <summary>
        /// 多久一次(second)
        /// </summary>
        public int time;
    }

    /// <summary>
    /// 狀態資料
    /// </summary>
    [Serializable]
    public class StatusData
    {
        /// <summary>
        /// id
        /// </summary>
        public int id;
        /// <summary>
        /// 狀態字串(記得要有國際化)
        /// </summary>
        public string name_string;
        /// <summary>
        /// 是否有掛上時同時多個
        /// </summary>
        public bool duplicate;
    }
    #endregion
    #region 區域開放
    [Serializable]
    public class SectionData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int id;
        /// <summary>
        /// 圖板
        /// </summary>
        public string picture;
    }
    #endregion
    #region 盒子依照順位編號(main)
    /// <summary>
    /// 盒子圖鑑資料
    /// </summary>
    [Serializable]
    public class MaterialData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int id;
        /// <summary>
        /// 圖板
        /// </summary>
        public string picture;
        /// <summary>
        /// 盒子等級
        /// </summary>
        public int level;
        /// <summary>
        /// 盒子稀有度
        /// </summary>
        public int rarity;
        /// <summary>
        /// 盒子計價類型
        /// </summary>
        public int price_type;
        /// <summary>
        /// 盒子基礎售價
        /// </summary>
        public int price;
        /// <summary>
        /// 購買可得道具
        /// </summary>
        public List<int> sale;
        /// <summary>
        /// 盒子hotsale程度
        /// </summary>
        public int hot;
        /// <summary>
        /// 所在區域
        /// </summary>
        public int section;
        /// <summary>
        /// 粉絲專頁傳遞
        /// </summary>
        public int social;
        /// <summary>
        /// 盒子特徵
        /// </summary>
        public string feature;
        /// <summary>
        /// 客人喜好特徵
        /// </summary>
        public int parameters;
        /// <summary>
        /// 盒子介紹
        /// </summary>
        public string description;
        /// <summary>
        /// 製造商道具內容
        /// </summary>
        public List<int> content;
        /// <summary>
        /// 顯示名稱
        /// </summary>
        public string ShowName
        {
            get
            {
                return LanguageManager.GetName(id);
            }
        }
    }
    #endregion
    #region 輪盤
    /// <summary>
    /// 輪盤轉轉轉資料結構體
    /// </summary>
    [Serializable]
    public class RouletteData
    {
        /// <summary>
        /// 輪盤編號
        /// </summary>
        public int id;
        /// <summary>
        /// 格子顏色
        /// </summary>
        public string color;
        /// <summary>
        /// 圖板(類別)
        /// </summary>
        public string picture;
        /// <summary>
        /// 輪盤清單
        /// </summary>
        public List<RouletteLevelData> arrayData;
    }
    /// <summary>
    /// 輪盤花費
    /// </summary>
    [Serializable]
    public class RouletteCostData
    {
        /// <summary>
        /// 營收等級
        /// </summary>
        public int revenue_lv;
        /// <summary>
        /// 金幣花費
        /// </summary>
        [SerializeField]
        private int coin_cost;
        /// <summary>
        /// 取得金幣花費
        /// </summary>
        public int CoinCost
        {
            get {
                var data = BuffManager.Instance.GetStatusEffect(819200, 0, DNetworkManager.Now);
                // The cost is recomputed, and a log line is written, on every read of CoinCost.
                // For example, coin_cost 500 with TARGET_ALL addition 20 and multiple 1 gives 600
                // after flooring.
                var value = coin_cost * (data.ContainsKey(StatusEffect.TARGET_ALL) ? (100f + data[StatusEffect.TARGET_ALL].addition) / 100f * data[StatusEffect.TARGET_ALL].multiple : 1f);
                Debug.Log($"{revenue_lv} roulette cost : {coin_cost} => {value} keys : {data.Count}");
                return Mathf.FloorToInt(value);
            }
        }
    }
    /// <summary>
    /// 輪盤內容數據
    /// </summary>
    [Serializable]
    public class RouletteLevelData
    {
        /// <summary>
        /// 營收等級
        /// </summary>
        public int revenue_level;
        /// <summary>
        /// 出現獎勵機率(沒有小數點)
        /// </summary>
        public int rate;
        /// <summary>
        /// 圖案
        /// </summary>
        public int lattice;
    }
    /// <summary>
    /// 輪盤抽籤安排表
    /// </summary>
    [Serializable]
    public class RouletteOrder
    {
        /// <summary>
        /// id
        /// </summary>
        public int id;
        /// <summary>
        /// 輪盤等級對應表
        /// </summary>
        public List<RouletteLevelOrder> arrayData;
    }
    [Serializable]
    public class RouletteLevelOrder
    {
        /// <summary>
        /// 營收等級
        /// </summary>
        public int revenue_level;
        /// <summary>
        /// 使用輪盤
        /// </summary>
        public int roulette_id;
    }
    #endregion
    #region bingo
    #region war
    [Serializable]
    public class WarReward
    {
        public int revenue_level;
        public int baseBet;
        public int bet_max;
        public float expected;
    }
    [Serializable]
    public class WarRankSectionFile
    {
        public string id;
        public int section;
        public int stage;
        public int level_start;
        public int level_end;
        public Dictionary<int, List<int>> daily_reward;
        public Dictionary<int, List<int>> weekly_reward;
    }
    [Serializable]
    public class WarSectionRankFile
    {
        public int id;
        public string upper_type;
        public int upper;
        public int section;
        public int max;
        public int min;
    }
    #endregion
    /// <summary>
    /// 拉K機檔案資料
    /// </summary>
    [Serializable]
    public class SlotFileData
    {
        /// <summary>
        /// 營收等級
        /// </summary>
        public int revenue_lv;
        /// <summary>
        /// 金幣花費
        /// </summary>
        public int coin_cost;
        public long threshold1;
        public long threshold2;
        /// <summary>
        /// 資料集合
        /// </summary>
        public List<SlotNumberData> arrayData;
        /// <summary>
        /// This field is private and has no SerializeField, so Unity serialization never writes it.
        /// It starts null on every loaded instance and is filled on the first read of NumberArray.
        /// </summary>
        private List<int> _numberArray;
        /// <summary>
        /// 取得數字陣列
        /// </summary>
        public List<int> NumberArray
        {
            get
            {
                if(_numberArray == null)
                {
                    _numberArray = new List<int>();
                    // The numbers come from DataManager.Instance.GetSlotDataByLv(), not from this
                    // instance's arrayData. They are cached on the first read and never rebuilt
                    // afterwards.
                    foreach (var item in DataManager.Instance.GetSlotDataByLv().arrayData)
                    {
                        _numberArray.Add(item.number);
                    }
                }
                return _numberArray;
            }
        }
    }
    /// <summary>
    /// 拉K機 數字
    /// </summary>
    [Serializable]
    public class SlotNumberData
    {
        /// <summary>
        /// 數值
        /// </summary>
        public int number;
    }
    /// <summary>
    /// 賓果機等級獎勵
    /// </summary>
    [Serializable]
    public class BingoRewardData
    {
        /// <summary>
        /// 營收等級
        /// </summary>
        public int revenue_lv;
        /// <summary>
        /// 獎勵清單
        /// </summary>
        public List<RewardData> arrayData;
    }
    #endregion
    #region 銷售用道具
    [Serializable]
    public class RouletteGoodFileData
    {
        /// <summary>
        /// 區域
        /// </summary>
        public int section;
        /// <summary>
        /// 等級限制
        /// </summary>
        public int min_level;
        /// <summary>
        /// 育型
        /// </summary>
        public int type;
        /// <summary>
        /// 建議售價
        /// </summary>
        public int cost;
    }
    #endregion
    #region gacha
    /// <summary>
    /// This is a gacha pool row. The draw cost is either fixed in cost_array or looked up per
    /// revenue level when cost holds a price table id.
    /// </summary>
    [Serializable]
    public class GachaData : GameData.DateData
    {
        /// <summary>
        /// 抽卡編號id
        /// </summary>
        public int gacha_id;
        /// <summary>
        /// 一抽花費
        /// </summary>
        [SerializeField]
        private List<int> cost_array;
        /// <summary>
        /// 花費貨幣類型(規則外)
        /// </summary>
        public int cost_type;
        /// <summary>
        /// 票券花費(已被用掉)
        /// </summary>
        public bool ticket;
        /// <summary>
        /// 保底
        /// </summary>
        public string insurance;
        /// <summary>
        /// 抽取花費表id
        /// </summary>
        public string cost;
        /// <summary>
        /// 抽取道具
        /// </summary>
        public string price_id;
        /// <summary>
        /// 圖板
        /// </summary>
        public string picture;
        /// <summary>
        /// 顏色
        /// </summary>
        public string color;
        /// <summary>
        /// 顯示抽幾次(default 10)
        /// </summary>
        public int pick;
        /// <summary>
        /// 營收等級
        /// </summary>
        public int revenue_level;
        /// <summary>
        /// 購買限制
        /// </summary>
        public string int_limit;
        /// <summary>
        /// 道具機率
        /// </summary>
        public float discount;
        /// <summary>
        /// 存放獎勵
        /// </summary>
        [SerializeField]
        private List<GachaItemData> arrayData;
        /// <summary>
        /// 取得抽取花費
        /// </summary>
        /// <param name="revenue_level"></param>
        /// <returns></returns>
        public List<int> GetCostArray(int revenue_level)
        {
            // An empty or null cost id falls back to the serialized cost_array and returns that
            // same list instance. Changes made by a caller to the returned list are written into
            // this row.
            if(string.IsNullOrEmpty(cost))
            {
                return cost_array;
            }
            // With a cost table id, a new two-element list [cost_type, price at revenue_level] is
            // built on every call. For example, cost_type 3 with a level price of 150 gives [3,
            // 150].
            var data = new List<int>();
            data.Add(cost_type);
            var level_cost = DataManager.Instance.GetPriceByIdAndLevel(cost, revenue_level);
            data.Add(level_cost);
            return data;
        }
        /// <summary>
        /// 取得抽卡池
        /// </summary>
        /// <returns></returns>
        public List<GachaItemData> GachaItemData()
        {
            // This returns the serialized pool list itself, not a copy.
            return arrayData;
        }
    }
    [Serializable]
    public class GachaItemData
    {
        /// <summary>
        /// 隨機骰id
        /// </summary>
        public int content_id;
        /// <summary>
        /// 道具id
        /// </summary>
        public int itemId;
        /// <summary>
        /// 道具類型
        /// </summary>
        public string item_type;
        /// <summary>
        /// 是否為重點品項
        /// </summary>
        public bool pick_up;
        /// <summary>
        /// 抽中機率分母
        /// </summary>
        public float crate;
        /// <summary>
        /// 營收等級
        /// </summary>
        public int revenue_level;
        /// <summary>
        /// 物件等級
        /// </summary>
        public int level;
        /// <summary>
        /// 數量上限
        /// </summary>
        public int total;
        /// <summary>
        /// 一次取得數量
        /// </summary>
        public int num;
    }
    [Serializable]
    public class GachaItemTypeData
    {
        /// <summary>
        /// 對應道具類型
        /// </summary>
        public string gacha_item_type_id;
        /// <summary>
        /// id
        /// </summary>
        public int id;
    }
    #endregion
    #region BUYSHOP
    [Serializable]
    public class BuyShopFileData
    {
        /// <summary>
        /// The values are set explicitly, so the stored numbers keep their meaning if the members
        /// are reordered.
        /// </summary>
        public enum ShopType
        {
            COIN = 0,
            SOCIAL_COIN = 1
        }
        /// <summary>utf8
        /// ID
        /// </summary>
        public int id;
        /// <summary>
        /// 花費價格
        /// </summary>
        public int cost_type;
        /// <summary>
        /// 要花幾個貨幣
        /// </summary>
        public int cost_num;
        /// <summary>
        /// 可獲得的貨幣種類
        /// </summary>
        public int reward_type;
        /// <summary>
        /// 可以獲得貨幣數量
        /// </summary>
        public float reward_num;
    }
    #endregion
    #region Appearance
    /// <summary>
    /// 外觀資料
    /// </summary>
    [Serializable]
    public class AppearanceData
    {
        /// <summary>
        /// 外觀id
        /// </summary>
        public int appearance_id;
        /// <summary>
        /// 類型
        /// </summary>
        public int appearance_type;
        /// <summary>
        /// 圖板
        /// </summary>
        public string picture;
        /// <summary>
        /// 稀有度
        /// </summary>
        public int rarity;
        /// <summary>
        /// 層級
        /// </summary>
        public int layer_order;
        /// <summary>
        /// 價格
        /// </summary>
        public int price;
        /// <summary>
        /// 貨幣種類
        /// </summary>
        public int cost_type;
        /// <summary>
        /// 條件所需數量
        /// </summary>
        public int condition;
    }
    /// <summary>
    /// 外觀類型
    /// </summary>
    [Serializable]
    public class AppearanceTypeData
    {
        /// <summary>
        /// 類型
        /// </summary>
        public int appearance_type;
        /// <summary>
        /// 英文名稱
        /// </summary>
        public string type_name;
        /// <summary>
        /// 中文名稱
        /// </summary>
        public string type_name_ch;
        /// <summary>
        /// 順序
        /// </summary>
        public int order;
    }
    #endregion
    #region BusinessEvent
    [Serializable]
    public class BusinessEventFileData
    {
        /// <summary>
        /// ID
        /// </summary>
        public int id;
        /// <summary>
        /// title的歷遍
        /// </summary>
        public string title_string;
        /// <summary>
        /// 獎勵title
        /// </summary>
        public string title;
        /// <summary>
        /// 獎勵圖片
        /// </summary>
        public string picture;
        /// <summary>
        /// 獎勵道具
        /// </summary>
        public int itemId;
        /// <summary>
        /// 獎勵道具數量
        /// </summary>
        public int num;
    }
    #endregion
    #region Drama
    /// <summary>
    /// 劇情對話
    /// </summary>
    [Serializable]
    public class DramaData
    {
        /// <summary>
        /// 劇情集編號
        /// </summary>
        public int id;
        /// <summary>
        /// 對應角色編號
        /// </summary>
        public int relate_worker;
        /// <summary>
        /// 章節集
        /// </summary>
        public List<ChapterData> arrayData;
        /// <summary>
        /// 根據編號取得章節
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ChapterData GetChapterDataById(int id)
        {
            // This returns the first chapter whose chapter number matches. A miss logs an error
            // and returns null.
            for (int i = 0; i < arrayData.Count; ++i)
            {
                if (arrayData[i].chapter == id)
                {
                    return arrayData[i];
                }
            }
            Debug.LogError($"Not found chapter : {id}");
            return null;
        }
        /// <summary>
        /// 根據編號取得章節索引值
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetChapterIndex(int id)
        {
            // This returns the list position of the matching chapter, for index-based navigation.
            // A miss logs an error and returns -1.
            for(int i = 0; i < arrayData.Count; ++i)
            {
                if (arrayData[i].chapter == id)
                {
                    return i;
                }
            }
            Debug.LogError($"Not found chapter : {id}");
            return -1;
        }
    }
    /// <summary>
    /// 章節
    /// </summary>
    [Serializable]
    public class ChapterData
    {
        /// <summary>
        /// 章節編號
        /// </summary>
        public int chapter;
        /// <summary>
        /// 章節名稱
        /// </summary>
        public string chapter_name_string;
        /// <summary>
        /// 章節名稱
        /// </summary>
        public string chapter_name;
        /// <summary>
        /// 通關獎勵
        /// </summary>
        public List<int> finish_reward;
        /// <summary>
        /// 章節對話集合
        /// </summary>
        public List<TalkData> arrayData;
        /// <summary>
        /// 根據id取得對話
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TalkData GetTalkDataById(int id)
        {
            // id is a 1-based position in arrayData, not a match on talk_id. Out-of-range ids give
            // null.
            return id > 0 && id <= arrayData.Count ? arrayData[id - 1] : null;
        }
    }
    /// <summary>
    /// 對話
    /// </summary>
    [Serializable]
    public class TalkData
    {
        /// <summary>
        /// 對話編號
        /// </summary>
        public int talk_id;
        /// <summary>
        /// 對話內容
        /// </summary>
        public string talk_info_string;
        /// <summary>
        /// 角色1(已統一管理，此欄位暫時為備用)
        /// </summary>
        public int character1;
        /// <summary>
        /// 角色2
        /// </summary>
        public int character2;
        /// <summary>
        /// 道具編號
        /// </summary>
        public int itemId;
        /// <summary>
        /// 圖片動態表達(未來)
        /// </summary>
        public string animation;
        /// <summary>
        /// 選項1
        /// </summary>
        public int choice1;
        /// <summary>
        /// 選項1對應內容
        /// </summary>
        public string choice1_info_string;
        /// <summary>
        /// 選項2
        /// </summary>
        public int choice2;
        /// <summary>
        /// 選項2對應內容
        /// </summary>
        public string choice2_info_string;
    }
    #endregion
    #region zodiac
    /// <summary>
    /// 星座資料
    /// </summary>
    [Serializable]
    public class ZodiacData
    {
        /// <summary>
        /// 星座編號
        /// </summary>
        public int id;
        /// <summary>
        /// 星座名稱多國語系
        /// </summary>
        public string zodiac_name_string;
        /// <summary>
        /// 星座名稱
        /// </summary>
        public string zodiac_name;
        /// <summary>
        /// 圖檔
        /// </summary>
        public string picture;
        /// <summary>
        /// 起始日期
        /// </summary>
        [SerializeField]
        private string date_start;
        /// <summary>
        /// 結束日期
        /// </summary>
        [SerializeField]
        private string date_end;
        /// <summary>
        /// 轉換
        /// </summary>
        public DateTime dateStart { get { return DStore.Date.ParseDateTime(date_start); } }
        /// <summary>
        /// 轉換
        /// </summary>
        public DateTime dateEnd { get { return DStore.Date.ParseDateTime(date_end); } }
    }
    #endregion
    #region TUTORIAL
    /// <summary>
    /// 新手教學相關
    /// </summary>
    [Serializable]
    public class TutorialData
    {
        /// <summary>
        /// 新手教學編號
        /// </summary>
        public int step;
        /// <summary>
        /// 若失敗回溯的編號
        /// </summary>
        public int step_back;
        /// <summary>
        /// 動作 1.點擊按鈕 2.拖拽(特殊)
        /// </summary>
        public int action;
        /// <summary>
        /// 提示文字
        /// </summary>
        public string hint_message;
        /// <summary>
        /// 神說明
        /// </summary>
        public string god_voice;
        /// <summary>
        /// 動作綁定目標物件
        /// 執行目標對象
        /// </summary>
        public string action_target;
        /// <summary>
        /// 綁定執行所需scene
        /// ex.Main
        /// </summary>
        public string step_scene;
        /// <summary>
        /// 綁定部分所需panel ,list<string>
        /// ex.Panel/ItemManage
        /// </summary>
        public string step_panel;
        /// <summary>
        /// 對話內容
        /// </summary>
        public string talk_info_string;
        /// <summary>
        /// 對話內容
        /// </summary>
        public string talk_info;
        /// <summary>
        /// 角色編號 0代表神明
        /// </summary>
        public int character;
        /// <summary>
        /// 形象表現
        /// </summary>
        public string animation;
    }
    #endregion
    #region RANK
    [Serializable]
    public class RankData
    {
        /// <summary>
        /// 名次
        /// </summary>
        public int rank;
        /// <summary>
        /// 獎勵
        /// </summary>
        public int reward;
    }
    #endregion
    #region PURCHASE
    [Serializable]
    public class PurchaseData : GameData.DateData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int id;
        /// <summary>
        /// 購買ID google
        /// </summary>
        public string google_play;
        /// <summary>
        /// 購買ID apple
        /// </summary>
        public string apple_store;
        /// <summary>
        /// 改為顯示字串
        /// </summary>
        public string name;
        /// <summary>
        /// 圖板
        /// </summary>
        public string picture;
        /// <summary>
        /// platform
        /// </summary>
        public string platform;
        /// <summary>
        /// productType
        /// </summary>
        public int productType;
        /// <summary>
        /// 介紹字串
        /// </summary>
        public string introduction_string;
        /// <summary>
        /// 類型(暫時沒用)
        /// </summary>
        public int type;
        /// <summary>
        /// 禮金數量
        /// </summary>
        public int num;
        public int twd;
    }
    /// <summary>
    /// 禮包內容
    /// </summary>
    [Serializable]
    public class PurchaseGiftData : PurchaseData
    {
        /// <summary>
        /// 禮包購買上限
        /// </summary>
        public int limit;
        /// <summary>
        /// 禮包重製週期
        /// </summary>
        public int refresh_num;
        /// <summary>
        /// 禮包展示格式大小
        /// S
        /// M
        /// L
        /// </summary>
        public string size;
        /// <summary>
        /// S=短期，可用天數+"日" or 至下次任務重製
        /// M=中期，可用週期重置=週期重置次數+"週期"
        /// L=長期，completed
        /// </summary>
        public string refresh_unit;
        /// <summary>
        /// banner內容
        /// </summary>
        public string banner_string;
        /// <summary>
        /// 贈禮內容物
        /// </summary>
        public List<int> @get;
        /// <summary>
        /// 短期礼包每日贈送内容
        /// </summary>
        public List<int> daily_get;
        /// <summary>
        /// 短期礼包可购买天数
        /// </summary>
        public int day;
        /// <summary>
        /// 輔助
        /// </summary>
        public bool HasDay()
        {
            // A day value of 0 or less means the gift has no day count.
            return this.day > 0;
        }
        /// <summary>
        /// 是否有限量
        /// </summary>
        /// <returns></returns>
        public bool HasLimit()
        {
            // A limit of 0 or less means the gift has no purchase cap.
            return this.limit > 0;
        }
        public bool CanRefresh()
        {
            // A refresh needs both a positive refresh_num and a non-empty refresh_unit. Either one
            // missing means no refresh.
            return refresh_num > 0 && !string.IsNullOrEmpty(refresh_unit);
        }

    }
    #endregion
    #region FANSBOOK
    #region COMMENT
    /// <summary>
    /// Comment lookup runs through nested tables: satisfy threshold, then favorable threshold, then
    /// comment kind, then serial id.
    /// </summary>
    [Serializable]
    public class FansbookFileData
    {
        /// <summary>
        /// 評論主檔
        /// </summary>
        public string comment_id;
        /// <summary>
        /// 顧客id
        /// </summary>
        public int customer_id;
        /// <summary>
        /// 顧客對商品的評價
        /// </summary>
        [SerializeField]
        public int comment_type;
        /// <summary>
        /// 進度集合
        /// </summary>
        [SerializeField]
        private List<FansbookSatisfyData> arrayData;
        /// <summary>
        /// 回傳要跳轉的頁面
        /// </summary>
        public int JumpPage
        {
            get
            {
                // The material check comes first, so a comment_type that is a material returns
                // page 1 even if it also equals a configured tag. The config values are read again
                // on every access, and any other type returns 0.
                if (DStore.Check.IsMaterial(this.comment_type))
                {
                    return 1;
                }
                else if(this.comment_type == ConfigManager.GetData("friendly_tag").AsInt)
                {
                    return 2;
                }
                else if(this.comment_type == ConfigManager.GetData("speed_tag").AsInt)
                {
                    return 3;
                }
                return 0;
            }
        }
        /// <summary>
        /// 取得評論
        /// </summary>
        /// <param name="satisfy"></param>
        /// <returns></returns>
        public FansbookSatisfyData GetFansbookSatisfyData(int satisfy)
        {
            // This assumes arrayData is sorted by ascending satisfy. Scanning from the end returns
            // the highest threshold not above satisfy. For example, thresholds 0, 50 and 80 with
            // satisfy 65 return the 50 entry.
            for(int i = arrayData.Count - 1; i >= 0; --i)
            {
                if(satisfy >= arrayData[i].satisfy)
                {
                    return arrayData[i];
                }
            }
            // When satisfy is below every threshold, the first entry is used. An empty list throws
            // ArgumentOutOfRangeException here.
            return arrayData[0];
        }
    }
    [Serializable]
    public class FansbookSatisfyData
    {
        /// <summary>
        /// 滿意度
        /// </summary>
        public int satisfy;
        /// <summary>
        /// 包含評論類型
        /// </summary>
        [SerializeField]
        private List<FansbookFavorableData> arrayData;
        /// <summary>
        /// 取得目標評論類型
        /// </summary>
        /// <param name="favorable"></param>
        /// <returns></returns>
        public FansbookFavorableData GetFansbookFavorableData(int favorable)
        {
            // This returns the first entry whose favorable is at least the requested value, so the
            // list has to be ascending. For example, thresholds 10, 20 and 30 with a request of 15
            // return the 20 entry. A value above the last threshold logs an error and returns
            // null.
            for(int i = 0; i < arrayData.Count; ++i)
            {
                if(arrayData[i].favorable >= favorable)
                {
                    return arrayData[i];
                }
            }
            Debug.LogError($"favorable not found ({favorable})");
            return null;
        }
    }
    [Serializable]
    public class FansbookFavorableData
    {
        /// <summary>
        /// 喜好度
        /// </summary>
        public int favorable;
        /// <summary>
        /// 包含評論種類
        /// </summary>
        [SerializeField]
        private List<FansbookCommentKindData> arrayData;
        /// <summary>
        /// 取得評論
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public FansbookCommentKindData GetFansbookCommentKindData(int kind)
        {
            // The scan runs from the end, so if two entries share a comment_kind, the later one
            // wins.
            for(int i = arrayData.Count - 1; i >= 0; --i)
            {
                if(arrayData[i].comment_kind == kind)
                {
                    return arrayData[i];
                }
            }
            Debug.LogError($"comment_kind not found ({kind})");
            return null;
        }
    }
    [Serializable]
    public class FansbookCommentKindData
    {
        /// <summary>
        /// 評論類型
        /// </summary>
        public int comment_kind;
        /// <summary>
        /// 包含評論
        /// </summary>
        [SerializeField]
        private List<FansbookCommentSerialData> arrayData;
        /// <summary>
        /// 取得目標評論
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public FansbookCommentSerialData GetFansbookCommentSerialData(int id)
        {
            // This returns the first entry with a matching serial_id. A miss logs an error and
            // returns null.
            for(int i = 0; i < arrayData.Count; ++i)
            {
                if(arrayData[i].serial_id == id)
                {
                    return arrayData[i];
                }
            }
            Debug.LogError($"serial_id not found ({id})");
            return null;
        }
    }
    [Serializable]
    public class FansbookCommentSerialData
    {
        /// <summary>
        /// 評論序號
        /// </summary>
        public int serial_id;
        /// <summary>
        /// 訊息id
        /// </summary>
        public int msg_id;
        /// <summary>
        /// 評論字串
        /// </summary>
        public string comment_string;
        /// <summary>
        /// 大頭貼
        /// </summary>
        public string emotion_picture;
        /// <summary>
        /// 按讚數
        /// </summary>
        public int emotion_num;
    }
    #endregion
    #region Personality_tag
    [Serializable]
    public class PersonalityTagFile
    {
        /// <summary>
        /// 檔案編號
        /// </summary>
        public int id;
        /// <summary>
        /// 序號
        /// </summary>
        public int index;
    }
    #endregion
    #endregion
    #region Cost
    [Serializable]
    public class OpenCostData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int id;
        /// <summary>
        /// 營收等級
        /// </summary>
        public int level;
        /// <summary>
        /// 貨幣類型
        /// </summary>
        public int type;
        /// <summary>
        /// 數量
        /// </summary>
        public int num;
    }
    #endregion
    #region SOCIAL
    /// <summary>
    /// 粉專檔案中的連結粉絲專業檔案
    /// </summary>
    [Serializable]
    public class SocialBindingReward
    {
        /// <summary>
        /// 橋樑編號
        /// </summary>
        public int id;
        /// <summary>
        /// 種類
        /// </summary>
        public int type;
        /// <summary>
        /// 附帶參數
        /// </summary>
        public int para;
        /// <summary>
        /// 橋樑集合
        /// </summary>
        public List<RewardData> arrayData;
    }

    /// <summary>
    /// 粉絲專業玩家等級
    /// </summary>
    [Serializable]
    public class SocialLevelData
    {
        /// <summary>
        /// 等級
        /// </summary>
        public int lv;
        /// <summary>
        /// 經驗
        /// </summary>
        public int experience;
        /// <summary>
        /// 達到等級禮物
        /// </summary>
        public List<int> gift;
        /// <summary>
        /// 可送禮次數
        /// </summary>
        public int socialGiftCount;
    }
    #endregion
    #region customerTalkData
    /// <summary>
    /// This wraps the serialized talk list, and the property hands out that list directly.
    /// </summary>
    [Serializable]
    public class CustomerTalkData
    {
        /// <summary>
        /// 對話crm總編號
        /// </summary>
        public int id;
        /// <summary>
        /// 呼叫序列化資料
        /// </summary>
        [SerializeField]
        private List<CustomerTalkInfoData> arrayData;
        /// <summary>
        /// 取得所有對話檔資訊
        /// </summary>
        public List<CustomerTalkInfoData> customerTalkInfoData
        {
            get
            {
                return arrayData;
            }
        }
    }
    [Serializable]
    public class CustomerTalkInfoData
    {
        /// <summary>
        /// 對話編號
        /// </summary>
        public string talk_id;
        /// <summary>
        /// 對話原始字串
        /// </summary>
        public string talk_id_string;
        /// <summary>
        /// 條件種類
        /// </summary>
        public int condition_type;
        /// <summary>
        /// 條件達到怎樣時出現此對話
        /// </summary>
        public int condition;
    }
    #endregion
    #region workerTalkData
    /// <summary>
    /// This wraps the serialized talk list, and the property hands out that list directly.
    /// </summary>
    [Serializable]
    public class WorkerTalkData
    {
        /// <summary>
        /// 對話crm總編號
        /// </summary>
        public int id;
        /// <summary>
        /// 呼叫序列化資料
        /// </summary>
        [SerializeField]
        private List<WorkerTalkInfoData> arrayData;
        /// <summary>
        /// 取得所有對話檔資訊
        /// </summary>
        public List<WorkerTalkInfoData> workerTalkInfoData
        {
            get
            {
                return arrayData;
            }
        }
    }
    [Serializable]
    public class WorkerTalkInfoData
    {
        /// <summary>
        /// 對話編號
        /// </summary>
        public string talk_id;
        /// <summary>
        /// 對話原始字串
        /// </summary>
        public string talk_id_string;
        /// <summary>
        /// 條件種類
        /// </summary>
        public int condition_type;
        /// <summary>
        /// 條件達到怎樣時出現此對話
        /// </summary>
        public int condition;
        /// <summary>
        /// 該說法出現的日期
        /// </summary>
        public string dateString;
    }
    #endregion
    #region fbxImportData
    [Serializable]
    public class fbxImportCustomerData
    {
        /// <summary>
        /// fbx在資料夾的檔名
        /// </summary>
        public string fbx_name;
        /// <summary>
        /// 在專案中匯入的名稱
        /// </summary>
        public string import_name;
        /// <summary>
        /// walk對應的animator動畫
        /// </summary>
        public int[] walk;
        /// <summary>
        /// idle對應的animator動畫
        /// </summary>
        public int[] idle;
        /// <summary>
        /// idleSP對應animator動畫
        /// </summary>
        public int[] idleSP;
        /// <summary>
        /// 快倒了對應的animator
        /// </summary>
        public int[] almost_fall;
        /// <summary>
        /// 倒下時對應的animator
        /// </summary>
        public int[] fall;
        /// <summary>
        /// 驚恐對應的animator
        /// </summary>
        public int[] fear;
    }
    /// <summary>
    /// 匯入檔案仍舊使用FileData的結構，
    /// 因為自行放入fbx無法辨識動畫
    /// 故強行定義於此。
    /// 類別為[fbxConfig]
    /// </summary>
    [Serializable]
    public class fbxImportWorkerData
    {
        /// <summary>
        /// fbx原始檔檔名
        /// </summary>
        public string fbx_name;
        /// <summary>
        /// import到專案中的檔名
        /// </summary>
        public string import_name;
        /// <summary>
        /// 移動中動畫
        /// </summary>
        public int[] walk;
        /// <summary>
        /// 機器清潔
        /// </summary>
        public int[] pre_clean;
        /// <summary>
        /// 機器清潔中
        /// </summary>
        public int[] cleaning;
        /// <summary>
        /// 機器清潔結束
        /// </summary>
        public int[] end_clean;
        /// <summary>
        /// 機器補貨前
        /// </summary>
        public int[] pre_replenish;
        /// <summary>
        /// 補貨中
        /// </summary>
        public int[] replenish;
        /// <summary>
        /// 補貨結束
        /// </summary>
        public int[] end_replenish;
        /// <summary>
        /// 消極待機
        /// </summary>
        public int[] idle;
        /// <summary>
        /// 積極待機
        /// </summary>
        public int[] check_out;
        /// <summary>
        /// 搖頭存在
        /// </summary>
        public int[] shake_head;
        /// <summary>
        /// 打招呼
        /// </summary>
        public int[] greeting;
        /// <summary>
        /// 投降
        /// </summary>
        public int[] surrender;
    }
    #endregion
    #region StickerData
    [Serializable]
    public class StickerFile
    {
        /// <summary>
        /// 風格檔案主檔
        /// </summary>
        public int id;
        /// <summary>
        /// 貼圖
        /// </summary>
        public string picture;
    }
    #endregion
    #region RECORD
    [Serializable]
    public class RecordData
    {
        /// <summary>
        /// 生涯檔案編號
        /// </summary>
        public int id;
        /// <summary>
        /// 展示顏色
        /// </summary>        
        public List<byte> color;            // cell< byte >
        /// <summary>
        /// 文字描述
        /// </summary>
        public string info_string;
        /// <summary>
        /// 是否配合數值顯示
        /// </summary>
        public List<bool> paraName;
        /// <summary>
        /// 將color 轉換成Unity可適用
        /// </summary>
        public Color32 Color
        {
            get
            {
                // color needs at least three bytes, read as red, green and blue. Alpha is always
                // 255, and a shorter list throws when Color is read.
                return new Color32(color[0], color[1], color[2], 255);
            }
        }
    }
    #endregion
    #region GIFTTYPE
    [Serializable]
    public class GiftTypeFileData
    {
        /// <summary>
        /// 禮物類型
        /// </summary>
        public int gift_type;
        /// <summary>
        /// 名稱字
        /// </summary>
        public string name_string;
        /// <summary>
        /// 名稱跟隨參數
        /// </summary>
        public List<string> name_para;
        /// <summary>
        /// 字串
        /// </summary>
        public string info_string;
        /// <summary>
        /// 參數
        /// </summary>
        public List<string> info_para;
    }
    #endregion
    #region FacebolShop
    [Serializable]
    public class FBShop
    {
        /// <summary>
        /// id
        /// </summary>
        public int id;
        /// <summary>
        /// 粉絲徽章id
        /// </summary>
        public int buff_id;
        /// <summary>
        /// 粉絲徽章意義
        /// </summary>
        public string buff_description;
        /// <summary>
        /// 粉絲徽章圖檔
        /// </summary>
        public string buff_picture;
        /// <summary>
        /// 交換道具id
        /// </summary>
        public int item_id;
        /// <summary>
        /// 交換道具數量
        /// </summary>
        public int item_num;
    }
    #endregion
    #region insurance
    [Serializable]
    public class GachaInsuranceData
    {
        /// <summary>
        /// 保底流程
        /// </summary>
        public string insurance;
        /// <summary>
        /// 參數
        /// </summary>
        public List<int> para;
    }
    #endregion
    #region bag_capacity
    [Serializable]
    public class BagCapacityData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int id;
        /// <summary>
        /// 容量
        /// </summary>
        public int capacity;
        /// <summary>
        /// 等級
        /// </summary>
        public int level;
        /// <summary>
        /// 擴充容量花費
        /// </summary>
        public int cost_type;
        /// <summary>
        /// 花費數量
        /// </summary>
        public int cost;
    }
    #endregion
    #region QUEST
    /// <summary>
    /// reward is private and read through GetReward, so the status effect is applied to every
    /// reward read from outside.
    /// </summary>
    [Serializable]
    public class QuestFileData: GameData.DateData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int id;
        /// <summary>
        /// 任務類型
        /// </summary>
        public int questType;
        /// <summary>
        /// 任務完成需要數量
        /// </summary>
        public int num;
        /// <summary>
        /// 解開需求等級
        /// </summary>
        public int level;
        /// <summary>
        /// 傳遞目標參數
        /// </summary>
        public int target;
        /// <summary>
        /// 任務獎勵
        /// </summary>
        [SerializeField]
        private List<int> reward;

        /// <summary>
        /// 取得任務獎勵
        /// </summary>
        /// <returns></returns>
        public List<int> GetReward()
        {
            var reward_array = new List<int>();
            // The status effect is fetched once per call, before the loop, so every pair in one
            // call sees the same effect state.
            var data = BuffManager.Instance.GetStatusEffect(0, 681650, DNetworkManager.Now);
            // reward is a flat list of (item id, count) pairs. The i + 1 bound drops a trailing
            // odd element instead of reading past the end.
            for (int i = 0; i + 1 < this.reward.Count; i += 2)
            {
                reward_array.Add(this.reward[i]);
                // Only item 990004 has its count passed through the status effect's Calculate and
                // floored, and every other count is copied unchanged. For example, [990004, 100,
                // 5, 2] becomes [990004, floor(Calculate(100)), 5, 2].
                if(this.reward[i] == 990004)
                {
                    var value = data.Calculate(this.reward[i + 1]);
                    reward_array.Add(Mathf.FloorToInt(value));
                }
                else
                {
                    reward_array.Add(this.reward[i + 1]);
                }
            }
            return reward_array;
        }
    }
    [Serializable]
    public class QuestTypeFileData
    {
        /// <summary>
        /// 編號
        /// </summary>
        public int id;
        /// <summary>
        /// 任務類型開頭
        /// </summary>
        public string head;
        /// <summary>
        /// 動作類型
        /// </summary>
        public int action_type;
        /// <summary>
        /// 跳往哪一種
        /// </summary>
        public int goto_type;
        
    }
    [Serializable]
    public class GoToTypeData
    {
        /// <summary>
        /// 跳轉類型編號
        /// </summary>
        public int id;
        /// <summary>
        /// 字串
        /// </summary>
        public string goto_name;
    }
    #endregion
    #region AUDIO
    [Serializable]
    public class AudioData
    {
        /// <summary>
        /// 音效名稱
        /// </summary>
        public string name;
        /// <summary>
        /// 音量
        /// </summary>
        public float volumn;
        /// <summary>
        /// 音源變化範圍
        /// </summary>
        public float lowPitch;
        /// <summary>
        /// 音源變化範圍
        /// </summary>
        public float highPitch;
    }
    #endregion
    #region ACHIEVE
    /// <summary>
    /// 成就類型
    /// </summary>
    [Serializable]
    public class AchieveTypeFileData
    {

    }
    /// <summary>
    /// 成就檔
    /// </summary>
    [Serializable]
    public class AchieveFileData
    {

    }
    #endregion
    #region RegionData
    /// <summary>
    /// 地區檔案
    /// </summary>
    [Serializable]
    public class RegionData
    {
        /// <summary>
        /// id
        /// </summary>
        public string id;
        /// <summary>
        /// 國碼
        /// </summary>
        public string countryCode;
    }
    #endregion
}
