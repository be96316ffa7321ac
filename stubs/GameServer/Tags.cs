// The game server stand-in: the bodies of the answer tags, in the shapes GameResponseParser reads, built
// from a player's state. Collections the parser turns into lists (ServerDataTranform) go out as objects
// keyed by id, as the real server sent them; dates are JavaScript ISO strings in UTC.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Tags
    {
        public const int User = 1000, Config = 1001, GetInfo = 1005, PlayerTag = 1010, Login = 1015, Bag = 1020,
            Market = 1025, Purchase = 1026, Goods = 1060, Customer = 1070, Placement = 1100, Status = 1160,
            Workers = 1200, Party = 1250, LittleGame = 1300, Social = 1400, FriendShop = 1405, Fansbook = 1440, Personality = 1450,
            Appearance = 1500, GachaPool = 1610, Action = 1710, Quest = 1720;

        /// <summary>"2026-12-10T18:21:05.000Z"; empty for a date never set.</summary>
        public static string Js(DateTime date)
        {
            if (date == DateTime.MinValue) return "";
            return date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        public static JObject UserJson(Player p)
        {
            return new JObject
            {
                ["_id"] = p.Id, ["account"] = p.Account, ["name"] = p.Name, ["passwordhash"] = p.PasswordHash,
                ["initState"] = p.Initialized, ["salt"] = p.Salt, ["language"] = p.Language,
                ["createAt"] = Js(p.CreatedAt), ["lastLogin"] = Js(p.LastLogin), ["total_login_days"] = p.LoginDays,
                ["bindToken"] = "", ["bindId"] = "", ["fbToken"] = "", ["fbid"] = p.FacebookId ?? "", ["gender"] = p.Gender,
            };
        }

        public static JObject PlayerJson(Player p)
        {
            return new JObject
            {
                ["_id"] = p.Id, ["name"] = p.Name, ["address"] = 0, ["gender"] = p.Gender, ["coin"] = p.Coin, ["topic"] = p.Topic,
                ["social_coin"] = p.SocialCoin, ["war_coin"] = 0, ["piece_coin"] = 0,
                ["free_soy_sauce"] = p.FreeSoySauce, ["paid_soy_sauce"] = p.PaidSoySauce,
                ["last_update"] = Js(p.LastUpdate), ["settle_date"] = Js(p.SettleDate),
                ["shield_quantity"] = 0, ["active_point"] = 0, ["tutorial"] = p.Tutorial,
                ["revenue_level"] = p.RevenueLevel, ["experience"] = p.Experience,
                ["people_per_hour"] = p.PeoplePerHour, ["revenue_per_hour"] = p.RevenuePerHour,
                ["happy_value"] = 0, ["environmental_value"] = 0,
                ["customer_update"] = Js(p.CustomerUpdate), ["customer_bonus_left"] = p.CustomerBonusLeft,
            };
        }

        public static JObject LoginJson(Player p, DateTime now)
        {
            return new JObject
            {
                ["all"] = new JObject
                {
                    ["last_login"] = Js(p.LastLogin), ["login_days"] = p.LoginDays,
                    ["login_continued_days"] = p.LoginContinuedDays, ["max_continued_days"] = p.MaxContinuedDays,
                    ["login_bonus"] = 0, ["share_date"] = "",
                },
                ["offline"] = new JObject
                {
                    ["earning"] = 0, ["flow"] = 0, ["rich"] = 0, ["seconds"] = (int)Math.Max(0, (now - p.SettleDate).TotalSeconds),
                    ["total"] = 0, ["used"] = 0, ["updateDate"] = Js(p.SettleDate), ["watchedDate"] = "", ["rank"] = 0,
                },
            };
        }

        public static JObject BagJson(Player p)
        {
            return new JObject
            {
                ["capacity_id"] = p.CapacityId, ["own_amount"] = p.BagAmount,
                ["own_material"] = Keyed(p.Materials, q => new JObject { ["quantity"] = q }),
                ["own_inventory"] = Keyed(p.Inventory, q => new JObject { ["quantity"] = q }),
            };
        }

        public static JObject GoodsJson(Player p)
        {
            return new JObject { ["material"] = Keyed(p.Goods, price => new JObject { ["price"] = price }) };
        }

        public static JObject CustomersJson(IEnumerable<KeyValuePair<int, int>> customers)
        {
            return Keyed(customers, level => new JValue(level));
        }

        public static JObject PlacementJson(Player p, Tables data)
        {
            var floors = new JObject();
            foreach (var floor in p.Floors)
                floors[floor.Number.ToString()] = new JObject
                {
                    ["placement"] = Keyed(floor.Placements, PlacedJson),
                    ["open_grid"] = new JArray(floor.OpenGrid),
                    ["floor_image"] = floor.FloorImage,
                    ["wall_image"] = floor.WallImage,
                };
            return new JObject
            {
                ["_id"] = p.Id, ["floor_open_numbers"] = p.Floors.Count, ["last_number"] = p.LastPlacementNumber,
                ["max_width"] = (int)data.ConfigNumber("store_width_max", 20), ["max_height"] = (int)data.ConfigNumber("store_height_max", 20),
                ["floor"] = floors, ["stockpile"] = Keyed(p.Stockpile, PlacedJson),
                ["own_floor"] = new JArray(p.OwnFloor), ["own_wall"] = new JArray(p.OwnWall),
            };
        }

        internal static JObject PlacedJson(PlacedShelf s)
        {
            return new JObject
            {
                ["shelf_id"] = s.ShelfId, ["shelf_level"] = s.Level, ["position_x"] = s.X, ["position_y"] = s.Y,
                ["rotation"] = s.Rotation, ["place"] = s.Place,
            };
        }

        public static JObject WorkersJson(Player p)
        {
            return new JObject
            {
                ["worker_capacity"] = p.WorkerCapacity,
                ["skill_speed"] = new JArray(), ["skill_intelligence"] = new JArray(), ["skill_friendly"] = new JArray(),
                // "drama" before the worker_id the parser adds: its second ServerDataTranform takes the first matching key.
                ["own_worker"] = Keyed(p.Workers, WorkerJson),
            };
        }

        public static JObject WorkerJson(Worker w)
        {
            return new JObject
            {
                ["worker_level"] = w.Level, ["worker_exp"] = w.Exp, ["promotion"] = w.Promotion,
                ["gain_date"] = Js(w.GainDate), ["drama"] = w.Drama.DeepClone(),
            };
        }

        public static JObject PartyJson(Player p)
        {
            return new JObject
            {
                ["_id"] = p.Id, ["party_numbers"] = p.Parties.Count, ["manager"] = p.Manager,
                ["parties"] = new JArray(p.Parties.Select(m => new JObject { ["party_members"] = new JArray(m) })),
            };
        }

        public static JObject AppearanceJson(Player p, Tables data)
        {
            return new JObject
            {
                ["_id"] = p.Id, ["visits"] = p.Visits, ["thumbs_up"] = p.ThumbsUp, ["follow"] = p.Followers,
                ["background"] = p.Background, ["last_number"] = p.LastArrangementNumber,
                ["arrange_save"] = p.ArrangeSaveJson(),
                ["own_appearance"] = Keyed(p.OwnAppearance, id => OwnAppearanceJson(id, data)),
            };
        }

        public static JObject OwnAppearanceJson(int appearanceId, Tables data)
        {
            var row = data.Row("AppearanceData", "appearance_id", appearanceId) ?? new JObject();
            return new JObject
            {
                ["appearance_id"] = appearanceId, ["appearance_type"] = (int?)row["appearance_type"] ?? 0,
                ["layer_order"] = (int?)row["layer_order"] ?? 0, ["zOrder"] = 0, ["picture"] = (string)row["picture"] ?? "",
                ["bFlip"] = false, ["scale"] = 0, ["prior"] = 0,
            };
        }

        /// <summary>Everything the client loads after it logs in: the account, config, the player, the store and its people.</summary>
        public static void AddLoginData(Answer a, Player p, Tables data, DateTime now, JObject user, string qrcodeUrl)
        {
            a.Tag(User, user);
            var config = new JArray(new[] { "offline_max_day", "time_multiple" }
                .Where(n => data.Config(n) != null)
                .Select(n => new JObject { ["name"] = n, ["value"] = data.Config(n).DeepClone() }));
            config.Add(new JObject { ["name"] = "qrcode_url", ["value"] = qrcodeUrl });
            a.Tag(Config, config);
            a.Tag(PlayerTag, new JObject { ["player"] = PlayerJson(p) });
            a.Tag(Login, LoginJson(p, now));
            a.Tag(Bag, new JObject { ["all"] = BagJson(p) });
            a.Tag(Market, new JObject { ["all"] = MarketJson(p, data, now) });
            a.Tag(Purchase, new JObject { ["all"] = new JObject { ["soysauceDouble"] = new JObject(), ["fbShopBuyDate"] = "", ["giftBox"] = new JObject() } });
            a.Tag(Goods, new JObject { ["all"] = GoodsJson(p) });
            a.Tag(Customer, new JObject { ["all"] = new JObject { ["customer"] = CustomersJson(p.Customers) } });
            a.Tag(Placement, new JObject { ["all"] = PlacementJson(p, data) });
            a.Tag(Status, new JObject { ["all"] = StatusJson(p) });
            a.Tag(Workers, new JObject { ["worker"] = WorkersJson(p) });
            a.Tag(Party, new JObject { ["party"] = PartyJson(p) });
            a.Tag(LittleGame, LittleGameJson(p, data));
            AddSocialLogin(a, p, data, now);
            a.Tag(Record, new JObject { ["social"] = new JArray(p.Records) });
            a.Tag(Personality, new JObject { ["all"] = PersonalityJson(p), ["labels"] = LabelsJson(p) });
            a.Tag(Fansbook, FansbookJson(p));
            a.Tag(Appearance, new JObject { ["appearance"] = AppearanceJson(p, data) });
            a.Tag(GachaPool, new JObject { ["all"] = new JObject { ["pool"] = Keyed(p.AppearancePools, l => new JObject { ["list"] = new JArray(l) }), ["insurance"] = p.Insurance.DeepClone(), ["novice_times"] = 0, ["novice"] = true } });
            a.Tag(Action, new JObject { ["all"] = new JObject { ["action"] = Keyed(p.Actions, n => new JValue(n)) } });
            a.Tag(Quest, new JObject
            {
                ["all"] = new JObject
                {
                    ["novice"] = new JObject(), ["level"] = new JObject(), ["drama"] = new JObject(), ["activity"] = new JObject(),
                    ["daily"] = p.DailyQuests, ["material"] = new JArray(), ["next"] = new JObject(),
                    ["dailyUpdate"] = Js(p.DailyUpdate), ["materialUpdate"] = "",
                },
            });
        }

        /// <summary>The player's shop (the stock is drawn the first time it is asked for).</summary>
        public static JObject MarketJson(Player p, Tables data, DateTime now)
        {
            Server.Stock(p, data, now);
            return new JObject
            {
                ["videoTimes"] = p.VideoTimes, ["video"] = new JArray(p.Video), ["videoSoysauce"] = (int)data.ConfigNumber("shop_market_video_soysauce", 0), ["videoUpdateDate"] = Js(p.VideoUpdate),
                ["refreshTimes"] = p.MarketRefreshes, ["data"] = new JArray(p.Market), ["updateDate"] = Js(p.MarketUpdate),
                ["coinShopTimes"] = BuyShop(p, "coinShop", "times"), ["coinShopCostTimes"] = BuyShop(p, "coinShop", "cost_times"), ["coinShopUpdate"] = BuyShop(p, "coinShop", "update"),
                ["socialCoinShopTimes"] = BuyShop(p, "socialCoinShop", "times"), ["socialCoinShopCostTimes"] = BuyShop(p, "socialCoinShop", "cost_times"),
                ["socialCoinShopUpdate"] = BuyShop(p, "socialCoinShop", "update"),
                ["pieceShopRefreshTimes"] = p.PieceRefreshes, ["pieceShop"] = new JArray(p.PieceShop), ["pieceShopUpdate"] = Js(p.PieceUpdate),
                ["orderTimes"] = p.OrderTimes, ["orderLimit"] = p.OrderLimit, ["orderCost"] = p.OrderCost,
                ["orderIncreaseCost"] = p.OrderIncreaseCost, ["orderUpdate"] = Js(p.OrderUpdate),
            };
        }

        public static JObject FansbookJson(Player p)
        {
            return new JObject { ["list"] = new JArray(p.Fansbook), ["openDate"] = Js(p.FansbookOpen) };
        }

        static JToken BuyShop(Player p, string shop, string field)
        {
            return p.BuyShops.TryGetValue(shop, out var s) ? s[field] : field == "update" ? (JToken)"" : 0;
        }

        static JObject LittleGameJson(Player p, Tables data)
        {
            var settle = new JObject { ["match_key"] = "", ["now"] = "", ["rank"] = 0, ["get"] = false };
            return new JObject
            {
                ["all"] = new JObject
                {
                    ["roulette"] = RouletteJson(p, data),
                    ["bingo"] = new JObject { ["arrayData"] = new JArray(), ["bingo_reward"] = new JArray(), ["bingo_collect_reward"] = new JArray() },
                    ["buffBox"] = new JArray(),
                    ["memgame"] = new JObject { ["times"] = 0, ["reward"] = new JArray(), ["content"] = new JArray() },
                    ["material_box"] = new JArray(), ["opponents"] = new JArray(),
                    ["slot"] = new JObject { ["reward"] = 0, ["number1"] = 0, ["operation"] = "+", ["number2"] = 0 },
                    ["drama"] = p.DramaStep.DeepClone(), ["drama_book"] = new JArray(p.DramaBook), ["warWin"] = false,
                },
                ["warrank"] = new JObject { ["rank"] = 0, ["season"] = "", ["section"] = 0, ["stage"] = 0, ["daily"] = settle, ["week"] = settle.DeepClone() },
            };
        }

        static JObject Keyed<T>(IEnumerable<KeyValuePair<int, T>> items, Func<T, JToken> value)
        {
            var o = new JObject();
            foreach (var kv in items.OrderBy(kv => kv.Key)) o[kv.Key.ToString(CultureInfo.InvariantCulture)] = value(kv.Value);
            return o;
        }
    }
}
