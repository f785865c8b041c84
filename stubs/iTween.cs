// Stands in for the iTween tweening library: each tween is one iTween component on the object it animates.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Each static launcher adds one iTween component that holds its arguments, reading time, delay,
/// ease type and ignoretimescale once at launch. Its Update waits out the delay, reads the start
/// values once in Begin, then applies the eased progress each frame. When the progress reaches 1 it
/// sends any oncomplete message and destroys itself.
/// </summary>
public class iTween : MonoBehaviour
{
    // linear comes first, so an EaseType field left unset is linear.
    public enum EaseType { linear, easeInSine, easeInOutSine, easeOutBack, easeInBounce, easeOutBounce, easeOutExpo }
    /// <summary>
    /// Only none exists here, and no "looptype" argument is ever read; real iTween also has loop
    /// and pingPong.
    /// </summary>
    public enum LoopType { none }

    enum Kind { Value, Move, Rotate, Scale, Color }
    enum Mode { To, From, Punch, Shake }

    Kind kind;
    Mode mode;
    Hashtable args;
    EaseType ease;
    float duration, delay, clock;
    bool unscaled, begun, finished;
    Vector3 from, to;
    SpriteRenderer[] renderers;
    float[] alphas;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable(StringComparer.OrdinalIgnoreCase);
        // An odd trailing argument is dropped here, unlike real iTween's Hash, which logs an error
        // and returns null for an odd count.
        for (int i = 0; i + 1 < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value, Mode.To); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, Mode.To); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate, Mode.To); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, Mode.To); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
    public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, Mode.From); }
    public static void ColorTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Color, Mode.To); }
    public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate, Mode.Punch); }
    public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, Mode.Punch); }
    public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate, Mode.Shake); }

    public static void ShakeRotation(GameObject target, Vector3 amount, float time)
    {
        ShakeRotation(target, Hash("x", amount.x, "y", amount.y, "z", amount.z, "time", time));
    }

    /// <summary>Destroys the iTween components on target, and with includechildren on all its children too, inactive included.</summary>
    public static void Stop(GameObject target, bool includechildren = false)
    {
        var tweens = includechildren ? target.GetComponentsInChildren<iTween>(true) : target.GetComponents<iTween>();
        foreach (var tween in tweens)
            tween.End();
    }

    static void Launch(GameObject target, Hashtable args, Kind kind, Mode mode)
    {
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.mode = mode;
        tween.args = args;
        tween.duration = Number(args, "time", 1f);
        tween.delay = Number(args, "delay", 0f);
        tween.ease = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
        tween.unscaled = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
    }

    static float Number(Hashtable args, string key, float fallback)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    /// <summary>The given "x", "y" and "z" replace those axes of v.</summary>
    Vector3 Axes(Vector3 v)
    {
        return new Vector3(Number(args, "x", v.x), Number(args, "y", v.y), Number(args, "z", v.z));
    }

    void End()
    {
        finished = true;
        Destroy(this);
    }

    void Update()
    {
        if (finished)
            return;
        clock += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
        if (clock < delay)
            return;
        if (!begun)
        {
            begun = true;
            Begin();
            Send("onstart", null);
            if (finished)
                return;
        }
        float t = duration <= 0f ? 1f : MathF.Min(1f, (clock - delay) / duration);
        Apply(t);
        if (t < 1f)
            return;
        finished = true;
        Send("oncomplete", null);
        Destroy(this);
    }

    /// <summary>Runs once the delay has passed: ends a running tween of the same kind and reads the start values.</summary>
    void Begin()
    {
        if (kind != Kind.Value)
        {
            foreach (var other in GetComponents<iTween>())
            {
                if (other != this && other.kind == kind && other.begun && !other.finished)
                    other.End();
            }
        }

        Transform tr = transform;
        switch (kind)
        {
            case Kind.Value:
                break;
            case Kind.Move:
                from = tr.position;
                to = (Vector3)args["position"];
                break;
            case Kind.Rotate:
                from = tr.localEulerAngles;
                if (mode == Mode.To)
                    to = new Vector3(from.x, from.y, from.z + Turn(from.z, Number(args, "z", from.z)));
                else
                    to = Axes(Vector3.zero);
                break;
            case Kind.Scale:
                if (mode == Mode.From)
                {
                    to = tr.localScale;
                    from = (Vector3)args["scale"];
                    tr.localScale = from;
                }
                else
                {
                    from = tr.localScale;
                    to = mode == Mode.Punch ? Axes(Vector3.zero) : args.ContainsKey("scale") ? (Vector3)args["scale"] : Axes(from);
                }
                break;
            case Kind.Color:
                // Only the alpha of SpriteRenderer materials is tweened, toward "a" or 1; real
                // iTween's ColorTo also tweens r, g and b and reads "color".
                renderers = GetComponentsInChildren<SpriteRenderer>(true);
                alphas = new float[renderers.Length];
                for (int i = 0; i < renderers.Length; i++)
                    alphas[i] = renderers[i].material.color.a;
                break;
        }
    }

    /// <summary>Sets the animated property at progress t (0..1); at t = 1 it is exactly the end value.</summary>
    void Apply(float t)
    {
        float e = Ease(ease, t);
        Transform tr = transform;
        switch (kind)
        {
            case Kind.Value:
                // Only ValueTo sends onupdate here; real iTween sends it every frame for any tween
                // type.
                Send("onupdate", Value(args["from"], args["to"], e));
                break;
            case Kind.Move:
                tr.position = Lerp(from, to, e);
                break;
            case Kind.Rotate:
                tr.localEulerAngles = mode == Mode.To ? Lerp(from, to, e) : from + Offset(t);
                break;
            case Kind.Scale:
                tr.localScale = mode == Mode.Punch ? from + Offset(t) : Lerp(from, to, e);
                break;
            case Kind.Color:
                float alpha = Number(args, "a", 1f);
                for (int i = 0; i < renderers.Length; i++)
                {
                    if (renderers[i] == null)
                        continue;
                    Color c = renderers[i].material.color;
                    c.a = Lerp(alphas[i], alpha, e);
                    renderers[i].material.color = c;
                }
                break;
        }
    }

    /// <summary>Punch and shake: the amount (in "to") times a decaying wave or random shake, zero at the end.</summary>
    Vector3 Offset(float t)
    {
        if (t >= 1f)
            return Vector3.zero;
        if (mode == Mode.Punch)
            return to * (MathF.Sin(t * MathF.PI * 5f) * (1f - t));
        float fade = 1f - t;
        return new Vector3(to.x * UnityEngine.Random.Range(-1f, 1f), to.y * UnityEngine.Random.Range(-1f, 1f), to.z * UnityEngine.Random.Range(-1f, 1f)) * fade;
    }

    void Send(string key, object value)
    {
        if (!args.ContainsKey(key))
            return;
        var target = args[key + "target"] as GameObject;
        if (target == null)
            target = gameObject;
        target.SendMessage((string)args[key], value, SendMessageOptions.DontRequireReceiver);
    }

    static object Value(object a, object b, float e)
    {
        if (a is Vector3)
            return Lerp((Vector3)a, (Vector3)b, e);
        if (a is Color)
        {
            Color x = (Color)a, y = (Color)b;
            return new Color(Lerp(x.r, y.r, e), Lerp(x.g, y.g, e), Lerp(x.b, y.b, e), Lerp(x.a, y.a, e));
        }
        return Lerp(Convert.ToSingle(a), Convert.ToSingle(b), e);
    }

    static float Lerp(float a, float b, float e) { return e == 1f ? b : a + (b - a) * e; }
    static Vector3 Lerp(Vector3 a, Vector3 b, float e) { return new Vector3(Lerp(a.x, b.x, e), Lerp(a.y, b.y, e), Lerp(a.z, b.z, e)); }

    /// <summary>The shortest signed turn from angle a to angle b, in degrees.</summary>
    static float Turn(float a, float b)
    {
        return ((b - a) % 360f + 540f) % 360f - 180f;
    }

    static float Ease(EaseType type, float t)
    {
        if (t >= 1f)
            return 1f;
        switch (type)
        {
            case EaseType.easeInSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
            case EaseType.easeInOutSine: return (1f - MathF.Cos(t * MathF.PI)) / 2f;
            case EaseType.easeOutBack:
                float u = t - 1f;
                return 1f + 2.70158f * u * u * u + 1.70158f * u * u;
            case EaseType.easeInBounce: return 1f - Bounce(1f - t);
            case EaseType.easeOutBounce: return Bounce(t);
            case EaseType.easeOutExpo: return 1f - MathF.Pow(2f, -10f * t);
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        const float k = 7.5625f, d = 2.75f;
        if (t < 1f / d)
            return k * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return k * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return k * t * t + 0.9375f; }
        t -= 2.625f / d;
        return k * t * t + 0.984375f;
    }
}
