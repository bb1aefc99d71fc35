// Stand-in for Stan's Android Native plug-in's SA_Singleton<T> and its event dispatcher: one persistent object per service, listeners by event name.
using System.Collections.Generic;
using UnityEngine;

public delegate void EventHandlerFunction();

public class EventDispatcherBase : MonoBehaviour
{
    readonly Dictionary<string, List<EventHandlerFunction>> listeners = new Dictionary<string, List<EventHandlerFunction>>();

    public void addEventListener(string eventName, EventHandlerFunction handler)
    {
        List<EventHandlerFunction> list;
        if (!listeners.TryGetValue(eventName, out list)) listeners[eventName] = list = new List<EventHandlerFunction>();
        list.Add(handler);
    }

    protected void dispatchEvent(string eventName)
    {
        List<EventHandlerFunction> list;
        if (listeners.TryGetValue(eventName, out list))
            foreach (EventHandlerFunction handler in list.ToArray()) handler();
    }
}

public abstract class SA_Singleton<T> : EventDispatcherBase where T : MonoBehaviour
{
    static T _instance;

    // Found in the scene, or made on first use on its own object that survives scene loads.
    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    _instance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }

    public static bool HasInstance { get { return _instance != null; } }
}
