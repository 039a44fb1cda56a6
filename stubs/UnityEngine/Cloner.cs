// Stand-in for Unity's engine (UnityEngine): Instantiate's copy of a hierarchy by Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

static class Cloner
{
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

    internal static Object Clone(Object original, Transform parent, bool worldStays)
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject src = original as GameObject ?? (original as Component)?.gameObject;
        if (src == null) return original.CloneAsset();
        Dictionary<Object, Object> map = new(ReferenceEqualityComparer.Instance);
        List<Component> comps = new();
        GameObject root;
        EngineHost.defer++;
        try
        {
            root = Build(src, map, comps);
            Transform rt = root.transform, st = src.transform;
            if (parent != null)
            {
                rt.SetParent(parent, false);
                if (worldStays) { rt.position = st.position; rt.rotation = st.rotation; }
            }
            else { rt.localPosition = st.position; rt.localRotation = st.rotation; }
            foreach (Component c in comps) Copy(c, map[c], map, 0);
            root.name = src.name + "(Clone)";
        }
        finally { EngineHost.defer--; }
        EngineHost.Activate(root);
        return map[original];
    }

    static GameObject Build(GameObject src, Dictionary<Object, Object> map, List<Component> comps)
    {
        GameObject g = new(src.name) { layer = src.layer };
        g.activeFlag = src.activeFlag;
        map[src] = g;
        g.transform.localPosition = src.transform.localPosition;
        g.transform.localRotation = src.transform.localRotation;
        g.transform.localScale = src.transform.localScale;
        map[src.transform] = g.transform;
        foreach (Component c in src.comps)
        {
            if (c is Transform || c.destroyed) continue;
            Component k = (Component)Activator.CreateInstance(c.GetType(), true);
            k.en = c.en;
            g.Attach(k);
            map[c] = k;
            comps.Add(c);
        }
        foreach (Transform t in src.transform.kids) Build(t.go, map, comps).transform.SetParent(g.transform, false);
        return g;
    }

    static void Copy(object from, object to, Dictionary<Object, Object> map, int depth)
    {
        foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Value(f.GetValue(from), map, depth));
    }

    static object Value(object v, Dictionary<Object, Object> map, int depth)
    {
        // A null value stays null in the clone. Unity's serializer turns null arrays, lists and
        // custom serializable class fields into empty instances.
        if (v == null) return null;
        if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
        Type t = v.GetType();
        if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Namespace == "UnityEngine")) return v;
        if (v is Array a)
        {
            Array n = Array.CreateInstance(t.GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) n.SetValue(Value(a.GetValue(i), map, depth), i);
            return n;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList n = (IList)Activator.CreateInstance(t);
            foreach (object item in (IList)v) n.Add(Value(item, map, depth));
            return n;
        }
        if (depth >= 10 || !Serializable(t, false)) return null;
        object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        Copy(v, copy, map, depth + 1);
        return copy;
    }

    static FieldInfo[] Fields(Type type)
    {
        if (fieldCache.TryGetValue(type, out FieldInfo[] fs)) return fs;
        List<FieldInfo> l = new();
        for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType, false))
                    l.Add(f);
        return fieldCache[type] = l.ToArray();
    }

    static bool Serializable(Type t, bool inner)
    {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
        if (t.IsArray) return !inner && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), true);
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !inner && Serializable(t.GetGenericArguments()[0], true);
        if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer || t.IsGenericTypeDefinition) return false;
        return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
    }
}
