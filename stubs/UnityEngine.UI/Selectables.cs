// Stand-in for uGUI's selectables (headless): Button, Slider and InputField keep their values and call their event listeners; Scrollbar is only named.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { LatePreRender }

    public class Selectable : UIBehaviour
    {
        Graphic m_TargetGraphic;

        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }

        // As in Unity, a selectable with no target graphic takes the one on its own object.
        protected override void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        // Clamped between the default minValue 0 and maxValue 1; a change calls onValueChanged.
        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable { }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        // A change calls onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                string t = value ?? "";
                if (t == m_Text) return;
                m_Text = t;
                onValueChanged.Invoke(t);
            }
        }

        // Rebuilds the caret and text mesh in Unity; there is nothing to draw here.
        public virtual void Rebuild(CanvasUpdate update) { }
    }
}
