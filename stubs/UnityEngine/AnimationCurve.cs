// Stand-in for Unity's AnimationCurve and Keyframe (headless): keys kept, Evaluate interpolates linearly between them.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        float m_Time, m_Value;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
    }

    // The curves are inspector data that is not here, so a curve made without keys is the linear
    // ramp from (0, 0) to (1, 1): the game reads keys[keys.Length - 1].time and must find a key.
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve() { keys = new[] { new Keyframe(0f, 0f), new Keyframe(1f, 1f) }; }

        // A copy, sorted by time, as Unity hands back.
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        // Clamped at both ends; linear between neighbouring keys.
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float span = b.time - a.time;
            return span > 0f ? a.value + (b.value - a.value) * (time - a.time) / span : b.value;
        }
    }
}
