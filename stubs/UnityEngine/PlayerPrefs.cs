// Stand-in for Unity's PlayerPrefs (headless): an in-memory store, so each start is a fresh install.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        static PlayerPrefs()
        {
            EngineHost.Resetting += DeleteAll;
        }

        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static void SetString(string key, string value) { s_Values[key] = value ?? ""; }

        // As in Unity, a key stored with another type reads as the default.
        public static int GetInt(string key, int defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static string GetString(string key, string defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }

        public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
        public static void DeleteAll() { s_Values.Clear(); }

        // The store lives in memory for the run, so there is no disk to flush to.
        public static void Save() { }
    }
}
