// Stand-in for Unity's player loop (headless): object registry, messages by reflection, activation, the frame order, Invoke timers, Destroy, scene loading.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The message methods of one MonoBehaviour type: the most-derived declaration of each name, private ones too.
    internal sealed class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Messages> s_Cache = new Dictionary<Type, Messages>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_ByName = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal MethodInfo Awake, OnEnable, OnDisable, Start, Update, LateUpdate, FixedUpdate;

        internal static Messages For(Type type)
        {
            Messages m;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(type, out m)) return m;
                m = new Messages
                {
                    Awake = Find(type, "Awake", Type.EmptyTypes), OnEnable = Find(type, "OnEnable", Type.EmptyTypes),
                    OnDisable = Find(type, "OnDisable", Type.EmptyTypes), Start = Find(type, "Start", Type.EmptyTypes),
                    Update = Find(type, "Update", Type.EmptyTypes), LateUpdate = Find(type, "LateUpdate", Type.EmptyTypes),
                    FixedUpdate = Find(type, "FixedUpdate", Type.EmptyTypes),
                };
                s_Cache[type] = m;
            }
            return m;
        }

        // The most-derived method with that name and those parameters (a class may hide its base's Start with its own).
        internal static MethodInfo Find(Type type, string name, Type[] parameters)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, Declared, null, parameters, null);
                if (m != null) return m;
            }
            return null;
        }

        // The most-derived declaration of that name, the overload with the fewest parameters.
        internal static MethodInfo ByName(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo found;
            lock (s_ByName)
            {
                if (s_ByName.TryGetValue(key, out found)) return found;
                for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Declared))
                        if (m.Name == name && !m.IsGenericMethodDefinition && (found == null || m.GetParameters().Length < found.GetParameters().Length)) found = m;
                s_ByName[key] = found;
            }
            return found;
        }
    }

    internal static class Engine
    {
        sealed class Invocation
        {
            internal MonoBehaviour Owner;
            internal MethodInfo Method;
            internal double Due;
            internal bool Cancelled;
        }

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();   // creation order; assets too
        internal static readonly Dictionary<int, KeyValuePair<string, Action>> s_Scenes = new Dictionary<int, KeyValuePair<string, Action>>();
        internal static List<GameObject> s_Built;   // while a scene build and its defaults run
        internal static int s_LoadedLevel = -1;
        internal static string s_LoadedLevelName = "";

        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_Update = new List<MonoBehaviour>(), s_LateUpdate = new List<MonoBehaviour>(), s_FixedUpdate = new List<MonoBehaviour>();
        static readonly List<Invocation> s_Invokes = new List<Invocation>();
        static List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
        static bool s_LoopsDirty, s_ObjectsDirty;
        static int s_PendingLoad = -1, s_AsyncLoad = -1, s_AsyncFrame;
        static AsyncOperation s_AsyncOp;
        static readonly Dictionary<Type, Type[]> s_Required = new Dictionary<Type, Type[]>();

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
            if (s_Built != null) { go.m_Dormant = true; s_Built.Add(go); }
        }

        // ---- messages

        static void Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            if (m == null) return;
            try { m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // name with one argument, to the running behaviours of live objects (OnLevelWasLoaded, OnApplicationPause, ...).
        internal static void Broadcast(string name, object arg)
        {
            Type[] sig = arg == null ? Type.EmptyTypes : new[] { arg.GetType() };
            object[] args = arg == null ? null : new[] { arg };
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (mb.m_Running) Call(mb, Messages.Find(mb.GetType(), name, sig), args);
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in s_Objects.ToArray())
                if (go.IsLive) foreach (Component c in go.m_Components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        // ---- life cycle

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return go.m_Transform;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: " + type.Name + " is not a component type that can be added");
                return null;
            }
            // Only the first type named by each RequireComponent attribute is added in this stub;
            // Unity's RequireComponent can name up to three types and adds each of them.
            foreach (Type required in Required(type))
                if (go.GetComponent(required) == null) AddComponent(go, required);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && go.IsLive && go.ActiveRaw) Wake(mb);
            return c;
        }

        static Type[] Required(Type type)
        {
            Type[] list;
            lock (s_Required)
            {
                if (s_Required.TryGetValue(type, out list)) return list;
                List<Type> found = new List<Type>();
                foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                    if (r.m_Type0 != null) found.Add(r.m_Type0);
                s_Required[type] = list = found.ToArray();
            }
            return list;
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_ActiveSelf == value) return;
            bool was = go.ActiveRaw;
            go.m_ActiveSelf = value;
            if (!go.IsLive) return;
            bool now = go.ActiveRaw;
            if (now && !was) Activate(go);
            else if (was && !now) Deactivate(go);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.m_Enabled == value) return;
            b.m_Enabled = value;
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_Destroyed || !mb.m_Awoken) return;
            GameObject go = mb.m_GameObject;
            if (!go.IsLive || !go.ActiveRaw) return;
            if (value) Enable(mb);
            else Disable(mb);
        }

        // go has just become active in a live scene: Awake (once) and OnEnable down its hierarchy.
        internal static void Activate(GameObject go)
        {
            List<Component> comps = go.m_Components;
            for (int i = 0; i < comps.Count; i++)
            {
                if (go.m_Destroyed || !go.ActiveRaw) return;
                MonoBehaviour mb = comps[i] as MonoBehaviour;
                if (mb != null) Wake(mb);
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                if (go.m_Destroyed || !go.ActiveRaw) return;
                GameObject child = children[i].m_GameObject;
                if (child.m_ActiveSelf && !child.m_Dormant) Activate(child);
            }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, mb.Msgs.Awake, null);
            }
            if (mb.m_Enabled && !mb.m_Running && !mb.m_Destroyed && mb.m_GameObject.ActiveRaw) Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.m_Running) return;
            mb.m_Running = true;
            Call(mb, mb.Msgs.OnEnable, null);
            if (!mb.m_Running) return;
            if (mb.m_Started) AddToLoops(mb);
            else if (!mb.m_StartQueued) { mb.m_StartQueued = true; s_StartQueue.Add(mb); }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_Running) return;
            mb.m_Running = false;
            s_LoopsDirty = true;
            Call(mb, mb.Msgs.OnDisable, null);
        }

        // go has just become inactive: OnDisable down its hierarchy, and its coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null) continue;
                Disable(mb);
                mb.StopAllCoroutines();
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf && !child.m_GameObject.m_Dormant) Deactivate(child.m_GameObject);
        }

        // The per-frame messages are called through delegates bound once per behaviour.
        static void AddToLoops(MonoBehaviour mb)
        {
            Messages m = mb.Msgs;
            if (m.Update != null && !mb.m_InUpdate) { mb.m_InUpdate = true; mb.m_Calls[1] = mb.m_Calls[1] ?? Bind(mb, m.Update); s_Update.Add(mb); }
            if (m.LateUpdate != null && !mb.m_InLateUpdate) { mb.m_InLateUpdate = true; mb.m_Calls[2] = mb.m_Calls[2] ?? Bind(mb, m.LateUpdate); s_LateUpdate.Add(mb); }
            if (m.FixedUpdate != null && !mb.m_InFixedUpdate) { mb.m_InFixedUpdate = true; mb.m_Calls[0] = mb.m_Calls[0] ?? Bind(mb, m.FixedUpdate); s_FixedUpdate.Add(mb); }
        }

        static Action Bind(MonoBehaviour mb, MethodInfo m) { return (Action)Delegate.CreateDelegate(typeof(Action), mb, m); }

        static void CompactLoops()
        {
            if (!s_LoopsDirty) return;
            s_LoopsDirty = false;
            s_Update.RemoveAll(mb => { if (mb.m_Running) return false; mb.m_InUpdate = false; return true; });
            s_LateUpdate.RemoveAll(mb => { if (mb.m_Running) return false; mb.m_InLateUpdate = false; return true; });
            s_FixedUpdate.RemoveAll(mb => { if (mb.m_Running) return false; mb.m_InFixedUpdate = false; return true; });
        }

        // ---- the frame

        internal static void RunFrame(float dt)
        {
            Time.Advance(dt);
            EngineHost.RunPosted();
            Input.NewFrame();
            RunStarts();
            // FixedUpdate runs exactly once per frame here, whatever dt is; Unity runs it on its
            // fixed time step, so a frame may call it several times or not at all.
            RunLoop(s_FixedUpdate, 0);
            RunLoop(s_Update, 1);
            RunInvokes();
            Coroutine.RunFrame();
            RunLoop(s_LateUpdate, 2);
            Coroutine.RunEndOfFrame();
            // Destroy calls that are due take effect only here, after LateUpdate and the
            // end-of-frame coroutines, so those coroutines still see the objects; Unity finishes
            // pending destruction before rendering, which comes before its end-of-frame
            // coroutines.
            RunDestroys();
            if (s_PendingLoad >= 0) { int level = s_PendingLoad; s_PendingLoad = -1; LoadNow(level); }
            else if (s_AsyncOp != null && Time.s_FrameCount > s_AsyncFrame)
            {
                AsyncOperation op = s_AsyncOp;
                s_AsyncOp = null;
                LoadNow(s_AsyncLoad);
                op.m_Done = true;
            }
            CompactLoops();
        }

        static void RunStarts()
        {
            for (int i = 0; i < s_StartQueue.Count; i++)
            {
                MonoBehaviour mb = s_StartQueue[i];
                mb.m_StartQueued = false;
                if (mb.m_Destroyed || !mb.m_Running || mb.m_Started) continue;
                mb.m_Started = true;
                Call(mb, mb.Msgs.Start, null);
                if (mb.m_Running) AddToLoops(mb);
            }
            s_StartQueue.Clear();
        }

        static void RunLoop(List<MonoBehaviour> list, int which)
        {
            int n = list.Count;
            for (int i = 0; i < n && i < list.Count; i++)
            {
                MonoBehaviour mb = list[i];
                if (!mb.m_Running) continue;
                try { mb.m_Calls[which](); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- Invoke

        internal static void AddInvoke(MonoBehaviour mb, string name, float time)
        {
            MethodInfo m = Messages.ByName(mb.GetType(), name);
            if (m == null || m.GetParameters().Length != 0)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new Invocation { Owner = mb, Method = m, Due = Time.s_Time + time });
        }

        internal static void CancelInvoke(MonoBehaviour mb)
        {
            foreach (Invocation inv in s_Invokes)
                if (ReferenceEquals(inv.Owner, mb)) inv.Cancelled = true;
        }

        static void RunInvokes()
        {
            if (s_Invokes.Count == 0) return;
            int n = s_Invokes.Count;
            for (int i = 0; i < n; i++)
            {
                Invocation inv = s_Invokes[i];
                if (inv.Cancelled || inv.Owner.m_Destroyed) { inv.Cancelled = true; continue; }
                if (inv.Due > Time.s_Time + 1e-6) continue;
                inv.Cancelled = true;
                Call(inv.Owner, inv.Method, null);
            }
            s_Invokes.RemoveAll(inv => inv.Cancelled);
        }

        // ---- Destroy

        internal static void QueueDestroy(Object obj, float t)
        {
            s_Destroys.Add(new KeyValuePair<Object, double>(obj, t > 0f ? Time.s_Time + t : double.MinValue));
        }

        static void RunDestroys()
        {
            if (s_Destroys.Count == 0) return;
            List<KeyValuePair<Object, double>> list = s_Destroys, later = new List<KeyValuePair<Object, double>>();
            s_Destroys = later;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Value > Time.s_Time + 1e-6) later.Add(list[i]);
                else DestroyNow(list[i].Key);
            }
            // Destroy calls made while destroying run in this frame too.
            while (s_Destroys.Count > later.Count)
            {
                List<KeyValuePair<Object, double>> added = s_Destroys.GetRange(later.Count, s_Destroys.Count - later.Count);
                s_Destroys.RemoveRange(later.Count, added.Count);
                foreach (KeyValuePair<Object, double> d in added)
                    if (d.Value > Time.s_Time + 1e-6) later.Add(d);
                    else DestroyNow(d.Key);
            }
            CompactObjects();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.IsLive && go.ActiveRaw) Deactivate(go);
                if (!ReferenceEquals(go.m_Transform.m_Parent, null)) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
                MarkDestroyed(go);
                s_ObjectsDirty = true;
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component)
            {
                Component c = (Component)obj;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) { Disable(mb); Forget(mb); }
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else obj.m_Destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) { mb.m_Running = false; Forget(mb); }
            }
            s_LoopsDirty = true;
            foreach (Transform child in go.m_Transform.m_Children) MarkDestroyed(child.m_GameObject);
        }

        static void Forget(MonoBehaviour mb)
        {
            mb.StopAllCoroutines();
            CancelInvoke(mb);
        }

        static void CompactObjects()
        {
            if (!s_ObjectsDirty) return;
            s_ObjectsDirty = false;
            s_Objects.RemoveAll(go => go.m_Destroyed);
        }

        // ---- scenes

        internal static void RequestLoad(int index) { s_PendingLoad = index; }

        internal static AsyncOperation RequestLoadAsync(int index)
        {
            s_AsyncOp = new AsyncOperation();
            s_AsyncLoad = index;
            s_AsyncFrame = Time.s_FrameCount;
            return s_AsyncOp;
        }

        // Destroys the scene objects not kept, runs the build (nothing woken), gives the built fields the serializer's
        // defaults, wakes the new scene's active objects in creation order, then OnLevelWasLoaded everywhere (not for the
        // first scene at launch, as in Unity).
        internal static void LoadNow(int index, bool launch = false)
        {
            KeyValuePair<string, Action> scene;
            if (!s_Scenes.TryGetValue(index, out scene))
            {
                Debug.LogError("Scene '" + index + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && ReferenceEquals(go.m_Transform.m_Parent, null) && !go.m_IsPrefab && !go.m_DontDestroy) DestroyNow(go);
            CompactObjects();
            s_LoadedLevel = index;
            s_LoadedLevelName = scene.Key;
            Time.s_LevelLoadTime = Time.s_Time;
            List<GameObject> built = s_Built = new List<GameObject>();
            try
            {
                try { scene.Value(); }
                catch (Exception e) { Debug.LogException(e); }
                Serializer.ApplyDefaults(built);
            }
            finally { s_Built = null; }
            foreach (GameObject go in built) go.m_Dormant = false;
            foreach (GameObject go in built)
            {
                if (!go.IsLive) continue;
                List<Component> comps = go.m_Components;
                for (int i = 0; i < comps.Count && go.ActiveRaw && !go.m_Destroyed; i++)
                    if (comps[i] is MonoBehaviour) Wake((MonoBehaviour)comps[i]);
            }
            if (!launch) Broadcast("OnLevelWasLoaded", index);
        }

        // ---- finding

        // Components (or GameObjects) of live, active objects: no prefabs, nothing destroyed.
        internal static List<Object> FindObjects(Type type, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            bool wantObjects = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in s_Objects)
            {
                if (!go.activeInHierarchy) continue;
                if (wantObjects) found.Add(go);
                else foreach (Component c in go.m_Components) if (type.IsInstanceOfType(c)) found.Add(c);
                if (firstOnly && found.Count > 0) break;
            }
            return found;
        }

        internal static void ResetAll()
        {
            // The running behaviours are disabled first, so what they hooked into static events is let go.
            Broadcast("OnDisable", null);
            foreach (GameObject go in s_Objects) MarkDestroyed(go);
            s_Objects.Clear();
            s_Scenes.Clear();
            s_Built = null;
            s_StartQueue.Clear();
            s_Update.Clear();
            s_LateUpdate.Clear();
            s_FixedUpdate.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_LoopsDirty = s_ObjectsDirty = false;
            s_PendingLoad = s_AsyncLoad = -1;
            s_AsyncOp = null;
            s_LoadedLevel = -1;
            s_LoadedLevelName = "";
            Coroutine.ResetAll();
        }
    }
}
