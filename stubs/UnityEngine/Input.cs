// Stand-in for Unity's Input (headless): keys pressed with EngineHost.PressKey are down for one frame; there is no mouse, touch or gyroscope.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape, Space }

    public sealed class Gyroscope
    {
        public bool enabled { get; set; }
    }

    public sealed class Input
    {
        static readonly object s_Lock = new object();
        static HashSet<KeyCode> s_Pending = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>();
        static readonly Gyroscope s_Gyro = new Gyroscope();

        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static Gyroscope gyro { get { return s_Gyro; } }

        internal static void Press(KeyCode key) { lock (s_Lock) s_Pending.Add(key); }

        // At the start of each frame: the keys pressed since the last frame are down for this one.
        internal static void NewFrame()
        {
            lock (s_Lock)
            {
                HashSet<KeyCode> down = s_Down;
                s_Down = s_Pending;
                down.Clear();
                s_Pending = down;
            }
        }

        internal static void ResetAll()
        {
            lock (s_Lock) { s_Pending.Clear(); s_Down.Clear(); }
            s_Gyro.enabled = false;
        }
    }
}
