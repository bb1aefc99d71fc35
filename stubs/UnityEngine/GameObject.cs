// Stand-in for Unity's GameObject (headless): an ordered component list, hierarchical activation, names, tags, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>(4);
        internal readonly RectTransform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_Dormant;      // made by a scene build that has not finished: nothing is woken yet
        internal bool m_IsPrefab;     // the root of a prefab asset
        internal bool m_DontDestroy;
        internal string m_Tag = "Untagged";

        public GameObject(string name)
        {
            m_Name = name;
            // Every object gets a RectTransform here, whereas in Unity a new GameObject gets a
            // plain Transform and only UI objects carry a RectTransform, so a check like
            // "transform is RectTransform" is true for every object in this stub.
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.Register(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is stored as the tag in this stub, unlike Unity, where setting a tag that is
        /// not defined in the project throws.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }

        public bool activeSelf { get { return m_ActiveSelf; } }
        // A prefab asset is never active in a scene.
        public bool activeInHierarchy { get { return !m_Destroyed && ActiveRaw && !IsAsset; } }

        internal bool ActiveRaw
        {
            get
            {
                for (Transform t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        internal GameObject Root
        {
            get { Transform t = m_Transform; while (!ReferenceEquals(t.m_Parent, null)) t = t.m_Parent; return t.m_GameObject; }
        }

        internal bool IsAsset { get { return Root.m_IsPrefab; } }
        // Woken objects: in a live scene, not a prefab, not destroyed, not waiting for its scene build to end.
        internal bool IsLive { get { return !m_Destroyed && !m_Dormant && !IsAsset; } }

        public void SetActive(bool value) { Engine.SetActive(this, value); }

        public T AddComponent<T>() where T : Component { return (T)Engine.AddComponent(this, typeof(T)); }
        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

        public T GetComponent<T>()
        {
            for (int i = 0; i < m_Components.Count; i++) if (m_Components[i] is T) return (T)(object)m_Components[i];
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < m_Components.Count; i++) if (type.IsInstanceOfType(m_Components[i])) return m_Components[i];
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            for (int i = 0; i < m_Components.Count; i++) if (m_Components[i] is T) found.Add((T)(object)m_Components[i]);
            return found.ToArray();
        }

        // Depth first, this object included; inactive objects are skipped.
        public T GetComponentInChildren<T>()
        {
            if (!ActiveRaw) return default(T);
            return FindInChildren<T>(this);
        }

        static T FindInChildren<T>(GameObject go)
        {
            T c = go.GetComponent<T>();
            if (c != null) return c;
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                GameObject child = children[i].m_GameObject;
                if (!child.m_ActiveSelf) continue;
                c = FindInChildren<T>(child);
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            if (ActiveRaw) CollectInChildren(this, found);
            return found.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, List<T> found)
        {
            for (int i = 0; i < go.m_Components.Count; i++) if (go.m_Components[i] is T) found.Add((T)(object)go.m_Components[i]);
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
                if (children[i].m_GameObject.m_ActiveSelf) CollectInChildren(children[i].m_GameObject, found);
        }

        // Among active scene objects; "a/b" matches b under a, "/a" a root named a.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string[] parts = name.Split('/');
            bool rooted = parts[0].Length == 0;
            foreach (GameObject go in Engine.s_Objects)
            {
                if (go.m_Name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                Transform t = go.m_Transform;
                int i = parts.Length - 2;
                for (; i >= (rooted ? 1 : 0); i--)
                {
                    t = t.m_Parent;
                    if (ReferenceEquals(t, null) || t.m_GameObject.m_Name != parts[i]) break;
                }
                if (i >= (rooted ? 1 : 0)) continue;
                if (rooted && !ReferenceEquals(t.m_Parent, null)) continue;
                return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined matches nothing and gives null in this stub, unlike Unity,
        /// which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.s_Objects)
                if (go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }
}
