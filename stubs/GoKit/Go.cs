// Stand-in for GoKit: tweens of properties/fields by name, run each frame by a hidden object kept across scene loads.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Offers only int, float and Vector3 properties, with no delay, iterations or ease type, which
/// GoKit's GoTweenConfig sets through setDelay, setIterations and setEaseType.
/// </summary>
public class GoTweenConfig
{
    internal readonly List<GoTweenProperty> props = new List<GoTweenProperty>();

    public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
    public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }

    GoTweenConfig Add(string name, object end, bool relative)
    {
        props.Add(new GoTweenProperty { name = name, end = end, relative = relative });
        return this;
    }
}

internal class GoTweenProperty
{
    public string name;
    public object start, end;
    public bool relative;
    PropertyInfo p;
    FieldInfo f;

    public void Bind(object target)
    {
        Type t = target.GetType();
        p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (p == null) f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (p == null && f == null) throw new ArgumentException("GoKit: " + t.Name + " has no property " + name);
        start = p != null ? p.GetValue(target) : f.GetValue(target);
        if (relative) end = At(-1f);
    }

    /// <summary>The value at time t (0..1); t = -1 gives start + end.</summary>
    object At(float t)
    {
        if (start is int) { int a = (int)start, b = (int)end; return t < 0f ? a + b : a + (int)Math.Round((b - a) * t); }
        if (start is float) { float a = (float)start, b = (float)end; return t < 0f ? a + b : a + (b - a) * t; }
        Vector3 va = (Vector3)start, vb = (Vector3)end;
        return t < 0f ? va + vb : Vector3.Lerp(va, vb, t);
    }

    public void Apply(object target, float t)
    {
        object v = At(t);
        if (p != null) p.SetValue(target, v); else f.SetValue(target, v);
    }
}

public class AbstractGoTween
{
    public float duration;
    public float elapsed;
    internal Action<AbstractGoTween> onUpdate, onComplete;
}

public class GoTween : AbstractGoTween
{
    public readonly object target;
    readonly List<GoTweenProperty> props;

    internal GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        props = config.props;
        foreach (var p in props) p.Bind(target);
    }

    public GoTween setOnUpdateHandler(Action<AbstractGoTween> handler) { onUpdate = handler; return this; }
    public GoTween setOnCompleteHandler(Action<AbstractGoTween> handler) { onComplete = handler; return this; }

    /// <summary>Advances one frame; true when finished (completed or its target destroyed).</summary>
    internal bool Step(float dt, out bool completed)
    {
        completed = false;
        if (target is UnityEngine.Object o && o == null) return true;
        elapsed += dt;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        foreach (var p in props) p.Apply(target, t);
        if (onUpdate != null) onUpdate(this);
        return completed = t >= 1f;
    }
}

public static class Go
{
    static readonly List<GoTween> tweens = new List<GoTween>();
    static GoRunner runner;

    static Go() { EngineHost.OnReset += () => { tweens.Clear(); runner = null; }; }

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        tweens.Add(tween);
        if (runner == null)
        {
            var go = new GameObject("GoKit");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<GoRunner>();
        }
        return tween;
    }

    internal static void Update(float dt)
    {
        foreach (var tween in tweens.ToArray())
        {
            if (!tweens.Contains(tween) || !tween.Step(dt, out bool completed)) continue;
            tweens.Remove(tween);
            if (completed && tween.onComplete != null) tween.onComplete(tween);
        }
    }
}

internal class GoRunner : MonoBehaviour
{
    void Update() { Go.Update(Time.deltaTime); }
}

public static class GoKitTransformExtensions
{
    public static GoTween positionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    { return Go.to(self, duration, new GoTweenConfig().vector3Prop("position", endValue, isRelative)); }

    public static GoTween localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    { return Go.to(self, duration, new GoTweenConfig().vector3Prop("localPosition", endValue, isRelative)); }

    public static GoTween scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    { return Go.to(self, duration, new GoTweenConfig().vector3Prop("localScale", endValue, isRelative)); }

    public static GoTween scaleTo(this Transform self, float duration, float endValue, bool isRelative = false)
    { return self.scaleTo(duration, new Vector3(endValue, endValue, endValue), isRelative); }

    public static GoTween eulerAnglesTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    { return Go.to(self, duration, new GoTweenConfig().vector3Prop("eulerAngles", endValue, isRelative)); }
}
