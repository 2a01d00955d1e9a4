// Stand-in for the LeanTween asset: tweens of position, rotation, scale and RectTransform size
// run over time on the frame loop, with easing and a completion callback.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInOutSine, easeInExpo, easeOutExpo, easeOutBounce, easeOutElastic }

public class LTDescr
{
    internal Action<float> apply;
    internal GameObject target;
    internal float duration;
    internal float elapsed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action onComplete;

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    internal float Eased(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
            case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case LeanTweenType.easeInExpo: return t == 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
            case LeanTweenType.easeOutExpo: return t == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            // easeOutBounce and easeOutElastic end up here and run linearly in this stub, unlike
            // LeanTween, which bounces or overshoots for them.
            default: return t;
        }
    }
}

public class LeanTween : MonoBehaviour
{
    static LeanTween runner;
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    static LTDescr Add(GameObject target, float time, Action<float> apply)
    {
        if (runner == null)
        {
            var go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTween>();
        }
        var d = new LTDescr { target = target, duration = time, apply = apply };
        tweens.Add(d);
        return d;
    }

    void Update()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.target == null)
            {
                tweens.Remove(d);
                continue;
            }
            d.elapsed += Time.deltaTime;
            float t = d.duration <= 0f ? 1f : Mathf.Clamp01(d.elapsed / d.duration);
            d.apply(d.Eased(t));
            if (t >= 1f)
            {
                tweens.Remove(d);
                d.onComplete?.Invoke();
            }
        }
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.position;
        return Add(gameObject, time, t => gameObject.transform.position = Vector3.LerpUnclamped(from, to, t));
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.localPosition;
        return Add(gameObject, time, t => gameObject.transform.localPosition = Vector3.LerpUnclamped(from, to, t));
    }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.eulerAngles;
        return Add(gameObject, time, t => gameObject.transform.eulerAngles = new Vector3(
            Mathf.LerpAngle(from.x, to.x, t), Mathf.LerpAngle(from.y, to.y, t), Mathf.LerpAngle(from.z, to.z, t)));
    }

    public static LTDescr rotateY(GameObject gameObject, float to, float time)
    {
        Vector3 from = gameObject.transform.eulerAngles;
        return Add(gameObject, time, t => gameObject.transform.eulerAngles = new Vector3(from.x, Mathf.LerpAngle(from.y, to, t), from.z));
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        Vector3 from = gameObject.transform.eulerAngles;
        return Add(gameObject, time, t => gameObject.transform.eulerAngles = new Vector3(from.x, from.y, Mathf.LerpAngle(from.z, to, t)));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.localScale;
        return Add(gameObject, time, t => gameObject.transform.localScale = Vector3.LerpUnclamped(from, to, t));
    }

    public static LTDescr size(RectTransform rectTrans, Vector2 to, float time)
    {
        Vector2 from = rectTrans.sizeDelta;
        return Add(rectTrans.gameObject, time, t => rectTrans.sizeDelta = Vector2.Lerp(from, to, t));
    }
}
