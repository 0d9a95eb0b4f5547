// Stand-in for the LeanTween asset: moves or scales a transform to a target over a time, advanced
// each frame by a hidden object in the frame loop, as LeanTween does.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only the out-quart ease and unscaled time can be set on this descriptor, and without
/// setEaseOutQuart the move is linear, as is LeanTween's default; LeanTween's other eases, delays
/// and completion callbacks are not offered here.
/// </summary>
public class LTDescr
{
    internal Transform target;
    internal System.Action<Vector3> apply;
    internal Vector3 start;
    internal Vector3 to;
    internal float time;
    internal float passed;
    internal bool easeOutQuart;
    internal bool ignoreTimeScale;

    public LTDescr setEaseOutQuart()
    {
        easeOutQuart = true;
        return this;
    }

    public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
    {
        ignoreTimeScale = useUnScaledTime;
        return this;
    }

    /// <summary>Moves the value one frame on; false once it has arrived or its object is gone.</summary>
    internal bool Advance()
    {
        if (target == null) return false;
        passed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float t = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
        if (easeOutQuart) t = 1f - Mathf.Pow(1f - t, 4f);
        apply(start + (to - start) * t);
        return passed < time;
    }
}

public class LeanTween : MonoBehaviour
{
    private static LeanTween _runner;
    private readonly List<LTDescr> _tweens = new List<LTDescr>();

    internal static LTDescr Add(Transform target, Vector3 start, Vector3 to, float time, System.Action<Vector3> apply)
    {
        if (_runner == null)
        {
            GameObject go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            _runner = go.AddComponent<LeanTween>();
        }
        LTDescr tween = new LTDescr { target = target, start = start, to = to, time = time, apply = apply };
        _runner._tweens.Add(tween);
        return tween;
    }

    private void Update()
    {
        foreach (LTDescr tween in _tweens.ToArray())
        {
            if (!tween.Advance()) _tweens.Remove(tween);
        }
    }
}

public static class LeanTweenExtensions
{
    public static LTDescr LeanScale(this Transform transform, Vector3 to, float time) =>
        LeanTween.Add(transform, transform.localScale, to, time, v => transform.localScale = v);

    public static LTDescr LeanMoveLocal(this Transform transform, Vector3 to, float time) =>
        LeanTween.Add(transform, transform.localPosition, to, time, v => transform.localPosition = v);

    public static LTDescr LeanMoveLocalY(this Transform transform, float to, float time)
    {
        Vector3 position = transform.localPosition;
        return LeanTween.Add(transform, position, new Vector3(position.x, to, position.z), time,
            v => transform.localPosition = new Vector3(transform.localPosition.x, v.y, transform.localPosition.z));
    }
}
