// Stand-in for iTween: real tweens, one iTween component per tween on the tweened GameObject, advanced by its Update.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only five curves exist in this stub, while iTween defines many more, linear among them.
    /// </summary>
    public enum EaseType { easeInQuad, easeOutQuad, easeInOutQuad, easeOutSine, easeOutExpo }

    enum Kind { MoveTo, MoveBy, ScaleTo, RotateBy, FadeTo, FadeFrom, ValueTo }

    Kind kind;
    Hashtable args;
    float time, delay, elapsed;
    EaseType ease;
    bool started, stopped;
    Vector3 from, to;
    Quaternion rotationStart;
    float valueFrom, valueTo;
    Material[] materials;
    float[] alphas;

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        Hashtable hash = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2) hash.Add(args[i], args[i + 1]);
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveTo); }
    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveBy); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.ScaleTo); }
    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateBy); }
    public static void FadeTo(GameObject target, Hashtable args) { Launch(target, args, Kind.FadeTo); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.ValueTo); }

    public static void FadeFrom(GameObject target, float alpha, float time)
    {
        Launch(target, Hash("alpha", alpha, "time", time), Kind.FadeFrom);
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>()) tween.Dispose();
    }

    static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        // A new "to" tween replaces the one already driving the same property of that object.
        if (kind != Kind.MoveBy && kind != Kind.RotateBy && kind != Kind.ValueTo)
        {
            foreach (iTween running in target.GetComponents<iTween>())
            {
                if (running.kind == kind || (running.kind == Kind.FadeTo || running.kind == Kind.FadeFrom) && (kind == Kind.FadeTo || kind == Kind.FadeFrom)) running.Dispose();
            }
        }
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        // Duration comes only from time; iTween also accepts speed in place of time, which this
        // stub does not read.
        tween.time = args.Contains("time") ? Float(args["time"]) : 1f;
        tween.delay = args.Contains("delay") ? Float(args["delay"]) : 0f;
        // Only an EaseType value is accepted here and a string throws on the cast, whereas iTween
        // also takes the curve's name as a string.
        tween.ease = args.Contains("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
        if (kind == Kind.FadeFrom) tween.Begin();
    }

    void Update()
    {
        if (stopped) return;
        // Scaled deltaTime is always used; iTween switches to unscaled time when ignoretimescale
        // is true, a key this stub never reads.
        float dt = Time.deltaTime;
        if (!started)
        {
            delay -= dt;
            if (delay > 0f) return;
            dt = -delay;
            Begin();
        }
        elapsed += dt;
        float t = time <= 0f ? 1f : Math.Min(elapsed / time, 1f);
        Apply(t >= 1f ? 1f : Ease(ease, t));
        // Finishing only removes the component: no oncomplete message is sent, unlike iTween,
        // which calls the method named by oncomplete when a tween ends.
        if (t >= 1f) Dispose();
    }

    // Start values are read when the tween starts, after its delay, as iTween does.
    void Begin()
    {
        if (started) return;
        started = true;
        bool local = args.Contains("islocal") && (bool)args["islocal"];
        switch (kind)
        {
            case Kind.MoveTo:
                from = local ? transform.localPosition : transform.position;
                Transform place = args["position"] as Transform;
                to = Axes(place != null ? (local ? place.localPosition : place.position) : args.Contains("position") ? (Vector3)args["position"] : from);
                break;
            case Kind.MoveBy:
                // Moves along the object's own axes (iTween's default Space.Self).
                from = transform.position;
                to = from + transform.rotation * Axes(args.Contains("amount") ? (Vector3)args["amount"] : Vector3.zero);
                break;
            case Kind.ScaleTo:
                from = transform.localScale;
                Transform size = args["scale"] as Transform;
                to = Axes(size != null ? size.localScale : args.Contains("scale") ? (Vector3)args["scale"] : from);
                break;
            case Kind.RotateBy:
                // Amounts are in full turns.
                rotationStart = transform.localRotation;
                to = Axes(args.Contains("amount") ? (Vector3)args["amount"] : Vector3.zero) * 360f;
                break;
            case Kind.FadeTo:
            case Kind.FadeFrom:
                // Fades the colour alpha of the renderers' materials on the object and its children.
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                materials = new Material[renderers.Length];
                alphas = new float[renderers.Length];
                for (int i = 0; i < renderers.Length; i++)
                {
                    materials[i] = renderers[i].material;
                    alphas[i] = materials[i] != null ? materials[i].color.a : 1f;
                }
                valueTo = Float(args.Contains("alpha") ? args["alpha"] : args["amount"]);
                if (kind == Kind.FadeFrom) Apply(0f);
                break;
            case Kind.ValueTo:
                valueFrom = Float(args["from"]);
                valueTo = Float(args["to"]);
                break;
        }
    }

    void Apply(float k)
    {
        switch (kind)
        {
            case Kind.MoveTo:
                Vector3 position = from + (to - from) * k;
                if (args.Contains("islocal") && (bool)args["islocal"]) transform.localPosition = position;
                else transform.position = position;
                break;
            case Kind.MoveBy:
                transform.position = from + (to - from) * k;
                break;
            case Kind.ScaleTo:
                transform.localScale = from + (to - from) * k;
                break;
            case Kind.RotateBy:
                transform.localRotation = rotationStart * Quaternion.Euler(to.x * k, to.y * k, to.z * k);
                break;
            case Kind.FadeTo:
            case Kind.FadeFrom:
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null) continue;
                    float a0 = kind == Kind.FadeTo ? alphas[i] : valueTo, a1 = kind == Kind.FadeTo ? valueTo : alphas[i];
                    Color c = materials[i].color;
                    c.a = a0 + (a1 - a0) * k;
                    materials[i].color = c;
                }
                break;
            case Kind.ValueTo:
                float value = valueFrom + (valueTo - valueFrom) * k;
                if (args.Contains("onupdate"))
                {
                    GameObject receiver = args.Contains("onupdatetarget") ? (GameObject)args["onupdatetarget"] : gameObject;
                    SendByName(receiver, (string)args["onupdate"], value);
                }
                break;
        }
    }

    void Dispose()
    {
        stopped = true;
        Destroy(this);
    }

    // x, y and z set single axes and keep the others.
    Vector3 Axes(Vector3 v)
    {
        if (args.Contains("x")) v.x = Float(args["x"]);
        if (args.Contains("y")) v.y = Float(args["y"]);
        if (args.Contains("z")) v.z = Float(args["z"]);
        return v;
    }

    // Ints and doubles in a hash are read as floats, as iTween does.
    static float Float(object o)
    {
        return Convert.ToSingle(o);
    }

    // As SendMessage: every component of the receiver with a method of that name taking a float, private ones too.
    static void SendByName(GameObject receiver, string method, float value)
    {
        if (receiver == null) return;
        foreach (MonoBehaviour behaviour in receiver.GetComponents<MonoBehaviour>())
        {
            for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(float) }, null);
                if (m == null) continue;
                m.Invoke(behaviour, new object[] { value });
                break;
            }
        }
    }

    static float Ease(EaseType e, float t)
    {
        switch (e)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return t * (2f - t);
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EaseType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            default: return 1f - (float)Math.Pow(2, -10 * t);
        }
    }
}
