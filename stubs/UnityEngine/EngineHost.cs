// Stand-in for Unity's engine (UnityEngine): the player loop the host drives - lifecycle, frames, destroys, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class EngineHost
{
    sealed class Inv { public MonoBehaviour owner; public string name; public double due; public float rate; public int frame; public bool dead; }

    static readonly List<GameObject> objects = new();
    static readonly List<MonoBehaviour> behaviours = new();
    internal static readonly List<Coroutine> coroutines = new();
    static readonly List<Inv> invokes = new();
    static readonly List<KeyValuePair<Object, double>> pendingDestroys = new();
    internal static readonly List<Action> endOfFrame = new();
    internal static readonly List<KeyValuePair<string, Action>> scenes = new();
    internal static readonly List<AsyncOperation> pendingOps = new();
    internal static int pendingScene = -1, defer;
    internal static Scene activeScene;
    internal static bool inEndOfFrame;

    public static int frameCount;
    public static bool quitRequested;
    /// <summary>Exceptions thrown by game code in messages, coroutines and invokes (logged and survived, as in Unity).</summary>
    public static readonly List<Exception> exceptions = new();
    public static event Action OnReset;

    public static void Reset(string persistentDataPath, RuntimePlatform platform = RuntimePlatform.Android,
                             int screenWidth = 1920, int screenHeight = 1080, int? seed = null)
    {
        foreach (GameObject g in AllObjects()) if (g.transform.parentT == null) DestroyNow(g);
        objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroys.Clear();
        endOfFrame.Clear(); scenes.Clear(); pendingOps.Clear(); exceptions.Clear();
        pendingScene = -1; activeScene = new Scene(null, -1); defer = frameCount = 0; quitRequested = false;
        Time.Reset(); Input.Reset(); AudioListener.volume = 1f;
        if (seed.HasValue) Random.InitState(seed.Value);
        Directory.CreateDirectory(persistentDataPath);
        Application.persistentDataPath = persistentDataPath;
        Application.platform = platform;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Screen.width = screenWidth; Screen.height = screenHeight;
        PlayerPrefs.Unload();
        OnReset?.Invoke();
    }

    /// <summary>Build index = registration order.</summary>
    public static void RegisterScene(string name, Action build) => scenes.Add(new KeyValuePair<string, Action>(name, build));
    /// <summary>Input.GetKeyUp(key) true during the next frame only.</summary>
    public static void KeyUp(KeyCode key) => Input.nextUp.Add(key);
    /// <summary>Input.GetKeyDown(key) true during the next frame; GetKey until KeyUp.</summary>
    public static void KeyDown(KeyCode key) => Input.nextDown.Add(key);
    /// <summary>Input.touches for the next frame only.</summary>
    public static void SetTouches(params Touch[] touches) => Input.nextTouches = touches;
    public static void SendMessageToAll(string methodName, object arg)
    {
        foreach (GameObject g in AllObjects()) Send(g, methodName, arg, true, SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>Every live object, in creation order.</summary>
    public static IEnumerable<GameObject> AllObjects() => objects.FindAll(g => !g.destroyed);
    public static void Quit() => PlayerPrefs.Save();

    /// <summary>Runs frames until that much game time has passed (or quit is requested).</summary>
    public static void Run(float seconds, float deltaTime = 1f / 30f)
    {
        double end = Time.now + seconds - 1e-6;
        while (Time.now < end && !quitRequested) Frame(deltaTime);
    }

    /// <summary>Scene load; input; Start; Update; coroutines and invokes due; LateUpdate; end-of-frame waits; destroys.</summary>
    public static void Frame(float deltaTime = 1f / 30f)
    {
        frameCount++;
        Time.Advance(deltaTime);
        if (pendingScene >= 0) { LoadScene(); ProcessDestroys(); }
        Input.NextFrame();
        MonoBehaviour[] bs = behaviours.ToArray();
        foreach (MonoBehaviour b in bs)
            if (!b.started && Ready(b))
            {
                b.started = true;
                if (b.mStart != null && Call(b, b.mStart, null) is IEnumerator e) b.StartCoroutine(e);
            }
        foreach (MonoBehaviour b in bs) if (b.started && b.mUpdate != null && Ready(b)) Call(b, b.mUpdate, null);
        RunCoroutines(false);
        RunInvokes();
        foreach (MonoBehaviour b in bs) if (b.started && b.mLate != null && Ready(b)) Call(b, b.mLate, null);
        inEndOfFrame = true;
        RunCoroutines(true);
        // No rendering takes place, so WaitForEndOfFrame coroutines and end-of-frame actions run
        // straight after LateUpdate rather than after the frame is drawn as in Unity.
        foreach (Action a in endOfFrame.ToArray()) a();
        endOfFrame.Clear();
        inEndOfFrame = false;
        ProcessDestroys();
        objects.RemoveAll(g => g.destroyed);
        behaviours.RemoveAll(b => b.destroyed);
    }

    static bool Ready(MonoBehaviour b) => b.live && !b.destroyed && !b.dying && !b.go.dying;

    internal static object Call(object target, MethodInfo m, object[] args)
    {
        try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
        catch (Exception e) { exceptions.Add(e); Debug.LogException(e); return null; }
    }
    static void Message(Component c, string name) { MethodInfo m = Msg.Find(c.GetType(), name, 0); if (m != null) Call(c, m, null); }

    internal static void Register(GameObject g) => objects.Add(g);
    internal static void Track(MonoBehaviour b)
    {
        Type t = b.GetType();
        // Only Start, Update and LateUpdate are looked up for the frame loop. Frame therefore
        // never calls FixedUpdate or OnGUI, whereas Unity's player loop runs them every fixed step
        // or every frame.
        b.mStart = Msg.Find(t, "Start", 0); b.mUpdate = Msg.Find(t, "Update", 0); b.mLate = Msg.Find(t, "LateUpdate", 0);
        if (b.mStart != null || b.mUpdate != null || b.mLate != null) behaviours.Add(b);
    }

    // ---- lifecycle: Awake once, then OnEnable/OnDisable as the component goes live or not ----
    internal static void Wake(Component c)
    {
        if (defer > 0 || c.destroyed) return;
        if (!c.awoken) { c.awoken = true; Message(c, "Awake"); }
        if (c.en && !c.live && !c.destroyed && c.go.activeInHierarchy) { c.live = true; Message(c, "OnEnable"); }
    }

    internal static void ActiveChanged(GameObject g, bool before)
    {
        bool after = g.activeInHierarchy;
        if (!before && after) Activate(g);
        else if (before && !after) Deactivate(g);
    }

    internal static void Activate(GameObject g)
    {
        if (defer > 0 || !g.activeInHierarchy) return;
        foreach (Component c in g.comps.ToArray()) Wake(c);
        foreach (Transform k in g.transform.kids.ToArray()) if (k.go.activeFlag) Activate(k.go);
    }

    static void Deactivate(GameObject g)
    {
        foreach (Component c in g.comps.ToArray())
        {
            if (c.live) { c.live = false; Message(c, "OnDisable"); }
            (c as MonoBehaviour)?.StopAllCoroutines();
        }
        foreach (Transform k in g.transform.kids.ToArray()) if (k.go.activeFlag) Deactivate(k.go);
    }

    internal static void SetEnabled(Behaviour b, bool v)
    {
        if (b.en == v) return;
        b.en = v;
        if (defer > 0 || !b.awoken || b.destroyed || !b.go.activeInHierarchy) return;
        b.live = v;
        Message(b, v ? "OnEnable" : "OnDisable");
    }

    /// <summary>SendMessage: a method of that name with the argument (or none) on each component.</summary>
    internal static bool Send(GameObject g, string name, object arg, bool hasArg, SendMessageOptions opt)
    {
        bool any = false;
        if (g.activeInHierarchy)
            foreach (Component c in g.comps.ToArray())
            {
                MethodInfo m = Msg.Find(c.GetType(), name, hasArg ? 1 : 0) ?? Msg.Find(c.GetType(), name, hasArg ? 0 : 1);
                if (m == null || c.destroyed) continue;
                any = true;
                ParameterInfo[] ps = m.GetParameters();
                object a = arg ?? (ps.Length == 1 && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null);
                Call(c, m, ps.Length == 0 ? null : new[] { a });
            }
        if (!any && opt == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        return any;
    }

    // ---- destroy ----
    internal static void ScheduleDestroy(Object o, float t)
    {
        if (!o) return;
        if (t <= 0f)
        {
            o.dying = true;
            if (o is GameObject g) foreach (Transform k in g.GetComponentsInChildren<Transform>(true)) k.go.dying = true;
        }
        pendingDestroys.Add(new KeyValuePair<Object, double>(o, Time.now + Math.Max(0f, t)));
    }

    static void ProcessDestroys()
    {
        KeyValuePair<Object, double> p;
        while ((p = pendingDestroys.Find(d => d.Value <= Time.now + 1e-9)).Key is Object o)
        {
            pendingDestroys.Remove(p);
            if (o) DestroyNow(o);
        }
    }

    /// <summary>OnDisable for what was live, then OnDestroy for what was awoken; children too.</summary>
    internal static void DestroyNow(Object o)
    {
        if (o is GameObject g)
        {
            if (g.activeInHierarchy) Deactivate(g);
            DestroyTree(g);
            g.transform.parentT?.kids.Remove(g.transform);
        }
        else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
        else if (o is Component c)
        {
            if (c.live) { c.live = false; Message(c, "OnDisable"); }
            if (c.awoken) Message(c, "OnDestroy");
            Kill(c);
            c.go.comps.Remove(c);
        }
        else o.destroyed = true;
    }

    static void DestroyTree(GameObject g)
    {
        foreach (Component c in g.comps.ToArray()) if (c.awoken && !c.destroyed) Message(c, "OnDestroy");
        foreach (Transform k in g.transform.kids.ToArray()) DestroyTree(k.go);
        foreach (Component c in g.comps) Kill(c);
        g.destroyed = true;
    }

    static void Kill(Component c)
    {
        c.live = false;
        if (c is MonoBehaviour m) { m.StopAllCoroutines(); Invokes(m, null, true); }
        c.destroyed = true;
    }

    // ---- scenes: old roots go (but DontDestroyOnLoad ones), the builder runs, then deferred Awake/OnEnable ----
    static void LoadScene()
    {
        int index = pendingScene;
        pendingScene = -1;
        foreach (GameObject g in AllObjects()) if (!g.destroyed && g.transform.parentT == null && !g.kept) DestroyNow(g);
        activeScene = new Scene(scenes[index].Key, index);
        defer++;
        try { scenes[index].Value(); }
        catch (Exception e) { exceptions.Add(e); Debug.LogException(e); }
        finally { defer--; }
        foreach (GameObject g in AllObjects())
            if (g.activeInHierarchy) foreach (Component c in g.comps.ToArray()) Wake(c);
        // Every queued AsyncOperation is marked done as soon as the pending scene is built, all
        // within a single frame, whereas Unity finishes an asynchronous load over several frames.
        foreach (AsyncOperation op in pendingOps) op.isDone = true;
        pendingOps.Clear();
    }

    // ---- coroutines ----
    internal static void Stop(Coroutine co)
    {
        co.finished = true;
        co.owner.running.Remove(co);
    }

    internal static void Step(Coroutine co)
    {
        while (!co.finished)
        {
            if (co.stack.Count == 0)
            {
                Stop(co);
                foreach (Coroutine w in coroutines.ToArray()) if (w.wait == co && !w.finished) Step(w);
                return;
            }
            IEnumerator e = co.stack.Peek();
            bool more;
            try { more = e.MoveNext(); }
            catch (Exception ex) { exceptions.Add(ex); Debug.LogException(ex); Stop(co); return; }
            if (co.finished) return;
            if (!more) { co.stack.Pop(); continue; }
            object y = e.Current;
            if (y is IEnumerator sub) { co.stack.Push(sub); continue; }
            co.wait = y;
            co.waitFrame = frameCount;
            if (y is WaitForSeconds w4) co.waitUntil = Time.now + w4.seconds;
            co.eofFrame = inEndOfFrame ? frameCount + 1 : frameCount;
            return;
        }
    }

    static bool CanResume(Coroutine co, bool eof)
    {
        object w = co.wait;
        if (w is WaitForEndOfFrame) return eof && frameCount >= co.eofFrame;
        if (eof || frameCount <= co.waitFrame) return false;
        if (w is WaitForSeconds) return Time.now >= co.waitUntil - 1e-9;
        if (w is AsyncOperation a) return a.isDone;
        if (w is WWW www) return www.isDone;
        return !(w is Coroutine c) || c.finished;
    }

    static void RunCoroutines(bool eof)
    {
        foreach (Coroutine co in coroutines.ToArray())
            if (!co.finished && CanResume(co, eof)) Step(co);
        coroutines.RemoveAll(c => c.finished);
    }

    // ---- invokes ----
    internal static void AddInvoke(MonoBehaviour b, string name, float time, float rate)
    {
        invokes.Add(new Inv { owner = b, name = name, due = Time.now + time, rate = rate, frame = frameCount });
    }
    /// <summary>Whether the behaviour has invokes pending (of that name, or any); cancels them when asked.</summary>
    internal static bool Invokes(MonoBehaviour b, string name, bool cancel)
    {
        bool any = false;
        foreach (Inv i in invokes)
            if (!i.dead && ReferenceEquals(i.owner, b) && (name == null || i.name == name)) { any = true; i.dead |= cancel; }
        return any;
    }
    static void RunInvokes()
    {
        foreach (Inv i in invokes.ToArray())
        {
            if (i.dead || i.frame >= frameCount || Time.now < i.due - 1e-9) continue;
            if (i.rate > 0f) { i.due += i.rate; i.frame = frameCount; } else i.dead = true;
            MethodInfo m = Msg.Find(i.owner.GetType(), i.name, 0);
            if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
            else Call(i.owner, m, null);
        }
        invokes.RemoveAll(i => i.dead);
    }
}
