// The game server stand-in: the store's routes (PlacementRequest posts {floor, shelf: a Placement as
// JsonUtility writes it, revenue: the client's settle data}; the revenue is settled first as
// login/calculateRevenue does):
//   POST game/store/updateShelves  a placed shelf moved or turned: 1100 update.
//   POST game/store/newShelf       a new shelf (level 1) for its goods at level 1 and its price: 1100 update + last_number, 1020, 1010.
//                                  Each of these answers 1060 update with the goods the shelf opens at its level that were not on sale.
//   POST game/store/placeShelf     a stockpiled shelf put on the floor: 1100 update + stock remove.
//   POST game/store/upgradeShelf   the next level for its goods and price (no higher than the store level): 1100 update, 1020, 1010.
//   POST game/store/openGrid       {floor, grid "x_y"} next to an open grid, for its GridData price: 1100 open_grid, the walls moved, 1010.
//   POST game/store/buyDecorate    {floor_image|wall_image: id} for its price, one not owned (else 90130): 1100 new_floor_image|new_wall_image, 1010.
//   POST game/store/updateDecorate {floor|wall: {floor, floor_image|wall_image}}, one owned (else 90131): 1100 floor_image|wall_image.
//   GET  game/store/getCustomerBonus?type=falldown|getin  customer_bonus_social_coin social coins, customer_bonus_day_limit a day: 1005, 1010.
//   GET  game/store/unlockCustomer?customer_id=  the customer at its first level: 1070 update.
//   GET  game/activity/updateDaily  the day's quests, every QuestData row, renewed once a day at quest_daily_update_hour (UTC+8)
//                                  and at login: 1720 daily, dailyUpdate. A quest counted by action times starts from today's count.
//   GET  game/activity/getQuestReward?type=daily&id=  a finished quest's reward (its progress counted as StateManager counts
//                                  it), else 91009: 1005, 1010, 1020, 1720 update {type, id, data}.
// The actions the quests count (1710 update): 700701 a customer bonus taken, 700801 a gift sent.
//   POST game/store/getFansbook {date}  the customers' comments: 1440 list, openDate (the fansbook read now). Once a game
//                                  day (and at login) each customer of the store leaves one, a FansbookData row of its
//                                  own drawn at random: satisfied by the goods on sale (a goods row), or by the staff's
//                                  friendliness or speed against the store level's need (friendly_tag, speed_tag rows),
//                                  favorable by its level; the last 30 are kept.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public DateTime CustomerUpdate;
        public DateTime DailyUpdate;
        public JArray DailyQuests = new JArray();
        public Dictionary<int, int> Actions = new Dictionary<int, int>();   // action type -> times
        public List<JObject> Fansbook = new List<JObject>();                // GameData.FansbookData
        public DateTime FansbookUpdate, FansbookOpen;
    }

    public sealed partial class Server
    {
        const int OwnedAlready = 90130, NotOwned = 90131;

        partial void RegisterStoreRoutes()
        {
            routes["game/store/updateShelves"] = c => Shelf(c, (p, f, s, id) => { Move(f.Placements[id], s); return id; });
            routes["game/store/newShelf"] = c => Shelf(c, (p, f, s, id) =>
            {
                var row = data.Row("ShelfData", "shelf_id", (int)s["shelf_id"]);
                if ((int)row["shelf_class"] > p.RevenueLevel) throw new GameError(ErrorCodes.NeedLevel);
                Pay(p, row, 1);
                f.Placements[++p.LastPlacementNumber] = Move(new PlacedShelf { ShelfId = (int)row["shelf_id"] }, s);
                return p.LastPlacementNumber;
            });
            routes["game/store/placeShelf"] = c => Shelf(c, (p, f, s, id) =>
            {
                var shelf = p.Stockpile[id];
                p.Stockpile.Remove(id);
                f.Placements[id] = Move(shelf, s);
                shelf.Place = true;
                c.Answer.Tag(Tags.Placement, new JObject { ["stock"] = new JObject { ["remove"] = id } });
                return id;
            });
            routes["game/store/upgradeShelf"] = c => Shelf(c, (p, f, s, id) =>
            {
                var shelf = f.Placements[id];
                if (shelf.Level + 1 > p.RevenueLevel) throw new GameError(ErrorCodes.NeedLevel);
                Pay(p, data.Row("ShelfData", "shelf_id", shelf.ShelfId), shelf.Level + 1);
                shelf.Level++;
                return id;
            });
            routes["game/store/openGrid"] = OpenGrid;
            routes["game/store/buyDecorate"] = c =>
            {
                var p = SignedIn(c);
                bool floor = c.Body["floor_image"] != null;
                int id = (int)c.Body[floor ? "floor_image" : "wall_image"];
                var row = data.Row(floor ? "FloorDecorateData" : "WallDecorateData", "id", id);
                if ((floor ? p.OwnFloor : p.OwnWall).Contains(id)) throw new GameError(OwnedAlready);
                Spend(p, (int)row["cost_type"], (int)row["cost"]);
                (floor ? p.OwnFloor : p.OwnWall).Add(id);
                c.Changed = true;
                c.Answer.Tag(Tags.Placement, new JObject { [floor ? "new_floor_image" : "new_wall_image"] = id });
                c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            };
            routes["game/store/updateDecorate"] = c =>
            {
                var p = SignedIn(c);
                string kind = c.Body["floor"] != null ? "floor" : "wall";
                var body = c.Body[kind];
                int image = (int)body[kind + "_image"], number = (int)body["floor"];
                var f = p.Floors.First(x => x.Number == number);
                if (!(kind == "floor" ? p.OwnFloor : p.OwnWall).Contains(image)) throw new GameError(NotOwned);
                if (kind == "floor") f.FloorImage = image; else f.WallImage = image;
                c.Changed = true;
                c.Answer.Tag(Tags.Placement, new JObject { [kind + "_image"] = new JObject { ["floor"] = number, ["image"] = image } });
            };
            routes["game/store/getCustomerBonus"] = c =>
            {
                var p = SignedIn(c);
                if (GameDay(p.CustomerUpdate) != GameDay(Now)) p.CustomerBonusLeft = (int)data.ConfigNumber("customer_bonus_day_limit", 0);
                if (p.CustomerBonusLeft <= 0) throw new GameError(90223);
                int bonus = (int)data.ConfigNumber("customer_bonus_social_coin", 0);
                p.CustomerBonusLeft--;
                p.SocialCoin += bonus;
                p.CustomerUpdate = Now;
                Act(c, p, 700701);
                c.Changed = true;
                c.Answer.Tag(Tags.GetInfo, new JObject { ["customer_bonus"] = bonus });
                c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            };
            routes["game/store/unlockCustomer"] = c =>
            {
                var p = SignedIn(c);
                int id = int.Parse(c.Arg("customer_id"));
                var first = ((JArray)data.Row("CustomerData", "id", id)["arrayData"]).OfType<JObject>().OrderBy(l => (int)l["lv"]).First();
                if ((int)first["revenue_level"] > p.RevenueLevel) throw new GameError(ErrorCodes.NeedLevel);
                if (!p.Customers.ContainsKey(id)) p.Customers[id] = (int)first["lv"];
                c.Changed = true;
                c.Answer.Tag(Tags.Customer, new JObject { ["update"] = new JObject { [id.ToString()] = p.Customers[id] } });
            };
            routes["game/activity/updateDaily"] = c =>
            {
                var p = SignedIn(c);
                RenewDaily(p);
                c.Changed = true;
                c.Answer.Tag(Tags.Quest, new JObject { ["daily"] = p.DailyQuests, ["dailyUpdate"] = Tags.Js(p.DailyUpdate) });
            };
            routes["game/store/getFansbook"] = c =>
            {
                var p = SignedIn(c);
                WriteFansbook(p);
                p.FansbookOpen = Now;
                c.Changed = true;
                c.Answer.Tag(Tags.Fansbook, Tags.FansbookJson(p));
            };
            routes["game/activity/getQuestReward"] = c =>
            {
                var p = SignedIn(c);
                var quest = c.Arg("type") == "daily" ? p.DailyQuests.OfType<JObject>().FirstOrDefault(q => (string)q["id"] == c.Arg("id")) : null;
                if (quest == null) throw new GameError(NotFound);
                var row = data.Row("QuestData", "id", (int)quest["quest_id"]);
                if ((bool)quest["state"] || !quest["benchmark"].OfType<JObject>().All(b => QuestDone(p, b, (int)row["questType"]))) throw new GameError(91009);
                Give(c, p, 0, 0, row["reward"].Select(t => (int)t).ToArray());
                quest["state"] = true;
                c.Answer.Tag(Tags.Quest, new JObject { ["update"] = new JObject { ["type"] = "daily", ["id"] = quest["id"], ["data"] = quest } });
            };
        }

        /// <summary>The day's comments, one a customer, once a game day.</summary>
        internal void WriteFansbook(Player p)
        {
            var now = Now;
            if (p.FansbookUpdate != DateTime.MinValue && GameDay(p.FansbookUpdate) == GameDay(now)) return;
            p.FansbookUpdate = now;
            var need = data.Row("RevenueLevelData", "level", p.RevenueLevel);
            Func<string, int> staff = stat => (int)Math.Min(100, 60 * p.Workers.Sum(w => Math.Floor(Number(data.Row("WorkerData", "worker_id", w.Key)["initial_" + stat])
                + Number(data.Row("WorkerData", "worker_id", w.Key)["grow_" + stat]) * (w.Value.Level - 1))) / Math.Max(1, Number(need["need_" + stat])));
            foreach (var customer in p.Customers)
            {
                var rows = data.Rows("FansbookData").OfType<JObject>().Where(r => (int)r["customer_id"] == customer.Key).ToList();
                if (rows.Count == 0) continue;
                var row = rows[Random.Shared.Next(rows.Count)];
                int type = (int)row["comment_type"], favorable = Math.Min(100, 50 * customer.Value);
                int satisfy = type == (int)data.ConfigNumber("friendly_tag", 1) ? staff("fri") : type == (int)data.ConfigNumber("speed_tag", 2) ? staff("spd")
                    : p.Goods.ContainsKey(type) ? 100 : 0;
                // As FansbookFileData reads its rows: the last satisfy row reached, the first favorable row that covers it.
                var levels = row["arrayData"].OfType<JObject>().ToList();
                var satisfied = levels.LastOrDefault(r => satisfy >= (int)r["satisfy"]) ?? levels[0];
                var kinds = satisfied["arrayData"].OfType<JObject>().First(r => (int)r["favorable"] >= favorable)["arrayData"].OfType<JObject>().ToList();
                var kind = kinds[Random.Shared.Next(kinds.Count)];
                int serial = (int)kind["arrayData"][0]["serial_id"];
                p.Fansbook.Add(new JObject
                {
                    ["_id"] = StartingStore.RandomHex(12), ["customer_id"] = customer.Key, ["comment_type"] = type, ["satisfy"] = satisfy,
                    ["favorable"] = favorable, ["comment_kind"] = kind["comment_kind"], ["serial_id"] = serial, ["target"] = type,
                    ["finish"] = satisfied == levels.Last(), ["updateDate"] = Tags.Js(now),
                    ["message"] = new JArray(new JObject { ["customer_id"] = customer.Key, ["serial_id"] = serial }),
                });
            }
            p.Fansbook = p.Fansbook.Skip(Math.Max(0, p.Fansbook.Count - 30)).ToList();
        }

        /// <summary>Quest types whose progress is the player's state (StateManager.GetNowAmount); the others count action times.</summary>
        static readonly int[] StateQuests = { 700101, 700201, 700301, 700401, 700601 };

        /// <summary>New daily quests once the quest day has turned.</summary>
        internal void RenewDaily(Player p)
        {
            if (p.DailyUpdate != DateTime.MinValue && SameDay(p.DailyUpdate, Now, "quest_daily_update_hour")) return;
            p.DailyUpdate = Now;
            p.DailyQuests = new JArray(data.Rows("QuestData").OfType<JObject>().Select((q, i) => new JObject
            {
                ["id"] = i, ["quest_id"] = q["id"], ["index"] = i, ["state"] = false, ["forceClose"] = false,
                ["benchmark"] = new JArray(new JObject
                {
                    ["level"] = q["level"], ["target"] = q["target"], ["num"] = q["num"],
                    ["baseNum"] = StateQuests.Contains((int)q["questType"]) ? 0 : p.Actions.GetValueOrDefault((int)q["target"]),
                }),
            }));
        }

        /// <summary>A quest goal reached, counted as StateManager.CheckCompleteBenchmark counts it.</summary>
        bool QuestDone(Player p, JObject goal, int type)
        {
            int target = (int)goal["target"], num = Math.Max((int)goal["num"], 1), level = Math.Max((int)goal["level"], 1);
            int all = (int)data.ConfigNumber("quest_target_all", 0);
            switch (type)
            {
                case 700101: case 700201:
                    return p.Floors.SelectMany(f => f.Placements.Values).Concat(p.Stockpile.Values).Count(s => (s.ShelfId == target || target == all)
                        && (int)data.Row("ShelfData", "shelf_id", s.ShelfId)["shelf_type"] < 979000 && s.Level >= level) >= num;
                case 700301: return p.RevenuePerHour >= num;
                case 700401: return p.RevenueLevel >= level;
                case 700601: return p.Workers.Count(w => (w.Key == target || target == all) && w.Value.Level >= level) >= num;
                default: return p.Actions.GetValueOrDefault(target) - (int)goal["baseNum"] >= num;
            }
        }

        /// <summary>Counts an action the quests follow and tells the client (1710 update).</summary>
        void Act(Call c, Player p, int type)
        {
            p.Actions[type] = p.Actions.GetValueOrDefault(type) + 1;
            c.Answer.Tag(Tags.Action, new JObject { ["update"] = new JArray(new JObject { ["actionType"] = type.ToString(), ["times"] = p.Actions[type] }) });
        }

        /// <summary>A shelf request: settles the revenue, runs the change on the floor's placement (it answers the
        /// placement's id), then answers the placement, the bag and the player.</summary>
        void Shelf(Call c, Func<Player, Floor, JObject, int, int> change)
        {
            var p = SignedIn(c);
            if (c.Body["revenue"] != null) CalculateRevenue(c);
            var f = p.Floors.First(x => x.Number == (int)c.Body["floor"]);
            var s = (JObject)ParseJson(c.Arg("shelf"));
            int id = change(p, f, s, (int)s["placement_id"]);
            c.Changed = true;
            c.Answer.Tag(Tags.Placement, Update(p, f, id));
            // The goods the shelf opens at its level join the goods on sale, at their price.
            var goods = StartingStore.NeedsAt(data.Row("ShelfData", "shelf_id", f.Placements[id].ShelfId), f.Placements[id].Level)
                .Select(n => (int)n["shelf_item"]).Where(m => !p.Goods.ContainsKey(m) && data.Row("MaterialData", "id", m) != null).Distinct().ToList();
            foreach (int m in goods) p.Goods[m] = (double)data.Row("MaterialData", "id", m)["price"];
            if (goods.Count > 0) c.Answer.Tag(Tags.Goods, new JObject { ["update"] = new JObject { ["material"] = new JObject(goods.Select(m => new JProperty(m.ToString(), new JObject { ["price"] = p.Goods[m] }))) } });
            c.Answer.Tag(Tags.Bag, new JObject { ["all"] = Tags.BagJson(p) });
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
        }

        /// <summary>Tag 1100 with one placement of a floor and the last placement number.</summary>
        static JObject Update(Player p, Floor f, int id)
        {
            var placement = new JObject { [id.ToString()] = Tags.PlacedJson(f.Placements[id]) };
            return new JObject
            {
                ["update"] = new JObject { ["floor"] = new JObject { [f.Number.ToString()] = new JObject { ["placement"] = placement } } },
                ["last_number"] = p.LastPlacementNumber,
            };
        }

        static PlacedShelf Move(PlacedShelf shelf, JObject s)
        {
            shelf.X = (double)s["position_x"];
            shelf.Y = (double)s["position_y"];
            shelf.Rotation = (int)s["rotation"];
            return shelf;
        }

        /// <summary>What a shelf at a level costs (FileData.ShelfFileData.GetNeedData and GetShelfPrice): the goods it
        /// holds at that level and, for every material it sells, its section's price at that level. All or nothing.</summary>
        void Pay(Player p, JObject shelf, int level)
        {
            var cost = new List<KeyValuePair<int, int>>();
            long price = 0;
            foreach (var need in shelf["arrayData"].OfType<JObject>())
            {
                int item = (int)need["shelf_item"], start = (int)need["start_level"], gap = (int)need["used_gap"];
                if (level >= start && (level - start) % (gap + (int)need["shelf_space"]) < gap) cost.Add(new KeyValuePair<int, int>(item, (int)need["shelf_count"]));
                if (item >= 100000 && item <= 199999)
                    price += (int)need["shelf_count"] * (int)data.Row("PriceData", "id", "section_" + data.Row("MaterialData", "id", item)["section"])["price"][level - 1];
            }
            cost.Add(new KeyValuePair<int, int>(990001, (int)price));
            var lacking = cost.FirstOrDefault(x => Own(p, x.Key) < x.Value);
            if (lacking.Value > 0) throw new GameError(ErrorCodes.NotEnough, lacking.Key.ToString());
            foreach (var x in cost) Spend(p, x.Key, x.Value);
        }

        void OpenGrid(Call c)
        {
            var p = SignedIn(c);
            var f = p.Floors.First(x => x.Number == (int)c.Body["floor"]);
            string grid = c.Arg("grid");
            var xy = grid.Split('_').Select(int.Parse).ToArray();
            int side = (int)(data.ConfigNumber("store_width_max", 20) / data.ConfigNumber("store_grid_width", 2));
            bool next = new[] { (xy[0] - 1) + "_" + xy[1], (xy[0] + 1) + "_" + xy[1], xy[0] + "_" + (xy[1] - 1), xy[0] + "_" + (xy[1] + 1) }.Any(f.OpenGrid.Contains);
            if (f.OpenGrid.Contains(grid) || !next || xy.Any(v => v < 0 || v >= side)) throw new GameError(90206);
            var rows = data.Row("GridData", "floor", f.Number)["arrayData"].OfType<JObject>().OrderBy(r => (int)r["grid"]).ToList();
            var row = rows[Math.Min(f.OpenGrid.Count - StartingStore.OpenGridSide * StartingStore.OpenGridSide, rows.Count - 1)];
            Spend(p, (int)row["cost_type"], (int)row["cost"]);
            f.OpenGrid.Add(grid);
            c.Changed = true;
            c.Answer.Tag(Tags.Placement, new JObject { ["open_grid"] = new JObject { ["floor"] = new JObject { [f.Number.ToString()] = new JObject { ["open_grid"] = new JArray(f.OpenGrid) } } } });
            // The walls follow the open grids: those now inside go, the new outside ones come.
            var walls = Walls(data, f).ToList();
            foreach (var old in f.Placements.Where(x => x.Value.ShelfId == walls[0].ShelfId).ToList())
            {
                var kept = walls.FirstOrDefault(w => w.X == old.Value.X && w.Y == old.Value.Y && w.Rotation == old.Value.Rotation);
                if (kept != null) { walls.Remove(kept); continue; }
                f.Placements.Remove(old.Key);
                c.Answer.Tag(Tags.Placement, new JObject { ["remove"] = new JObject { ["floor"] = f.Number, ["placement_id"] = old.Key } });
            }
            foreach (var wall in walls)
            {
                f.Placements[++p.LastPlacementNumber] = wall;
                c.Answer.Tag(Tags.Placement, Update(p, f, p.LastPlacementNumber));
            }
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
        }

        /// <summary>The walls round a floor's open grids: one on each grid side that no open grid shares, at its middle,
        /// turned to the side it faces (0 the front, -z; 90 left; 180 back; 270 right).</summary>
        internal static IEnumerable<PlacedShelf> Walls(Tables data, Floor f)
        {
            int wall = (int)data.Rows("ShelfData").OfType<JObject>().First(s => data.ShelfTypeCode(s) == "wall")["shelf_id"];
            double width = data.ConfigNumber("store_grid_width", 2);
            foreach (var g in f.OpenGrid)
            {
                var xy = g.Split('_').Select(int.Parse).ToArray();
                int x = xy[0], y = xy[1];
                var sides = new[] { (x, y - 1, x + .5, y + 0.0, 0), (x - 1, y, x + 0.0, y + .5, 90), (x, y + 1, x + .5, y + 1.0, 180), (x + 1, y, x + 1.0, y + .5, 270) };
                foreach (var s in sides)
                    if (!f.OpenGrid.Contains(s.Item1 + "_" + s.Item2))
                        yield return new PlacedShelf { ShelfId = wall, X = s.Item3 * width, Y = s.Item4 * width, Rotation = s.Item5 };
            }
        }

        /// <summary>The day of a time on the game's clock (UTC+8), a day starting at the hour that config hourKey names.</summary>
        internal static DateTime DayOf(Tables data, DateTime t, string hourKey = "default_update_hour")
        {
            return t.AddHours(8 - data.ConfigNumber(hourKey, 0)).Date;
        }

        /// <summary>The game day of a time (it starts at default_update_hour, UTC+8).</summary>
        DateTime GameDay(DateTime t)
        {
            return DayOf(data, t);
        }
    }
}
