// The game server stand-in: one player's state, kept in memory (and in the optional state file), and the
// starting store a new player gets, taken from the data tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        // Sign-in
        public string Id;                  // 24 hex digits, like the real server's ids
        public string Account;             // digits in groups of three
        public string PasswordHash;        // the device secret, or the hash of the password once one is set
        public int Salt;
        public bool HasPassword;
        public string FirebaseUid;         // the Firebase user a custom token signs in as
        public string FacebookId;
        public string PhoneNumber;
        public bool Initialized;           // false until the answer that created the player has gone out
        public DateTime CreatedAt;
        public DateTime LastLogin;
        public int LoginDays;
        public int LoginContinuedDays;
        public int MaxContinuedDays;

        // Basic data (tag 1010)
        public string Name;
        public int Gender;
        public int Language;
        public long Coin;
        public int SocialCoin;
        public int FreeSoySauce;
        public int PaidSoySauce;
        public int RevenueLevel = 1;
        public int Experience;
        public int RevenuePerHour;
        public int PeoplePerHour;
        public int Tutorial;
        public int CustomerBonusLeft;
        public DateTime SettleDate;
        public DateTime LastUpdate;

        // Bag (1020), goods (1060), customers (1070)
        public int CapacityId;
        public Dictionary<int, int> Materials = new Dictionary<int, int>();
        public Dictionary<int, int> Inventory = new Dictionary<int, int>();
        public Dictionary<int, double> Goods = new Dictionary<int, double>();
        public Dictionary<int, int> Customers = new Dictionary<int, int>();

        // Store (1100)
        public List<Floor> Floors = new List<Floor>();
        public Dictionary<int, PlacedShelf> Stockpile = new Dictionary<int, PlacedShelf>();
        public int LastPlacementNumber;
        public List<int> OwnFloor = new List<int>();
        public List<int> OwnWall = new List<int>();

        // Workers (1200) and party (1250)
        public int WorkerCapacity;
        public Dictionary<int, Worker> Workers = new Dictionary<int, Worker>();
        public int Manager;
        public List<List<int>> Parties = new List<List<int>>();

        // Storefront (1500)
        public int Background;
        public int LastArrangementNumber;
        public Dictionary<int, int> OwnAppearance = new Dictionary<int, int>();   // arrangement id -> appearance id
        public int Visits;
        public int ThumbsUp;

        public int SoySauce { get { return FreeSoySauce + PaidSoySauce; } }

        public int BagAmount { get { return Materials.Values.Sum(); } }
    }

    public sealed class Floor
    {
        public int Number;
        public List<string> OpenGrid = new List<string>();
        public Dictionary<int, PlacedShelf> Placements = new Dictionary<int, PlacedShelf>();
        public int FloorImage;
        public int WallImage;
    }

    public sealed class PlacedShelf
    {
        public int ShelfId;
        public int Level = 1;
        public double X;
        public double Y;
        public int Rotation;
        public bool Place = true;
    }

    public sealed class Worker
    {
        public int Level = 1;
        public int Exp;
        public int Promotion;
        public DateTime GainDate;
        public JObject Drama = new JObject();   // drama id -> {chapter, bNext} (WorkerRoutes.cs)
    }

    /// <summary>Builds new players: a floor with shelves, a checkout, an entry and an exit, a party of workers, goods, customers, coins.</summary>
    static class StartingStore
    {
        public const long StartCoin = 3000;
        public const int StartSoySauce = 20;
        public const int StartMaterialCount = 10;
        public const int ShelfCount = 3;
        public const int OpenGridSide = 4;        // a square of 4 x 4 grids is open at first
        public const int WorkerCapacity = 20;

        public static Player Create(Tables data, Func<string, bool> accountTaken, DateTime now)
        {
            var p = new Player
            {
                Id = NewId(now),
                Account = NewAccount(accountTaken),
                PasswordHash = RandomHex(16),
                Salt = RandomNumberGenerator.GetInt32(1, int.MaxValue),
                CreatedAt = now,
                SettleDate = now,
                LastUpdate = now,
                Coin = StartCoin,
                FreeSoySauce = StartSoySauce,
                CustomerBonusLeft = (int)data.ConfigNumber("customer_bonus_day_limit", 0),
                WorkerCapacity = WorkerCapacity,
                Tutorial = data.Rows("TutorialData").Select(r => (int)r["step"]).DefaultIfEmpty(0).Min(),
            };
            p.Name = "Guest#" + p.Account;
            p.Zodiac = Server.ZodiacOf(data, new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            p.FirebaseUid = p.Id;

            var bag = data.Rows("BagCapacityData").OfType<JObject>().OrderBy(r => (int)r["id"]).FirstOrDefault();
            p.CapacityId = bag == null ? 1 : (int)bag["id"];

            BuildFloor(data, p);
            ChooseWorkers(data, p, now);
            UnlockCustomers(data, p);

            var background = data.Rows("AppearanceData").OfType<JObject>()
                .Where(r => (int)r["appearance_type"] == (int)data.ConfigNumber("appearance_head", 850000))
                .OrderBy(r => (int)r["price"]).ThenBy(r => (int)r["appearance_id"]).FirstOrDefault();
            if (background != null)
            {
                p.Background = (int)background["appearance_id"];
                p.OwnAppearance[++p.LastArrangementNumber] = p.Background;
            }
            Server.Welcome(data, p, now);
            return p;
        }

        static void BuildFloor(Tables data, Player p)
        {
            var floor = new Floor { Number = 1 };
            for (int i = 0; i < OpenGridSide; i++)
                for (int j = 0; j < OpenGridSide; j++)
                    floor.OpenGrid.Add(i + "_" + j);
            floor.FloorImage = CheapestDecoration(data, "FloorDecorateData");
            floor.WallImage = CheapestDecoration(data, "WallDecorateData");
            if (floor.FloorImage != 0) p.OwnFloor.Add(floor.FloorImage);
            if (floor.WallImage != 0) p.OwnWall.Add(floor.WallImage);

            var shelves = data.Rows("ShelfData").OfType<JObject>().ToList();
            var goodsShelves = shelves.Where(s => data.ShelfTypeCode(s) == "shelf").ToList();
            var chosen = goodsShelves.OrderBy(s => (int)s["shelf_id"]).Take(ShelfCount).ToList();

            // Shelves in two columns at the back, the checkout by the door, entry and exit on the front wall.
            for (int i = 0; i < chosen.Count; i++)
                Place(p, floor, (int)chosen[i]["shelf_id"], 1 + 3 * (i % 2), 4 + 2 * (i / 2));
            Place(p, floor, FirstOfType(data, shelves, "checkout"), 4, 1);
            Place(p, floor, FirstOfType(data, shelves, "entry"), 6, 0);
            Place(p, floor, FirstOfType(data, shelves, "exit"), 7, 0);
            foreach (var wall in Server.Walls(data, floor)) floor.Placements[++p.LastPlacementNumber] = wall;
            p.Floors.Add(floor);

            foreach (var shelf in chosen)
                foreach (var need in NeedsAt(shelf, 1))
                {
                    int material = (int)need["shelf_item"];
                    var row = data.Row("MaterialData", "id", material);
                    p.Goods[material] = row == null ? 0 : (double)row["price"];
                    p.Materials[material] = StartMaterialCount;
                }
        }

        static void Place(Player p, Floor floor, int shelfId, double x, double y)
        {
            if (shelfId == 0) return;
            floor.Placements[++p.LastPlacementNumber] = new PlacedShelf { ShelfId = shelfId, X = x, Y = y };
        }

        static int FirstOfType(Tables data, List<JObject> shelves, string code)
        {
            var row = shelves.FirstOrDefault(s => data.ShelfTypeCode(s) == code);
            return row == null ? 0 : (int)row["shelf_id"];
        }

        /// <summary>The goods a shelf needs at a level (its need rows that start at or below it).</summary>
        public static IEnumerable<JObject> NeedsAt(JObject shelf, int level)
        {
            var needs = shelf["arrayData"] as JArray;
            return needs == null ? Enumerable.Empty<JObject>() : needs.OfType<JObject>().Where(n => (int)n["start_level"] <= level);
        }

        static int CheapestDecoration(Tables data, string table)
        {
            var row = data.Rows(table).OfType<JObject>().OrderBy(r => (int)r["cost"]).ThenBy(r => (int)r["id"]).FirstOrDefault();
            return row == null ? 0 : (int)row["id"];
        }

        static void ChooseWorkers(Tables data, Player p, DateTime now)
        {
            int limit = (int)data.ConfigNumber("party_member_limit", 4);
            var workers = data.Rows("WorkerData").OfType<JObject>()
                .OrderBy(w => (int)w["worker_rate"]).ThenBy(w => (int)w["worker_id"])
                .Take(Math.Min(3, limit)).Select(w => (int)w["worker_id"]).ToList();
            foreach (int id in workers) p.Gain(data, id, now);
            var party = workers.ToList();
            while (party.Count < limit) party.Add(-1);
            p.Parties.Add(party);
            p.Manager = workers.Count > 0 ? workers[0] : 0;
        }

        /// <summary>Customers whose first level opens at or below the player's level; answers the new ones.</summary>
        public static List<int> UnlockCustomers(Tables data, Player p)
        {
            var unlocked = new List<int>();
            foreach (var customer in data.Rows("CustomerData").OfType<JObject>())
            {
                int id = (int)customer["id"];
                var first = (customer["arrayData"] as JArray ?? new JArray()).OfType<JObject>().OrderBy(l => (int)l["lv"]).FirstOrDefault();
                if (first == null || p.Customers.ContainsKey(id) || (int)first["revenue_level"] > p.RevenueLevel) continue;
                p.Customers[id] = (int)first["lv"];
                unlocked.Add(id);
            }
            return unlocked;
        }

        static string NewId(DateTime now)
        {
            long seconds = (long)(now - DateTime.UnixEpoch).TotalSeconds;
            return ((uint)seconds).ToString("x8") + RandomHex(8);
        }

        static string NewAccount(Func<string, bool> taken)
        {
            string account;
            do account = RandomNumberGenerator.GetInt32(100000000, 1000000000).ToString();
            while (taken(account));
            return account;
        }

        public static string RandomHex(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        public static string HashPassword(int salt, string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password))).ToLowerInvariant();
        }
    }
}
