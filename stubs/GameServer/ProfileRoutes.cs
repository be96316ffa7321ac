// The game server stand-in: the player's profile (NameScript, GenderScript, ProfileEditPanel, SelectPersonalityPanel):
//   POST game/player/updateName        {name}: 1010 player.
//   POST game/player/updateGender      {gender} (config male_tag or female_tag): 1010 player.
//   POST game/player/updatePersonality {birthday "2000-MM-dd"} (and the zodiac of ZodiacData it falls in) | {instruction}
//                                      | {interest: [InterestTagData ids]} | {myself: [PersonalityTagData ids]}: 1450 all.
//   POST game/social/setLabels         {playerId, labels: [PersonalityTagData ids]}, the tags the player gives another:
//                                      1420 labels (that player's tags, scored by how many gave each), select_labels.
// A new player's zodiac is that of January 1, the birthday the profile shows while none is set.
// At the game day's first login the day's fortune is drawn: wealth, love, business, each 1 to config fortune_max (1450 fortune).
// A name left empty, another gender, a date that is none, an unknown tag or more than max_personality_tags is refused (90015).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public string Birthday = "", Instruction = "";
        public int Zodiac;
        public int FortuneWealth, FortuneLove, FortuneBusiness;
        public DateTime FortuneUpdate;
    }

    public static partial class Tags
    {
        public static JObject PersonalityJson(Player p)
        {
            return new JObject
            {
                ["_id"] = p.Id, ["birthday"] = p.Birthday, ["zodiac"] = p.Zodiac, ["instruction"] = p.Instruction, ["city"] = "",
                ["myself"] = new JArray(p.PersonalityTags), ["interest"] = new JArray(p.Interests),
                ["fortune"] = new JObject { ["wealth"] = p.FortuneWealth, ["love"] = p.FortuneLove, ["business"] = p.FortuneBusiness, ["update"] = Js(p.FortuneUpdate) },
            };
        }

        /// <summary>The tags players gave someone, one each with the number of players who gave it.</summary>
        public static JArray LabelsJson(Player p)
        {
            return new JArray(p.Labels.GroupBy(l => (int)l["tag"]).Select(g => new JObject { ["from"] = "", ["to"] = p.Id, ["tag"] = g.Key, ["score"] = g.Count() }));
        }
    }

    public sealed partial class Server
    {
        const int BadProfile = 90015;

        partial void RegisterProfileRoutes()
        {
            routes["game/player/updateName"] = c => Profile(c, p =>
            {
                string name = c.Arg("name").Trim();
                if (name.Length == 0) throw new GameError(BadProfile);
                p.Name = name;
            });
            routes["game/player/updateGender"] = c => Profile(c, p =>
            {
                int gender = (int)Number(c.Body["gender"]);
                if (gender != (int)data.ConfigNumber("male_tag", 1) && gender != (int)data.ConfigNumber("female_tag", 0)) throw new GameError(BadProfile);
                p.Gender = gender;
            });
            routes["game/player/updatePersonality"] = UpdatePersonality;
            routes["game/social/setLabels"] = SetLabels;
        }

        /// <summary>At the game day's first login: the day's fortune.</summary>
        void DrawFortune(Player p, DateTime now)
        {
            if (GameDay(p.FortuneUpdate) == GameDay(now)) return;
            int max = (int)data.ConfigNumber("fortune_max", 5);
            p.FortuneWealth = Random.Shared.Next(1, max + 1);
            p.FortuneLove = Random.Shared.Next(1, max + 1);
            p.FortuneBusiness = Random.Shared.Next(1, max + 1);
            p.FortuneUpdate = now;
        }

        /// <summary>A change of the player's basic data, answered with it (1010).</summary>
        void Profile(Call c, Action<Player> change)
        {
            var p = SignedIn(c);
            change(p);
            c.Changed = true;
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
        }

        void UpdatePersonality(Call c)
        {
            var p = SignedIn(c);
            if (c.Body["birthday"] != null)
            {
                DateTime day;
                if (!DateTime.TryParseExact(c.Arg("birthday"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out day))
                    throw new GameError(BadProfile);
                day = new DateTime(2000, day.Month, Math.Min(day.Day, DateTime.DaysInMonth(2000, day.Month)), 0, 0, 0, DateTimeKind.Utc);
                p.Birthday = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                p.Zodiac = ZodiacOf(data, day);
            }
            if (c.Body["instruction"] != null) p.Instruction = c.Arg("instruction");
            if (c.Body["interest"] != null) p.Interests = TagIds(c.Body["interest"], "InterestTagData");
            if (c.Body["myself"] != null) p.PersonalityTags = TagIds(c.Body["myself"], "PersonalityTagData");
            c.Changed = true;
            c.Answer.Tag(Tags.Personality, new JObject { ["all"] = Tags.PersonalityJson(p) });
        }

        /// <summary>The ZodiacData sign a day of the year 2000 falls in (Capricorn runs into the next year), or 0.</summary>
        internal static int ZodiacOf(Tables data, DateTime day)
        {
            var zodiac = data.Rows("ZodiacData").OfType<JObject>().FirstOrDefault(z =>
            {
                DateTime start = DateOf((string)z["date_start"]), end = DateOf((string)z["date_end"]);
                return (start <= day && day < end) || (start <= day.AddYears(1) && day.AddYears(1) < end);
            });
            return zodiac == null ? 0 : (int)zodiac["id"];
        }

        /// <summary>Tag ids that a table holds, no more than max_personality_tags, else refused.</summary>
        List<int> TagIds(JToken list, string table)
        {
            var ids = (list as JArray ?? new JArray()).Select(t => (int)Number(t)).Distinct().ToList();
            if (ids.Count > data.ConfigNumber("max_personality_tags", 5) || ids.Any(id => data.Row(table, "id", id) == null)) throw new GameError(BadProfile);
            return ids;
        }

        void SetLabels(Call c)
        {
            var p = SignedIn(c);
            var t = SocialPlayer(c.Arg("playerId"));
            var tags = TagIds(c.Body["labels"], "PersonalityTagData");
            t.Labels.RemoveAll(l => (string)l["from"] == p.Id);
            t.Labels.AddRange(tags.Select(tag => new JObject { ["from"] = p.Id, ["to"] = t.Id, ["tag"] = tag, ["score"] = 1 }));
            c.Changed = true;
            c.Answer.Tag(Tags.Friend, new JObject { ["labels"] = Tags.LabelsJson(t), ["select_labels"] = new JArray(t.Labels.Where(l => (string)l["from"] == p.Id)) });
        }
    }
}
