// Not a Unity API: the host of the headless engine stand-in (scenes, prefabs, the frame loop, posted actions, key presses), used by the start, the tests and the other stand-ins.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly object s_PostLock = new object();
        static List<Action> s_Posted = new List<Action>(), s_PostedSpare = new List<Action>();
        internal static Action<string, string, LogType> s_Logged;

        // Every log line: (condition, stackTrace, type).
        public static event Action<string, string, LogType> Logged { add { s_Logged += value; } remove { s_Logged -= value; } }

        // For the stand-ins that keep state of their own (PlayerPrefs, Random, plug-in singletons): raised by Reset; never cleared.
        public static event Action Resetting;

        public static bool QuitRequested { get; internal set; }

        // LoadLevel(index) runs build to create the scene's objects.
        public static void RegisterScene(int index, string name, Action build) { Engine.s_Scenes[index] = new KeyValuePair<string, Action>(name, build); }

        // An asset: outside every scene, never woken or updated, not found by Find*, kept across loads.
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_IsPrefab = true;
            return go;
        }

        // Thread-safe: runs on the main thread at the start of the next frame.
        public static void Post(Action action)
        {
            if (action == null) return;
            lock (s_PostLock) s_Posted.Add(action);
        }

        internal static void RunPosted()
        {
            List<Action> list;
            lock (s_PostLock) { list = s_Posted; s_Posted = s_PostedSpare; }
            foreach (Action a in list)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            list.Clear();
            lock (s_PostLock) s_PostedSpare = list;
        }

        // Input.GetKeyDown(key) is true during the next frame.
        public static void PressKey(KeyCode key) { Input.Press(key); }

        public static void RunFrame(float deltaTime) { Engine.RunFrame(deltaTime); }

        // Loads scene 0 at once, as Unity does at launch.
        public static void Boot() { Engine.LoadNow(0, true); }

        // Boot, then about 60 frames a second in real time until Application.Quit().
        public static void Run()
        {
            Boot();
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            const double step = 1.0 / 60.0;
            while (!QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                Engine.RunFrame((float)(now - last));
                last = now;
                double wait = step - (clock.Elapsed.TotalSeconds - now);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            Engine.Broadcast("OnApplicationQuit", null);
        }

        // OnApplicationPause(paused) and OnApplicationFocus(!paused) to the live behaviours, as a phone sends them when the app goes to the background and back.
        public static void SendApplicationPause(bool paused)
        {
            if (paused) { Engine.Broadcast("OnApplicationFocus", false); Engine.Broadcast("OnApplicationPause", true); }
            else { Engine.Broadcast("OnApplicationPause", false); Engine.Broadcast("OnApplicationFocus", true); }
        }

        // A fresh install: no objects, scenes, posted actions, keys, log handlers, PlayerPrefs; time at zero.
        public static void Reset()
        {
            Engine.ResetAll();
            lock (s_PostLock) s_Posted.Clear();
            QuitRequested = false;
            Time.ResetAll();
            Input.ResetAll();
            Resources.ResetAll();
            Application.ResetAll();
            Action resetting = Resetting;
            if (resetting != null) resetting();
        }
    }
}
