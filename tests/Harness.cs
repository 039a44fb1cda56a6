using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Play;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as `dotnet run --project play` does, in a fresh data folder, and plays it
/// through its own commands and the engine stand-in's frames.
/// </summary>
public static class Run
{
    public static string dataDir;

    /// <summary>A new process: Game's session flags at their defaults, a fresh data folder, seed 1.</summary>
    public static void Start(params string[] options)
    {
        dataDir = Path.Combine(Path.GetTempPath(), "bingo-tests", Guid.NewGuid().ToString("N"));
        Restart(options);
    }

    /// <summary>Starts the program again on the same data folder, as a second launch would.</summary>
    public static void Restart(params string[] options)
    {
        EngineHost.Quit();
        foreach (FieldInfo f in typeof(Game).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            if (!f.IsLiteral && !f.IsInitOnly)
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        Program.Start(new[] { "--data", dataDir, "--seed", "1" }.Concat(options).ToArray());
    }

    /// <summary>One command line, then one frame, as the console does.</summary>
    public static string Do(string command)
    {
        string output = Commands.Run(command);
        EngineHost.Frame();
        return output;
    }

    public static void Wait(float seconds) { EngineHost.Run(seconds); }

    /// <summary>The text of the visible label at path, or null when it isn't shown.</summary>
    public static string Text(string path)
    {
        GameObject go = Commands.Find(path);
        return go == null ? null : go.GetComponent<UILabel>().text;
    }

    public static bool Shown(string path) { return Commands.Find(path) != null; }

    public static T Get<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    public static void LoginAsGuest(string name = "Sam")
    {
        Do("PlayFabManager LoginAsGuest " + name);
        Wait(5);
    }

    /// <summary>Pays for the cards and waits through the countdown until play starts.</summary>
    public static void PlayCards(int count)
    {
        Do("GameManager SelectNumberOfCards " + count);
        Wait(14);
    }

    public static void NoExceptions() { Assert.Empty(EngineHost.exceptions); }

    /// <summary>What the program prints while the action runs.</summary>
    public static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>The backend's record of the logged-in player (or of playFabId), as kept in playfab.json.</summary>
    public static JsonElement Account(string playFabId = null)
    {
        playFabId = playFabId ?? PlayFabManager.instance.playFabID;
        using (JsonDocument records = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "playfab.json"))))
            return records.RootElement.EnumerateArray().First(a => a.GetProperty("PlayFabId").GetString() == playFabId).Clone();
    }
}
