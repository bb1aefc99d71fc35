// Stand-in for uGUI's ScrollRect (headless): it keeps the normalized scroll position, drags it, carries it on by its velocity with inertia, and calls onValueChanged when it moves.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // The scroll position is kept in normalized form (0 = left or bottom, 1 = right or top); the
    // content's own RectTransform is not moved. Drags and velocity are in content units and turn into
    // normalized steps through the scrollable length: the content's size less the view's, at least 1.
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        float m_X, m_Y = 1f, m_PrevX, m_PrevY = 1f;
        Vector2 m_Velocity;
        bool m_Dragging;

        [SerializeField] RectTransform m_Content;
        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector2 normalizedPosition { get { return new Vector2(m_X, m_Y); } set { m_X = value.x; m_Y = value.y; } }
        public float horizontalNormalizedPosition { get { return m_X; } set { m_X = value; } }
        public float verticalNormalizedPosition { get { return m_Y; } set { m_Y = value; } }

        public virtual void StopMovement() { m_Velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive()) return;
            m_Velocity = Vector2.zero;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive()) return;
            Move(eventData.delta.x, eventData.delta.y);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
        }

        // Content moving right or up by d scrolls towards the left or bottom.
        void Move(float dx, float dy)
        {
            if (horizontal) m_X -= dx / Length(true);
            if (vertical) m_Y -= dy / Length(false);
        }

        float Length(bool horizontalAxis)
        {
            RectTransform view = viewport != null ? viewport : transform as RectTransform;
            Rect c = content.rect, v = view != null ? view.rect : new Rect(0f, 0f, 0f, 0f);
            return Mathf.Max(1f, horizontalAxis ? c.width - v.width : c.height - v.height);
        }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (!m_Dragging && inertia && (m_Velocity.x != 0f || m_Velocity.y != 0f))
            {
                float decay = Mathf.Pow(decelerationRate, dt);
                float vx = m_Velocity.x * decay, vy = m_Velocity.y * decay;
                m_Velocity = new Vector2(Mathf.Abs(vx) < 1f ? 0f : vx, Mathf.Abs(vy) < 1f ? 0f : vy);
                Move(m_Velocity.x * dt, m_Velocity.y * dt);
                // The content comes to rest at its ends instead of bouncing past them.
                if (m_X < 0f || m_X > 1f) { m_X = Mathf.Clamp01(m_X); m_Velocity = new Vector2(0f, m_Velocity.y); }
                if (m_Y < 0f || m_Y > 1f) { m_Y = Mathf.Clamp01(m_Y); m_Velocity = new Vector2(m_Velocity.x, 0f); }
            }
            else if (!m_Dragging && !inertia)
            {
                m_Velocity = Vector2.zero;
            }
            if (m_Dragging && inertia && dt > 0f)
            {
                Vector2 moved = new Vector2((m_PrevX - m_X) * Length(true) / dt, (m_PrevY - m_Y) * Length(false) / dt);
                float t = Mathf.Clamp01(dt * 10f);
                m_Velocity = new Vector2(Mathf.Lerp(m_Velocity.x, moved.x, t), Mathf.Lerp(m_Velocity.y, moved.y, t));
            }
            if (m_X != m_PrevX || m_Y != m_PrevY)
            {
                m_PrevX = m_X;
                m_PrevY = m_Y;
                onValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
