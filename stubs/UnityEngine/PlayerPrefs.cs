// Stand-in for Unity's engine (UnityEngine): PlayerPrefs kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

/// <summary>Read from the file at first use, written on Save (and at EngineHost.Quit).</summary>
public static class PlayerPrefs
{
    static Dictionary<string, string> prefs;
    static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
    static Dictionary<string, string> D
    {
        get
        {
            if (prefs == null)
                prefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
            return prefs;
        }
    }
    static string Get(string key, char type) { return D.TryGetValue(key, out string v) && v[0] == type ? v.Substring(2) : null; }
    static void Set(string key, char type, string value) { D[key] = type + ":" + value; }

    public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
    public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
    public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
    public static int GetInt(string key, int defaultValue = 0) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
    public static float GetFloat(string key, float defaultValue = 0f) { string v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
    public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }
    public static bool HasKey(string key) { return D.ContainsKey(key); }
    public static void DeleteKey(string key) { D.Remove(key); }
    public static void DeleteAll() { D.Clear(); }
    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(D));
    }
    internal static void Unload() { prefs = null; }
}
