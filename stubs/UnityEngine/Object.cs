// Stand-in for Unity's engine (UnityEngine): Object with Unity's null rule, GameObject, Component and Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
    string objName;
    internal bool destroyed, dying;

    public virtual string name { get => objName; set => objName = value; }
    public override string ToString() => (destroyed ? "null" : name) + " (" + GetType().FullName + ")";
    public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
    public override int GetHashCode() => base.GetHashCode();

    static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
    public static implicit operator bool(Object o) => Alive(o);
    public static bool operator ==(Object a, Object b) => !Alive(a) || !Alive(b) ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    internal virtual Object CloneAsset() => (Object)MemberwiseClone();

    /// <summary>Takes effect at the end of the frame, or after t seconds.</summary>
    public static void Destroy(Object obj, float t = 0f) => EngineHost.ScheduleDestroy(obj, t);
    public static void DontDestroyOnLoad(Object obj)
    {
        GameObject g = obj as GameObject ?? (obj as Component)?.gameObject;
        // A component or GameObject below the root marks its whole root as kept in this stub,
        // unlike Unity, where DontDestroyOnLoad only works for root GameObjects (or components on
        // them) and otherwise warns and does nothing.
        if (Alive(g)) g.transform.root.gameObject.kept = true;
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false);
    public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace = false) where T : Object => (T)Cloner.Clone(original, parent, instantiateInWorldSpace);

    /// <summary>Only objects active in the hierarchy, in creation order.</summary>
    public static T FindObjectOfType<T>() where T : Object { T[] all = FindObjectsOfType<T>(); return all.Length > 0 ? all[0] : null; }
    public static T[] FindObjectsOfType<T>() where T : Object
    {
        List<T> found = new();
        // Only components are gathered, so FindObjectsOfType<GameObject>() gives an empty array in
        // this stub, unlike Unity, which returns the active GameObjects.
        foreach (GameObject g in EngineHost.AllObjects()) if (g.activeInHierarchy) found.AddRange(g.GetComponents<T>());
        return found.ToArray();
    }
}

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

public sealed class GameObject : Object
{
    internal readonly List<Component> comps = new();
    internal bool activeFlag = true, kept;
    public int layer;
    public Transform transform { get; }
    public GameObject gameObject => this;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = new Transform();
        Attach(transform);
        EngineHost.Register(this);
        foreach (Type t in components ?? Type.EmptyTypes) AddComponent(t);
    }

    internal void Attach(Component c)
    {
        c.go = this;
        comps.Add(c);
        if (c is MonoBehaviour mb) EngineHost.Track(mb);
    }

    public bool activeSelf => activeFlag;
    public bool activeInHierarchy
    {
        get
        {
            for (Transform t = transform; t != null; t = t.parentT) if (!t.go.activeFlag || t.go.destroyed) return false;
            return true;
        }
    }

    public void SetActive(bool value)
    {
        if (activeFlag == value || destroyed) return;
        bool before = activeInHierarchy;
        activeFlag = value;
        EngineHost.ActiveChanged(this, before);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    /// <summary>Adds [RequireComponent] types first; Awake/OnEnable at once when the object is active.</summary>
    public Component AddComponent(Type type)
    {
        foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (Type r in rc.types) if (GetComponent(r) == null) AddComponent(r);
        if (type == typeof(Transform)) return transform;
        Component c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        if (activeInHierarchy) EngineHost.Wake(c);
        return c;
    }

    public T GetComponent<T>() { foreach (Component c in comps) if (c is T t) return t; return default(T); }
    public Component GetComponent(Type type) { foreach (Component c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
    public T[] GetComponents<T>() => Collect<T>(true, false, false).ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) { List<T> l = Collect<T>(includeInactive, true, true); return l.Count > 0 ? l[0] : default(T); }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(includeInactive, true, false).ToArray();

    List<T> Collect<T>(bool inactive, bool deep, bool first, List<T> into = null)
    {
        into ??= new List<T>();
        if (!inactive && !activeInHierarchy) return into;
        foreach (Component c in comps) if (c is T t) { into.Add(t); if (first) return into; }
        if (deep) foreach (Transform k in transform.kids.ToArray())
            {
                k.go.Collect<T>(inactive, true, first, into);
                if (first && into.Count > 0) break;
            }
        return into;
    }

    /// <summary>Calls the method (private too) on every component; nothing happens on an inactive object.</summary>
    public void SendMessage(string methodName) => EngineHost.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => EngineHost.Send(this, methodName, value, true, options);
}

public class Component : Object
{
    internal GameObject go;
    internal bool awoken, live, started, en = true;

    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public override string name { get => go.name; set => go.name = value; }

    public T GetComponent<T>() => go.GetComponent<T>();
    public Component GetComponent(Type type) => go.GetComponent(type);
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public void SendMessage(string methodName) => go.SendMessage(methodName);
    public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
}

public class Behaviour : Component
{
    /// <summary>Changing it on an active object sends OnEnable/OnDisable.</summary>
    public bool enabled { get => en; set => EngineHost.SetEnabled(this, value); }
    public bool isActiveAndEnabled => en && go.activeInHierarchy;
}
