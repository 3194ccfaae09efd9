// Stand-in for the Bmob score server (a game's server, reached through its REST tables): a small table store
// kept in bmob.json in the data folder. Each call answers one frame later, as a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace engine.utils.bmob.utils
{
    public static class BmobUtils
    {
        static string file => Path.Combine(Application.persistentDataPath, "bmob.json");

        /// <summary>Adds a row with a new objectId and createdAt, and answers both.</summary>
        public static IEnumerator Insert(string table, string json, Action<Dictionary<string, object>> callback)
        {
            yield return null;
            var tables = Load();
            var answer = new Dictionary<string, object>
            {
                ["objectId"] = Guid.NewGuid().ToString("N").Substring(0, 10),
                ["createdAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            Rows(tables, table).Add(Parse(json).Concat(answer).ToDictionary(f => f.Key, f => f.Value));
            Save(tables);
            callback(answer);
        }

        /// <summary>Merges the fields into the row; an empty or unknown id answers an error.</summary>
        public static IEnumerator Update(string table, string objectId, string json, Action<string, string> callback)
        {
            yield return null;
            var tables = Load();
            var row = Rows(tables, table).Find(r => Equals(r["objectId"], objectId));
            if (row == null)
            {
                callback(null, "object not found for " + objectId + ".");
                yield break;
            }
            foreach (var field in Parse(json))
            {
                row[field.Key] = field.Value;
            }
            row["updatedAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Save(tables);
            callback(JsonSerializer.Serialize(new { updatedAt = row["updatedAt"] }), null);
        }

        /// <summary>The table's rows by a field, highest first, at most limit of them.</summary>
        public static IEnumerator Query(string table, string orderField, int limit, Action<List<Dictionary<string, object>>> callback)
        {
            yield return null;
            callback(Table(table).OrderByDescending(r => Convert.ToDouble(r.GetValueOrDefault(orderField))).Take(limit).ToList());
        }

        internal static List<Dictionary<string, object>> Table(string table) => Rows(Load(), table);

        static List<Dictionary<string, object>> Rows(Dictionary<string, List<Dictionary<string, object>>> tables, string table)
        {
            if (!tables.ContainsKey(table))
            {
                tables[table] = new List<Dictionary<string, object>>();
            }
            return tables[table];
        }

        static Dictionary<string, List<Dictionary<string, object>>> Load() => !File.Exists(file)
            ? new Dictionary<string, List<Dictionary<string, object>>>()
            : JsonSerializer.Deserialize<Dictionary<string, List<Dictionary<string, JsonElement>>>>(File.ReadAllText(file))
                .ToDictionary(t => t.Key, t => t.Value.Select(Row).ToList());

        static void Save(Dictionary<string, List<Dictionary<string, object>>> tables)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(file, JsonSerializer.Serialize(tables));
        }

        static Dictionary<string, object> Parse(string json) => Row(JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json));

        static Dictionary<string, object> Row(Dictionary<string, JsonElement> row) => row.ToDictionary(f => f.Key, f => f.Value.ValueKind switch
        {
            JsonValueKind.String => f.Value.GetString(),
            JsonValueKind.Number => f.Value.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => (object)false,
            _ => null
        });
    }

    /// <summary>The game's switches, table Param: rows of name and value.</summary>
    public class Param
    {
        public static readonly Param inst = new Param();
        List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

        internal void Load() => rows = BmobUtils.Table("Param");

        /// <summary>True only when a row has this name and the value true.</summary>
        public bool isTrueOrFalse(string name) => rows.Any(r => Equals(r.GetValueOrDefault("name"), name) && Equals(r.GetValueOrDefault("value"), true));
    }
}
