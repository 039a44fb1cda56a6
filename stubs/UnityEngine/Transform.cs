// Stand-in for Unity's engine (UnityEngine): Transform hierarchy with local and world position, rotation, scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform parentT;
    internal readonly List<Transform> kids = new();
    Vector3 lp = Vector3.zero, ls = Vector3.one;
    Quaternion lr = Quaternion.identity;

    internal Transform() { }

    public Vector3 localPosition { get => lp; set => lp = value; }
    public Quaternion localRotation { get => lr; set => lr = value; }
    public Vector3 localScale { get => ls; set => ls = value; }
    public Vector3 position
    {
        get => parentT != null ? parentT.TransformPoint(lp) : lp;
        set => lp = parentT != null ? parentT.InverseTransformPoint(value) : value;
    }
    public Quaternion rotation
    {
        get => parentT != null ? parentT.rotation * lr : lr;
        set => lr = parentT != null ? Quaternion.Inverse(parentT.rotation) * value : value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => parentT != null ? Vector3.Scale(parentT.lossyScale, ls) : ls;

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = lr * Vector3.Scale(ls, p) + lp;
        return parentT != null ? parentT.TransformPoint(v) : v;
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (parentT != null) p = parentT.InverseTransformPoint(p);
        return Div(Quaternion.Inverse(lr) * (p - lp), ls);
    }
    static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

    public Transform parent { get => parentT; set => SetParent(value, true); }
    public Transform root => parentT != null ? parentT.root : this;
    public int childCount => kids.Count;
    public Transform GetChild(int index) => kids[index];
    public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
    public bool IsChildOf(Transform p) => this == p || (parentT != null && parentT.IsChildOf(p));

    /// <summary>A direct child by name, or a path of names ("a/b").</summary>
    public Transform Find(string n)
    {
        Transform t = this;
        foreach (string part in n.Split('/'))
        {
            t = t.kids.Find(k => k.go.name == part);
            if (t == null) return null;
        }
        return t;
    }

    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        if (p == parentT || (p != null && p.IsChildOf(this))) return;
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        bool before = go.activeInHierarchy;
        parentT?.kids.Remove(this);
        parentT = p;
        p?.kids.Add(this);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            ls = Div(ws, p != null ? p.lossyScale : Vector3.one);
        }
        EngineHost.ActiveChanged(go, before);
    }
}
