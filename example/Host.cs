// The host: does what the engine's player would do for this game. It registers a builder per scene,
// runs the frame loop and turns typed commands into clicks, text, keys and axes.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Matches the 0.02 s step of Engine.Frame, so Run(1) runs 50 frames and Main schedules one
    /// frame per 0.02 s of wall-clock time.
    /// </summary>
    public const float FrameSeconds = 0.02f;

    /// <summary>Forgets every object and builds the named scene.</summary>
    public static void Start(string scene)
    {
        // Reset destroys every root and clears invokes, coroutines and input, so nothing from an
        // earlier start reaches the new scene.
        Engine.Reset();
        // After Reset the static field can still point at a destroyed manager, and
        // Scenes.EnsureManager compares it as a raw reference, so without this a scene started on
        // its own would get no game manager.
        GameManager.manager = null;
        // Engine.Scenes ignores case, so "stagescene" also finds StageScene.
        foreach (var pair in Scenes.All) Engine.Scenes[pair.Key] = pair.Value;
        Engine.BuildScene(scene);
    }

    /// <summary>Runs frames for the given seconds, without sleeping.</summary>
    public static void Run(float seconds)
    {
        // Rounds the seconds to whole frames (1 s gives 50) and stops early once Engine.Quit is
        // set.
        for (int i = 0; i < Math.Round(seconds / FrameSeconds) && !Engine.Quit; i++) Engine.Frame();
    }

    /// <summary>Runs one command; returns what it prints, if anything. "wait" is left to the caller.</summary>
    public static string Execute(string line)
    {
        // Splits off only the command word: "type TeamID red team" gives "type" and the rest
        // "TeamID red team", so the typed text keeps its spaces.
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "click":
                var button = Active<Button>(rest);
                if (button == null) return $"no active button {rest}";
                if (!button.IsInteractable()) return $"{rest} is not interactable";
                // Selects the button before its handlers run, so code that reads
                // EventSystem.current.currentSelectedGameObject sees the clicked button.
                EventSystem.current.currentSelectedGameObject = button.gameObject;
                // A failing handler is logged and the command still returns, so the frame loop
                // keeps running.
                try { button.onClick.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                return null;
            case "type":
                string[] parts = rest.Split(' ', 2);
                var field = Active<InputField>(parts[0]);
                if (field == null) return $"no active field {parts[0]}";
                field.text = parts.Length > 1 ? parts[1] : "";
                return null;
            case "key":
                string[] k = rest.Split(' ');
                // The optional second word is parsed with the invariant culture, so "0.5" reads
                // the same on any locale; without it 0 is passed.
                Input.Press(k[0], k.Length > 1 ? float.Parse(k[1], CultureInfo.InvariantCulture) : 0);
                return null;
            case "axis":
                // The value is the last word and the axis name is everything before it, so "axis
                // Mouse X 0.5" sets "Mouse X" to 0.5.
                int cut = rest.LastIndexOf(' ');
                Input.SetAxis(rest.Substring(0, cut), float.Parse(rest.Substring(cut + 1), CultureInfo.InvariantCulture));
                return null;
            case "show":
                return rest.Length == 0 ? ShowAll() : ShowOne(rest);
            case "quit":
                Engine.Quit = true;
                return null;
            default:
                return $"unknown command: {line}";
        }
    }

    static T Active<T>(string name) where T : Component =>
        Engine.All().Where(g => g.name == name && g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

    static string ShowAll()
    {
        var sb = new StringBuilder();
        foreach (var go in Engine.All().Where(g => g.activeInHierarchy))
        {
            // Skips a Text whose parent has an InputField, which is the "Text" child every field
            // gets, so a field's text is listed once, through the field; line breaks show as " |
            // ".
            if (go.GetComponent<InputField>() is InputField f) sb.AppendLine($"{go.name}: {f.text}");
            else if (go.GetComponent<Text>() is Text t && go.transform.parent?.GetComponent<InputField>() == null) sb.AppendLine($"{go.name}: {t.text.Replace("\n", " | ")}");
            if (go.GetComponent<Image>() is Image i) sb.AppendLine($"{go.name} colour: {i.color}");
        }
        // With nothing active the result is an empty string, which Main still prints as a blank
        // line.
        return sb.ToString().TrimEnd();
    }

    /// <summary>The active object so named, else any object so named.</summary>
    public static GameObject Find(string name) =>
        Engine.All().FirstOrDefault(g => g.name == name && g.activeInHierarchy) ?? Engine.All().FirstOrDefault(g => g.name == name);

    static string ShowOne(string name)
    {
        var go = Find(name);
        if (go == null) return $"no object {name}";
        // Because Find falls back to inactive objects, this also describes a hidden object, with
        // "active False" in the text.
        var sb = new StringBuilder($"{go.name}: active {go.activeInHierarchy}, position {go.transform.position}, rotation {go.transform.eulerAngles}");
        if (go.GetComponent<InputField>() is InputField f) sb.Append($", text {f.text}");
        else if (go.GetComponentInChildren<Text>() is Text t) sb.Append($", text {t.text.Replace("\n", " | ")}");
        if (go.GetComponent<Image>() is Image i) sb.Append($", colour {i.color}");
        if (go.GetComponent<Button>() is Button b) sb.Append($", interactable {b.interactable}");
        return sb.ToString();
    }

    /// <summary>The player: frames at the engine's pace, commands from standard input, one a line.</summary>
    public static void Main(string[] args)
    {
        // Only the reader thread adds and only the frame loop takes, so engine objects are touched
        // on the main thread alone.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // End of input queues a quit, so piped commands end the program once they have all
            // run.
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        Start(args.Length > 0 ? args[0] : "LauncherScene");
        var clock = System.Diagnostics.Stopwatch.StartNew();
        double next = 0, resumeAt = 0;
        while (!Engine.Quit)
        {
            Engine.Frame();
            // The time check comes before TryTake, so while a wait runs the next command stays
            // queued.
            while (clock.Elapsed.TotalSeconds >= resumeAt && lines.TryTake(out var line))
            {
                // "wait 1.5" sets resumeAt 1.5 s ahead and ends this frame's commands; frames keep
                // running meanwhile, and Execute never sees the line.
                if (line.StartsWith("wait ")) { resumeAt = clock.Elapsed.TotalSeconds + double.Parse(line.Substring(5), CultureInfo.InvariantCulture); break; }
                if (line.Trim().Length == 0) continue;
                string output = Execute(line);
                if (output != null) Console.WriteLine(output);
            }
            // Due times grow by a fixed 0.02 s from the start, not from when a frame ended, so
            // after a late frame the loop skips sleeping until it catches up.
            next += FrameSeconds;
            double sleep = next - clock.Elapsed.TotalSeconds;
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
        }
        Environment.Exit(0);
    }
}
