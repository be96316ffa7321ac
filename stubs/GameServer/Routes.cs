// The game server stand-in: the routes the client sends from boot to the store, each answered from the
// request and the players' state.
//
// Sign-in (AccountManager, FirebaseManager; the Firebase stand-in's ID token is simply the Firebase user id,
// and so is a custom token):
//   POST login/login                  UserData (GameData.UserData as JsonUtility writes it).
//                                     With _id (the game login, LoginWithFirebase): that player, known by its
//                                     passwordhash, its Firebase user (bindToken / bindId) or this session; answers
//                                     the account (1000 user, customToken) and all the player's data (1001 ... 1720),
//                                     and marks the account initialised (user.initState).
//                                     Without _id (entering after a Firebase sign-in, RegisterWithFirebase): the
//                                     player of that Firebase user, else a new one (with the phone number this
//                                     session last checked); answers the account only.
//   POST login/registerWithFacebook   the same with fbid + fbToken ("fbtoken-<fbid>", refused without), found by Firebase user or fbid.
//   POST login/getFriends, login/getInvitableFriends  {fbid, token}: the Facebook user's friends (FacebookData, the server's
//                                     own table of Facebook test users) who play (a player is bound to them) or who do not:
//                                     "data" [{id, name, picture: {data: {url}}}] beside the tags.
//   POST login/getCustomTokenWithPassword  {_id, passwordhash}, the saved account: 1000 user + customToken.
//   POST login/changeAccount          {account, password}: 1000 user, customToken, changeAccount {_id, account}.
//   POST login/changePassword         {password}: sets the password; 1000 user (the new passwordhash).
//   GET  login/checkPhoneNumber?region=TW&number=912345678&regionNumber=   1000 phoneNumber "+886912345678".
//   POST login/bindFacebook           {fbid, token, state}: binds (state true) or unbinds; 1000 binding, name, user.
// Game:
//   GET  login/timeSync               no tags: the answer's server-time header is the point.
//   GET  login/resourceVersion/<platform>  1000 version (from the asset manifest).
//   GET  login/qrcode?text=            the QR code of the text, a PNG (made by QRCoder); the login's server config points
//                                     qrcode_url here.
//   POST login/calculateRevenue       {revenue:{startDate,endDate,earning,revenue,people,...}}: settles the coins
//                                     earned since the settle date, no more than the shelves' goods can earn in
//                                     that time; 1010 player, 1005 items [990001, coins], 1070 customers a level-up opens.
//   GET  game/player/incBagCapacity?cost=&cost_type=&capacity=  the next BagCapacityData row: 1020 capacity_id, 1010 player.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        void RegisterRoutes()
        {
            routes["login/login"] = Login;
            routes["login/registerWithFacebook"] = c => { CheckFacebook(c.Arg("fbid"), c.Arg("fbToken")); Login(c); };
            routes["login/getFriends"] = c => FacebookFriends(c, true);
            routes["login/getInvitableFriends"] = c => FacebookFriends(c, false);
            routes["login/getCustomTokenWithPassword"] = CustomToken;
            routes["login/changeAccount"] = ChangeAccount;
            routes["login/changePassword"] = ChangePassword;
            routes["login/checkPhoneNumber"] = CheckPhoneNumber;
            routes["login/bindFacebook"] = BindFacebook;
            routes["login/timeSync"] = c => { };
            routes["login/qrcode"] = c => c.Answer.File = new QRCoder.PngByteQRCode(new QRCoder.QRCodeGenerator().CreateQrCode(c.Arg("text"), QRCoder.QRCodeGenerator.ECCLevel.M)).GetGraphic(4);
            routes["login/resourceVersion/"] = c => c.Answer.Tag(Tags.User, new JObject { ["version"] = assets.Version(c.Path.Split('/').Last()).ToString(CultureInfo.InvariantCulture) });
            routes["login/calculateRevenue"] = CalculateRevenue;
            routes["game/player/incBagCapacity"] = IncBagCapacity;
            RegisterStoreRoutes(); RegisterWorkerRoutes(); RegisterAppearanceRoutes(); RegisterShopRoutes();
            RegisterSocialRoutes(); RegisterChatRoutes(); RegisterWarRoutes(); RegisterProfileRoutes(); RegisterBuffRoutes(); RegisterRouletteRoutes();
        }

        // Each feature's routes live in a file of their own.
        partial void RegisterStoreRoutes();
        partial void RegisterWorkerRoutes();
        partial void RegisterAppearanceRoutes();
        partial void RegisterShopRoutes();
        partial void RegisterSocialRoutes();
        partial void RegisterChatRoutes();
        partial void RegisterWarRoutes();
        partial void RegisterProfileRoutes();
        partial void RegisterBuffRoutes();
        partial void RegisterRouletteRoutes();

        // Sign-in -----------------------------------------------------------------------------------

        void Login(Call c)
        {
            string id = c.Arg("_id"), fbid = c.Arg("fbid"), fbToken = c.Arg("fbToken");
            string uid = c.Arg("bindToken").Length > 0 ? c.Arg("bindToken") : c.Arg("bindId");
            if (fbid.Length > 0 || fbToken.Length > 0) CheckFacebook(fbid, fbToken);

            Player p;
            if (id.Length > 0)
            {
                if (!players.TryGetValue(id, out p)) throw new GameError(ErrorCodes.NoSuchPlayer);
                bool known = (c.Arg("passwordhash").Length > 0 && c.Arg("passwordhash") == p.PasswordHash)
                    || (uid.Length > 0 && uid == p.FirebaseUid) || c.Session.PlayerId == p.Id;
                if (!known) throw new GameError(ErrorCodes.WrongPassword);
            }
            else
            {
                p = (uid.Length > 0 ? players.Values.FirstOrDefault(x => x.FirebaseUid == uid) : null)
                    ?? (fbid.Length > 0 ? players.Values.FirstOrDefault(x => x.FacebookId == fbid) : null);
                if (p == null)
                {
                    p = StartingStore.Create(data, a => players.Values.Any(x => x.Account == a), Now);
                    if (uid.Length > 0) p.FirebaseUid = uid;
                    players[p.Id] = p;
                }
            }
            if (fbid.Length > 0 && p.FacebookId == null) p.FacebookId = fbid;
            if (!string.IsNullOrEmpty(c.Session.CheckedPhone) && string.IsNullOrEmpty(p.PhoneNumber)) p.PhoneNumber = c.Session.CheckedPhone;
            c.Session.CheckedPhone = null;
            c.Session.PlayerId = p.Id;
            c.Changed = true;
            if (id.Length == 0)
            {
                c.Answer.Tag(Tags.User, AccountJson(p));
                return;
            }
            var now = Now;
            CountLoginDay(p, now);
            DrawFortune(p, now);
            RenewDaily(p);
            WriteFansbook(p);
            p.Initialized = true;
            Tags.AddLoginData(c.Answer, p, data, now, AccountJson(p), BaseUrl + "login/qrcode?text=");
            AddChatLoginData(c.Answer, p); AddWarLoginData(c.Answer, p, now); AnnounceList(c);
        }

        void CountLoginDay(Player p, DateTime now)
        {
            Func<DateTime, DateTime> day = GameDay;
            if (p.LastLogin == DateTime.MinValue || day(now) > day(p.LastLogin))
            {
                p.LoginContinuedDays = p.LastLogin != DateTime.MinValue && day(now) == day(p.LastLogin).AddDays(1) ? p.LoginContinuedDays + 1 : 1;
                p.MaxContinuedDays = Math.Max(p.MaxContinuedDays, p.LoginContinuedDays);
                p.LoginDays++;
                // The day's login reward (config login_reward, round the list) comes as a system mail.
                var rewards = data.Config("login_reward") as JArray;
                if (rewards != null && rewards.Count > 0)
                    SendMail(data, now, p, 820001, "", false, rewards[(p.LoginContinuedDays - 1) % rewards.Count].Values<int>().ToArray());
            }
            p.LastLogin = now;
        }

        /// <summary>Tag 1000's body for a signed-in account.</summary>
        static JObject AccountJson(Player p)
        {
            var body = new JObject
            {
                ["user"] = Tags.UserJson(p), ["customToken"] = p.FirebaseUid,
                ["binding"] = p.FacebookId != null, ["name"] = p.FacebookId ?? "",
            };
            if (!string.IsNullOrEmpty(p.PhoneNumber)) body["phoneNumber"] = p.PhoneNumber;
            return body;
        }

        void CustomToken(Call c)
        {
            Player p;
            if (!players.TryGetValue(c.Arg("_id"), out p)) throw new GameError(ErrorCodes.NoSuchPlayer);
            if (c.Arg("passwordhash") != p.PasswordHash) throw new GameError(ErrorCodes.WrongPassword);
            c.Answer.Tag(Tags.User, AccountJson(p));
        }

        void ChangeAccount(Call c)
        {
            string account = c.Arg("account");
            if (!IsAccount(account)) throw new GameError(ErrorCodes.BadAccount);
            var p = players.Values.FirstOrDefault(x => x.Account == account);
            if (p == null || !p.HasPassword || StartingStore.HashPassword(p.Salt, c.Arg("password")) != p.PasswordHash)
                throw new GameError(ErrorCodes.WrongPassword);
            var body = AccountJson(p);
            body["changeAccount"] = new JObject { ["_id"] = p.Id, ["account"] = p.Account };
            c.Answer.Tag(Tags.User, body);
        }

        void ChangePassword(Call c)
        {
            var p = SignedIn(c);
            string password = c.Arg("password");
            if (!IsPassword(password)) throw new GameError(ErrorCodes.BadPassword);
            p.Salt = System.Security.Cryptography.RandomNumberGenerator.GetInt32(1, int.MaxValue);
            p.PasswordHash = StartingStore.HashPassword(p.Salt, password);
            p.HasPassword = true;
            c.Changed = true;
            c.Answer.Tag(Tags.User, new JObject { ["user"] = Tags.UserJson(p) });
        }

        void CheckPhoneNumber(Call c)
        {
            var region = data.Row("RegionData", "id", c.Arg("region"));
            if (region == null) throw new GameError(ErrorCodes.BadPhone);
            string code = (string)region["countryCode"];
            if (string.IsNullOrEmpty(code)) code = Digits(c.Arg("regionNumber"));
            string number = Digits(c.Arg("number")).TrimStart('0');
            if (code.Length < 1 || code.Length > 3 || code[0] == '0' || number.Length < 4 || code.Length + number.Length < 7 || code.Length + number.Length > 15)
                throw new GameError(ErrorCodes.BadPhone);
            c.Session.CheckedPhone = "+" + code + number;
            c.Answer.Tag(Tags.User, new JObject { ["phoneNumber"] = c.Session.CheckedPhone });
        }

        void BindFacebook(Call c)
        {
            var p = SignedIn(c);
            if (c.Arg("state") == "false") p.FacebookId = null;
            else
            {
                string fbid = c.Arg("fbid");
                CheckFacebook(fbid, c.Arg("token"));
                if (players.Values.Any(x => x != p && x.FacebookId == fbid)) throw new GameError(ErrorCodes.Facebook);
                p.FacebookId = fbid;
            }
            c.Changed = true;
            c.Answer.Tag(Tags.User, AccountJson(p));
        }

        void FacebookFriends(Call c, bool playing)
        {
            string fbid = c.Arg("fbid");
            CheckFacebook(fbid, c.Arg("token"));
            var user = data.Row("FacebookData", "id", fbid);
            var friends = (user == null ? new JArray() : (JArray)user["friends"]).Select(f => data.Row("FacebookData", "id", (string)f))
                .Where(f => f != null && players.Values.Any(p => p.FacebookId == (string)f["id"]) == playing);
            c.Answer.Data = new JArray(friends.Select(f => new JObject
            {
                ["id"] = f["id"], ["name"] = f["name"], ["picture"] = new JObject { ["data"] = new JObject { ["url"] = BaseUrl + "game/player/getPicture/" + f["id"] } },
            }));
        }

        /// <summary>The Facebook stand-in's access token is "fbtoken-" and the Facebook user id.</summary>
        static void CheckFacebook(string fbid, string token)
        {
            if (fbid.Length == 0 || token != "fbtoken-" + fbid) throw new GameError(ErrorCodes.Facebook);
        }

        /// <summary>The player the caller's session logged in as.</summary>
        Player SignedIn(Call c)
        {
            Player p;
            if (c.Session.PlayerId == null || !players.TryGetValue(c.Session.PlayerId, out p)) throw new GameError(ErrorCodes.SessionEnded);
            return p;
        }

        static string Digits(string s)
        {
            return new string((s ?? "").Where(ch => ch >= '0' && ch <= '9').ToArray());
        }

        static bool IsAccount(string s)
        {
            return s.Length > 0 && s.Length % 3 == 0 && Digits(s) == s;
        }

        static bool IsPassword(string s)
        {
            return s.Length >= 6 && s.Length <= 16 && s.All(ch => (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'));
        }

        // Revenue ----------------------------------------------------------------------------------------

        void CalculateRevenue(Call c)
        {
            var p = SignedIn(c);
            var revenue = c.Body["revenue"] as JObject ?? new JObject();
            var now = Now;

            // The span settled: from the settle date to the end the client names, no later than now
            // (a few seconds of clock drift allowed) and no longer than offline_max_day.
            DateTime end;
            if (!DateTime.TryParse((string)revenue["endDate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out end)) end = now;
            if (end > now.AddSeconds(5)) end = now;
            if (end < p.SettleDate) end = p.SettleDate;
            double maxDays = data.ConfigNumber("offline_max_day", 1);
            if ((end - p.SettleDate).TotalDays > maxDays) end = p.SettleDate.AddDays(maxDays);

            double rate = GoodsRevenuePerHour(p);
            double allowed = rate * BuffedHours(p, p.SettleDate, end) * data.ConfigNumber("time_multiple", 1);
            double claimed = Number(revenue["earning"]);
            long coins = (long)Math.Round(Math.Min(Math.Max(claimed, 0), allowed + 1e-6));   // rounded, as the client adds it

            p.Coin += coins;
            p.SettleDate = end;
            p.LastUpdate = now;
            p.RevenuePerHour = (int)Math.Round(Math.Min(Math.Max(Number(revenue["revenue"]), 0), rate));
            p.PeoplePerHour = (int)Math.Round(Math.Max(Number(revenue["people"]), 0));
            var unlocked = LevelByRevenue(p);
            c.Changed = true;

            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            if (coins > 0) c.Answer.Tag(Tags.GetInfo, new JObject { ["items"] = new JArray(990001, coins) });
            if (unlocked.Count > 0)
                c.Answer.Tag(Tags.Customer, new JObject { ["update"] = Tags.CustomersJson(unlocked.Select(id => new KeyValuePair<int, int>(id, p.Customers[id]))) });
        }

        /// <summary>
        /// What the goods on sale can earn in an hour: their prices with the workers' sale bonuses, as the
        /// client's RevenueManager.CalculatePrices counts them (the customers' side can only lower it).
        /// </summary>
        public double GoodsRevenuePerHour(Player p)
        {
            var sales = new Dictionary<int, double>();
            foreach (var w in p.Workers)
            {
                var row = data.Row("WorkerData", "worker_id", w.Key);
                if (row == null) continue;
                var levels = row["sale_lv"] as JArray ?? new JArray();
                var goods = row["sale"] as JArray ?? new JArray();
                for (int i = 0; i < levels.Count && i < goods.Count; i++)
                    if (w.Value.Level >= (int)levels[i])
                        sales[(int)goods[i]] = (sales.TryGetValue((int)goods[i], out double s) ? s : 0) + Number(row["bonus"]);
            }
            return p.Goods.Sum(g => Math.Round(g.Value * (100 + (sales.TryGetValue(g.Key, out double s) ? s : 0)) / 100));
        }

        /// <summary>The store level is the highest RevenueLevelData row the revenue per hour reaches; answers the customers it opens.</summary>
        List<int> LevelByRevenue(Player p)
        {
            var reached = data.Rows("RevenueLevelData").OfType<JObject>()
                .Where(r => Number(r["revenue"]) <= p.RevenuePerHour).Select(r => (int)r["level"]).DefaultIfEmpty(1).Max();
            if (reached <= p.RevenueLevel) return new List<int>();
            p.RevenueLevel = reached;
            return StartingStore.UnlockCustomers(data, p);
        }

        static double Number(JToken token)
        {
            if (token == null) return 0;
            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) return (double)token;
            double value;
            return double.TryParse((string)token, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !double.IsNaN(value) ? value : 0;
        }

        // Bag -------------------------------------------------------------------------------------------

        void IncBagCapacity(Call c)
        {
            var p = SignedIn(c);
            var next = data.Rows("BagCapacityData").OfType<JObject>().OrderBy(r => (int)r["id"]).FirstOrDefault(r => (int)r["id"] > p.CapacityId);
            if (next == null) throw new GameError(ErrorCodes.BagMax);
            if ((int)next["level"] > p.RevenueLevel) throw new GameError(ErrorCodes.NeedLevel);
            Spend(p, (int)next["cost_type"], (int)next["cost"]);
            p.CapacityId = (int)next["id"];
            c.Changed = true;
            c.Answer.Tag(Tags.Bag, new JObject { ["capacity_id"] = p.CapacityId });
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
        }

        /// <summary>How much of a resource (coin, soy sauce, a material, ...) the player has.</summary>
        static long Own(Player p, int type)
        {
            return type == 990001 || type == 990002 ? p.Coin
                : type == 990004 ? p.SocialCoin
                : type == 990010 ? p.SoySauce
                : type == 990011 ? p.PaidSoySauce
                : p.Inventory.TryGetValue(type, out int inv) ? inv
                : p.Materials.TryGetValue(type, out int mat) ? mat : 0;
        }

        /// <summary>Takes a cost from the player, or refuses with "not enough" (90110) naming what is short.</summary>
        static void Spend(Player p, int type, int amount)
        {
            if (amount <= 0) return;
            if (Own(p, type) < amount) throw new GameError(ErrorCodes.NotEnough, type.ToString(CultureInfo.InvariantCulture));
            switch (type)
            {
                case 990001: case 990002: p.Coin -= amount; break;
                case 990004: p.SocialCoin -= amount; break;
                case 990010:
                    int free = Math.Min(p.FreeSoySauce, amount);
                    p.FreeSoySauce -= free;
                    p.PaidSoySauce -= amount - free;
                    break;
                case 990011: p.PaidSoySauce -= amount; break;
                default:
                    var store = p.Inventory.ContainsKey(type) ? p.Inventory : p.Materials;
                    store[type] -= amount;
                    break;
            }
        }
    }
}
