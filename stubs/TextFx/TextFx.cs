// Stand-in for TextFx (headless): a text effect plays for its duration from Start (nothing is drawn); SetEndState ends it at once.
using System;
using UnityEngine;

namespace TextFx
{
    [Serializable]
    public class TextFxAnimationManager
    {
        public bool beginOnStart = true;
        public float duration = 1f;
        float timeLeft;

        public bool Playing { get { return timeLeft > 0f; } }
        public void PlayAnimation() { timeLeft = duration; }
        public void SetEndState() { timeLeft = 0f; }
        internal void Advance(float deltaTime) { if (timeLeft > 0f) timeLeft = Mathf.Max(0f, timeLeft - deltaTime); }
    }

    // A uGUI Text whose text is animated in.
    public class TextFxUGUI : UnityEngine.UI.Text
    {
        [SerializeField] TextFxAnimationManager m_animation_manager = new TextFxAnimationManager();
        public TextFxAnimationManager AnimationManager { get { return m_animation_manager; } }

        protected override void Start() { base.Start(); if (m_animation_manager.beginOnStart) m_animation_manager.PlayAnimation(); }
        void Update() { m_animation_manager.Advance(Time.deltaTime); }
    }
}

namespace TextFx.LegacyContent
{
    // The legacy effect component.
    public class EffectManager : MonoBehaviour
    {
        public TextFxAnimationManager m_animation = new TextFxAnimationManager();

        public bool Playing { get { return m_animation.Playing; } }
        public void PlayAnimation() { m_animation.PlayAnimation(); }
        public void SetEndState() { m_animation.SetEndState(); }

        void Start() { if (m_animation.beginOnStart) PlayAnimation(); }
        void Update() { m_animation.Advance(Time.deltaTime); }
    }
}
