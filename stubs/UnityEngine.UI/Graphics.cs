// Stand-in for uGUI's graphics (headless): Graphic, Text, Image, Shadow, Outline and Mask keep their values; CrossFadeAlpha fades the CanvasRenderer's alpha over game time.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        Material m_Material;
        CanvasRenderer m_CanvasRenderer;
        IEnumerator m_Fade;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        // As Unity's tween: it replaces a running fade, starts from the current alpha, takes its first
        // step at once, and on an inactive object jumps to the end.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer target = canvasRenderer;
            if (m_Fade != null)
            {
                StopCoroutine(m_Fade);
                m_Fade = null;
            }
            float from = target.GetAlpha();
            if (from == alpha) return;
            if (!gameObject.activeInHierarchy)
            {
                target.SetAlpha(alpha);
                return;
            }
            m_Fade = Fade(target, from, alpha, duration, ignoreTimeScale);
            StartCoroutine(m_Fade);
        }

        IEnumerator Fade(CanvasRenderer target, float from, float to, float duration, bool ignoreTimeScale)
        {
            for (float elapsed = 0f; elapsed < duration;)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                target.SetAlpha(Mathf.Lerp(from, to, elapsed / duration));
                yield return null;
            }
            target.SetAlpha(to);
            m_Fade = null;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        // Null reads back as "", as in Unity.
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        // The sprite's size in pixels, at the canvas's 100 reference pixels per unit.
        public void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (m_Sprite == null || rt == null) return;
            float pixelsPerUnit = m_Sprite.pixelsPerUnit / 100f;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(m_Sprite.rect.width / pixelsPerUnit, m_Sprite.rect.height / pixelsPerUnit);
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow
    {
    }

    public class Mask : UIBehaviour
    {
    }
}
