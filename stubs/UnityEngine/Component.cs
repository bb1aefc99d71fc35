// Stand-in for Unity's Component, Behaviour and MonoBehaviour (headless): messages by reflection, coroutines, Invoke, SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return ReferenceEquals(m_GameObject, null) ? null : m_GameObject.m_Transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object value) { m_GameObject.BroadcastMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        // Enabling or disabling a MonoBehaviour of a live, active object calls OnEnable/OnDisable.
        public bool enabled { get { return m_Enabled; } set { Engine.SetEnabled(this, value); } }

        public bool isActiveAndEnabled
        {
            get
            {
                MonoBehaviour mb = this as MonoBehaviour;
                return mb != null ? mb.m_Running : m_Enabled && !ReferenceEquals(m_GameObject, null) && m_GameObject.activeInHierarchy;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal Messages m_Messages;
        internal bool m_Awoken, m_Started, m_StartQueued;
        internal bool m_Running;                 // OnEnable called, OnDisable not since
        internal bool m_InUpdate, m_InLateUpdate, m_InFixedUpdate;
        internal readonly Action[] m_Calls = new Action[3];   // FixedUpdate, Update, LateUpdate
        internal List<Coroutine> m_Coroutines;

        public MonoBehaviour() { }

        internal Messages Msgs { get { return m_Messages ?? (m_Messages = Messages.For(GetType())); } }

        public static void print(object message) { Debug.Log(message); }

        // The first step runs at once, as in Unity.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!CanStartCoroutine()) return null;
            return StartNested(routine);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null, false); }
        public Coroutine StartCoroutine(string methodName, object value) { return StartCoroutine(methodName, value, true); }

        Coroutine StartCoroutine(string methodName, object value, bool hasValue)
        {
            if (!CanStartCoroutine()) return null;
            MethodInfo m = Messages.ByName(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType) || m.GetParameters().Length > 1)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new object[] { hasValue ? value : null } : null;
            IEnumerator routine = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
            Coroutine c = new Coroutine(this, routine, methodName);
            AddCoroutine(c);
            c.Step();
            return c;
        }

        bool CanStartCoroutine()
        {
            if (m_GameObject.activeInHierarchy) return true;
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return false;
        }

        internal Coroutine StartNested(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine, null);
            AddCoroutine(c);
            c.Step();
            return c;
        }

        void AddCoroutine(Coroutine c) { (m_Coroutines ?? (m_Coroutines = new List<Coroutine>())).Add(c); }

        // By reference: a fresh enumerator stops nothing.
        public void StopCoroutine(IEnumerator routine)
        {
            if (m_Coroutines == null || routine == null) return;
            for (int i = m_Coroutines.Count - 1; i >= 0; i--)
                if (i < m_Coroutines.Count && ReferenceEquals(m_Coroutines[i].m_Routine, routine)) m_Coroutines[i].Stop();
        }

        // Stops the coroutines started by this name.
        public void StopCoroutine(string methodName)
        {
            if (m_Coroutines == null) return;
            for (int i = m_Coroutines.Count - 1; i >= 0; i--)
                if (i < m_Coroutines.Count && m_Coroutines[i].m_MethodName == methodName) m_Coroutines[i].Stop();
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, this)) routine.Stop();
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines == null) return;
            while (m_Coroutines.Count > 0) m_Coroutines[m_Coroutines.Count - 1].Stop();
        }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, 0f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Engine.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return Engine.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
    }
}
