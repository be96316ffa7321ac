// The game server stand-in: the worker routes (party, pay raise, promotion, compound, the worker gacha and its
// record, selling pieces) and the worker dramas (littlegame/initDrama, littleGame/drama).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public JObject Insurance = new JObject();          // gacha id -> {star_count, activity_count}: draws since the last guarantee
        public JArray GachaRecords = new JArray();         // the worker gacha draws, as tag 1700 sends them
        public List<string> DramaBook = new List<string>(); // chapters waiting to be handled
        public JObject DramaStep = new JObject { ["eventId"] = 0, ["dramaId"] = 0, ["chapter"] = 0, ["talk_id"] = 0, ["nextTalk"] = new JArray() };

        /// <summary>A new worker; the first chapter of each of its dramas waits in the book.</summary>
        public void Gain(Tables data, int workerId, DateTime now)
        {
            Workers[workerId] = new Worker { GainDate = now };
            foreach (var d in data.Rows("DramaData").Where(d => (int)d["relate_worker"] == workerId))
                DramaBook.Add((string)d["arrayData"][0]["chapter"]);
        }
    }

    public sealed partial class Server
    {
        partial void RegisterWorkerRoutes()
        {
            routes["game/worker/updatePartyMembers"] = UpdatePartyMembers;
            routes["game/worker/levelUpWorker"] = LevelUpWorker;
            routes["game/worker/promotionWorker"] = PromotionWorker;
            routes["game/worker/compound"] = CompoundWorker;
            routes["game/worker/gachaWorker"] = GachaWorker;
            routes["game/worker/getGachaRecord"] = c => c.Answer.Tag(1700, new JObject { ["gacha"] = new JArray(SignedIn(c).GachaRecords.Where(r => r["gachaId"].ToString() == c.Arg("gachaId"))) });
            routes["game/player/sellMaterial/"] = SellMaterial;
            routes["game/littlegame/initDrama/"] = InitDrama;
            routes["game/littleGame/drama/"] = DramaChoice;
        }

        void UpdatePartyMembers(Call c)
        {
            var p = SignedIn(c);
            p.Parties[int.Parse(c.Arg("partyNumber"))] = c.Body["partyData"]["party_members"].Select(t => (int)t).ToList();
            c.Changed = true;
            c.Answer.Tag(Tags.Party, new JObject { ["party"] = Tags.PartyJson(p) });
        }

        // {workerId, levelUp}: the salary of each level reached (SalaryData), up to the store level and worker_level_limit.
        void LevelUpWorker(Call c)
        {
            var p = SignedIn(c);
            int id = int.Parse(c.Arg("workerId")), up = int.Parse(c.Arg("levelUp"));
            var w = p.Workers[id];
            var salary = (JArray)data.Row("SalaryData", "salary_id", data.Row("WorkerData", "worker_id", id)["worker_salary"])["salary"];
            if (w.Level + up > Math.Min(p.RevenueLevel, data.ConfigNumber("worker_level_limit", salary.Count))) throw new GameError(ErrorCodes.NeedLevel);
            Spend(p, 990001, Enumerable.Range(w.Level, up).Sum(l => (int)salary[l]));
            w.Level += up;
            WorkerAnswer(c, p, id);
        }

        // The next promotion's need (the worker's arrayData row at its promotion).
        void PromotionWorker(Call c)
        {
            var p = SignedIn(c);
            int id = int.Parse(c.Arg("workerId"));
            var need = data.Row("WorkerData", "worker_id", id)["arrayData"][p.Workers[id].Promotion];
            Spend(p, (int)need["promotion_item"], (int)need["promotion_item_count"]);
            p.Workers[id].Promotion++;
            WorkerAnswer(c, p, id);
        }

        void CompoundWorker(Call c)
        {
            var p = SignedIn(c);
            int id = int.Parse(c.Arg("worker_id"));
            var row = data.Row("WorkerData", "worker_id", id);
            Spend(p, (int)row["part"], CompoundPieces(row));
            p.Gain(data, id, Now);
            WorkerAnswer(c, p, id);
            c.Answer.Tag(Tags.GetInfo, new JObject { ["items"] = new JArray(id, 1) });
        }

        int CompoundPieces(JToken worker)
        {
            return (int)data.Row("PriceData", "id", "worker_compound")["price"][(int)worker["worker_rate"] - 1];
        }

        // {gachaId, times, costType}: paid with tickets (617101, one a draw), coupons (617104, parameters a draw) or the
        // gacha's own cost (its cost table at the store level); each draw picks a content row by its rate. A worker
        // already owned turns into its pieces. After insurance para[0] draws without a worker of rarity 4 or more one comes;
        // an activity gacha also brings its worker para[2] after para[1] draws without it.
        void GachaWorker(Call c)
        {
            var p = SignedIn(c);
            int id = int.Parse(c.Arg("gachaId")), times = int.Parse(c.Arg("times")), type = int.Parse(c.Arg("costType"));
            var gacha = data.Row("WorkerGachaData", "gacha_id", id);
            if (type == 617104) Spend(p, type, times * (int)data.Row("MaterialData", "id", 617104)["parameters"]);
            else if (type == 617101) Spend(p, type, times);
            else if ((string)gacha["cost"] == "") Spend(p, (int)gacha["cost_array"][0], times * (int)gacha["cost_array"][1]);
            else Spend(p, (int)gacha["cost_type"], times * (int)data.Row("PriceData", "id", gacha["cost"])["price"][p.RevenueLevel - 1]);

            var para = data.Row("GachaInsuranceData", "insurance", gacha["insurance"])["para"];
            var ins = (JObject)(p.Insurance[id.ToString()] ?? (p.Insurance[id.ToString()] = new JObject { ["star_count"] = 0, ["activity_count"] = 0 }));
            var rows = gacha["arrayData"].ToList();
            Func<JToken, int> rate = r => (int?)data.Row("WorkerData", "worker_id", r["itemId"])?["worker_rate"] ?? 0;
            for (int i = 0; i < times; i++)
            {
                var pool = para.Count() > 2 && (int)ins["activity_count"] >= (int)para[1] ? rows.Where(r => (int)r["itemId"] == (int)para[2]).ToList()
                    : (int)ins["star_count"] >= (int)para[0] ? rows.Where(r => rate(r) >= 4).ToList() : rows;
                double roll = Random.Shared.NextDouble() * pool.Sum(r => (double)r["crate"]);
                var row = pool.First(r => (roll -= (double)r["crate"]) < 0 || r == pool.Last());
                int item = (int)row["itemId"], num = (int)row["num"];
                ins["star_count"] = rate(row) >= 4 ? 0 : (int)ins["star_count"] + 1;
                ins["activity_count"] = para.Count() > 2 && item == (int)para[2] ? 0 : (int)ins["activity_count"] + 1;
                var record = new JObject { ["_id"] = StartingStore.RandomHex(12), ["playerId"] = p.Id, ["gachaId"] = id, ["itemId"] = item, ["num"] = num, ["from"] = 0, ["date"] = Tags.Js(Now) };
                if (rate(row) == 0) Give(c, p, 0, 0, item, num);
                else if (!p.Workers.ContainsKey(item))
                {
                    p.Gain(data, item, Now);
                    c.Answer.Tag(Tags.Workers, new JObject { ["update"] = new JObject { ["id"] = item, ["data"] = Tags.WorkerJson(p.Workers[item]) } });
                    c.Answer.Tag(Tags.GetInfo, new JObject { ["worker"] = new JArray(item, 1) });
                }
                else
                {
                    var worker = data.Row("WorkerData", "worker_id", item);
                    record["from"] = item;
                    record["itemId"] = worker["part"];
                    record["num"] = CompoundPieces(worker);
                    p.Inventory[(int)worker["part"]] = p.Inventory.GetValueOrDefault((int)worker["part"]) + CompoundPieces(worker);
                    c.Answer.Tag(Tags.GetInfo, new JObject { ["worker"] = new JArray(worker["part"], record["num"], item) });
                }
                p.GachaRecords.Add(record);
            }
            c.Changed = true;
            c.Answer.Tag(Tags.GachaPool, new JObject { ["insurance"] = new JObject { ["index"] = id, ["data"] = ins.DeepClone() } });
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            c.Answer.Tag(Tags.Bag, new JObject { ["all"] = Tags.BagJson(p) });
        }

        // sellMaterial/{id}/{num}: the material's price each, in coins (Give: ShopRoutes.cs).
        void SellMaterial(Call c)
        {
            var parts = c.Path.Split('/');
            int id = int.Parse(parts[3]), num = int.Parse(parts[4]);
            Give(c, SignedIn(c), id, num, 990001, num * (int)data.Row("MaterialData", "id", id)["price"]);
        }

        void WorkerAnswer(Call c, Player p, int id)
        {
            c.Changed = true;
            c.Answer.Tag(Tags.Workers, new JObject { ["update"] = new JObject { ["id"] = id, ["data"] = Tags.WorkerJson(p.Workers[id]) } });
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
            c.Answer.Tag(Tags.Bag, new JObject { ["all"] = Tags.BagJson(p) });
        }

        // Dramas ---------------------------------------------------------------------------------------------
        // A chapter plays its talks in order up to one with choices; a choice plays from the talk it names up to
        // the next choice, the other choice's talk or the end. Reaching the end clears the chapter: its
        // finish_reward, and the drama's next chapter waits in the book. The worker's drama entry holds the chapter
        // opened (bNext false) or the next one waiting (bNext true).

        // initDrama/{dramaId}/{chapter}
        void InitDrama(Call c)
        {
            var parts = c.Path.Split('/');
            StartDrama(c, SignedIn(c), parts[3], parts[4]);
        }

        /// <summary>A chapter waiting in the drama book begins (the collection's start, a roulette's worker event).</summary>
        void StartDrama(Call c, Player p, string dramaId, string chapter)
        {
            if (!p.DramaBook.Remove(chapter)) throw new GameError(90060);   // not waiting in the book
            var drama = data.Row("DramaData", "id", dramaId);
            p.DramaStep = new JObject { ["eventId"] = 0, ["dramaId"] = drama["id"], ["chapter"] = int.Parse(chapter) };
            p.Workers[(int)drama["relate_worker"]].Drama[dramaId] = new JObject { ["chapter"] = int.Parse(chapter), ["bNext"] = false };
            PlayDrama(c, p, drama, (int)Chapter(drama, chapter)["arrayData"][0]["talk_id"], 0);
        }

        // drama/{1|2}/{dramaId}: the choice made at the talk waiting for one.
        void DramaChoice(Call c)
        {
            var p = SignedIn(c);
            var parts = c.Path.Split('/');
            var drama = data.Row("DramaData", "id", parts[4]);
            var talk = Chapter(drama, (string)p.DramaStep["chapter"])["arrayData"].First(t => (int)t["talk_id"] == (int)p.DramaStep["talk_id"]);
            int n = int.Parse(parts[3]);
            PlayDrama(c, p, drama, (int)talk["choice" + n], (int)talk["choice" + (3 - n)]);
        }

        static JToken Chapter(JToken drama, string chapter)
        {
            return drama["arrayData"].First(ch => (string)ch["chapter"] == chapter);
        }

        void PlayDrama(Call c, Player p, JToken drama, int from, int other)
        {
            var chapter = Chapter(drama, (string)p.DramaStep["chapter"]);
            var talks = chapter["arrayData"].Where(t => (int)t["talk_id"] >= from && (other <= from || (int)t["talk_id"] < other)).ToList();
            int stop = talks.FindIndex(t => (int)t["choice1"] != 0);
            if (stop >= 0) talks = talks.Take(stop + 1).ToList();
            p.DramaStep["talk_id"] = talks.Last()["talk_id"];
            p.DramaStep["nextTalk"] = new JArray(talks.Select(t => t["talk_id"]));
            var worker = p.Workers[(int)drama["relate_worker"]];
            if (stop < 0)
            {
                Give(c, p, 0, 0, chapter["finish_reward"].Select(t => (int)t).ToArray());
                var next = drama["arrayData"].SkipWhile(ch => ch != chapter).Skip(1).FirstOrDefault() ?? chapter;
                worker.Drama[(string)drama["id"]] = new JObject { ["chapter"] = next["chapter"], ["bNext"] = true };
                if (next != chapter) p.DramaBook.Add((string)next["chapter"]);
            }
            c.Changed = true;
            c.Answer.Tag(Tags.Workers, new JObject { ["update"] = new JObject { ["id"] = drama["relate_worker"], ["data"] = Tags.WorkerJson(worker) } });
            c.Answer.Tag(Tags.LittleGame, new JObject { ["drama"] = p.DramaStep.DeepClone(), ["drama_book"] = new JArray(p.DramaBook) });
        }
    }
}
