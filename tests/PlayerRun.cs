using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The player started as a user starts it, on a fresh copy of its folder, driven by typed commands.
/// </summary>
sealed class PlayerRun : IDisposable
{
    public static readonly string PlayerDir = typeof(PlayerRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "PlayerDir").Value;

    public readonly string Root;
    readonly List<string> lines = new List<string>();
    Process process;

    /// <param name="tracker">tracker.txt for the helper: the tracker's name, then samples; null for no tracker.</param>
    public PlayerRun(string tracker = null)
    {
        Root = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
        foreach (string dir in Directory.GetDirectories(PlayerDir, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(PlayerDir, Root + "/"));
        foreach (string file in Directory.GetFiles(PlayerDir, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(PlayerDir, Root + "/"));
        foreach (string dir in new[] { "Saves", "Player_Data", "YOUR_RECORD", "YOUR_RESOURCES" })
        {
            if (Directory.Exists(Path.Combine(Root, dir)))
                Directory.Delete(Path.Combine(Root, dir), true);
        }
        File.Delete(Path.Combine(Root, "EyeMoTMouse", "tracker.txt"));
        if (tracker != null)
            File.WriteAllText(Path.Combine(Root, "EyeMoTMouse", "tracker.txt"), tracker + "\n");
    }

    public string Output { get { lock (lines) return string.Join("\n", lines); } }

    public bool Exited => process.WaitForExit(0);

    /// <summary>Starts the player (again, keeping its folder), with the commands to run first.</summary>
    public PlayerRun Start(params string[] commands)
    {
        lock (lines)
            lines.Clear();
        var info = new ProcessStartInfo("mono", "Player.exe")
        {
            WorkingDirectory = Root,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        info.EnvironmentVariables["LD_LIBRARY_PATH"] = Root;
        process = Process.Start(info);
        DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.OutputDataReceived += add;
        process.ErrorDataReceived += add;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return Send(commands);
    }

    /// <summary>Starts with the licence accepted by its Yes button.</summary>
    public PlayerRun StartAccepted(params string[] commands) => Start(new[] { "click Y_Btn" }.Concat(commands).ToArray());

    /// <summary>Starts, accepts the licence and enters the position check once the tracker is named.</summary>
    public PlayerRun StartPositionCheck(params string[] commands) => StartAccepted(new[] { "wait 1", "click startButton", "wait 1" }.Concat(commands).ToArray());

    public PlayerRun Send(params string[] commands)
    {
        foreach (string command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
        return this;
    }

    public void AppendSamples(params string[] samples) => File.AppendAllLines(Path.Combine(Root, "EyeMoTMouse", "tracker.txt"), samples);

    /// <summary>The line that the output holds or comes to hold, waiting up to 30 s.</summary>
    public string WaitFor(Func<string, bool> match, int skip = 0)
    {
        for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 30; Thread.Sleep(20))
        {
            lock (lines)
            {
                string line = lines.Where(match).Skip(skip).FirstOrDefault();
                if (line != null)
                    return line;
            }
        }
        throw new TimeoutException("no such line in:\n" + Output);
    }

    /// <summary>Asks for the named object's state and returns it, field by field; empty if there is none.</summary>
    public Dictionary<string, string> Show(string name)
    {
        string prefix = name + ": ";
        Func<string, bool> answer = l => l.StartsWith(prefix) || l == "no object: " + name;
        int seen;
        lock (lines)
            seen = lines.Count(answer);
        Send("show " + name);
        string line = WaitFor(answer, seen);
        if (!line.StartsWith(prefix))
            return new Dictionary<string, string>();
        return Regex.Matches(line.Substring(prefix.Length), @"(\w+)=(""[^""]*""|\w+\([^)]*\)|\([^)]*\)|\S*)")
            .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'));
    }

    /// <summary>Quits as a user does, or waits for the player to end; false if it did not end.</summary>
    public bool Quit(string command = "quit")
    {
        if (command != null)
            Send(command);
        bool ended = process.WaitForExit(20000);
        process.WaitForExit();
        return ended;
    }

    public string Saved(string key) => File.ReadAllText(Path.Combine(Root, "Saves", key + ".json"));

    public void Dispose()
    {
        if (process != null && !process.HasExited)
            process.Kill();
        Directory.Delete(Root, true);
    }
}
