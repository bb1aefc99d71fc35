// Stand-in for Unity's rendering, animation and audio components (headless): they keep their values; Animator and AudioSource log what would play.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_SharedMaterial;
        [System.NonSerialized] bool m_Instanced;   // a copy makes its own instance again

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; m_Instanced = false; }
        }

        // As in Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!m_Instanced)
                {
                    Material shared = m_SharedMaterial;
                    m_SharedMaterial = shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material { name = "Default-Material (Instance)" };
                    m_Instanced = true;
                }
                return m_SharedMaterial;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        float m_Aspect;

        // The camera on the first active object tagged "MainCamera", or null.
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go != null ? go.GetComponent<Camera>() : null;
            }
        }

        // Width over height of the screen unless set.
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; }
            set { m_Aspect = value; }
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class Canvas : Behaviour
    {
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    // The alpha a UI graphic is drawn with; Graphic.CrossFadeAlpha runs through it.
    public sealed class CanvasRenderer : Component
    {
        float m_Alpha = 1f;

        public float GetAlpha() { return m_Alpha; }
        public void SetAlpha(float alpha) { m_Alpha = alpha; }
    }

    public class Animator : Behaviour
    {
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Debug.Log("Animator " + name + ": play state " + stateName + (normalizedTime != float.NegativeInfinity ? " from " + normalizedTime : ""));
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public void Play() { Debug.Log("AudioSource " + name + ": play " + ClipName(clip)); }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { Debug.Log("AudioSource " + name + ": play once " + ClipName(clip) + " at volume " + volumeScale); }

        static string ClipName(AudioClip c) { return c != null ? c.name : "no clip"; }
    }
}
