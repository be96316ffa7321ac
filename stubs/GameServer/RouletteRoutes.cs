// The game server stand-in: the lucky roulette (RouletteManager, the Roulette scene).
//   GET game/littlegame/roulette        a spin, with a roulette ticket (617001) when the player has one, else for the
//       coins of RouletteCostData at the store level (else 90110). A lattice of RouletteData is drawn by its rate at
//       the store level: a reward lattice gives its "reward" [item, num] (item 0: goods the store level may order),
//       an event lattice opens a little game, "event" 1 the slot, 2 a war (drawn only when there are opponents to
//       give: 1300 war_info), 3 a worker event (drawn only with a chapter waiting in the drama book: 1300 drama).
//       1300 roulette {last_roulette, last_index (the lattice), last_event, times, reward, update}, 1005, 1010, 1020.
//   GET game/littlegame/rouletteReward  the day's next roulette_daily_reward [spins, item, num] once the day's spins
//       reach it (else 91009): 1300 roulette, 1005, 1010, 1020. The day turns at roulette_daily_reward_update (UTC+8).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public int RouletteIndex, RouletteEvent, RouletteTimes, RouletteReward;
        public DateTime RouletteUpdate;
    }

    public static partial class Tags
    {
        /// <summary>The roulette's state; last_roulette is the RouletteOrderData roulette of the store level.</summary>
        public static JObject RouletteJson(Player p, Tables data)
        {
            var order = data.Rows("RouletteOrderData").OfType<JObject>().SelectMany(o => o["arrayData"]).Where(l => (int)l["revenue_level"] <= p.RevenueLevel).LastOrDefault();
            return new JObject
            {
                ["revenue_level"] = p.RevenueLevel, ["last_roulette"] = order == null ? 0 : (int)order["roulette_id"], ["last_index"] = p.RouletteIndex, ["last_event"] = p.RouletteEvent,
                ["times"] = p.RouletteTimes, ["reward"] = p.RouletteReward, ["update"] = Js(p.RouletteUpdate),
            };
        }
    }

    public sealed partial class Server
    {
        const int RouletteTicket = 617001;

        partial void RegisterRouletteRoutes()
        {
            routes["game/littlegame/roulette"] = Spin;
            routes["game/littlegame/rouletteReward"] = RouletteReward;
        }

        /// <summary>The day's spins and rewards start again when the roulette's day has turned.</summary>
        void RouletteDay(Player p, DateTime now)
        {
            if (SameDay(p.RouletteUpdate, now, "roulette_daily_reward_update")) return;
            p.RouletteTimes = 0;
            p.RouletteReward = 0;
        }

        void Spin(Call c)
        {
            var p = SignedIn(c);
            var now = Now;
            RouletteDay(p, now);
            int costType = Own(p, RouletteTicket) > 0 ? RouletteTicket : 990001;
            int cost = costType == RouletteTicket ? 1 : (int)data.Rows("RouletteCostData").OfType<JObject>()
                .Where(r => (int)r["revenue_lv"] <= p.RevenueLevel).OrderBy(r => (int)r["revenue_lv"]).Select(r => r["coin_cost"]).DefaultIfEmpty(0).Last();
            if (p.WarOpponents.Count == 0) InitWar(p);
            var lattices = data.Rows("RouletteData").OfType<JObject>().Where(r =>
                (int?)r["event"] != 2 || p.WarOpponents.Count > 0).Where(r => (int?)r["event"] != 3 || p.DramaBook.Count > 0)
                .Select(r => new { row = r, level = r["arrayData"].OfType<JObject>().LastOrDefault(l => (int)l["revenue_level"] <= p.RevenueLevel) })
                .Where(l => l.level != null && (int)l.level["rate"] > 0).ToList();
            int pick = Random.Shared.Next(lattices.Sum(l => (int)l.level["rate"]));
            var drawn = lattices.First(l => (pick -= (int)l.level["rate"]) < 0);
            p.RouletteIndex = (int)drawn.level["lattice"];
            p.RouletteEvent = (int?)drawn.row["event"] ?? 0;
            if (p.RouletteEvent == 0)
            {
                int item = (int)drawn.row["reward"][0], num = (int)drawn.row["reward"][1];
                if (item == 0)
                {
                    var goods = data.Rows("MaterialData").OfType<JObject>().Where(m => (int)m["id"] < 200000 && (int)m["price_type"] > 0 && (int)m["level"] <= p.RevenueLevel).ToList();
                    item = (int)goods[Random.Shared.Next(goods.Count)]["id"];
                }
                Give(c, p, costType, cost, item, num);
            }
            else
            {
                Spend(p, costType, cost);
                c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
                c.Answer.Tag(Tags.Bag, new JObject { ["all"] = Tags.BagJson(p) });
                if (p.RouletteEvent == 2) WarInfo(c.Answer, p);
                if (p.RouletteEvent == 3)
                {
                    string chapter = p.DramaBook[0];
                    var drama = data.Rows("DramaData").OfType<JObject>().First(d => d["arrayData"].Any(ch => (string)ch["chapter"] == chapter));
                    StartDrama(c, p, (string)drama["id"], chapter);
                }
            }
            p.RouletteTimes++;
            p.RouletteUpdate = now;
            c.Changed = true;
            c.Answer.Tag(Tags.LittleGame, new JObject { ["roulette"] = Tags.RouletteJson(p, data) });
        }

        void RouletteReward(Call c)
        {
            var p = SignedIn(c);
            RouletteDay(p, Now);
            var rewards = data.Config("roulette_daily_reward") as JArray ?? new JArray();
            if (p.RouletteReward >= rewards.Count || p.RouletteTimes < (int)rewards[p.RouletteReward][0]) throw new GameError(91009);
            Give(c, p, 0, 0, (int)rewards[p.RouletteReward][1], (int)rewards[p.RouletteReward][2]);
            p.RouletteReward++;
            c.Answer.Tag(Tags.LittleGame, new JObject { ["roulette"] = Tags.RouletteJson(p, data) });
        }
    }
}
