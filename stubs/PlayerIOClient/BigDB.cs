// Stand-in for Player.IO BigDB: reads of the in-process GameServer's tables as DatabaseObjects with typed getters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GameServer;
using UnityEngine;

namespace PlayerIOClient
{
    public class BigDB
    {
        public void Load(string table, string key, Callback<DatabaseObject> successCallback, Callback<PlayerIOError> errorCallback = null)
        {
            if (Check(table, errorCallback)) PlayerIO.Later(successCallback, Wrap(table, key, Server.Load(table, key)));
        }

        // One object per key, in the keys' order; null where a key has none.
        public void LoadKeys(string table, string[] keys, Callback<DatabaseObject[]> successCallback, Callback<PlayerIOError> errorCallback = null)
        {
            if (Check(table, errorCallback)) PlayerIO.Later(successCallback, keys.Select(k => Wrap(table, k, Server.Load(table, k))).ToArray());
        }

        // The objects of an index in ascending order, those matching indexPath when given. The game always passes
        // null start and stop, so no range bounds are applied.
        public void LoadRange(string table, string index, object[] indexPath, object start, object stop, int limit,
            Callback<DatabaseObject[]> successCallback, Callback<PlayerIOError> errorCallback)
        {
            if (!Check(table, errorCallback)) return;
            var rows = Server.Range(table, index, indexPath);
            if (rows == null) PlayerIO.Later(errorCallback, new PlayerIOError("Unknown index " + index + " on " + table));
            else PlayerIO.Later(successCallback, rows.Take(limit).Select(r => Wrap(table, null, r)).ToArray());
        }

        // The first object of the index with that value, or null.
        public void LoadSingle(string table, string index, object[] indexValue, Callback<DatabaseObject> successCallback, Callback<PlayerIOError> errorCallback)
        {
            if (!Check(table, errorCallback)) return;
            var rows = Server.Range(table, index, indexValue);
            if (rows == null) PlayerIO.Later(errorCallback, new PlayerIOError("Unknown index " + index + " on " + table));
            else PlayerIO.Later(successCallback, Wrap(table, null, rows.FirstOrDefault()));
        }

        static bool Check(string table, Callback<PlayerIOError> errorCallback)
        {
            Debug.Log("PlayerIO.BigDB " + table);
            if (Server.HasTable(table)) return true;
            PlayerIO.Later(errorCallback, new PlayerIOError("Unknown table " + table));
            return false;
        }

        static DatabaseObject Wrap(string table, string key, Dictionary<string, object> row)
        {
            return row == null ? null : new DatabaseObject(table, key, row);
        }
    }

    public class DatabaseObject
    {
        readonly IDictionary<string, object> properties;
        public string Table { get; private set; }
        public string Key { get; private set; }

        internal DatabaseObject(string table, string key, IDictionary<string, object> properties)
        {
            Table = table;
            Key = key;
            this.properties = properties;
        }

        public bool Contains(string prop) { return properties.ContainsKey(prop) && properties[prop] != null; }

        internal object Get(string prop)
        {
            if (!Contains(prop)) throw new PlayerIOError("Property " + prop + " does not exist on " + Table + (Key == null ? "" : "/" + Key));
            return properties[prop];
        }

        public int GetInt(string prop) { return Convert.ToInt32(Get(prop), CultureInfo.InvariantCulture); }
        public int GetInt(string prop, int defaultValue) { return Contains(prop) ? GetInt(prop) : defaultValue; }
        public string GetString(string prop) { return Convert.ToString(Get(prop), CultureInfo.InvariantCulture); }
        public float GetFloat(string prop) { return Convert.ToSingle(Get(prop), CultureInfo.InvariantCulture); }
        public bool GetBool(string prop) { return Convert.ToBoolean(Get(prop), CultureInfo.InvariantCulture); }
        public DateTime GetDateTime(string prop) { return DateTime.Parse(GetString(prop), CultureInfo.InvariantCulture); }
        public DatabaseArray GetArray(string prop) { return new DatabaseArray(Table, (List<object>)Get(prop)); }
    }

    // Not enumerable: its Contains(int) tests an index, as Player.IO's does.
    public class DatabaseArray
    {
        readonly List<object> items;
        readonly string table;

        internal DatabaseArray(string table, List<object> items)
        {
            this.table = table;
            this.items = items;
        }

        public int Count { get { return items.Count; } }
        public bool Contains(int index) { return index >= 0 && index < items.Count && items[index] != null; }
        public int GetInt(int index) { return Convert.ToInt32(items[index], CultureInfo.InvariantCulture); }
        public string GetString(int index) { return Convert.ToString(items[index], CultureInfo.InvariantCulture); }
        public DatabaseObject GetObject(int index) { return new DatabaseObject(table, null, (IDictionary<string, object>)items[index]); }
    }
}
