// The game server stand-in: the shop (market, piece shop and video slots, their refreshes, orders), the slot,
// mail and gifts, announcements (the server's AnnounceData table, banners as base64 "image") and pictures.
//   GET game/purchase/buyShop?type=COIN|SOCIAL_COIN&...  coins or social points for soy sauce: the n-th exchange of the
//       day takes the n-th BuyShopData row giving them, as many a day as there are rows (else 90104): 1005, 1010, 1020,
//       1025 coinShop|socialCoinShop {times, cost_times, update}.
//   GET game/purchase/buyVideoSoysauce  a video watched: shop_market_video_soysauce soy sauce, within the day's
//       shop_market_video_limit videos (else 90105): 1005, 1010, 1020, 1025 all.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        partial void RegisterShopRoutes()
        {
            routes["game/purchase/updateMarket"] = c => Refresh(c, false, false);
            routes["game/purchase/updatePieceShop"] = c => Refresh(c, true, false);
            routes["game/purchase/updateMarketWithResource/"] = c => Refresh(c, false, true);
            routes["game/purchase/updatePieceWithResource/"] = c => Refresh(c, true, true);
            routes["game/purchase/buyVideo/"] = c => Buy(c, p => p.Video);
            routes["game/purchase/buyMarket/"] = c => Buy(c, p => p.Market);
            routes["game/purchase/buyPieceShop/"] = c => Buy(c, p => p.PieceShop);
            routes["game/purchase/order"] = Order;
            routes["game/purchase/orderIncreaseTimes"] = MoreOrders;
            routes["game/purchase/buyShop"] = BuyShop;
            routes["game/purchase/buyVideoSoysauce"] = c =>
            {
                var p = SignedIn(c);
                var now = Now;
                if (!SameDay(p.VideoUpdate, now, "default_update_hour")) p.VideoTimes = 0;
                if (p.VideoTimes >= data.ConfigNumber("shop_market_video_limit", 0)) throw new GameError(90105);
                Give(c, p, 0, 0, 990010, (int)data.ConfigNumber("shop_market_video_soysauce", 0));
                p.VideoTimes++;
                p.VideoUpdate = now;
                c.Answer.Tag(Tags.Market, new JObject { ["all"] = Tags.MarketJson(p, data, now) });
            };
            routes["game/littlegame/slot"] = routes["game/littlegame/slot/"] = Slot;
            routes["game/player/getNewMail"] = c => c.Answer.Tag(1030, new JObject { ["list"] = new JArray(SignedIn(c).Mails.Where(m => string.CompareOrdinal((string)m["sendDate"], c.Arg("date")) > 0)) });
            routes["game/player/receiveGift/"] = c => Receive(c, m => (string)m["_id"] == c.Path.Split('/').Last());
            routes["game/player/receiveAllGift"] = c => Receive(c, m => true);
            routes["game/player/openSelectGift"] = OpenSelectGift;
            routes["game/player/getAnnounce"] = AnnounceList;
            routes["game/player/getPicture/"] = routes["game/social/getPicture/"] = Picture;
            routes["game/social/uploadPicture"] = Upload;
            routes["game/social/deletePicture"] = c => { SignedIn(c).Picture = null; c.Changed = true; };
        }

        /// <summary>Draws the shop's slots the first time: goods for coins, worker pieces, goods for a video.</summary>
        internal static void Stock(Player p, Tables data, DateTime now)
        {
            if (p.Market.Count == 0) { p.Market = Draw(data, false, (int)data.ConfigNumber("shop_market_blocks", 6), 5); p.MarketUpdate = now; }
            if (p.PieceShop.Count == 0) { p.PieceShop = Draw(data, true, (int)data.ConfigNumber("shop_piece_blocks", 6), 1); p.PieceUpdate = now; }
            if (p.Video.Count == 0) p.Video = Draw(data, false, 1, 5, true);
        }

        static List<JObject> Draw(Tables data, bool pieces, int count, int num, bool free = false)
        {
            var rows = data.Rows("MaterialData").OfType<JObject>()
                .Where(r => pieces ? (string)r["feature"] == "piece" : (int)r["id"] < 200000 && (int)r["price_type"] > 0).ToList();
            return Enumerable.Range(0, count).Select(i => rows[Random.Shared.Next(rows.Count)]).Select(r => new JObject
            {
                ["type"] = r["id"], ["num"] = num, ["discount"] = 0, ["sold"] = false, ["free"] = free,
                ["cost_array"] = free ? new JArray() : new JArray(990001, (int)r["price"] * num),
            }).ToList();
        }

        // Free when a refresh has come due (one each "times_hours", at most "times_limit" saved up), else paid with soy sauce.
        void Refresh(Call c, bool piece, bool paid)
        {
            var p = SignedIn(c);
            var now = Now;
            string key = piece ? "shop_piece_" : "shop_market_";
            double hours = data.ConfigNumber(key + "times_hours", 4), limit = data.ConfigNumber(key + "times_limit", 1);
            var update = piece ? p.PieceUpdate : p.MarketUpdate;
            if (paid)
            {
                int times = update.Date == now.Date ? (piece ? p.PieceRefreshes : p.MarketRefreshes) : 0;
                Spend(p, 990010, (int)Math.Floor(data.ConfigNumber(key + "refresh_soysauce", 0) * Math.Pow(data.ConfigNumber(key + "refresh_soysauce_multi", 1), times)));
                if (piece) p.PieceRefreshes = times + 1; else p.MarketRefreshes = times + 1;
            }
            else if ((now - update).TotalHours < hours) throw new GameError(90060);
            else update = (update > now.AddHours(-hours * limit) ? update : now.AddHours(-hours * limit)).AddHours(hours);
            var slots = Draw(data, piece, (int)data.ConfigNumber(key + "blocks", 6), piece ? 1 : 5);
            if (piece) { p.PieceShop = slots; p.PieceUpdate = update; } else { p.Market = slots; p.MarketUpdate = update; }
            c.Changed = true;
            Shop(c, p);
        }

        void Buy(Call c, Func<Player, List<JObject>> list)
        {
            var p = SignedIn(c);
            var now = Now;
            var slots = list(p);
            int i = int.Parse(c.Path.Split('/').Last());
            var slot = slots.ElementAtOrDefault(i) ?? throw new GameError(90060);
            bool video = slots == p.Video;
            if (video && !SameDay(p.VideoUpdate, now, "default_update_hour")) p.VideoTimes = 0;
            if (video && p.VideoTimes >= data.ConfigNumber("shop_market_video_limit", 0)) throw new GameError(90105);
            if ((bool)slot["sold"]) throw new GameError(90060);
            var levels = data.Config(slots == p.PieceShop ? "shop_piece_open_level" : "shop_market_open_level") as JArray;
            if (!video && levels != null && (int)levels[Math.Min(i, levels.Count - 1)] > p.RevenueLevel) throw new GameError(ErrorCodes.NeedLevel);
            var cost = (JArray)slot["cost_array"];
            Give(c, p, cost.Count > 1 ? (int)cost[0] : 0, cost.Count > 1 ? (int)cost[1] : 0, (int)slot["type"], (int)slot["num"]);
            if (video) { p.VideoTimes++; p.VideoUpdate = now; p.Video = Draw(data, false, 1, 5, true); }
            else slot["sold"] = true;
            Shop(c, p);
        }

        void Shop(Call c, Player p)
        {
            c.Answer.Tag(Tags.Market, new JObject { ["all"] = Tags.MarketJson(p, data, Now) });
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
        }

        /// <summary>Are both dates in one game day (UTC+8, starting at the configured hour)?</summary>
        bool SameDay(DateTime a, DateTime b, string hourKey)
        {
            return DayOf(data, a, hourKey) == DayOf(data, b, hourKey);
        }

        void BuyShop(Call c)
        {
            var p = SignedIn(c);
            bool coin = c.Arg("type") == "COIN";
            string key = coin ? "coinShop" : "socialCoinShop";
            var rows = data.Rows("BuyShopData").OfType<JObject>().Where(r => (int)r["reward_type"] == (coin ? 990001 : 990004)).OrderBy(r => (int)r["id"]).ToList();
            var now = Now;
            var shop = p.BuyShops.TryGetValue(key, out var today) && SameDay(DateOf((string)today["update"]), now, "default_update_hour") ? today
                : new JObject { ["times"] = 0, ["cost_times"] = 0, ["update"] = "" };
            if ((int)shop["times"] >= rows.Count) throw new GameError(90104);
            var row = rows[Math.Min((int)shop["cost_times"], rows.Count - 1)];
            Give(c, p, (int)row["cost_type"], (int)row["cost_num"], (int)row["reward_type"], (int)(double)row["reward_num"]);
            shop["times"] = (int)shop["times"] + 1;
            shop["cost_times"] = (int)shop["cost_times"] + 1;
            shop["update"] = Tags.Js(now);
            p.BuyShops[key] = shop;
            c.Answer.Tag(Tags.Market, new JObject { [key] = shop });
        }

        // An order: with order tickets (617103) one a unit, else social coin rising by order_increasing a unit, within the day's limit.
        void Order(Call c)
        {
            var p = SignedIn(c);
            int type = int.Parse(c.Arg("costType")), id = int.Parse(c.Arg("itemId")), num = int.Parse(c.Arg("num"));
            int step = (int)data.ConfigNumber("order_increasing", 0);
            var row = data.Row("MaterialData", "id", id);
            if (row == null || (int)row["price_type"] <= 0 || num <= 0) throw new GameError(90060);
            if ((int)row["level"] > p.RevenueLevel) throw new GameError(ErrorCodes.NeedLevel);
            OrderDay(p);
            if (type != 617103 && p.OrderTimes + num > p.OrderLimit) throw new GameError(90104);
            Give(c, p, type == 617103 ? type : 990004, type == 617103 ? num : (2 * p.OrderCost + step * (num - 1)) * num / 2, id, num);
            if (type != 617103) { p.OrderTimes += num; p.OrderCost += step * num; }
            p.OrderUpdate = Now;
            Shop(c, p);
        }

        void MoreOrders(Call c)
        {
            var p = SignedIn(c);
            OrderDay(p);
            Spend(p, 990010, p.OrderIncreaseCost);
            p.OrderLimit += (int)data.ConfigNumber("order_times_increase_value", 0);
            p.OrderIncreaseCost += (int)data.ConfigNumber("order_times_increase_basic_cost", 0);
            p.OrderUpdate = Now;
            c.Changed = true;
            Shop(c, p);
        }

        void OrderDay(Player p)
        {
            if (SameDay(p.OrderUpdate, Now, "order_update_hour")) return;
            p.OrderTimes = 0;
            p.OrderLimit = (int)data.ConfigNumber("order_times", 0);
            p.OrderCost = (int)data.ConfigNumber("order_basic_cost", 0);
            p.OrderIncreaseCost = (int)data.ConfigNumber("order_times_increase_basic_cost", 0);
        }

        // The slot (SlotData of the store level): pays coin_cost, wins number1 op number2 coins; slot/0 leaves it.
        void Slot(Call c)
        {
            var p = SignedIn(c);
            var slot = new JObject { ["reward"] = 0, ["number1"] = 0, ["operation"] = "+", ["number2"] = 0 };
            if (!c.Path.EndsWith("/0"))
            {
                var row = data.Rows("SlotData").OfType<JObject>().OrderBy(r => (int)r["revenue_lv"]).Where((r, i) => i == 0 || (int)r["revenue_lv"] <= p.RevenueLevel).Last();
                var numbers = row["arrayData"].Select(n => (int)n["number"]).ToList();
                int a = numbers[Random.Shared.Next(numbers.Count)], b = numbers[Random.Shared.Next(numbers.Count)];
                char op = "+-*/"[Random.Shared.Next(4)];
                if (op == '-' || op == '/') (a, b) = (Math.Max(a, b), Math.Min(a, b));
                int reward = op == '+' ? a + b : op == '-' ? a - b : op == '*' ? a * b : a / b;
                Spend(p, 990001, (int)row["coin_cost"]);
                p.Coin += reward;
                slot = new JObject { ["reward"] = reward, ["number1"] = a, ["operation"] = op.ToString(), ["number2"] = b };
                c.Changed = true;
            }
            c.Answer.Tag(Tags.LittleGame, new JObject { ["slot"] = slot });
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
        }

        /// <summary>Takes the cost, then gives the items [id, num, ...] (resources, goods, inventory) and answers them;
        /// refuses a bag that the goods would overfill (90120) or a cost the player is short of (90110).</summary>
        void Give(Call c, Player p, int costType, int cost, params int[] items)
        {
            int goods = 0;
            for (int i = 0; i + 1 < items.Length; i += 2) if (items[i] < 200000) goods += items[i + 1];
            var bag = data.Row("BagCapacityData", "id", p.CapacityId);
            if (goods > 0 && p.BagAmount + goods > (bag == null ? 0 : (int)bag["capacity"])) throw new GameError(90120);
            Spend(p, costType, cost);
            for (int i = 0; i + 1 < items.Length; i += 2)
            {
                int id = items[i], n = items[i + 1];
                if (id == 990001 || id == 990002) p.Coin += n;
                else if (id == 990004) p.SocialCoin += n;
                else if (id == 990010) p.FreeSoySauce += n;
                else if (id == 990011) p.PaidSoySauce += n;
                else
                {
                    var store = id >= 617000 && id < 620000 ? p.Inventory : p.Materials;
                    store[id] = store.GetValueOrDefault(id) + n;
                }
            }
            c.Changed = true;
            c.Answer.Tag(Tags.GetInfo, new JObject { ["items"] = new JArray(items) });
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            c.Answer.Tag(Tags.Bag, new JObject { ["all"] = Tags.BagJson(p) });
        }

        /// <summary>Puts a mail in a player's gift box, kept gift_keep_days; a "removed" mail leaves the box once received.</summary>
        public static JObject SendMail(Tables data, DateTime now, Player to, int type, string from, bool removed, int[] items, params string[] para)
        {
            var m = new JObject
            {
                ["_id"] = StartingStore.RandomHex(12), ["sendId"] = from, ["receiveId"] = to.Id, ["sendDate"] = Tags.Js(now), ["receiveDate"] = "",
                ["expiredDate"] = Tags.Js(now.AddDays(data.ConfigNumber("gift_keep_days", 30))), ["item_array"] = new JArray(items),
                ["para"] = new JArray(para), ["paraName"] = new JArray(), ["type"] = type, ["mask"] = false, ["removed"] = removed,
            };
            to.Mails.Add(m);
            return m;
        }

        /// <summary>A new player's system mail with the welcome gift (config welcome_gift).</summary>
        internal static void Welcome(Tables data, Player p, DateTime now)
        {
            SendMail(data, now, p, 820001, "", false, data.Config("welcome_gift").Values<int>().ToArray());
        }

        // Receives the chosen mails not yet received nor expired, settling the revenue the client sends first.
        void Receive(Call c, Func<JObject, bool> which)
        {
            var p = SignedIn(c);
            string now = Tags.Js(Now);
            var mails = p.Mails.Where(m => (string)m["receiveDate"] == "" && ((string)m["expiredDate"] == "" || string.CompareOrdinal((string)m["expiredDate"], now) > 0) && which(m)).ToList();
            if (mails.Count == 0) throw new GameError(90501);
            CalculateRevenue(c);
            Give(c, p, 0, 0, mails.SelectMany(m => m["item_array"].Values<int>()).ToArray());
            mails.ForEach(m => m["receiveDate"] = now);
            p.Mails.RemoveAll(m => mails.Contains(m) && (bool)m["removed"]);
            c.Answer.Tag(1030, new JObject
            {
                ["list"] = new JArray(mails.Where(m => !(bool)m["removed"])),
                ["removes"] = new JArray(mails.Where(m => (bool)m["removed"]).Select(m => m["_id"])),
            });
        }

        // A select box: used_id, select_array [[item, num], ...] from the box's content, one a box.
        void OpenSelectGift(Call c)
        {
            var p = SignedIn(c);
            int box = (int)Number(c.Body["used_id"]);
            var content = (data.Row("MaterialData", "id", box)?["content"] as JArray ?? new JArray()).Values<int>().ToList();
            var picks = (c.Body["select_array"] as JArray ?? new JArray()).Select(x => x.Values<int>().ToArray()).ToList();
            if (picks.Count == 0 || picks.Any(x => x[1] <= 0 || !content.Contains(x[0]))) throw new GameError(90501);
            Give(c, p, box, picks.Sum(x => x[1]), picks.SelectMany(x => x).ToArray());
        }

        IEnumerable<JObject> Announces()
        {
            string now = Tags.Js(Now);
            return data.Rows("AnnounceData").OfType<JObject>()
                .Where(a => string.CompareOrdinal((string)a["start"], now) <= 0 && ((string)a["end"] == "" || string.CompareOrdinal((string)a["end"], now) > 0));
        }

        // The current announcements, without their banners (also sent at login).
        void AnnounceList(Call c)
        {
            c.Answer.Tag(1002, new JObject { ["list"] = new JArray(Announces().Select(a => new JObject(a.Properties().Where(x => x.Name != "image")))) });
        }

        /// <summary>The newest current announcement's start (the "announce-date" header), or "".</summary>
        string AnnounceDate()
        {
            return Announces().Select(a => (string)a["start"]).DefaultIfEmpty("").Max();
        }

        // A player's picture, or an announcement's banner; without one the answer names "picture".
        void Picture(Call c)
        {
            string id = c.Path.Split('/').Last();
            var banner = data.Row("AnnounceData", "image_id", id);
            c.Answer.File = players.TryGetValue(id, out Player p) ? p.Picture : banner == null ? null : Convert.FromBase64String((string)banner["image"]);
            if (c.Answer.File == null) c.Answer.Tag(Tags.PlayerTag, new JObject { ["picture"] = false });
        }

        // The multipart form's "picture" part.
        void Upload(Call c)
        {
            var p = SignedIn(c);
            string body = Encoding.Latin1.GetString(c.Raw);
            int start = body.IndexOf("\r\n\r\n", body.IndexOf("name=\"picture\"")) + 4;
            p.Picture = Encoding.Latin1.GetBytes(body.Substring(start, body.LastIndexOf("\r\n--") - start));
            c.Changed = true;
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["uploadPicture"] = true });
        }
    }
}
