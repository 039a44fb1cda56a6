// Stand-in for Unity's engine (UnityEngine): MonoBehaviour with coroutines and Invoke by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class YieldInstruction { }
public sealed class WaitForEndOfFrame : YieldInstruction { }
public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public class AsyncOperation : YieldInstruction
{
    public bool isDone { get; internal set; }
    /// <summary>
    /// Progress jumps straight from 0 to 1 here, whereas Unity reports intermediate values while an
    /// operation runs.
    /// </summary>
    public float progress => isDone ? 1f : 0f;
}

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal IEnumerator root;
    internal string method;
    internal readonly Stack<IEnumerator> stack = new();
    internal object wait;
    internal int waitFrame, eofFrame;
    internal double waitUntil;
    internal bool finished;
}

public class MonoBehaviour : Behaviour
{
    internal MethodInfo mStart, mUpdate, mLate;
    internal readonly List<Coroutine> running = new();

    public static void print(object message) => Debug.Log(message);

    /// <summary>Runs to the first yield at once; stops when the object is deactivated or destroyed.</summary>
    public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);
    public Coroutine StartCoroutine(string methodName, object value = null)
    {
        MethodInfo m = Msg.Find(GetType(), methodName, value == null ? 0 : 1) ?? Msg.Find(GetType(), methodName, -1);
        if (m == null || m.ReturnType != typeof(IEnumerator) || m.GetParameters().Length > 1)
        {
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }
        return Begin(Active() ? (IEnumerator)EngineHost.Call(this, m, m.GetParameters().Length == 0 ? null : new[] { value }) : null, methodName);
    }

    bool Active()
    {
        if (!destroyed && go.activeInHierarchy) return true;
        Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
        return false;
    }

    Coroutine Begin(IEnumerator routine, string method)
    {
        if (routine == null || (method == null && !Active())) return null;
        Coroutine co = new Coroutine { owner = this, root = routine, method = method };
        co.stack.Push(routine);
        running.Add(co);
        EngineHost.coroutines.Add(co);
        EngineHost.Step(co);
        return co;
    }

    public void StopCoroutine(Coroutine routine) => StopWhere(c => c == routine);
    public void StopCoroutine(IEnumerator routine) => StopWhere(c => c.root == routine);
    public void StopCoroutine(string methodName) => StopWhere(c => c.method == methodName);
    public void StopAllCoroutines() => StopWhere(c => true);
    void StopWhere(Predicate<Coroutine> p) { foreach (Coroutine c in running.ToArray()) if (p(c)) EngineHost.Stop(c); }

    /// <summary>By method name (private too); fires on inactive objects too, cancelled when destroyed.</summary>
    public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);
    public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.AddInvoke(this, methodName, time, repeatRate);
    public void CancelInvoke(string methodName = null) => EngineHost.Invokes(this, methodName, true);
    public bool IsInvoking(string methodName = null) => EngineHost.Invokes(this, methodName, false);
}

/// <summary>Finds message methods by name (private ones and base classes too), cached per type.</summary>
static class Msg
{
    static readonly Dictionary<(Type, string, int), MethodInfo> cache = new();

    /// <summary>argc: parameter count wanted, -1 for any.</summary>
    internal static MethodInfo Find(Type type, string name, int argc)
    {
        if (cache.TryGetValue((type, name, argc), out MethodInfo found)) return found;
        for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            found = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                m => m.Name == name && !m.IsGenericMethodDefinition && (argc < 0 || m.GetParameters().Length == argc));
        return cache[(type, name, argc)] = found;
    }
}
