using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Small UI helpers: easing, and coroutines that move, scale or fade an object or tick a number up over a duration.
public static class UIUtils
{
    public static string GetInitialLetter(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }
        return name.Substring(0, 1);
    }

    // Runs the coroutine on the host with a 60 fps frame rate request active while it runs
    public static Coroutine StartCoroutineHF(MonoBehaviour host, IEnumerator routine)
    {
        return host.StartCoroutine(RunHighFramerate(routine));
    }

    private static IEnumerator RunHighFramerate(IEnumerator routine)
    {
        FrameRateRequest frq = new FrameRateRequest(60).Activate();
        yield return routine;
        frq.Deactivate();
    }

    // The frame time, capped so that a hitch does not make an animation jump
    public static float DeltaTime()
    {
        return Mathf.Min(Time.deltaTime, 0.1f);
    }

    private static float EaseOut(float t)
    {
        t = Mathf.Clamp01(t);
        return 1f - (1f - t) * (1f - t);
    }

    private static float EaseIn(float t)
    {
        t = Mathf.Clamp01(t);
        return t * t;
    }

    public static float EaseOutFloat(float from, float to, float t)
    {
        return from + (to - from) * EaseOut(t);
    }

    public static Vector3 EaseOutVec3(Vector3 from, Vector3 to, float t)
    {
        return from + (to - from) * EaseOut(t);
    }

    // Interpolates on a log scale (for camera distances): equal steps of t give equal ratios
    public static float Logerp(float from, float to, float t)
    {
        return (float)Math.Exp(Mathf.Lerp((float)Math.Log(from), (float)Math.Log(to), t));
    }

    // Fades the alpha of the object's CanvasGroup, UI graphic or sprite
    public static IEnumerator FadeObjectFromTo(GameObject go, float fromAlpha, float toAlpha, float duration)
    {
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        Graphic graphic = go.GetComponent<Graphic>();
        SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();

        float t = 0f;
        while (t < duration)
        {
            SetAlpha(group, graphic, sprite, Mathf.Lerp(fromAlpha, toAlpha, t / duration));
            yield return null;
            t += DeltaTime();
        }
        SetAlpha(group, graphic, sprite, toAlpha);
    }

    private static void SetAlpha(CanvasGroup group, Graphic graphic, SpriteRenderer sprite, float alpha)
    {
        if (group != null)
        {
            group.alpha = alpha;
        }
        if (graphic != null)
        {
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }
        if (sprite != null)
        {
            Color color = sprite.color;
            color.a = alpha;
            sprite.color = color;
        }
    }

    public static IEnumerator MoveObjectTo(GameObject go, Vector3 position, float duration)
    {
        Vector3 start = go.transform.position;
        float t = 0f;
        while (t < duration)
        {
            go.transform.position = EaseOutVec3(start, position, t / duration);
            yield return null;
            t += DeltaTime();
        }
        go.transform.position = position;
    }

    public static IEnumerator MoveObjectToLocal(GameObject go, Vector3 localPosition, float duration)
    {
        Vector3 start = go.transform.localPosition;
        float t = 0f;
        while (t < duration)
        {
            go.transform.localPosition = EaseOutVec3(start, localPosition, t / duration);
            yield return null;
            t += DeltaTime();
        }
        go.transform.localPosition = localPosition;
    }

    public static IEnumerator ScaleObject(GameObject go, Vector3 scale, float duration)
    {
        Vector3 start = go.transform.localScale;
        float t = 0f;
        while (t < duration)
        {
            go.transform.localScale = EaseOutVec3(start, scale, t / duration);
            yield return null;
            t += DeltaTime();
        }
        go.transform.localScale = scale;
    }

    // Moves the object by `distance` along its local z, at even speed, easing in or easing out
    public static IEnumerator MoveObjectZ(GameObject go, float distance, float duration)
    {
        return MoveObjectZ(go, distance, duration, t => Mathf.Clamp01(t));
    }

    public static IEnumerator MoveObjectZEaseIn(GameObject go, float distance, float duration)
    {
        return MoveObjectZ(go, distance, duration, EaseIn);
    }

    public static IEnumerator MoveObjectZEaseOut(GameObject go, float distance, float duration)
    {
        return MoveObjectZ(go, distance, duration, EaseOut);
    }

    private static IEnumerator MoveObjectZ(GameObject go, float distance, float duration, Func<float, float> ease)
    {
        Vector3 start = go.transform.localPosition;
        Vector3 end = new Vector3(start.x, start.y, start.z + distance);
        float t = 0f;
        while (t < duration)
        {
            go.transform.localPosition = start + (end - start) * ease(t / duration);
            yield return null;
            t += DeltaTime();
        }
        go.transform.localPosition = end;
    }

    // Moves the object along the quadratic Bezier curve p0 -> p2 pulled by p1
    public static IEnumerator MoveObjectBezier(GameObject go, Vector3 p0, Vector3 p1, Vector3 p2, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            float u = t / duration;
            go.transform.position = (1 - u) * (1 - u) * p0 + 2 * (1 - u) * u * p1 + u * u * p2;
            yield return null;
            t += DeltaTime();
        }
        go.transform.position = p2;
    }

    // Moves the object along the cubic Bezier curve p0 -> p3 pulled by p1 and p2
    public static IEnumerator MoveObjectBezier(GameObject go, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            float u = t / duration;
            go.transform.position = (1 - u) * (1 - u) * (1 - u) * p0 + 3 * (1 - u) * (1 - u) * u * p1 + 3 * (1 - u) * u * u * p2 + u * u * u * p3;
            yield return null;
            t += DeltaTime();
        }
        go.transform.position = p3;
    }

    // Counts the label up from `from` to `to`, `ticksPerSecond` numbers a second but within `maxDuration`, after
    // `delay`; with `punch` the label grows a little while it counts.
    public static IEnumerator TickUpNumberTextField(Text label, int from, int to, float ticksPerSecond, float delay, float maxDuration, bool punch = true)
    {
        label.text = from.ToString();
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        Vector3 scale = label.transform.localScale;
        if (punch)
        {
            label.transform.localScale = scale * 1.2f;
        }

        int steps = Math.Abs(to - from);
        float duration = Mathf.Min(steps / ticksPerSecond, maxDuration);
        float t = 0f;
        while (t < duration)
        {
            label.text = ((int)Mathf.Lerp(from, to, t / duration)).ToString();
            yield return null;
            t += DeltaTime();
        }

        label.text = to.ToString();
        label.transform.localScale = scale;
    }

    public static IEnumerator PlayClampedUIAnim(Animator animator, string animationName)
    {
        yield return new PlayAndWaitForClampedAnimation(animator, animationName);
    }
}
