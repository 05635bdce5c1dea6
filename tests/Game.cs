using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one static world and the game listens on one port: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the game the way the host does: its commands, then frames.</summary>
public static class Game
{
    public static readonly string Root = FindRoot();

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "bin"))) dir = dir.Parent;
        return dir.FullName;
    }

    static Game()
    {
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("NETSH_RULES", Path.Combine(Path.GetTempPath(), $"netsh-rules-{Environment.ProcessId}"));
    }

    public static void Start(string scene)
    {
        Host.Start(scene);
        Host.Run(0.02f);
    }

    /// <summary>Each command as typed, then one frame; "wait S" runs S seconds of frames.</summary>
    public static void Do(params string[] commands)
    {
        foreach (var c in commands)
        {
            if (c.StartsWith("wait ")) Host.Run(float.Parse(c.Substring(5), System.Globalization.CultureInfo.InvariantCulture));
            else
            {
                string output = Host.Execute(c);
                Assert.True(output == null, output);
                Host.Run(0.02f);
            }
        }
    }

    /// <summary>Runs frames, with a short real pause each, until the condition holds or the seconds run out.</summary>
    public static bool Until(Func<bool> condition, float seconds = 10)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            Host.Run(0.02f);
            System.Threading.Thread.Sleep(2);
        }
        return true;
    }

    public static GameObject Find(string name) => Host.Find(name);
    public static bool Active(string name) => Find(name)?.activeInHierarchy == true;
    public static string Text(string name) => Find(name).GetComponentInChildren<Text>().text;
    public static Color Colour(string name) => Find(name).GetComponent<Image>().color;
    public static bool Interactable(string name) => Find(name).GetComponent<Selectable>().interactable;
}

/// <summary>Tests that sign in: the contest server's stand-in on a free port, the launcher pointed at it.</summary>
public abstract class WithContestServer : IDisposable
{
    protected readonly ContestServer server;

    public static int FreePort()
    {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    protected WithContestServer()
    {
        int port = FreePort();
        server = new ContestServer(port);
        server.Start();
        Scenes.ContestServerUrl = $"http://127.0.0.1:{port}/api";
    }

    public void Dispose() => server.Stop();
}
