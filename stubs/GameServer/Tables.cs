// The game server stand-in: the data tables it shares with the client ({"arrayData":[...]} files,
// config.json and language.json's errorData), read from the data folder the first time they are asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class Tables
    {
        readonly string folder;
        readonly Dictionary<string, JArray> tables = new Dictionary<string, JArray>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, JToken> config;
        Dictionary<int, string> errorHandles;

        public Tables(string dataFolder)
        {
            folder = dataFolder;
        }

        /// <summary>The rows of a table ("ShelfData" reads ShelfData.json); empty when the file is missing.</summary>
        public JArray Rows(string table)
        {
            JArray rows;
            if (!tables.TryGetValue(table, out rows))
            {
                var root = Read(table + ".json") as JObject;
                rows = root == null ? new JArray() : root["arrayData"] as JArray ?? new JArray();
                tables[table] = rows;
            }
            return rows;
        }

        /// <summary>The row of a table whose key field equals the value.</summary>
        public JObject Row(string table, string key, object value)
        {
            string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return Rows(table).OfType<JObject>().FirstOrDefault(r => (string)r[key] == text);
        }

        public JToken Config(string name)
        {
            if (config == null)
            {
                config = new Dictionary<string, JToken>();
                var root = Read("config.json") as JObject;
                var rows = root == null ? null : root["arrayData"] as JArray;
                if (rows != null)
                    foreach (var row in rows.OfType<JObject>())
                        if ((string)row["name"] != null) config[(string)row["name"]] = row["value"];
            }
            JToken value;
            return config.TryGetValue(name, out value) ? value : null;
        }

        public double ConfigNumber(string name, double fallback)
        {
            var value = Config(name);
            return value != null && (value.Type == JTokenType.Integer || value.Type == JTokenType.Float) ? (double)value : fallback;
        }

        /// <summary>How the client handles an error code (language.json errorData), or the fallback when the code has no row.</summary>
        public string ErrorHandle(int code, string fallback)
        {
            if (errorHandles == null)
            {
                errorHandles = new Dictionary<int, string>();
                var root = Read("language.json") as JObject;
                var rows = root == null ? null : root["errorData"] as JArray;
                if (rows != null)
                    foreach (var row in rows.OfType<JObject>())
                        if (row["id"] != null && (string)row["handle"] != null) errorHandles[(int)row["id"]] = (string)row["handle"];
            }
            string handle;
            return errorHandles.TryGetValue(code, out handle) ? handle : fallback;
        }

        /// <summary>The type code of a shelf row ("shelf", "checkout", "entry", ...), from ShelfTypeData.</summary>
        public string ShelfTypeCode(JObject shelf)
        {
            var type = Row("ShelfTypeData", "shelf_type", (int)shelf["shelf_type"]);
            return type != null ? (string)type["shelf_type_code"] : (string)shelf["shelf_typename"];
        }

        JToken Read(string file)
        {
            string path = folder.Split(Path.PathSeparator).Select(f => Path.Combine(f, file)).FirstOrDefault(File.Exists);
            if (path == null) return null;
            try { return Server.ParseJson(File.ReadAllText(path).TrimStart('\uFEFF')); }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }
    }
}
