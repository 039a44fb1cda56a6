// Stand-in for NGUI's tweens (TweenScale, TweenAlpha): move a value over time in the frame loop, then call back once.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();
}

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    float factor;
    List<EventDelegate.Callback> finished;
    List<EventDelegate.Callback> onFinished { get { return finished ?? (finished = new List<EventDelegate.Callback>()); } }

    protected abstract void Sample(float t);

    /// <summary>Sets the one callback run when this run of the tween ends.</summary>
    public void SetOnFinished(EventDelegate.Callback del)
    {
        onFinished.Clear();
        onFinished.Add(del);
    }

    protected void Restart(float seconds)
    {
        duration = seconds;
        factor = 0f;
        onFinished.Clear();
        enabled = true;
    }

    void Update()
    {
        // Plays once, advancing by scaled Time.deltaTime; NGUI's UITweener by default ignores time
        // scale and also offers a start delay and loop or ping-pong styles.
        factor = duration > 0f ? Mathf.Clamp01(factor + Time.deltaTime / duration) : 1f;
        Sample(factor);
        if (factor < 1f) return;
        enabled = false;
        var callbacks = onFinished.ToArray();
        onFinished.Clear();
        foreach (var cb in callbacks) cb();
    }
}

public class TweenScale : UITweener
{
    public Vector3 from, to;

    protected override void Sample(float t) { transform.localScale = Vector3.Lerp(from, to, t); }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tw = go.GetComponent<TweenScale>();
        if (tw == null) tw = go.AddComponent<TweenScale>();
        tw.from = go.transform.localScale;
        tw.to = scale;
        tw.Restart(duration);
        return tw;
    }
}

/// <summary>Fades the object's UIWidget, or else its UIPanel.</summary>
public class TweenAlpha : UITweener
{
    public float from, to;

    float value
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) return w.alpha;
            UIPanel p = GetComponent<UIPanel>();
            return p != null ? p.alpha : 1f;
        }
        set
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) { w.alpha = value; return; }
            UIPanel p = GetComponent<UIPanel>();
            if (p != null) p.alpha = value;
        }
    }

    protected override void Sample(float t) { value = Mathf.Lerp(from, to, t); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tw = go.GetComponent<TweenAlpha>();
        if (tw == null) tw = go.AddComponent<TweenAlpha>();
        tw.from = tw.value;
        tw.to = alpha;
        tw.Restart(duration);
        return tw;
    }
}
