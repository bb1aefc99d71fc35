// Stand-in for UnityEngine.Events (headless): UnityEvent and UnityAction, calling their listeners in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        // They stand for the scene's persistent calls too, so Instantiate copies them (to the copies of their targets).
        List<UnityAction> m_Calls;

        List<UnityAction> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction>()); } }

        public void AddListener(UnityAction call) { Calls.Add(call); }

        // A copy is walked, so a listener may add or remove listeners.
        public void Invoke()
        {
            foreach (UnityAction call in Calls.ToArray()) call();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        // They stand for the scene's persistent calls too, so Instantiate copies them (to the copies of their targets).
        List<UnityAction<T0>> m_Calls;

        List<UnityAction<T0>> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction<T0>>()); } }

        public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Calls.RemoveAll(c => c.Equals(call)); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls.ToArray()) call(arg0);
        }
    }
}
