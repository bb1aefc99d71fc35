// Stand-in for Unity's Component, Behaviour and MonoBehaviour (headless): messages by reflection, coroutines, Invoke.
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

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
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

        internal Messages Msgs { get { return m_Messages ?? (m_Messages = Messages.For(GetType())); } }

        // The first step runs at once, as in Unity.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!CanStartCoroutine()) return null;
            return StartNested(routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            if (!CanStartCoroutine()) return null;
            MethodInfo m = Messages.ByName(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType) || m.GetParameters().Length > 1)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new object[] { null } : null;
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

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }

        // Stops the coroutines started by this name.
        public void StopCoroutine(string methodName)
        {
            if (m_Coroutines == null) return;
            for (int i = m_Coroutines.Count - 1; i >= 0; i--)
                if (i < m_Coroutines.Count && m_Coroutines[i].m_MethodName == methodName) m_Coroutines[i].Stop();
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines == null) return;
            while (m_Coroutines.Count > 0) m_Coroutines[m_Coroutines.Count - 1].Stop();
        }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }
        public void CancelInvoke() { Engine.CancelInvoke(this); }
    }
}
