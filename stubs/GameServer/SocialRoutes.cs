// The game server stand-in: the social street (game/social/...): streets of players, another player's data,
// follows and likes, friends and friend requests, gifts bought for friends, wanted items, social records,
// reports, the GPS position, binding codes and their rewards, Facebook invites. A request that names another
// player changes that player's state too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public List<string> Friends = new List<string>(), ThumbedUp = new List<string>(), BindAccount = new List<string>(),
            Bound = new List<string>(), InvitedAccount = new List<string>(), Reports = new List<string>();
        public List<int> Needs = new List<int>(), PersonalityTags = new List<int>(), Interests = new List<int>();
        public List<JObject> Labels = new List<JObject>();   // the tags players gave this one: {from, to, tag, score}
        public Dictionary<string, DateTime> Following = new Dictionary<string, DateTime>();
        public Dictionary<string, JObject> BuyGifts = new Dictionary<string, JObject>();   // receiver id -> {from, to, times, date}
        public Dictionary<int, List<string>> BindRewards = new Dictionary<int, List<string>>();
        public List<JObject> Invites = new List<JObject>(), Records = new List<JObject>();   // friend requests sent and received
        public JArray Gifts = new JArray();
        public double[] Gps;                 // longitude, latitude
        public DateTime GpsUpdate, SendUpdate, GiftUpdate;
        public int Followers, SocialExp, GiftRefresh, BindCount, BindPurchase;
        public string BindToken;
    }

    public static partial class Tags
    {
        public const int Invite = 1410, BuyGift = 1415, Friend = 1420, Record = 1700;
        const int StreetBind = 701;

        public static int SocialLevel(Player p, Tables data, DateTime now)
        {
            int exp = SocialExp(p, data, now);
            return data.Rows("SocialLevelData").OfType<JObject>().Where(r => exp >= (int)r["experience"]).Select(r => (int)r["lv"]).DefaultIfEmpty(1).Max();
        }

        /// <summary>The social experience now: it wanes on each game day after the first without a gift sent
        /// (social_exp_lose a day, and social_exp_lose_plus more on each further day up to social_exp_lose_plus_day),
        /// as PlayerSocialData reads it.</summary>
        public static int SocialExp(Player p, Tables data, DateTime now)
        {
            int days = (int)(Server.DayOf(data, now) - Server.DayOf(data, p.SendUpdate == DateTime.MinValue ? p.CreatedAt : p.SendUpdate)).TotalDays;
            int lose = (int)data.ConfigNumber("social_exp_lose", 0), plus = (int)data.ConfigNumber("social_exp_lose_plus", 0), plusDays = (int)data.ConfigNumber("social_exp_lose_plus_day", 0);
            int exp = p.SocialExp;
            if (days > 1) exp -= lose * (days - 1);
            if (days > 2) { int end = Math.Min(plusDays, days - 2); exp -= (plus + end * plus) * end / 2; }
            if (days - 2 > plusDays) exp -= (days - 2 - plusDays) * plus * plusDays;
            int max = data.Rows("SocialLevelData").OfType<JObject>().Select(r => (int)r["experience"]).DefaultIfEmpty(0).Max();
            return Math.Min(Math.Max(0, exp), max);
        }

        /// <summary>Blocks of a cost table (NeedCostData, FriendShopCostData) open at the player's social level, keyed by id.</summary>
        static JObject Blocks(Player p, Tables data, DateTime now, string table, Func<int, int> type)
        {
            int lv = SocialLevel(p, data, now);
            return new JObject(data.Rows(table).OfType<JObject>().Where(r => (int)r["level"] <= lv)
                .Select(r => new JProperty((string)r["id"], new JObject { ["open"] = true, ["type"] = type((int)r["id"] - 1), ["num"] = 0, ["price"] = 0 })));
        }

        public static JObject NeedJson(Player p, Tables data, DateTime now)
        {
            return Blocks(p, data, now, "NeedCostData", i => i < p.Needs.Count ? p.Needs[i] : 0);
        }

        public static JObject FriendShopJson(Player p, Tables data, DateTime now)
        {
            return new JObject { ["_id"] = p.Id, ["shop"] = Blocks(p, data, now, "FriendShopCostData", i => 0), ["shopUpdate"] = "" };
        }

        public static JObject BindJson(Player p)
        {
            return new JObject
            {
                ["token"] = p.BindToken ?? p.Account, ["account"] = new JArray(p.BindAccount), ["count"] = p.BindCount,
                ["reward_get"] = new JObject(p.BindRewards.Select(kv => new JProperty(kv.Key.ToString(), new JObject { ["list"] = new JArray(kv.Value) }))),
                ["purchase"] = p.BindPurchase, ["bound"] = new JArray(p.Bound),
            };
        }

        public static JObject SocialJson(Player p, Tables data, DateTime now)
        {
            if (p.Gifts.Count == 0) Server.NewGifts(p, data);
            return new JObject
            {
                ["_id"] = p.Id,
                ["gps_data"] = GpsJson(p),
                ["send"] = new JArray(), ["sendUpdate"] = Js(p.SendUpdate == DateTime.MinValue ? p.CreatedAt : p.SendUpdate),
                ["social_level"] = SocialLevel(p, data, now), ["social_exp"] = p.SocialExp,
                ["friend"] = FriendsJson(p),
                ["follow"] = new JObject { ["today"] = new JArray(), ["update_date"] = "" },
                ["bind"] = BindJson(p),
                ["gift"] = new JObject { ["update"] = Js(p.GiftUpdate), ["refresh"] = p.GiftRefresh, ["list"] = p.Gifts },
                ["need"] = NeedJson(p, data, now), ["needSelect"] = new JArray(),
                ["invited_account"] = new JArray(p.InvitedAccount), ["invited_count"] = p.InvitedAccount.Count,
            };
        }

        public static JObject GpsJson(Player p)
        {
            return new JObject { ["coordinates"] = new JArray(p.Gps ?? new double[0]), ["last_update"] = Js(p.GpsUpdate) };
        }

        public static JObject FriendsJson(Player p)
        {
            return new JObject { ["account"] = new JArray(p.Friends), ["count"] = p.Friends.Count };
        }

        /// <summary>The social part of the login: social data, friend shop, friend requests.</summary>
        public static void AddSocialLogin(Answer a, Player p, Tables data, DateTime now)
        {
            a.Tag(Social, new JObject { ["all"] = SocialJson(p, data, now) });
            a.Tag(FriendShop, new JObject { ["all"] = FriendShopJson(p, data, now) });
            a.Tag(Invite, new JObject { ["list"] = new JArray(p.Invites) });
        }
    }

    public sealed partial class Server
    {
        const int StreetPage = 10;
        const int NotFound = 91030, BindLimit = 91033;

        partial void RegisterSocialRoutes()
        {
            string s = "game/social/";
            routes[s + "getStreetData"] = GetStreetData;
            routes[s + "getBaseData"] = c => Street(c, StreetBindType(), ((c.Body["playerIds"] as JArray) ?? new JArray()).Select(t => (string)t).Where(players.ContainsKey).Distinct().Select(id => players[id]));
            routes[s + "getFriendData"] = GetFriendData;
            routes[s + "updateSocialData"] = c => { Tags.AddSocialLogin(c.Answer, SignedIn(c), data, Now); c.Changed = true; };
            routes[s + "follow/"] = c => Follow(c, true);
            routes[s + "unfollow/"] = c => Follow(c, false);
            routes[s + "thumbup/"] = c => ThumbUp(c, true);
            routes[s + "thumbback/"] = c => ThumbUp(c, false);
            routes[s + "addFriend/"] = AddFriend;
            routes[s + "removeFriend/"] = RemoveFriend;
            routes[s + "acceptFriend/"] = c => AnswerInvite(c, true);
            routes[s + "rejectFriend/"] = c => AnswerInvite(c, false);
            routes[s + "findFriend"] = FindFriend;
            routes[s + "getSocialRecord"] = GetSocialRecord;
            routes[s + "updateSocialGift"] = c => RefreshGifts(c, false);
            routes[s + "updateSocialGiftWithResource/"] = c => RefreshGifts(c, true);
            routes[s + "buyGiftSend"] = BuyGiftSend;
            routes[s + "setNeedItems"] = SetNeedItems;
            routes[s + "report"] = c => { SocialPlayer(c.Arg("playerId")).Reports.Add(SignedIn(c).Id + ": " + c.Arg("reason")); c.Changed = true; };
            routes[s + "updateGpsData"] = UpdateGps;
            routes[s + "refreshBindToken"] = RefreshBindToken;
            routes[s + "bindAccount"] = BindAccount;
            routes[s + "unbind/"] = Unbind;
            routes[s + "getBindReward/"] = GetBindReward;
            routes[s + "inviteFriends"] = InviteFriends;
        }

        int StreetBindType() { return (int)data.ConfigNumber("street_bind", 701); }

        Player SocialPlayer(string id)
        {
            Player p;
            if (id == null || !players.TryGetValue(id, out p)) throw new GameError(NotFound);
            return p;
        }

        static string PathEnd(Call c) { return c.Path.Split('/').Last(); }

        static DateTime DateOf(string s)
        {
            DateTime d;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d) ? d : DateTime.MinValue;
        }

        // Streets ------------------------------------------------------------------------------------------

        void Street(Call c, int type, IEnumerable<Player> list, JObject extra = null)
        {
            SignedIn(c);
            var body = extra ?? new JObject();
            body["type"] = type;
            body["list"] = new JArray(list.Select(Tags.PlayerJson));
            c.Answer.Tag(Tags.Social, new JObject { ["players"] = body });
        }

        void GetStreetData(Call c)
        {
            var p = SignedIn(c);
            int type = (int)Number(c.Arg("type"));
            string index = c.Arg("index");
            var others = players.Values.Where(x => x != p);
            var extra = new JObject();
            switch (type)
            {
                case 101:
                    Street(c, type, p.Friends.Where(players.ContainsKey).Select(id => players[id]).Skip((int)Number(index)).Take(StreetPage));
                    return;
                case 301:
                    var follows = p.Following.Where(kv => players.ContainsKey(kv.Key) && kv.Value > DateOf(index)).OrderBy(kv => kv.Value).Take(StreetPage).ToList();
                    extra["date"] = new JArray(follows.Select(kv => new JObject { ["to"] = kv.Key, ["date"] = Tags.Js(kv.Value) }));
                    Street(c, type, follows.Select(kv => players[kv.Key]), extra);
                    return;
                case 401:
                    var near = p.Gps == null ? new List<Player>() : others.Where(x => x.Gps != null).OrderBy(x => Km(p.Gps, x.Gps)).ThenBy(x => x.Id).ToList();
                    int after = near.FindIndex(x => x.Id == index);
                    near = near.Skip(after + 1).Take(StreetPage).ToList();
                    extra["dis"] = new JArray(near.Select(x => new JObject { ["_id"] = x.Id, ["dis"] = Km(p.Gps, x.Gps) }));
                    Street(c, type, near, extra);
                    return;
                case 501:
                    Street(c, type, others.Where(x => !p.Friends.Contains(x.Id)).OrderBy(x => Random.Shared.Next()).Take(StreetPage));
                    return;
                case 601:
                    Street(c, type, new[] { SocialPlayer(index) });
                    return;
            }
            if (type != StreetBindType()) throw new GameError(NotFound);
            Street(c, type, p.BindAccount.Concat(p.Bound).Distinct().Where(players.ContainsKey).Select(id => players[id]));
        }

        /// <summary>Kilometres between two [longitude, latitude] points (haversine).</summary>
        static double Km(double[] a, double[] b)
        {
            Func<double, double> rad = d => d * Math.PI / 180;
            double dLat = rad(b[1] - a[1]), dLng = rad(b[0] - a[0]);
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(rad(a[1])) * Math.Cos(rad(b[1])) * Math.Pow(Math.Sin(dLng / 2), 2);
            return Math.Round(2 * 6378.1523 * Math.Asin(Math.Sqrt(h)), 3);
        }

        void UpdateGps(Call c)
        {
            var p = SignedIn(c);
            p.Gps = new[] { Number(c.Body["longitude"]), Number(c.Body["latitude"]) };
            p.GpsUpdate = Now;
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["gpsData"] = Tags.GpsJson(p) });
        }

        // Another player ------------------------------------------------------------------------------------

        /// <summary>An object keyed by id as a list whose items carry the id (what the parser makes of a keyed list it does not transform).</summary>
        static JArray Listed(JToken keyed, string key)
        {
            return new JArray(((JObject)keyed).Properties().Select(pr => { pr.Value[key] = int.Parse(pr.Name); return pr.Value; }));
        }

        JObject Appearance(Player t)
        {
            var a = Tags.AppearanceJson(t, data);
            a["own_appearance"] = Listed(a["own_appearance"], "arrangement_id");
            return a;
        }

        void GetFriendData(Call c)
        {
            var p = SignedIn(c);
            var t = SocialPlayer(c.Arg("playerId"));
            bool store = c.Arg("type") == "store";
            if (store && t != p) { t.Visits++; c.Changed = true; }
            var body = new JObject
            {
                ["friend"] = new JObject
                {
                    ["playerId"] = t.Id, ["updateDate"] = Tags.Js(Now), ["player"] = Tags.PlayerJson(t), ["social"] = Tags.SocialJson(t, data, Now),
                    ["appearance"] = Appearance(t), ["labels"] = Tags.LabelsJson(t), ["my_labels"] = new JArray(t.Labels.Where(l => (string)l["from"] == p.Id)),
                    ["personality"] = Tags.PersonalityJson(t),
                },
                // The keyed shop goes beside the friend, where the client turns it into a list.
                ["friendShop"] = Tags.FriendShopJson(t, data, Now),
            };
            if (store)
            {
                var placement = Tags.PlacementJson(t, data);
                placement["floor"] = Listed(placement["floor"], "floor_number");
                placement["stockpile"] = Listed(placement["stockpile"], "placement_id");
                body["placement"] = placement;
                body["party"] = Tags.PartyJson(t);
                body["customer"] = new JObject { ["_id"] = t.Id, ["customer"] = Tags.CustomersJson(t.Customers) };
            }
            c.Answer.Tag(Tags.Friend, body);
            if (p.BuyGifts.TryGetValue(t.Id, out var buy) && GameDay(DateOf((string)buy["date"])) == GameDay(Now)) c.Answer.Tag(Tags.BuyGift, new JObject { ["buyGift"] = buy });
            if (p.Following.ContainsKey(t.Id)) c.Answer.Tag(Tags.Social, new JObject { ["follow"] = t.Id });
            if (p.ThumbedUp.Contains(t.Id)) c.Answer.Tag(Tags.Social, new JObject { ["thumbup"] = t.Id });
        }

        void Follow(Call c, bool on)
        {
            var p = SignedIn(c);
            var t = SocialPlayer(PathEnd(c));
            if (on && t != p && !p.Following.ContainsKey(t.Id)) { p.Following[t.Id] = Now; t.Followers++; }
            if (!on && p.Following.Remove(t.Id)) t.Followers--;
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { [on ? "follow" : "unfollow"] = t.Id });
            c.Answer.Tag(Tags.Friend, new JObject { ["appearance"] = Appearance(t) });
        }

        void ThumbUp(Call c, bool on)
        {
            var p = SignedIn(c);
            var t = SocialPlayer(PathEnd(c));
            if (on && t != p && !p.ThumbedUp.Contains(t.Id)) { p.ThumbedUp.Add(t.Id); t.ThumbsUp++; }
            if (!on && p.ThumbedUp.Remove(t.Id)) t.ThumbsUp--;
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { [on ? "thumbup" : "thumbback"] = t.Id });
            c.Answer.Tag(Tags.Friend, new JObject { ["visits"] = new JObject { ["_id"] = t.Id, ["thumbs_up"] = t.ThumbsUp, ["visits"] = t.Visits } });
        }

        void FindFriend(Call c)
        {
            SignedIn(c);
            var t = players.Values.FirstOrDefault(x => x.Account == c.Arg("account"));
            if (t == null) throw new GameError(NotFound);
            c.Answer.Tag(Tags.Friend, new JObject { ["account"] = t.Account, ["_id"] = t.Id });
        }

        // Friends ---------------------------------------------------------------------------------------------

        void AddFriend(Call c)
        {
            var p = SignedIn(c);
            var t = SocialPlayer(PathEnd(c));
            if (t == p) throw new GameError(91031);
            if (p.Friends.Contains(t.Id) || p.Invites.Any(i => (string)i["sendId"] == t.Id || (string)i["receiveId"] == t.Id)) throw new GameError(91001);
            int limit = (int)data.ConfigNumber("friend_limit", 50);
            if (p.Friends.Count + p.Invites.Count >= limit || t.Friends.Count + t.Invites.Count >= limit) throw new GameError(91024);
            var invite = new JObject
            {
                ["_id"] = StartingStore.RandomHex(12), ["sendId"] = p.Id, ["sendName"] = p.Name, ["receiveId"] = t.Id, ["state"] = 0, ["createAt"] = Tags.Js(Now),
            };
            p.Invites.Add(invite);
            t.Invites.Add(invite);
            c.Changed = true;
            c.Answer.Tag(Tags.Invite, new JObject { ["list"] = new JArray(invite), ["add"] = true });
        }

        void AnswerInvite(Call c, bool accept)
        {
            var p = SignedIn(c);
            var invite = p.Invites.FirstOrDefault(i => (string)i["_id"] == PathEnd(c) && (string)i["receiveId"] == p.Id);
            if (invite == null) throw new GameError(NotFound);
            var t = SocialPlayer((string)invite["sendId"]);
            if (accept)
            {
                if (p.Friends.Count >= (int)data.ConfigNumber("friend_limit", 50)) throw new GameError(91024);
                p.Friends.Add(t.Id);
                t.Friends.Add(p.Id);
            }
            p.Invites.Remove(invite);
            t.Invites.RemoveAll(i => (string)i["_id"] == (string)invite["_id"]);
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["friend"] = Tags.FriendsJson(p) });
            c.Answer.Tag(Tags.Invite, new JObject { ["remove"] = invite["_id"] });
        }

        void RemoveFriend(Call c)
        {
            var p = SignedIn(c);
            var t = SocialPlayer(PathEnd(c));
            p.Friends.Remove(t.Id);
            t.Friends.Remove(p.Id);
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["friend"] = Tags.FriendsJson(p) });
        }

        void GetSocialRecord(Call c)
        {
            var p = SignedIn(c);
            var since = DateOf(c.Arg("date"));
            c.Answer.Tag(Tags.Record, new JObject { ["social"] = new JArray(p.Records.Where(r => DateOf((string)r["date"]) > since)) });
        }

        // Gifts and wanted items ---------------------------------------------------------------------------------

        /// <summary>A new gift list: goods of the social table, as many as the highest social level opens, priced in coins.</summary>
        internal static void NewGifts(Player p, Tables data)
        {
            int count = data.Rows("SocialLevelData").OfType<JObject>().Select(r => (int)r["socialGiftCount"]).DefaultIfEmpty(0).Max();
            var goods = data.Rows("MaterialData").OfType<JObject>().Where(r => (int?)r["social"] == 1 && (int)r["price"] > 0).OrderBy(r => Random.Shared.Next()).Take(count);
            const int num = 5;
            p.Gifts = new JArray(goods.Select(r => new JObject { ["type"] = r["id"], ["num"] = num, ["price"] = new JArray(990001, (int)r["price"] * num), ["sent"] = false }));
        }

        void RefreshGifts(Call c, bool paid)
        {
            var p = SignedIn(c);
            var now = Now;
            var hours = TimeSpan.FromHours(data.ConfigNumber("social_gift_times_hours", 4));
            int limit = (int)data.ConfigNumber("social_gift_times_limit", 3);
            if (paid)
            {
                int times = GameDay(p.GiftUpdate) == GameDay(now) ? p.GiftRefresh : 0;
                int space = Math.Max(1, (int)data.ConfigNumber("social_gift_refresh_add_space", 1));
                Spend(p, 990010, (int)data.ConfigNumber("social_gift_refresh_base", 0) + (int)data.ConfigNumber("social_gift_refresh_add", 0) * (times / space));
                p.GiftRefresh = times + 1;
                c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            }
            else
            {
                // A free refresh every social_gift_times_hours, up to social_gift_times_limit kept.
                if (now - p.GiftUpdate < hours) throw new GameError(91009);
                p.GiftUpdate = now - p.GiftUpdate >= TimeSpan.FromTicks(hours.Ticks * limit) ? now - TimeSpan.FromTicks(hours.Ticks * (limit - 1)) : p.GiftUpdate + hours;
            }
            NewGifts(p, data);
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["gift"] = new JObject { ["update"] = Tags.Js(p.GiftUpdate), ["refresh"] = p.GiftRefresh, ["list"] = p.Gifts } });
        }

        void BuyGiftSend(Call c)
        {
            var p = SignedIn(c);
            var t = SocialPlayer(c.Arg("playerId"));
            int index = (int)Number(c.Arg("index")), num = Math.Max(1, (int)Number(c.Arg("num")));
            var gift = index >= 0 && index < p.Gifts.Count ? (JObject)p.Gifts[index] : throw new GameError(NotFound);
            int type = (int)gift["type"];
            var buy = p.BuyGifts.TryGetValue(t.Id, out var b) && GameDay(DateOf((string)b["date"])) == GameDay(Now) ? b
                : new JObject { ["from"] = p.Id, ["to"] = t.Id, ["times"] = 0 };
            if ((int)buy["times"] >= (int)data.ConfigNumber("social_gift_per_time", 3)) throw new GameError(91027);
            var row = data.Row("MaterialData", "id", type);
            if (row != null && (int)row["level"] > t.RevenueLevel) throw new GameError(91032);
            Spend(p, (int)gift["price"][0], (int)gift["price"][1] * num);
            int total = (int)gift["num"] * num;
            var store = type < 600000 ? t.Materials : t.Inventory;
            store[type] = (store.TryGetValue(type, out int own) ? own : 0) + total;
            t.Records.Add(new JObject
            {
                ["_id"] = StartingStore.RandomHex(12), ["playerId"] = t.Id, ["eventId"] = 890004, ["itemId"] = type, ["num"] = total,
                ["from"] = 0, ["fromId"] = p.Id, ["date"] = Tags.Js(Now), ["para"] = new JArray(type.ToString(), total.ToString()),
            });
            buy["times"] = (int)buy["times"] + 1;
            buy["date"] = Tags.Js(Now);
            p.BuyGifts[t.Id] = buy;
            // A gift sent is social experience (social_exp_send); a new social level opens more wanted items and friend shop blocks.
            int level = Tags.SocialLevel(p, data, Now);
            p.SocialExp = Tags.SocialExp(p, data, Now) + (int)data.ConfigNumber("social_exp_send", 0);
            p.SendUpdate = Now;
            Act(c, p, 700801);
            c.Changed = true;
            c.Answer.Tag(Tags.BuyGift, new JObject { ["buyGift"] = buy });
            c.Answer.Tag(Tags.Social, new JObject { ["send"] = new JObject { ["add"] = t.Id, ["update"] = new JObject { ["sendUpdate"] = Tags.Js(p.SendUpdate), ["social_exp"] = p.SocialExp } } });
            if (Tags.SocialLevel(p, data, Now) > level)
            {
                c.Answer.Tag(Tags.Social, new JObject { ["need"] = Tags.NeedJson(p, data, Now) });
                c.Answer.Tag(Tags.FriendShop, new JObject { ["all"] = Tags.FriendShopJson(p, data, Now) });
            }
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
        }

        void SetNeedItems(Call c)
        {
            var p = SignedIn(c);
            p.Needs = ((c.Body["itemIds"] as JArray) ?? new JArray()).Select(t => (int)Number(t)).ToList();
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["need"] = Tags.NeedJson(p, data, Now) });
        }

        // Binding codes and Facebook invites ----------------------------------------------------------------------

        void RefreshBindToken(Call c)
        {
            var p = SignedIn(c);
            p.BindToken = StartingStore.RandomHex(4).ToUpperInvariant();
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["bindToken"] = p.BindToken });
        }

        void BindAccount(Call c)
        {
            var p = SignedIn(c);
            var t = players.Values.FirstOrDefault(x => x != p && (x.BindToken ?? x.Account) == c.Arg("token"));
            if (t == null) throw new GameError(NotFound);
            if (p.BindAccount.Contains(t.Id)) throw new GameError(91001);
            int limit = (int)data.ConfigNumber("binding_times", 5);
            if (p.BindCount >= limit || t.BindCount >= limit) throw new GameError(BindLimit);
            foreach (var pair in new[] { new[] { p, t }, new[] { t, p } })
            {
                pair[0].BindAccount.Add(pair[1].Id);
                if (!pair[0].Bound.Contains(pair[1].Id)) pair[0].Bound.Add(pair[1].Id);
                pair[0].BindCount++;
            }
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["bind"] = Tags.BindJson(p) });
        }

        void Unbind(Call c)
        {
            var p = SignedIn(c);
            var t = SocialPlayer(PathEnd(c));
            p.BindAccount.Remove(t.Id);
            t.BindAccount.Remove(p.Id);
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["bind"] = Tags.BindJson(p) });
        }

        void GetBindReward(Call c)
        {
            var p = SignedIn(c);
            var row = data.Row("SocialBindingRewardData", "id", PathEnd(c));
            if (row == null) throw new GameError(NotFound);
            int id = (int)row["id"], para = (int)row["para"];
            List<string> got;
            p.BindRewards.TryGetValue(id, out got);
            string next = null;
            if ((int)row["type"] == (int)data.ConfigNumber("bind_reward_level", 1))
                next = p.Bound.FirstOrDefault(b => players.ContainsKey(b) && players[b].RevenueLevel >= para && (got == null || !got.Contains(b)));
            else if (p.BindPurchase >= para && got == null) next = "";
            if (next == null) throw new GameError(91009);
            if (got == null) p.BindRewards[id] = got = new List<string>();
            if (next.Length > 0) got.Add(next);
            var items = new JArray();
            foreach (var r in (row["arrayData"] as JArray ?? new JArray()).OfType<JObject>())
            {
                int item = (int)r["itemId"], num = (int)r["num"];
                if (item == 990001 || item == 990002) p.Coin += num;
                else if (item == 990004) p.SocialCoin += num;
                else if (item == 990010 || item == 990011) p.FreeSoySauce += num;
                else p.Inventory[item] = (p.Inventory.TryGetValue(item, out int own) ? own : 0) + num;
                items.Add(item);
                items.Add(num);
            }
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["bind"] = Tags.BindJson(p) });
            c.Answer.Tag(Tags.GetInfo, new JObject { ["items"] = items });
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            c.Answer.Tag(Tags.Bag, new JObject { ["all"] = Tags.BagJson(p) });
        }

        void InviteFriends(Call c)
        {
            var p = SignedIn(c);
            CheckFacebook(p.FacebookId ?? "", c.Arg("token"));
            foreach (var id in (c.Body["recieveIds"] as JArray ?? new JArray()).Select(t => (string)t))
                if (!p.InvitedAccount.Contains(id)) p.InvitedAccount.Add(id);
            c.Changed = true;
            c.Answer.Tag(Tags.Social, new JObject { ["all"] = Tags.SocialJson(p, data, Now) });
        }
    }
}
