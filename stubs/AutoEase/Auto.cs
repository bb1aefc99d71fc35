// Stand-in for the easing package's Auto coroutine tweens: local position, rotation and scale eased frame by frame with Time.deltaTime.
using System;
using System.Collections;
using UnityEngine;

public static class Auto
{
    public static IEnumerator MoveTo(Transform transform, Vector3 target, float duration, Easer ease = null)
    {
        Vector3 start = transform.localPosition;
        return Run(duration, ease, k => transform.localPosition = start + (target - start) * k);
    }

    public static IEnumerator MoveFrom(Transform transform, Vector3 source, float duration, Easer ease = null)
    {
        Vector3 target = transform.localPosition;
        transform.localPosition = source;
        return MoveTo(transform, target, duration, ease);
    }

    /// <summary>Moves along the quadratic Bezier curve from the current position through control's pull to target.</summary>
    public static IEnumerator CurveTo(Transform transform, Vector3 control, Vector3 target, float duration, Easer ease = null)
    {
        Vector3 start = transform.localPosition;
        return Run(duration, ease, k => transform.localPosition = start * ((1f - k) * (1f - k)) + control * (2f * (1f - k) * k) + target * (k * k));
    }

    public static IEnumerator RotateTo(Transform transform, Quaternion target, float duration, Easer ease = null)
    {
        Quaternion start = transform.localRotation;
        return Run(duration, ease, k => transform.localRotation = Quaternion.Slerp(start, target, k));
    }

    public static IEnumerator ScaleFrom(Transform transform, Vector3 source, float duration, Easer ease = null)
    {
        Vector3 target = transform.localScale;
        transform.localScale = source;
        return Run(duration, ease, k => transform.localScale = source + (target - source) * k);
    }

    /// <summary>A point swinging between min and max with Time.time, speed radians per second.</summary>
    public static Vector3 Wave(float speed, Vector3 min, Vector3 max)
    {
        float k = ((float)Math.Sin(Time.time * speed) + 1f) * 0.5f;
        return min + (max - min) * k;
    }

    static IEnumerator Run(float duration, Easer ease, Action<float> apply)
    {
        if (ease == null) ease = Ease.Linear;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            apply(ease(t / duration));
            yield return null;
        }
        apply(ease(1f));
    }
}
