// Stand-in for Unity's Object (headless): fake-null after Destroy, names, Instantiate (deep copy), Destroy, DontDestroyOnLoad, FindObjectOfType(s).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        internal string m_Name = "";

        public Object() { }

        // A component shares its GameObject's name, as in Unity.
        public string name
        {
            get { Component c = this as Component; return c != null && !ReferenceEquals(c.m_GameObject, null) ? c.m_GameObject.m_Name : m_Name; }
            set { Component c = this as Component; if (c != null && !ReferenceEquals(c.m_GameObject, null)) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        internal Object MemberwiseCopy() { Object copy = (Object)MemberwiseClone(); copy.m_Destroyed = false; return copy; }

        /// <summary>
        /// Unity promises each object a unique instance ID; RuntimeHelpers.GetHashCode makes no
        /// such promise, so two live objects here can report the same ID.
        /// </summary>
        public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object ? (Object)other == this : other == null && IsNull(this); }
        public override int GetHashCode() { return GetInstanceID(); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Serializer.Instantiate(original, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Serializer.Instantiate(original, true, position, rotation); }

        // At the end of the frame (or t seconds of game time later).
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go == null) return;
            if (!ReferenceEquals(go.transform.parent, null)) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            go.m_DontDestroy = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.FindObjects(type, true)) return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type) { return Engine.FindObjects(type, false).ToArray(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> found = Engine.FindObjects(typeof(T), false);
            T[] result = new T[found.Count];
            for (int i = 0; i < result.Length; i++) result[i] = (T)found[i];
            return result;
        }
    }
}
