/*
 * Acts as a team's program over TCP on port 8747. It connects by retrying while game frames run,
 * reads each view and writes back one command. A view is a header whose first number is the row
 * count, then the grid rows, then status lines; Rows, Lines and NextMove parse this layout.
 * PlayToBase loops reading, choosing with NextMove and sending, until the connection closes or a
 * view starting 0 0 0 0 0 arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

/// <summary>A student's program: connects to port 8747, reads each view and answers one command.</summary>
public sealed class StageClient : IDisposable
{
    readonly TcpClient tcp = new TcpClient();
    public string View = "";

    public StageClient()
    {
        // The game's listener may not be up yet. Each refused connect returns false, so Until runs
        // another frame and tries again for up to ten seconds.
        Assert.True(Game.Until(() => { try { tcp.Connect("127.0.0.1", 8747); return true; } catch (SocketException) { return false; } }));
    }

    public bool Closed { get; private set; }
    public bool HasData => tcp.Available > 0;

    /// <summary>Runs frames until a view (or the end) arrives.</summary>
    public string Read(float seconds = 30)
    {
        var buffer = new byte[8192];
        // Poll being readable with no bytes available marks a closed peer, which also ends the
        // wait.
        Assert.True(Game.Until(() => tcp.Available > 0 || Poll(), seconds), "no view arrived");
        // No bytes after the wait means the game closed the socket: Closed is set and the view
        // becomes empty.
        if (tcp.Available == 0) { Closed = true; return View = ""; }
        // A view is taken from a single read of at most 8192 bytes.
        int n = tcp.GetStream().Read(buffer, 0, buffer.Length);
        return View = Encoding.UTF8.GetString(buffer, 0, n);
    }
    bool Poll() => tcp.Client.Poll(0, SelectMode.SelectRead) && tcp.Available == 0;

    public void Send(string command) => tcp.GetStream().Write(Encoding.UTF8.GetBytes(command));

    public void Dispose() => tcp.Dispose();

    public string[] Rows => View.Split('\n').Skip(1).Take(int.Parse(View.Split(' ')[0])).ToArray();
    public string[] Lines => View.Split('\n');

    /// <summary>The next command towards the enemy base X: a shortest path over G and S, then fire.</summary>
    public string NextMove()
    {
        var grid = Rows.Select(r => r.Split(' ')).ToArray();
        int rows = grid.Length, cols = grid[0].Length;
        // The line right after the grid is the own tank's status, such as A 100 R 1 0, and its
        // third field is the heading.
        string heading = Lines[rows + 1].Split(' ')[2];
        (int r, int c) me = default, x = default;
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                if (grid[r][c] == "A") me = (r, c);
                if (grid[r][c] == "X") x = (r, c);
            }
        var dirs = new (string d, int dr, int dc)[] { ("U", -1, 0), ("R", 0, 1), ("D", 1, 0), ("L", 0, -1) };
        // If X is next to the tank, fire, turning first when the heading differs.
        foreach (var (d, dr, dc) in dirs)
            if (me.r + dr == x.r && me.c + dc == x.c) return d == heading ? "F" : $"{d} F";
        // Breadth-first search from the tank to any cell next to X.
        var previous = new Dictionary<(int, int), ((int, int) from, string d)> { [me] = (me, null) };
        var queue = new Queue<(int r, int c)>(new[] { me });
        while (queue.Count > 0)
        {
            var cell = queue.Dequeue();
            // Breadth-first order makes the first cell found next to X a nearest one. The path is
            // walked back to its first step, which is taken with A after a turn if needed; only G
            // and S cells are entered.
            if (Math.Abs(cell.r - x.r) + Math.Abs(cell.c - x.c) == 1)
            {
                string first = null;
                for (var at = cell; at != me; at = previous[at].from) first = previous[at].d;
                return first == heading ? "A" : $"{first} A";
            }
            foreach (var (d, dr, dc) in dirs)
            {
                var next = (cell.r + dr, cell.c + dc);
                if (next.Item1 < 0 || next.Item2 < 0 || next.Item1 >= rows || next.Item2 >= cols || previous.ContainsKey(next)) continue;
                string t = grid[next.Item1][next.Item2];
                if (t != "G" && t != "S") continue;
                previous[next] = (cell, d);
                queue.Enqueue(next);
            }
        }
        // When no cell next to X can be reached, the move is S.
        return "S";
    }

    /// <summary>Plays one stage to the end; returns the turns played.</summary>
    public int PlayToBase()
    {
        int turns = 0;
        // Stops on a closed connection (an empty view) or a view starting 0 0 0 0 0, counting only
        // the turns answered.
        while (Read().Length > 0 && !View.StartsWith("0 0 0 0 0"))
        {
            Send(NextMove());
            turns++;
        }
        return turns;
    }
}
