// The game server stand-in: the buffs a player buys (BuyBuffPanel), kept as the player's status.
//   GET  game/player/buyBuff/{id}  a BuffData row for its cost in coins (else 90110): the buff in force from now for the
//                                  row's time; a row that is not duplicate and is still in force runs on for that time
//                                  more. 1160 all (the whole status, as the login sends it), 1010 player.
// The status keeps the buffs that ended after the settle date, which the client's revenue still counts.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public List<StatusBuff> Status = new List<StatusBuff>();   // bought buffs (tag 1160)
    }

    public sealed class StatusBuff
    {
        public int StatusType;   // BuffData status
        public int Id;           // BuffData id
        public DateTime GetDate;
        public DateTime DueDate;
    }

    public static partial class Tags
    {
        /// <summary>Tag 1160's "all": the buffs by status type, as GameData.Buff reads them.</summary>
        public static JObject StatusJson(Player p)
        {
            var status = new JObject();
            foreach (var type in p.Status.GroupBy(b => b.StatusType).OrderBy(g => g.Key))
                status[type.Key.ToString()] = new JArray(type.Select(b => new JObject
                {
                    ["statusType"] = b.StatusType, ["id"] = b.Id, ["number"] = 1, ["bonus"] = 1,
                    ["get_date"] = Js(b.GetDate), ["due_date"] = Js(b.DueDate),
                }));
            return new JObject { ["amount"] = p.Status.Count, ["status"] = status };
        }
    }

    public sealed partial class Server
    {
        partial void RegisterBuffRoutes()
        {
            routes["game/player/buyBuff/"] = BuyBuff;
        }

        /// <summary>The hours from start to end, each counted as many times over as the revenue and price buffs then in
        /// force raise the goods' earning (an assigned price buff counted as if it raised all goods).</summary>
        double BuffedHours(Player p, DateTime start, DateTime end)
        {
            var edges = p.Status.SelectMany(b => new[] { b.GetDate, b.DueDate }).Where(t => t > start && t < end).Concat(new[] { start, end }).Distinct().OrderBy(t => t).ToList();
            double hours = 0;
            for (int i = 0; i + 1 < edges.Count; i++)
            {
                double factor = 1;
                foreach (var b in p.Status.Where(b => b.GetDate <= edges[i] && b.DueDate >= edges[i + 1] && (b.StatusType == 813000 || b.StatusType == 813500)))
                {
                    var row = data.Row("BuffData", "id", b.Id);
                    factor *= (string)row["operation"] == "*" ? Number(row["addition"]) / 100 : (100 + Number(row["addition"])) / 100;
                }
                hours += (edges[i + 1] - edges[i]).TotalHours * factor;
            }
            return hours;
        }

        void BuyBuff(Call c)
        {
            var p = SignedIn(c);
            int id = int.Parse(c.Path.Split('/').Last());
            var row = data.Row("BuffData", "id", id);
            Spend(p, 990001, (int)row["cost"]);
            var now = Now;
            p.Status.RemoveAll(b => b.DueDate <= p.SettleDate);
            var held = (bool)row["duplicate"] ? null : p.Status.FirstOrDefault(b => b.Id == id && b.DueDate > now);
            if (held != null) held.DueDate = held.DueDate.AddSeconds((int)row["time"]);
            else p.Status.Add(new StatusBuff { StatusType = (int)row["status"], Id = id, GetDate = now, DueDate = now.AddSeconds((int)row["time"]) });
            c.Changed = true;
            c.Answer.Tag(Tags.Status, new JObject { ["all"] = Tags.StatusJson(p) });
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
        }
    }
}
