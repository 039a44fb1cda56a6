// Stand-in for Unity's engine (UnityEngine): Time, Debug, Application, Screen, Input, SystemInfo, layers and inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine;

/// <summary>A simulated clock advanced by EngineHost.Frame.</summary>
public static class Time
{
    internal static double now;
    public static float deltaTime { get; private set; }
    /// <summary>
    /// This stub has no timeScale, so scaled and unscaled delta are always equal.
    /// realtimeSinceStartup also follows the simulated clock rather than wall-clock time as in
    /// Unity.
    /// </summary>
    public static float unscaledDeltaTime => deltaTime;
    public static float time => (float)now;
    public static double timeAsDouble => now;
    public static float realtimeSinceStartup => (float)now;
    public static int frameCount => EngineHost.frameCount;
    internal static void Advance(float dt) { deltaTime = dt; now += dt; }
    internal static void Reset() { now = 0; deltaTime = 0f; }
}

/// <summary>Writes to standard output.</summary>
public static class Debug
{
    static string Text(object m) => m == null ? "Null" : m.ToString();
    public static void Log(object message) => Console.WriteLine(Text(message));
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
    public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
    public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
}

public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

public static class Application
{
    public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.Android;
    public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
    /// <summary>
    /// A fixed string here, whereas Unity reads the application identifier from the project's
    /// player settings.
    /// </summary>
    public static string identifier => "com.bingo.game";
    public static string persistentDataPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");
    /// <summary>Settable by the host to simulate a lost connection; Reset restores it.</summary>
    public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    /// <summary>Sets EngineHost.quitRequested; the host stops.</summary>
    public static void Quit() { EngineHost.quitRequested = true; Console.WriteLine("Application.Quit"); }
    /// <summary>
    /// Only prints the URL, and ExternalEval below only prints its script. Nothing is opened or
    /// run, unlike in Unity.
    /// </summary>
    public static void OpenURL(string url) => Console.WriteLine("Application.OpenURL: " + url);
    public static void ExternalEval(string script) => Console.WriteLine("Application.ExternalEval: " + script);
}

public static class Screen
{
    public static int width { get; internal set; } = 1920;
    public static int height { get; internal set; } = 1080;
}

public static class SystemInfo
{
    /// <summary>A GUID kept in a file under persistentDataPath: stable for the data folder.</summary>
    public static string deviceUniqueIdentifier
    {
        get
        {
            string path = Path.Combine(Application.persistentDataPath, "device_id");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(path).Trim();
        }
    }
}

public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

public struct Touch
{
    public int fingerId { get; set; }
    public Vector2 position { get; set; }
    public Vector2 deltaPosition { get; set; }
    public TouchPhase phase { get; set; }
    public int tapCount { get; set; }
}

public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow, RightArrow, LeftArrow
}

/// <summary>Fed by the host (EngineHost.KeyUp/KeyDown/SetTouches) for the next frame only.</summary>
public static class Input
{
    internal static HashSet<KeyCode> nextUp = new(), nextDown = new HashSet<KeyCode>();
    internal static Touch[] nextTouches;
    static HashSet<KeyCode> up = new(), down = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> held = new();
    static Touch[] current = new Touch[0];

    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static Touch[] touches => (Touch[])current.Clone();
    public static int touchCount => current.Length;
    public static Touch GetTouch(int index) => current[index];
    /// <summary>The first touch's position, as on a phone.</summary>
    public static Vector3 mousePosition { get; private set; }
    public static bool GetMouseButtonDown(int button) => button == 0 && Array.Exists(current, t => t.phase == TouchPhase.Began);

    internal static void NextFrame()
    {
        up = nextUp; nextUp = new HashSet<KeyCode>();
        down = nextDown; nextDown = new HashSet<KeyCode>();
        held.UnionWith(down); held.ExceptWith(up);
        current = nextTouches ?? new Touch[0];
        nextTouches = null;
        if (current.Length > 0) mousePosition = current[0].position;
    }
    internal static void Reset()
    {
        nextUp.Clear(); nextDown.Clear(); up.Clear(); down.Clear(); held.Clear();
        nextTouches = null; current = new Touch[0]; mousePosition = Vector3.zero;
    }
}

public struct LayerMask
{
    static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Particles" };
    /// <summary>The layer's number in a fixed table; -1 when unknown.</summary>
    public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
}

/// <summary>Editor-only drawing: nothing happens here.</summary>
public static class Gizmos
{
    public static Color color { get; set; }
    public static void DrawWireSphere(Vector3 center, float radius) { }
    public static void DrawWireCube(Vector3 center, Vector3 size) { }
    public static void DrawLine(Vector3 from, Vector3 to) { }
}

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
public sealed class HideInInspector : Attribute { }
/// <summary>
/// These inspector attributes throw their arguments away, whereas Unity's versions keep them in
/// public fields for the editor to read.
/// </summary>
public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8f) { } }
public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
public sealed class ExecuteInEditMode : Attribute { }
/// <summary>AddComponent adds these types first when missing.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    internal readonly Type[] types;
    public RequireComponent(Type t0) { types = new[] { t0 }; }
    public RequireComponent(Type t0, Type t1) { types = new[] { t0, t1 }; }
}
