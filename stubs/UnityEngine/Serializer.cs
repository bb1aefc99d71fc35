// Stand-in for Unity's serializer (headless): Instantiate's deep copy of serialized fields, and the values a scene's empty fields get from it (blank placeholders for the absent scene content).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_CopyFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_UnityFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();
        static readonly object s_Lock = new object();

        static bool IsEngineType(Type t) { return t.Assembly == s_Engine; }

        // The core classes keep their state in fields that Instantiate copies by hand.
        static bool IsCoreBase(Type t)
        {
            return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
        }

        static bool IsListType(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // What Unity's serializer keeps: primitives, enums, strings, Object references, the engine's structs and [Serializable]
        // classes and structs; one-dimensional arrays and List<T> of those.
        internal static bool IsSerializable(Type t) { return IsSerializable(t, false); }

        static bool IsSerializable(Type t, bool element)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return !element && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
            if (IsListType(t)) return !element && IsSerializable(t.GetGenericArguments()[0], true);
            bool result;
            lock (s_Lock)
            {
                if (s_Serializable.TryGetValue(t, out result)) return result;
                result = !t.IsAbstract && !t.IsInterface && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
                    && t.Assembly != typeof(object).Assembly && (t.IsValueType && IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false));
                s_Serializable[t] = result;
            }
            return result;
        }

        static bool IsDelegateLike(Type t)
        {
            if (t.IsArray) t = t.GetElementType();
            else if (IsListType(t)) t = t.GetGenericArguments()[0];
            return typeof(Delegate).IsAssignableFrom(t);
        }

        static bool IsUnityField(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType);
        }

        // Instantiate copies the serialized fields; of the engine's own types every field not [NonSerialized]
        // (they stand for Unity's native data), delegates included (a listener on an object of the copied tree moves to its copy).
        static FieldInfo[] CopyFields(Type type)
        {
            FieldInfo[] fields;
            lock (s_Lock)
            {
                if (s_CopyFields.TryGetValue(type, out fields)) return fields;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsCoreBase(t); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        if (IsEngineType(t) ? !f.IsStatic && !f.IsDefined(typeof(NonSerializedAttribute), false) && (IsSerializable(f.FieldType) || IsDelegateLike(f.FieldType)) : IsUnityField(f))
                            list.Add(f);
                    }
                s_CopyFields[type] = fields = list.ToArray();
            }
            return fields;
        }

        // The fields that the serializer-defaults pass fills: Unity's rule for every type.
        static FieldInfo[] UnityFields(Type type)
        {
            FieldInfo[] fields;
            lock (s_Lock)
            {
                if (s_UnityFields.TryGetValue(type, out fields)) return fields;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsCoreBase(t); t = t.BaseType)
                {
                    List<FieldInfo> own = new List<FieldInfo>();
                    foreach (FieldInfo f in t.GetFields(Declared)) if (IsUnityField(f)) own.Add(f);
                    list.InsertRange(0, own);   // base class fields first, as the inspector lists them
                }
                s_UnityFields[type] = fields = list.ToArray();
            }
            return fields;
        }

        // Copied by value alone: primitives, enums, strings, and structs holding only those.
        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (!t.IsValueType) return false;
            bool plain;
            lock (s_Lock) { if (s_Plain.TryGetValue(t, out plain)) return plain; }
            plain = true;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.FieldType != t && !IsPlain(f.FieldType)) { plain = false; break; }
            lock (s_Lock) s_Plain[t] = plain;
            return plain;
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---- Instantiate

        internal static void CopyFieldValues(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in CopyFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            Object o = v as Object;
            if (!ReferenceEquals(o, null)) { object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
            Type t = v.GetType();
            if (IsPlain(t)) return v;
            Delegate d = v as Delegate;
            if (d != null) return CopyDelegate(d, map);
            Array a = v as Array;
            if (a != null)
            {
                if (IsPlain(t.GetElementType())) return a.Clone();
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return copy;
            }
            if (IsListType(t))
            {
                IList list = (IList)v, copy = (IList)Activator.CreateInstance(t, list.Count);
                foreach (object e in list) copy.Add(CopyValue(e, map, depth));
                return copy;
            }
            if (depth > 10) return t.IsValueType ? v : null;   // Unity's serializer stops nesting too
            object result = t.IsValueType ? v : New(t);          // a boxed struct from GetValue is already a copy
            CopyFieldValues(v, result, map, depth);
            return result;
        }

        static Delegate CopyDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate[] parts = d.GetInvocationList();
            Delegate result = null;
            foreach (Delegate p in parts)
            {
                object target;
                Delegate q = p;
                if (p.Target is Object && map.TryGetValue(p.Target, out target)) q = Delegate.CreateDelegate(p.GetType(), target, p.Method);
                result = Delegate.Combine(result, q);
            }
            return result;
        }

        // A copy of the GameObject tree (or of the tree of the component's GameObject, returning the matching component).
        internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).m_GameObject : null);
            if (srcGo == null)
            {
                // A memberwise copy shares the arrays, lists and class instances in its fields
                // with the original, unlike Unity, where Instantiate of a ScriptableObject or
                // other asset gives the copy its own serialized data.
                Object copy = original.MemberwiseCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            GameObject root = CloneTree(srcGo, null, map, sources);
            foreach (Component src in sources) CopyFieldValues(src, map[src], map, 0);
            root.m_Name = srcGo.m_Name + "(Clone)";
            Transform rt = root.m_Transform;
            rt.position = placed ? position : srcGo.m_Transform.position;
            rt.rotation = placed ? rotation : srcGo.m_Transform.rotation;
            if (!root.m_Dormant && root.ActiveRaw) Engine.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> sources)
        {
            GameObject go = new GameObject(src.m_Name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Tag = src.m_Tag;
            map[src] = go;
            RectTransform s = src.m_Transform, d = go.m_Transform;
            map[s] = d;
            d.m_LocalPosition = s.m_LocalPosition;
            d.m_LocalRotation = s.m_LocalRotation;
            d.m_LocalScale = s.m_LocalScale;
            d.m_AnchorMin = s.m_AnchorMin;
            d.m_AnchorMax = s.m_AnchorMax;
            d.m_AnchoredPosition = s.m_AnchoredPosition;
            d.m_SizeDelta = s.m_SizeDelta;
            d.m_Pivot = s.m_Pivot;
            if (!ReferenceEquals(parent, null)) { d.m_Parent = parent; parent.m_Children.Add(d); }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                if (c is Behaviour) ((Behaviour)copy).m_Enabled = ((Behaviour)c).m_Enabled;
                map[c] = copy;
                sources.Add(c);
            }
            foreach (Transform child in src.m_Transform.m_Children) CloneTree(child.m_GameObject, d, map, sources);
            return go;
        }

        // ---- the serializer's defaults for a scene build

        sealed class Pass
        {
            internal readonly List<Component> Built = new List<Component>();            // project components the build made
            internal readonly HashSet<Component> Filled = new HashSet<Component>(ReferenceEqualityComparer.Instance);
            internal readonly List<object> Path = new List<object>();
        }

        // Every serialized field still null in what the build made (scene objects and prefabs) gets what Unity's
        // serializer gives: "", an empty array or list, a new [Serializable] instance, and for an Object reference a blank placeholder.
        internal static void ApplyDefaults(List<GameObject> built)
        {
            Pass pass = new Pass();
            foreach (GameObject go in built)
                foreach (Component c in go.m_Components)
                    if (!IsEngineType(c.GetType())) pass.Built.Add(c);
            for (int i = 0; i < built.Count; i++)
                foreach (Component c in built[i].m_Components.ToArray())
                    if (pass.Filled.Add(c)) Fill(c, pass);
        }

        static void Fill(Component owner, Pass pass)
        {
            Dictionary<Type, Component> made = new Dictionary<Type, Component>();
            pass.Path.Add(owner);
            try
            {
                foreach (FieldInfo f in UnityFields(owner.GetType()))
                {
                    object v = f.GetValue(owner);
                    object nv = DefaultValue(v, f.FieldType, f.Name, owner, made, pass);
                    if (!ReferenceEquals(v, nv) || f.FieldType.IsValueType) f.SetValue(owner, nv);
                }
            }
            finally { pass.Path.RemoveAt(pass.Path.Count - 1); }
        }

        static object DefaultValue(object v, Type type, string name, Component owner, Dictionary<Type, Component> made, Pass pass)
        {
            if (type == typeof(string)) return v ?? "";
            if (type.IsPrimitive || type.IsEnum || type.IsValueType && IsEngineType(type)) return v;
            if (typeof(Object).IsAssignableFrom(type))
                return !ReferenceEquals(v, null) ? v : Placeholder(type, name, owner, made, pass);
            if (type.IsArray || IsListType(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                if (v == null) return type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type);
                if (element.IsPrimitive || element.IsEnum || typeof(Object).IsAssignableFrom(element)) return v;
                IList list = (IList)v;
                for (int i = 0; i < list.Count; i++) list[i] = DefaultValue(list[i], element, name, owner, made, pass);
                return v;
            }
            // A [Serializable] class or struct: made if null, its own fields filled (not again inside itself).
            foreach (object p in pass.Path) if (p != null && p.GetType() == type && !(p is Object)) return v;
            if (v == null) v = New(type);
            pass.Path.Add(v);
            try
            {
                foreach (FieldInfo f in UnityFields(type))
                {
                    object fv = f.GetValue(v);
                    object nv = DefaultValue(fv, f.FieldType, f.Name, owner, made, pass);
                    if (!ReferenceEquals(fv, nv) || f.FieldType.IsValueType) f.SetValue(v, nv);
                }
            }
            finally { pass.Path.RemoveAt(pass.Path.Count - 1); }
            return v;
        }

        /// <summary>
        /// Unity's serializer leaves an unassigned Object reference null; this stub fills it
        /// instead: a GameObject field gets a new child named after the field, another asset type
        /// gets a new instance with that name, and a component field gets an object of that type
        /// already on the fill path, a project component built in the same scene or prefab, or a
        /// new child carrying the component.
        /// </summary>
        static Object Placeholder(Type type, string name, Component owner, Dictionary<Type, Component> made, Pass pass)
        {
            if (type == typeof(GameObject)) return NewChild(owner, name);
            if (!typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type == typeof(Object)) return null;
                Object asset;
                try { asset = (Object)Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { return null; }
                asset.name = name;
                return asset;
            }
            // An object of that type being filled on this path (the owner itself included): the field points at it.
            for (int i = pass.Path.Count - 1; i >= 0; i--)
                if (type.IsInstanceOfType(pass.Path[i])) return (Object)pass.Path[i];
            if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
            if (!IsEngineType(type))
            {
                // A project component that the build made in the same world (the scene, or the same prefab).
                GameObject world = AssetRoot(owner.m_GameObject);
                foreach (Component c in pass.Built)
                    if (type.IsInstanceOfType(c) && !ReferenceEquals(c, owner) && !c.m_Destroyed && AssetRoot(c.m_GameObject) == world) return c;
                Component already;
                if (made.TryGetValue(type, out already)) return already;
            }
            GameObject go = NewChild(owner, name);
            Component comp = typeof(Transform).IsAssignableFrom(type) ? go.m_Transform : go.AddComponent(type);
            if (!type.IsInstanceOfType(comp)) return null;
            if (!IsEngineType(type)) made[type] = comp;
            foreach (Component c in go.m_Components.ToArray())
                if (pass.Filled.Add(c)) Fill(c, pass);
            return comp;
        }

        static GameObject AssetRoot(GameObject go)
        {
            GameObject root = go.Root;
            return root.m_IsPrefab ? root : null;
        }

        static GameObject NewChild(Component owner, string name)
        {
            GameObject go = new GameObject(name);
            go.m_Transform.SetParent(owner.m_GameObject.m_Transform, false);
            return go;
        }
    }
}
