// Stand-in for PlayMaker's FsmVariables and its typed variables: one variable per name, created at its default on first use.
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmVariables
    {
        readonly Dictionary<string, object> store = new Dictionary<string, object>();

        // The FSM graphs that declare the globals are absent, so a name is declared by its first lookup.
        T Variable<T>(string name) where T : new()
        {
            object v;
            if (!store.TryGetValue(name, out v) || !(v is T)) store[name] = v = new T();
            return (T)v;
        }

        public FsmInt GetFsmInt(string name) { return Variable<FsmInt>(name); }
        public FsmBool GetFsmBool(string name) { return Variable<FsmBool>(name); }
        public FsmString GetFsmString(string name) { return Variable<FsmString>(name); }
        public FsmBool FindFsmBool(string name) { return Variable<FsmBool>(name); }
        public FsmGameObject FindFsmGameObject(string name) { return Variable<FsmGameObject>(name); }
    }

    public class FsmInt { public int Value { get; set; } }
    public class FsmBool { public bool Value { get; set; } }
    public class FsmString { public string Value { get; set; } = string.Empty; }
    public class FsmGameObject { public GameObject Value { get; set; } }
}

namespace HutongGames.PlayMaker.Actions
{
    // The game imports this namespace (SocialManager) but calls none of PlayMaker's actions.
    public static class ActionHelpers { }
}
