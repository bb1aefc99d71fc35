// Stand-in for the DeltaDNA SDK 4: each call is logged and each recorded event kept in Events (tests read it); nothing is uploaded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
    // The SDK's own singleton access (not the game's Singleton<T>).
    public class Singleton<T> where T : class, new()
    {
        static T instance;
        /// <summary>
        /// Resetting drops the instance, so the next Instance call builds a fresh DDNA with default
        /// settings.
        /// </summary>
        static Singleton() { EngineHost.Resetting += () => instance = null; }
        public static T Instance { get { return instance ?? (instance = new T()); } }
    }

    public class Settings
    {
        public bool DebugMode { get; set; }
    }

    public class DDNA
    {
        public static readonly string AUTO_GENERATED_USER_ID = null;

        // Every event recorded by the game, with its parameters.
        public static readonly List<(string name, Dictionary<string, object> parameters)> Events =
            new List<(string, Dictionary<string, object>)>();

        static DDNA() { EngineHost.Resetting += () => Events.Clear(); }

        public Settings Settings { get; set; } = new Settings();
        public string ClientVersion { get; set; }

        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            // A null user id gets a new GUID on every start here, whereas the DeltaDNA SDK keeps
            // the id it generated across sessions.
            if (userID == AUTO_GENERATED_USER_ID) userID = Guid.NewGuid().ToString();
            Debug.Log("DDNA.StartSDK " + envKey + " user " + userID);
        }

        public void RecordEvent(string eventName, EventBuilder eventParams)
        {
            Debug.Log("DDNA.RecordEvent " + eventName + " " + EventBuilder.Describe(eventParams.parameters));
            Events.Add((eventName, eventParams.parameters));
        }

        public void Upload() { Debug.Log("DDNA.Upload: " + Events.Count + " events recorded"); }
    }

    public class EventBuilder
    {
        internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        // A ProductBuilder is kept as its dictionary, as the SDK sends it.
        public EventBuilder AddParam(string key, object value)
        {
            var product = value as ProductBuilder;
            parameters[key] = product != null ? product.values : value;
            return this;
        }

        internal static string Describe(Dictionary<string, object> d)
        {
            var parts = new List<string>();
            foreach (var kv in d)
                parts.Add(kv.Key + "=" + (kv.Value is Dictionary<string, object> inner ? Describe(inner) : kv.Value));
            return "{" + string.Join(", ", parts) + "}";
        }
    }

    public class ProductBuilder
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ProductBuilder AddVirtualCurrency(string currencyName, string currencyType, int currencyAmount)
        {
            values["virtualCurrencyName"] = currencyName;
            values["virtualCurrencyType"] = currencyType;
            values["virtualCurrencyAmount"] = currencyAmount;
            return this;
        }

        public ProductBuilder AddRealCurrency(string currencyType, int currencyAmount)
        {
            values["realCurrencyType"] = currencyType;
            values["realCurrencyAmount"] = currencyAmount;
            return this;
        }
    }
}
