// Stand-in for the contest's sign-in and result server (not that server): a plain HTTP server on
// 127.0.0.1 with its teams in teams.json beside it, written from AuthController and ScoreRegister.
//   GET  BASE/check?type=auth&contestId=..&leagueId=..&teamId=..&teamToken=..  -> the team's data
//   POST BASE/result  {contestId, leagueId, clientId, gameResult: [{teamId, teamToken, point}], hash}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public class ContestServer
{
    readonly HttpListener listener = new HttpListener();
    readonly JsonArray teams;
    /// <summary>One line per answered request, as printed.</summary>
    public readonly List<string> Log = new List<string>();

    public ContestServer(int port, string teamsFile = null)
    {
        teams = JsonNode.Parse(File.ReadAllText(teamsFile ?? Path.Combine(AppContext.BaseDirectory, "teams.json"))).AsArray();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    public void Start()
    {
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try { Answer(listener.GetContext()); }
                catch (Exception) when (!listener.IsListening) { }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Close();

    JsonNode Team(string id, string token) =>
        teams.FirstOrDefault(t => (string)t["teamId"] == id && (string)t["teamToken"] == token);

    void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        int status;
        JsonObject body;
        string path = request.Url.AbsolutePath;
        if (request.HttpMethod == "GET" && path.EndsWith("/check") && request.QueryString["type"] == "auth")
        {
            var q = request.QueryString;
            var team = Team(q["teamId"], q["teamToken"]);
            Record($"check contest={q["contestId"]} league={q["leagueId"]} team={q["teamId"]} -> {(team == null ? "refused" : "ok")}");
            if (team == null) { status = 401; body = new JsonObject { ["success"] = "false", ["message"] = "unknown team or token" }; }
            else
            {
                status = 200;
                var users = new JsonArray(team["members"].AsArray().Select(m => (JsonNode)new JsonObject { ["name"] = (string)m["name"], ["resNo"] = (string)m["resNo"] }).ToArray());
                body = new JsonObject
                {
                    ["success"] = "true", ["message"] = "ok",
                    ["data"] = new JsonObject { ["teamName"] = (string)team["teamName"], ["clssName"] = (string)team["clssName"], ["userList"] = users },
                };
            }
        }
        else if (request.HttpMethod == "POST" && path.EndsWith("/result"))
        {
            (status, body) = Result(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
        }
        else { status = 404; body = new JsonObject { ["success"] = "false", ["message"] = "not found" }; }

        byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=UTF-8";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    (int, JsonObject) Result(string json)
    {
        JsonNode result;
        try { result = JsonNode.Parse(json); }
        catch (JsonException) { return (400, new JsonObject { ["success"] = "false", ["message"] = "bad json" }); }
        var entry = result["gameResult"]?[0];
        string contest = (string)result["contestId"], league = (string)result["leagueId"];
        string id = (string)entry?["teamId"], token = (string)entry?["teamToken"];
        int point = (int?)entry?["point"] ?? 0;
        if (Team(id, token) == null)
        {
            Record($"result team={id} -> refused: unknown team");
            return (401, new JsonObject { ["success"] = "false", ["message"] = "unknown team or token" });
        }
        string expected = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes($"{contest},{league},[{id},{token},{point}],")));
        if ((string)result["hash"] != expected)
        {
            Record($"result team={id} -> refused: hash mismatch");
            return (400, new JsonObject { ["success"] = "false", ["message"] = "hash mismatch" });
        }
        Record($"result contest={contest} league={league} team={id} point={point} -> recorded");
        return (200, new JsonObject { ["success"] = "true", ["message"] = "recorded" });
    }

    void Record(string line)
    {
        lock (Log) Log.Add(line);
        Console.WriteLine(line);
    }

    public static void Main(string[] args)
    {
        var server = new ContestServer(args.Length > 0 ? int.Parse(args[0]) : 18080);
        server.Start();
        Console.WriteLine($"contest server stand-in on 127.0.0.1:{(args.Length > 0 ? args[0] : "18080")}");
        Thread.Sleep(Timeout.Infinite);
    }
}
