// The game server stand-in: chat, and the tags a player has pending (a message to an online player, a notice), which
// ride on the player's next game answer (the game's live socket; MessageManager asks game/chat/receive for them).
//   POST game/chat/chat {msg, type, to | topic}   2000 update to the sender and, pending, to the receiver (marked
//        "block" when the receiver blocks the sender) or to the channel's online players who do not. A voice message
//        also carries data ("[[v,...],...]", 16-bit samples) and freq; its msg is its length in seconds.
//   GET  game/chat/history?from&to&date&days   2000 updateList: the messages older than date, from the newest of
//        them back "days" days (without those blocked from the caller); "over" when there are none.
//   GET  game/chat/read?to=          marks that player's messages read: 2000 chatInfo (a row per conversation:
//        the last message, _id the other player, count the unread).
//   GET  game/chat/unread?from&to    2000 updateList of the unread ones, marked read, and chatInfo.
//   GET  game/chat/voice?voice=id    {_id, data, freq, msg}, not tagged (AssetManager.GetVoice reads it).
//   GET  game/chat/getChannels       2000 channel [{topic, language, number}].
//   GET  game/chat/changeChannel?topic=   1010 player in that channel; a full one is refused (95001).
//   GET  game/social/blockade?from=&state=TRUE|FALSE   2000 block {from, s}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        public string Topic = "channel.1";
        public List<string> Blocked = new List<string>();
        public List<JObject> Chats = new List<JObject>();    // the one-to-one messages sent or received
        public List<JObject> Inbox = new List<JObject>();    // tags for the next answer
    }

    public sealed partial class Server
    {
        const int ChatTag = 2000, Channels = 3;

        partial void RegisterChatRoutes()
        {
            routes["game/chat/chat"] = Chat;
            routes["game/chat/history"] = c => History(c, SignedIn(c), c.Arg("to"), ParseDate(c.Arg("date")), int.Parse(c.Arg("days")));
            routes["game/chat/read"] = c => Read(c, c.Arg("to"));
            routes["game/chat/unread"] = c => Read(c, c.Arg("from"));
            routes["game/chat/voice"] = Voice;
            routes["game/chat/getChannels"] = c => c.Answer.Tag(ChatTag, new JObject { ["channel"] = new JArray(Enumerable.Range(1, Channels).Select(i => ChannelJson("channel." + i))) });
            routes["game/chat/changeChannel"] = ChangeChannel;
            routes["game/chat/receive"] = c => { };
            routes["game/social/blockade"] = Blockade;
        }

        /// <summary>The caller's pending tags, added to a game answer (and to the full login).</summary>
        void Deliver(Call c)
        {
            Player p;
            if (c.Session.PlayerId == null || !players.TryGetValue(c.Session.PlayerId, out p) || p.Inbox.Count == 0 || c.Answer.File != null
                || !(c.Path.StartsWith("game/") || c.Path == "login/login" && c.Arg("_id").Length > 0)) return;
            foreach (var t in p.Inbox) c.Answer.TagList.Add(t);
            p.Inbox.Clear();
            c.Changed = true;
        }

        static void Push(Player p, int tag, JToken body)
        {
            p.Inbox.Add(new JObject { ["tag"] = tag, ["body"] = body });
        }

        bool Online(Player p)
        {
            return sessions.Values.Any(s => s.PlayerId == p.Id);
        }

        void AddChatLoginData(Answer a, Player p)
        {
            a.Tag(ChatTag, new JObject { ["chatInfo"] = ChatInfo(p) });
            foreach (var id in p.Blocked) a.Tag(ChatTag, new JObject { ["block"] = new JObject { ["from"] = id, ["s"] = true } });
        }

        void Chat(Call c)
        {
            var p = SignedIn(c);
            var m = new JObject
            {
                ["_id"] = StartingStore.RandomHex(12), ["from"] = p.Id, ["fromName"] = p.Name, ["type"] = c.Arg("type"),
                ["msg"] = c.Arg("msg"), ["date"] = Tags.Js(Now), ["read"] = new JArray(p.Id),
            };
            if (c.Arg("data").Length > 0) { m["data"] = c.Arg("data"); m["freq"] = int.Parse(c.Arg("freq")); }
            string topic = c.Arg("topic");
            if (topic.Length > 0)
            {
                m["topic"] = m["display"] = topic;
                foreach (var o in players.Values.Where(o => o != p && o.Topic == topic && Online(o) && !o.Blocked.Contains(p.Id))) Push(o, ChatTag, new JObject { ["update"] = m });
            }
            else
            {
                Player to;
                players.TryGetValue(c.Arg("to"), out to);
                m["to"] = c.Arg("to");
                m["block"] = to != null && to.Blocked.Contains(p.Id);
                p.Chats.Add(m);
                if (to != null) to.Chats.Add(m);
                if (to != null && Online(to)) Push(to, ChatTag, new JObject { ["update"] = m, ["chatInfo"] = ChatInfo(to) });
                c.Answer.Tag(ChatTag, new JObject { ["chatInfo"] = ChatInfo(p) });
            }
            c.Changed = true;
            c.Answer.Tag(ChatTag, new JObject { ["update"] = m });
        }

        /// <summary>The messages between p and the other player that p may see.</summary>
        static IEnumerable<JObject> Between(Player p, string other)
        {
            return p.Chats.Where(m => ((string)m["from"] == other || (string)m["to"] == other) && !((string)m["to"] == p.Id && (bool)m["block"]));
        }

        static DateTime Date(JObject m) { return ParseDate((string)m["date"]); }

        static DateTime ParseDate(string s)
        {
            return DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
        }

        void History(Call c, Player p, string other, DateTime before, int days)
        {
            var older = Between(p, other).Where(m => Date(m) < before).ToList();
            if (older.Count == 0) { c.Answer.Tag(ChatTag, new JObject { ["over"] = new JObject { ["from"] = p.Id, ["to"] = other } }); return; }
            var from = older.Max(Date).AddDays(-days);
            c.Answer.Tag(ChatTag, new JObject { ["updateList"] = new JArray(older.Where(m => Date(m) >= from)) });
        }

        void Read(Call c, string other)
        {
            var p = SignedIn(c);
            var unread = Between(p, other).Where(m => (string)m["from"] == other && !m["read"].Any(r => (string)r == p.Id)).ToList();
            foreach (var m in unread) ((JArray)m["read"]).Add(p.Id);
            if (c.Path.EndsWith("unread")) c.Answer.Tag(ChatTag, new JObject { ["updateList"] = new JArray(unread) });
            c.Answer.Tag(ChatTag, new JObject { ["chatInfo"] = ChatInfo(p) });
            c.Changed = true;
        }

        /// <summary>A row per conversation: its last message, the other player as _id, the unread count.</summary>
        static JArray ChatInfo(Player p)
        {
            var rows = new JArray();
            foreach (var g in p.Chats.GroupBy(m => (string)m["from"] == p.Id ? (string)m["to"] : (string)m["from"]))
            {
                var seen = Between(p, g.Key).ToList();
                if (seen.Count == 0) continue;
                var row = (JObject)seen.OrderBy(Date).Last().DeepClone();
                row.Remove("data");
                row["_id"] = g.Key;
                row["count"] = seen.Count(m => (string)m["from"] == g.Key && !m["read"].Any(r => (string)r == p.Id));
                rows.Add(row);
            }
            return rows;
        }

        void Voice(Call c)
        {
            var m = SignedIn(c).Chats.First(x => (string)x["_id"] == c.Arg("voice"));
            c.Answer.File = System.Text.Encoding.UTF8.GetBytes(new JObject { ["_id"] = m["_id"], ["data"] = m["data"], ["freq"] = m["freq"], ["msg"] = m["msg"] }.ToString());
        }

        JObject ChannelJson(string topic)
        {
            return new JObject { ["topic"] = topic, ["language"] = "", ["number"] = players.Values.Count(o => o.Topic == topic) };
        }

        void ChangeChannel(Call c)
        {
            var p = SignedIn(c);
            string topic = c.Arg("topic");
            if ((int)ChannelJson(topic)["number"] >= data.ConfigNumber("channel_max_player", 100)) throw new GameError(95001);
            p.Topic = topic;
            c.Changed = true;
            c.Answer.Tag(Tags.PlayerTag, new JObject { ["player"] = Tags.PlayerJson(p) });
        }

        void Blockade(Call c)
        {
            var p = SignedIn(c);
            string id = c.Arg("from");
            bool block = c.Arg("state") == "TRUE";
            p.Blocked.Remove(id);
            if (block) p.Blocked.Add(id);
            c.Changed = true;
            c.Answer.Tag(ChatTag, new JObject { ["block"] = new JObject { ["from"] = id, ["s"] = block } });
        }
    }
}
