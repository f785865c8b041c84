// Drives the built start program as a player would: one process and one --data folder per run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Xunit;

public sealed class Player : IDisposable
{
    readonly Process process;
    readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    public readonly List<string> Log = new List<string>();
    public readonly string Data;

    public Player(string data = null, int seed = 1)
    {
        Data = data ?? NewData();
        ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" --data \"" + Data + "\" --seed " + seed)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); else lines.CompleteAdding(); };
        process.BeginOutputReadLine();
    }

    /// <summary>A --data folder holding a save with these keys and values.</summary>
    public static string Saved(params object[] pairs)
    {
        string dir = NewData();
        System.Collections.Hashtable table = new System.Collections.Hashtable();
        for (int i = 0; i < pairs.Length; i += 2) table[pairs[i]] = pairs[i + 1];
        using (FileStream fs = File.Create(Path.Combine(dir, "gameinfo.dat"))) new BinaryFormatter().Serialize(fs, table);
        return dir;
    }

    public System.Collections.Hashtable Save()
    {
        using (FileStream fs = File.OpenRead(Path.Combine(Data, "gameinfo.dat")))
            return (System.Collections.Hashtable)new BinaryFormatter().Deserialize(fs);
    }

    public static string NewData()
    {
        string dir = Path.Combine(Path.GetTempPath(), "lamp-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public void Send(string command)
    {
        process.StandardInput.WriteLine(command);
    }

    public void Wait(double seconds) { Send("wait " + seconds.ToString(CultureInfo.InvariantCulture)); }

    /// <summary>What the screen shows; everything printed before it goes to Log.</summary>
    public string[] Show()
    {
        Send("show");
        List<string> shown = new List<string>();
        foreach (string line in lines.GetConsumingEnumerable())
        {
            if (line == "--") return shown.ToArray();
            if (line.StartsWith("text ") || line.StartsWith("sprite ") || line.StartsWith("camera ") || line.StartsWith("image ")) shown.Add(line);
            else Log.Add(line);
        }
        throw new Exception("the program ended: " + string.Join("\n", Log));
    }

    /// <summary>Ends the program and returns all it logged.</summary>
    public string Quit()
    {
        Send("quit");
        foreach (string line in lines.GetConsumingEnumerable()) Log.Add(line);
        process.WaitForExit();
        return string.Join("\n", Log);
    }

    public string Logged { get { Show(); return string.Join("\n", Log); } }

    public static bool Has(string[] shown, string text) { return shown.Any(l => l.Contains(text)); }

    public static List<float[]> Sprites(string[] shown, string name)
    {
        List<float[]> found = new List<float[]>();
        foreach (string l in shown)
        {
            Match m = Regex.Match(l, @"^sprite (\S+) at \((\S+), (\S+), (\S+)\)");
            if (m.Success && m.Groups[1].Value == name)
                found.Add(new[] { float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) });
        }
        return found;
    }

    /// <summary>How far from the middle of the bar a socket has been seen while playing.</summary>
    public float Farthest;

    /// <summary>
    /// Taps each time a socket lines up under the hanging plug until the screen shows until (by
    /// default the level-completed banner) or the time runs out; coin sockets only when coins.
    /// Returns what was shown last.
    /// </summary>
    public string[] PlayLevel(string until = "LEVEL COMPLETED", double limit = 60, bool coins = true)
    {
        string[] shown = Show();
        for (double t = 0; t < limit; t += 0.02)
        {
            Wait(0.02);
            shown = Show();
            foreach (float[] s in Sprites(shown, "Socket(Clone)").Concat(Sprites(shown, "CoinSocket(Clone)")))
                Farthest = Math.Max(Farthest, Math.Abs(s[0]));
            if (Has(shown, until)) return shown;
            if (LinedUp(shown, coins)) Send("tap");
        }
        return shown;
    }

    /// <summary>A socket will be under the plug once the plug has gone down (plugTime 0.15 s).</summary>
    public static bool LinedUp(string[] shown, bool coins)
    {
        List<float[]> fork = Sprites(shown, "Fork(Clone)");
        if (fork.Count == 0 || Math.Abs(fork[0][1] - 1f) > 0.01f) return false;
        float fx = fork[0][0];
        int way = fx < 0 ? 1 : -1;
        foreach (float[] s in Sprites(shown, "Socket(Clone)").Concat(coins ? Sprites(shown, "CoinSocket(Clone)") : new List<float[]>()))
            if ((fx - s[0]) * way > 0 && Math.Abs(s[0] + way * 2.2f * 0.15f - fx) < 0.1f) return true;
        return false;
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
    }

    /// <summary>Asserts the output held no exception.</summary>
    public static void Clean(string log)
    {
        Assert.DoesNotContain("Exception", log);
        Assert.DoesNotContain("Error:", log);
    }
}
