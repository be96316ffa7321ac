// The game server stand-in: the storefront routes (saving arrangements, the decoration shop, the decoration gacha).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public List<JObject> ArrangeSaves = new List<JObject>();                       // by number: 0 is the storefront, then the archive slots
        public Dictionary<int, List<int>> AppearancePools = new Dictionary<int, List<int>>();   // gacha id -> content ids left in its box

        public JObject ArrangeSaveJson()
        {
            var o = new JObject { ["0"] = EmptySave() };
            for (int i = 0; i < ArrangeSaves.Count; i++) o[i.ToString()] = ArrangeSaves[i];
            return o;
        }

        static JObject EmptySave() { return new JObject { ["scale"] = 0, ["arrangements"] = new JArray() }; }

        internal void SaveArrangement(int number, JObject save)
        {
            while (ArrangeSaves.Count <= number) ArrangeSaves.Add(EmptySave());
            ArrangeSaves[number] = save;
        }
    }

    public sealed partial class Server
    {
        partial void RegisterAppearanceRoutes()
        {
            routes["game/appearance/saveArrange"] = SaveArrange;
            routes["game/appearance/buyAppearance"] = BuyAppearance;
            routes["game/appearance/gachaAppearance/"] = GachaAppearance;
        }

        void SaveArrange(Call c)
        {
            var p = SignedIn(c);
            int number = int.Parse(c.Arg("number"));
            p.SaveArrangement(number, (JObject)ParseJson(c.Arg("arrangements")));
            if (number == 0) p.Background = int.Parse(c.Arg("background"));
            c.Changed = true;
            c.Answer.Tag(Tags.Appearance, new JObject { ["appearance"] = Tags.AppearanceJson(p, data) });
        }

        void BuyAppearance(Call c)
        {
            var p = SignedIn(c);
            int id = int.Parse(c.Arg("appearanceId")), count = int.Parse(c.Arg("buyCount"));
            var row = data.Row("AppearanceData", "appearance_id", id);
            Spend(p, (int)row["cost_type"], (int)row["price"] * count);
            c.Changed = true;
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            c.Answer.Tag(Tags.Appearance, new JObject { ["new"] = new JArray(Enumerable.Repeat(id, count).Select(i => GiveAppearance(p, i))) });
        }

        // game/appearance/gachaAppearance/{gachaId}/{times}?cost_type=: draws from the gacha's box (each content row "total" times, refilled when empty).
        void GachaAppearance(Call c)
        {
            var p = SignedIn(c);
            var parts = c.Path.Split('/');
            int id = int.Parse(parts[3]), times = int.Parse(parts[4]);
            var gacha = data.Row("AppearanceGachaData", "gacha_id", id);
            var contents = ((JArray)gacha["arrayData"]).OfType<JObject>().ToList();
            List<int> box;
            if (!p.AppearancePools.TryGetValue(id, out box) || box.Count == 0)
                p.AppearancePools[id] = box = contents.SelectMany(r => Enumerable.Repeat((int)r["content_id"], (int)r["total"])).ToList();
            var cost = (JArray)gacha["cost_array"];
            if (c.Arg("cost_type") == "617110" && (bool)gacha["ticket"]) Spend(p, 617110, times);
            else Spend(p, (int)cost[0], times > 1 ? (int)Math.Floor((double)gacha["discount"] * times * (int)cost[1]) : (int)cost[1]);
            var got = new JArray();
            var added = new JArray();
            for (int i = 0; i < times && box.Count > 0; i++)
            {
                int at = Random.Shared.Next(box.Count);
                var row = contents.First(r => (int)r["content_id"] == box[at]);
                box.RemoveAt(at);
                for (int n = 0; n < (int)row["num"]; n++) added.Add(GiveAppearance(p, (int)row["itemId"]));
                got.Add(row["itemId"]);
                got.Add(row["num"]);
            }
            c.Changed = true;
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            c.Answer.Tag(Tags.Bag, new JObject { ["all"] = Tags.BagJson(p) });
            c.Answer.Tag(Tags.GachaPool, new JObject { ["update"] = new JObject { ["index"] = id, ["data"] = new JObject { ["list"] = new JArray(box) } } });
            c.Answer.Tag(Tags.Appearance, new JObject { ["new"] = added });
            c.Answer.Tag(Tags.GetInfo, new JObject { ["appearances"] = got });
        }

        JObject GiveAppearance(Player p, int appearanceId)
        {
            p.OwnAppearance[++p.LastArrangementNumber] = appearanceId;
            return new JObject { ["index"] = p.LastArrangementNumber, ["data"] = Tags.OwnAppearanceJson(appearanceId, data) };
        }
    }
}
