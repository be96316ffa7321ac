// The game server stand-in: the bet battle and the war rank. A player's war is a draw of up to three other
// players closest in power (level and workers, weighted by config war_*_weight); the login draws one when the
// player has none. Days and weeks turn at war_update_hour (weeks on war_update_weekday) of the game's clock (UTC+8).
//   GET game/littlegame/initWar          a new war: 1300 war_info (opponents), 1430 enemy for each.
//   GET game/littlegame/war/0            gives the war up.
//   GET game/littlegame/war/{id}/{bet}   takes the bet (social coins, at most WarRewardData bet_max) and wins with the
//       opponent's winRate (Dice): back the bet and baseBet + expected * bet * min(war_win_odds_limit, 1 / winRate),
//       the opponent's power as score, a broadcast, and the right to punish; 1300 war_result, warrank.
//       Refused: no war (90654), fought already (90655), not an opponent (90653), bet above the max (90651).
//   GET game/player/updatePunish?playerId=&punishment=item   the winner takes half (rounded up) of that material
//       from the beaten opponent, who gets the war_be_attacked notice, the raid record (890006) and "punish";
//       without playerId (the loser's client, after "punish") answers the bag.
//   GET game/player/getWarRankList?section=   1310 rank {section, total, list}, 1300 warrank.
//   GET game/player/getWarRankReward?type=daily|week   the settled day's or week's reward by rank (WarRankSectionData).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public List<JObject> WarOpponents = new List<JObject>();
        public bool WarFought;
        public string WarBeaten;             // the opponent this player may punish
        public int WarScore;
        public string WarSeason, WarDay;     // when the score was made
        public JObject WarDaily, WarWeek;    // the last settled day and week
    }

    public sealed partial class Server
    {
        const int NoticeTag = 1007, RankTag = 1310, EnemyTag = 1430, RecordTag = 1700, RaidRecord = 890006;

        /// <summary>The war's dice (0..1): a roll under the win rate wins. Tests may fix it.</summary>
        public Func<double> Dice { get; set; } = Random.Shared.NextDouble;

        partial void RegisterWarRoutes()
        {
            routes["game/littlegame/initWar"] = c => { InitWar(SignedIn(c)); c.Changed = true; WarInfo(c.Answer, SignedIn(c)); };
            routes["game/littlegame/war/"] = War;
            routes["game/player/updatePunish"] = UpdatePunish;
            routes["game/player/getWarRankList"] = WarRankList;
            routes["game/player/getWarRankReward"] = WarRankReward;
        }

        void AddWarLoginData(Answer a, Player p, DateTime now)
        {
            SettleWar(p, now);
            if (p.WarOpponents.Count == 0) InitWar(p);
            WarInfo(a, p);
        }

        void WarInfo(Answer a, Player p)
        {
            a.Tag(Tags.LittleGame, new JObject { ["war_info"] = new JArray(p.WarOpponents), ["warrank"] = WarRankJson(p) });
            foreach (var o in p.WarOpponents)
            {
                var e = players[(string)o["_id"]];
                var look = Tags.AppearanceJson(e, data);
                look["own_appearance"] = new JArray();   // the storefront as arranged is all a war shows
                a.Tag(EnemyTag, new JObject { ["enemy"] = new JObject { ["playerId"] = e.Id, ["player"] = Tags.PlayerJson(e), ["appearance"] = look, ["warrank"] = WarRankJson(e) } });
            }
        }

        int Power(Player p)
        {
            Func<string, double> w = n => data.ConfigNumber("war_" + n + "_weight", 1);
            double power = p.RevenueLevel * w("level");
            foreach (var kv in p.Workers)
            {
                var row = data.Row("WorkerData", "worker_id", kv.Key);
                if (row != null)
                    foreach (var s in new[] { "fri", "int", "spd" })
                        power += Math.Floor((double)row["initial_" + s] + (double)row["grow_" + s] * (kv.Value.Level - 1)) * w(s);
            }
            return (int)power;
        }

        void InitWar(Player p)
        {
            int mine = Power(p);
            p.WarOpponents = players.Values.Where(o => o != p).OrderBy(o => Math.Abs(Power(o) - mine)).Take(3).Select(o => new JObject
            {
                ["_id"] = o.Id, ["name"] = o.Name, ["bet"] = 0, ["winRate"] = Math.Round((double)mine / (mine + Power(o)), 2),
                ["score"] = new JArray(mine, Power(o)), ["bWin"] = false, ["bLose"] = false,
                ["punishment"] = new JArray(o.Materials.Where(m => m.Value > 0).OrderByDescending(m => m.Value).Take(3).Select(m => m.Key)),
            }).ToList();
            p.WarFought = false;
            p.WarBeaten = null;
        }

        void War(Call c)
        {
            var p = SignedIn(c);
            var now = Now;
            var parts = c.Path.Split('/');
            c.Changed = true;
            if (parts[3] == "0")
            {
                p.WarOpponents.Clear();
                c.Answer.Tag(Tags.LittleGame, new JObject { ["war_info"] = new JArray() });
                return;
            }
            if (p.WarOpponents.Count == 0) throw new GameError(90654);
            if (p.WarFought) throw new GameError(90655);
            var op = p.WarOpponents.FirstOrDefault(o => (string)o["_id"] == parts[3]);
            if (op == null) throw new GameError(90653);
            var enemy = players[parts[3]];
            var reward = data.Rows("WarRewardData").OfType<JObject>().OrderBy(r => (int)r["revenue_level"]).Last(r => (int)r["revenue_level"] <= p.RevenueLevel);
            int bet = int.Parse(parts[4]);
            if (bet > (int)reward["bet_max"]) throw new GameError(90651);
            Spend(p, 990004, bet);
            SettleWar(p, now);
            double rate = (double)op["winRate"];
            bool win = Dice() < rate;
            if (win)
            {
                int gain = (int)reward["baseBet"] + (int)Math.Ceiling((double)reward["expected"] * bet * Math.Min(data.ConfigNumber("war_win_odds_limit", 3), 1 / rate));
                p.SocialCoin += bet + gain;
                p.WarScore += (int)op["score"][1];
                p.WarBeaten = enemy.Id;
                c.Answer.Tag(Tags.GetInfo, new JObject { ["items"] = new JArray(990004, gain) });
                string topic = (string)data.Config("broadcast_topic");
                foreach (var o in players.Values.Where(Online))
                    Push(o, ChatTag, new JObject
                    {
                        ["broadcast"] = new JObject
                        {
                            ["_id"] = StartingStore.RandomHex(12), ["topic"] = topic, ["display"] = topic, ["type"] = "msg", ["msg"] = "",
                            ["date"] = Tags.Js(now), ["languageConst"] = "broadcast_war_win", ["para"] = new JArray(p.Name, enemy.Name), ["paraType"] = new JArray("", ""),
                        },
                    });
            }
            op["bWin"] = win;
            op["bLose"] = !win;
            p.WarFought = true;
            p.WarSeason = SeasonKey(now);
            p.WarDay = DayKey(now);
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            c.Answer.Tag(Tags.LittleGame, new JObject { ["war_result"] = new JObject { ["win"] = win }, ["warrank"] = WarRankJson(p) });
        }

        void UpdatePunish(Call c)
        {
            var p = SignedIn(c);
            string id = c.Arg("playerId");
            if (id.Length == 0) { c.Answer.Tag(Tags.Bag, new JObject { ["all"] = Tags.BagJson(p) }); return; }
            if (p.WarBeaten != id) throw new GameError(90655);
            var loser = players[id];
            int item = int.Parse(c.Arg("punishment")), n = (loser.Materials.GetValueOrDefault(item) + 1) / 2;
            Give(c, p, 0, 0, item, n);
            loser.Materials[item] = loser.Materials.GetValueOrDefault(item) - n;
            p.WarBeaten = null;
            var record = new JObject
            {
                ["_id"] = StartingStore.RandomHex(12), ["playerId"] = loser.Id, ["eventId"] = RaidRecord, ["itemId"] = item, ["num"] = n,
                ["from"] = 0, ["fromId"] = p.Id, ["date"] = Tags.Js(Now), ["para"] = new JArray(item.ToString(), n.ToString()),
            };
            loser.Records.Add(record);
            Push(loser, NoticeTag, new JObject { ["notice"] = new JObject { ["textTag"] = "war_be_attacked", ["eventId"] = RaidRecord, ["bCheck"] = false }, ["punish"] = true });
            Push(loser, RecordTag, new JObject { ["social"] = new JArray(record) });
        }

        // Rank ---------------------------------------------------------------------------------------------

        DateTime WarDayStart(DateTime now)
        {
            return now.AddHours(8 - data.ConfigNumber("war_update_hour", 0)).Date;
        }

        string DayKey(DateTime now) { return WarDayStart(now).ToString("yyyyMMdd"); }

        string SeasonKey(DateTime now)
        {
            var d = WarDayStart(now);
            return d.AddDays(-(((int)d.DayOfWeek - (int)data.ConfigNumber("war_update_weekday", 1) + 7) % 7)).ToString("yyyyMMdd");
        }

        JObject SectionRow(Player p)
        {
            var rows = data.Rows("WarRankSectionData").OfType<JObject>().OrderBy(r => (int)r["section"]).ThenBy(r => (int)r["stage"]).ToList();
            return rows.FirstOrDefault(r => (int)r["level_start"] <= p.RevenueLevel && p.RevenueLevel <= (int)r["level_end"]) ?? rows.Last();
        }

        int Rank(Player p)
        {
            return p.WarScore == 0 ? 0 : 1 + players.Values.Count(o => o.WarSeason == p.WarSeason && o.WarScore > p.WarScore && SectionRow(o)["section"].Equals(SectionRow(p)["section"]));
        }

        /// <summary>Settles the day and the week the player's score was made in, once they are over.</summary>
        void SettleWar(Player p, DateTime now)
        {
            Func<JObject> settled = () =>
            {
                var row = SectionRow(p);
                return new JObject { ["match_key"] = p.WarSeason + "_" + row["section"] + "_" + row["stage"], ["now"] = Tags.Js(now), ["rank"] = Rank(p), ["get"] = false };
            };
            if (p.WarDay != null && p.WarDay != DayKey(now))
            {
                if (Rank(p) > 0) p.WarDaily = settled();
                p.WarDay = null;
            }
            if (p.WarSeason != null && p.WarSeason != SeasonKey(now))
            {
                if (Rank(p) > 0) p.WarWeek = settled();
                p.WarSeason = null;
                p.WarScore = 0;
            }
        }

        JObject WarRankJson(Player p)
        {
            var row = SectionRow(p);
            var none = new JObject { ["match_key"] = "", ["now"] = "", ["rank"] = 0, ["get"] = false };
            return new JObject
            {
                ["rank"] = Rank(p), ["season"] = p.WarSeason ?? SeasonKey(Now), ["section"] = row["section"], ["stage"] = row["stage"],
                ["daily"] = p.WarDaily ?? none, ["week"] = p.WarWeek ?? none.DeepClone(),
            };
        }

        void WarRankList(Call c)
        {
            var p = SignedIn(c);
            SettleWar(p, Now);
            int section = int.Parse(c.Arg("section"));
            string season = SeasonKey(Now);
            var ranked = players.Values.Where(o => o.WarSeason == season && o.WarScore > 0 && (int)SectionRow(o)["section"] == section)
                .OrderByDescending(o => o.WarScore).Select(o => new JObject { ["_id"] = o.Id, ["rank"] = Rank(o), ["score"] = o.WarScore, ["name"] = o.Name }).ToList();
            c.Answer.Tag(RankTag, new JObject { ["rank"] = new JObject { ["section"] = section, ["total"] = ranked.Count, ["list"] = new JArray(ranked) } });
            c.Answer.Tag(Tags.LittleGame, new JObject { ["warrank"] = WarRankJson(p) });
        }

        void WarRankReward(Call c)
        {
            var p = SignedIn(c);
            SettleWar(p, Now);
            bool daily = c.Arg("type") == "daily";
            var s = daily ? p.WarDaily : p.WarWeek;
            if (s == null || (bool)s["get"]) throw new GameError(91009);
            var key = ((string)s["match_key"]).Split('_');
            var row = data.Row("WarRankSectionData", "id", key[key.Length - 2] + "_" + key[key.Length - 1]);
            var reward = (JArray)row[daily ? "daily_reward" : "weekly_reward"].OrderBy(r => (int)r["rank"]).Last(r => (int)r["rank"] <= (int)s["rank"])["reward"];
            Give(c, p, 0, 0, (int)reward[0], (int)reward[1]);
            s["get"] = true;
            c.Answer.Tag(Tags.LittleGame, new JObject { ["warrank"] = WarRankJson(p) });
        }
    }
}
