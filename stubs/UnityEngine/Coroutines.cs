// Stand-in for Unity's coroutine types (headless): YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation, and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    // Scaled game time, as Unity's.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    // Resumes after LateUpdate of the frame.
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Waits while keepWaiting is true, checked once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this stub has no public isDone, progress or
    /// allowSceneActivation, so the game can only yield on it or hold it.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
    }

    public sealed class Coroutine : YieldInstruction
    {
        const int NextFrame = 0, Seconds = 1, Async = 2, Custom = 3;

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        internal bool m_Done;
        int m_Wait, m_ResumeFrame;
        double m_ResumeTime;
        object m_WaitOn;
        List<Coroutine> m_Waiters;

        static List<Coroutine> s_Frame = new List<Coroutine>(), s_FrameSpare = new List<Coroutine>();
        static List<Coroutine> s_EndOfFrame = new List<Coroutine>(), s_EndOfFrameSpare = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
        }

        internal void Step()
        {
            if (m_Done) return;
            bool more;
            try { more = m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); Finish(); return; }
            if (m_Done) return;
            if (!more) { Finish(); return; }
            object y = m_Routine.Current;
            if (y is WaitForSeconds) Schedule(Seconds, Time.s_Time + ((WaitForSeconds)y).m_Seconds, null);
            else if (y is WaitForEndOfFrame) s_EndOfFrame.Add(this);
            else if (y is Coroutine) WaitFor((Coroutine)y);
            else if (y is CustomYieldInstruction) Schedule(Custom, 0, y);
            else if (y is IEnumerator) WaitFor(m_Owner.StartNested((IEnumerator)y));
            else if (y is AsyncOperation) Schedule(Async, 0, y);
            else Schedule(NextFrame, 0, null);   // null, or any other value: one frame
        }

        void Schedule(int wait, double resumeTime, object waitOn)
        {
            m_Wait = wait;
            m_ResumeTime = resumeTime;
            m_ResumeFrame = Time.s_FrameCount + 1;
            m_WaitOn = waitOn;
            s_Frame.Add(this);
        }

        void WaitFor(Coroutine child)
        {
            if (child == null || child.m_Done) { Schedule(NextFrame, 0, null); return; }
            (child.m_Waiters ?? (child.m_Waiters = new List<Coroutine>())).Add(this);
        }

        // A coroutine waiting on this one resumes at once.
        void Finish()
        {
            m_Done = true;
            if (m_Owner.m_Coroutines != null) m_Owner.m_Coroutines.Remove(this);
            List<Coroutine> waiters = m_Waiters;
            m_Waiters = null;
            if (waiters != null) foreach (Coroutine w in waiters) w.Step();
        }

        internal void Stop()
        {
            m_Done = true;
            if (m_Owner.m_Coroutines != null) m_Owner.m_Coroutines.Remove(this);
        }

        // Never in the frame it yielded.
        bool Ready()
        {
            if (Time.s_FrameCount < m_ResumeFrame) return false;
            switch (m_Wait)
            {
                case Seconds: return Time.s_Time + 1e-6 >= m_ResumeTime;
                case Async: return ((AsyncOperation)m_WaitOn).m_Done;
                case Custom:
                    try { return !((CustomYieldInstruction)m_WaitOn).keepWaiting; }
                    catch (Exception e) { Debug.LogException(e); return true; }
                default: return true;
            }
        }

        // After Update: the coroutines waiting on null, WaitForSeconds, an AsyncOperation or a CustomYieldInstruction.
        internal static void RunFrame()
        {
            List<Coroutine> list = s_Frame;
            s_Frame = s_FrameSpare;
            foreach (Coroutine c in list)
            {
                if (c.m_Done) continue;
                if (c.Ready()) c.Step();
                else s_Frame.Add(c);
            }
            list.Clear();
            s_FrameSpare = list;
        }

        internal static void RunEndOfFrame()
        {
            List<Coroutine> list = s_EndOfFrame;
            s_EndOfFrame = s_EndOfFrameSpare;
            foreach (Coroutine c in list) c.Step();
            list.Clear();
            s_EndOfFrameSpare = list;
        }

        internal static void ResetAll()
        {
            s_Frame.Clear();
            s_EndOfFrame.Clear();
        }
    }
}
