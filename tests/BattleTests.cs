/*
 * Plays the battle scenes end to end through Game. Each test starts a scene and joins players as
 * StageClient sockets that send INIT, then clicks buttons with Game.Do. It then checks the lobby
 * boxes, the view text each client reads on its turn, tank and panel state, and the result popup.
 * The static properties find controllers by object name on each use, so they follow whichever
 * scene is active after a switch. Place and the reflection writes set positions and deadlines
 * directly instead of playing them out. Several battles can run one after another within a single
 * test.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class BattleTests
{
    static BattleController Lobby => Game.Find("Battle Controller").GetComponent<BattleController>();
    static BGameController Battle => Game.Find("B Game Controller").GetComponent<BGameController>();
    static MapController Map => Game.Find("Map Controller").GetComponent<MapController>();
    static Tank TankOf(int player) => Battle.players[player].GetComponent<Tank>();

    /// <summary>
    /// joined is the number of players already in the lobby, and the wait ends once both team lists
    /// together hold one more. Calls must therefore go one at a time in join order.
    /// </summary>
    static StageClient Join(string name, int joined)
    {
        var client = new StageClient();
        client.Send($"INIT {name}");
        Assert.True(Game.Until(() => Lobby.players["teama"].Count + Lobby.players["teamb"].Count == joined + 1));
        return client;
    }

    /// <summary>
    /// Players join in name order, so the first goes to team A and the second to team B, as the
    /// lobby test shows. The tests then treat index i of the result as Battle.players[i].
    /// </summary>
    static StageClient[] StartBattle(params string[] names)
    {
        Game.Start("BattleScene");
        var clients = names.Select((n, i) => Join(n, i)).ToArray();
        Game.Do("click Go", "wait 0.1", "click Speed 5");
        Assert.Equal("PlayBattleScene", Engine.ActiveScene);
        return clients;
    }

    /// <summary>
    /// The tank's old cell is reset to G before its unique name is written at (x, z), so the map
    /// does not keep it in two places. Only then are its position and heading set.
    /// </summary>
    static void Place(int player, int x, int z, int heading)
    {
        var tank = TankOf(player);
        int[] at = tank.GetPosition();
        Map.SetMap(at[0], at[1], "G");
        Map.SetMap(x, z, tank.uniqueName);
        tank.InitPlayerPosition(new[] { x, z });
        tank.heading = heading;
    }

    [Fact]
    public void LobbyAddsJoinersToAlternateTeamsAndChecksGo()
    {
        Game.Start("BattleScene");
        Game.Do("click Go");
        // With nobody joined, Go raises the alert for no connected players. OK closes it so the
        // next click reaches the lobby.
        Assert.Equal("연결된 플레이어가 없어\n시작할 수 없습니다.", Game.Text("Alert Message"));
        Game.Do("click OK");

        using var a = Join("alexander1", 0);
        var boxA = Lobby.players["teama"][0];
        // The name alexander1 (10 characters) shows as its first 8.
        Assert.Equal("alexande", boxA.GetComponent<UnityEngine.UI.Text>().text);
        // Team A's first box sits at x -510 and team B's first at 510, mirrored about the centre.
        Assert.True(new Vector3(-510, -170, 0) == boxA.transform.localPosition);
        Game.Do("click Go");
        // One player against none, so Go is refused because the teams are uneven.
        Assert.Equal("팀원 수가 대등하지 않아\n시작할 수 없습니다.", Game.Text("Alert Message"));
        Game.Do("click OK");

        using var b = Join("bob", 1);
        Assert.True(new Vector3(510, -170, 0) == Lobby.players["teamb"][0].transform.localPosition);
        using var c = new StageClient();
        c.Send("hello");
        // Its first read starts as it is accepted; a later message must not share it.
        Assert.True(Game.Until(() => GameManager.manager.GetConnectingClient() == 2));
        // The sleep and the half-second wait let the plain hello arrive and be handled. The counts
        // below show it created neither a lobby box nor a third child of Network Controller.
        System.Threading.Thread.Sleep(100);
        Game.Do("wait 0.5");
        Assert.Equal(2, Lobby.players["teama"].Count + Lobby.players["teamb"].Count);
        Assert.Equal(2, Game.Find("Network Controller").transform.childCount);
        // The same connection now joins as the third player, giving team A its second box.
        c.Send("INIT carol");
        Assert.True(Game.Until(() => Lobby.players["teama"].Count == 2));
        // A client that connects and leaves at once takes no slot. Dave, joining with 3 already
        // in, lands at child index 3 with a live socket.
        new StageClient().Dispose();
        using var d = Join("dave", 3);
        Assert.True(Game.Find("Network Controller").transform.GetChild(3).GetComponent<Tank>().socket.Connected);

        // Map 2 sets index 1. The chosen button turns gray and the other shows white.
        Game.Do("click Map 2");
        Assert.Equal(Color.gray, Game.Colour("Map 2"));
        Assert.Equal(Color.white, Game.Colour("Map 1"));
        Assert.Equal(1, GameManager.manager.battleMapIndex);
        Game.Do("click Full Screen");
        Assert.True(Screen.fullScreen);

        // With two players per team, Go now switches to the play scene.
        Game.Do("click Go", "wait 0.1");
        Assert.Equal("PlayBattleScene", Engine.ActiveScene);
    }

    [Fact]
    public void BattleSendsEachSideItsViewAndEndsWhenTheBaseFalls()
    {
        var clients = StartBattle("alice", "bob");
        using var a = clients[0];
        using var b = clients[1];
        a.Read();
        // Lines holds a header, 16 map rows (also in Rows), then the status lines. Take(1) and
        // Skip(17) keep the header and status and drop the rows.
        Assert.Equal(new[] { "16 16 2 2 0", "A 30 R 99 99", "H 50", "E1 30", "X 50" }, a.Lines.Take(1).Concat(a.Lines.Skip(17)));
        // Alice sees H and A in column 0 of rows 15 and 14, and X and E1 in column 15 of rows 0
        // and 1.
        Assert.Equal(new[] { "H", "A" }, new[] { a.Rows[15].Split(' ')[0], a.Rows[14].Split(' ')[0] });
        Assert.Equal(new[] { "X", "E1" }, new[] { a.Rows[0].Split(' ')[15], a.Rows[1].Split(' ')[15] });
        Assert.Equal("alice", Game.Text("Player Name"));

        Place(0, 15, 13, 0);
        // Alice's shot from (15, 13) takes Bob's tank from 30 (her E1 line) to 20, and his panel
        // then shows two blocks.
        a.Send("F S");
        b.Read();
        Assert.Equal(20, TankOf(1).health);
        Assert.Equal("■■", Battle.playerPanels[1].transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text);
        // Labels follow the reader: in Bob's view his own tank is A, with the 20 health set by
        // Alice's shot.
        Assert.Equal(new[] { "16 16 2 2 0", "A 20 L 99 99", "H 50", "E1 30", "X 50" }, b.Lines.Take(1).Concat(b.Lines.Skip(17)));
        // Bob's own H and A sit in column 15 at the top, the corner opposite where Alice sees
        // hers, with X at bottom-left.
        Assert.Equal(new[] { "H", "A", "E1" }, new[] { b.Rows[0].Split(' ')[15], b.Rows[1].Split(' ')[15], b.Rows[2].Split(' ')[15] });
        Assert.Equal("X", b.Rows[15].Split(' ')[0]);

        // Bob passes and Alice reads her next turn. She is then moved to (14, 15) with team B's
        // turret at 10, so her next shot ends the battle.
        b.Send("S");
        a.Read();
        Place(0, 14, 15, 0);
        Battle.turretB = 10;
        a.Send("R F");
        Assert.True(Game.Until(() => Game.Active("Popup")));
        Assert.Equal("Team A 승리\n\n(Team B의 포탑이 파괴되었습니다.)", Game.Text("Result"));
        // Left Arrow marks a team A win and Right Arrow a team B win, as the table in the last
        // test checks.
        Assert.True(Game.Active("Left Arrow"));
        Assert.Equal("", Game.Text("Turret Panel B"));
        // After the end, a client's read is a single line of five zeros instead of a full view.
        Assert.Equal("0 0 0 0 0", a.Read());

        Game.Do("click Return", "wait 0.1");
        Assert.Equal("BattleScene", Engine.ActiveScene);
    }

    [Fact]
    public void DisconnectOrSilenceEndsTheBattleForTheOtherTeam()
    {
        var clients = StartBattle("alice", "bob");
        using var b = clients[1];
        clients[0].Read();
        Game.Do("click Options");
        // Options pauses the game with timeScale 0. Resume restores PLAYING at 1, and Speed 3 sets
        // timeScale to 3.
        Assert.Equal(STATE.PAUSED, GameManager.manager.GetState());
        Assert.Equal(0f, Time.timeScale);
        Game.Do("click Resume");
        Assert.Equal(STATE.PLAYING, GameManager.manager.GetState());
        Assert.Equal(1f, Time.timeScale);
        Game.Do("click Speed 3");
        Assert.Equal(3f, Time.timeScale);

        // Closing Alice's socket ends the battle for team B, with her name as the reason.
        clients[0].Dispose();
        Assert.True(Game.Until(() => Game.Active("Popup")));
        Assert.Equal("Team B 승리\n\n(alice의 연결이 끊어졌습니다.)", Game.Text("Result"));
        Assert.True(Game.Active("Right Arrow"));

        var again = StartBattle("carol", "dave");
        using var c = again[0];
        using var d = again[1];
        c.Read();
        c.Send("S");
        // Carol passes, so it is Dave's turn. Setting his targetTime a second into the past makes
        // his deadline expire at once, and team A wins on his timeout.
        d.Read();
        // Six seconds of silence have passed.
        typeof(Tank).GetField("targetTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(TankOf(1), DateTime.Now.AddSeconds(-1));
        Assert.True(Game.Until(() => Game.Active("Popup")));
        Assert.Equal("Team A 승리\n\n(dave의 응답이 시간을 초과하였습니다.)", Game.Text("Result"));

        var third = StartBattle("erin", "finn");
        using var e = third[0];
        using var f = third[1];
        e.Read();
        e.Send("S");
        // The deadline is forced only after IsTurnPassed turns true, so the timeout lands while
        // Erin's turn is being handed on.
        Assert.True(Game.Until(() => GameManager.manager.IsTurnPassed()));
        // Erin's deadline passes while her turn is still passing on.
        typeof(Tank).GetField("timeCounting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(TankOf(0), true);
        typeof(Tank).GetField("targetTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(TankOf(0), DateTime.Now.AddSeconds(-1));
        Assert.True(Game.Until(() => Game.Active("Popup")));
        Assert.Equal("Team B 승리\n\n(erin의 응답이 시간을 초과하였습니다.)", Game.Text("Result"));
        // Finn received nothing: the timeout ended the battle before his turn's view was sent.
        Assert.False(f.HasData);
    }

    [Fact]
    public void TurnsSkipDestroyedTanksAndEachEndHasItsReason()
    {
        var clients = StartBattle("a1", "b1", "a2", "b2");
        using var all = new Disposer(clients);
        clients[0].Read();
        // Three hits destroy B1. Its slot in players becomes null, team B counts one destroyed and
        // one alive, and its panel turns black.
        for (int i = 0; i < 3; i++) Battle.HitPlayer("B1");
        Assert.Null(Battle.players[1]);
        Assert.Equal((1, 1), (Battle.destroyedB, Battle.aliveB));
        Assert.Equal(Color.black, Battle.playerPanels[1].GetComponent<UnityEngine.UI.Image>().color);
        // When a1 passes, the turn skips destroyed player 1 and goes to a2 at index 2, so b1's
        // socket gets no data.
        clients[0].Send("S");
        clients[2].Read();
        Assert.Equal(2, Battle.currentPlayer);
        Assert.False(clients[1].HasData);
        Assert.Equal("16 16 3 2 0", clients[2].Lines[0]);
        Assert.Contains("A1 29", clients[2].Lines);
        // In a2's view the reader is A at row 12, and teammate a1, at row 14 where the first A
        // stood in the two-player battle, appears as A1.
        Assert.Equal("A", clients[2].Rows[12].Split(' ')[0]);
        Assert.Equal("A1", clients[2].Rows[14].Split(' ')[0]);

        var play = Game.Find("Play Battle Controller").GetComponent<PlayBattleController>();
        // Each row sets one end condition and gives the popup text and whether team A wins.
        // EndStage is called directly, so no play is needed to reach each end.
        var ends = new (Action set, string text, bool aWins)[]
        {
            (() => Battle.turretA = 0, "Team B 승리\n\n(Team A의 포탑이 파괴되었습니다.)", false),
            (() => Battle.destroyedB = 2, "Team A 승리\n\n(Team B의 탱크 2대가 파괴되었습니다.)", true),
            (() => Battle.destroyedA = 2, "Team B 승리\n\n(Team A의 탱크 2대가 파괴되었습니다.)", false),
            (() => Battle.aliveB = 0, "Team A 승리\n\n(Team B의 모든 탱크가 파괴되었습니다.)", true),
            (() => Battle.aliveA = 0, "Team B 승리\n\n(Team A의 모든 탱크가 파괴되었습니다.)", false),
            (() => { Battle.disconnectedPlayer = 3; Battle.nameOfReason = "b2"; }, "Team A 승리\n\n(b2의 연결이 끊어졌습니다.)", true),
            (() => { Battle.timeoutPlayer = 2; Battle.nameOfReason = "a2"; }, "Team B 승리\n\n(a2의 응답이 시간을 초과하였습니다.)", false),
        };
        foreach (var (set, text, aWins) in ends)
        {
            // Every row starts from a state with no end condition: turrets at 50, nothing
            // destroyed, two alive per side, and -1 for no disconnect or timeout. Only set()
            // decides the result.
            Battle.turretA = Battle.turretB = 50;
            Battle.destroyedA = Battle.destroyedB = 0;
            Battle.aliveA = Battle.aliveB = 2;
            Battle.disconnectedPlayer = Battle.timeoutPlayer = -1;
            set();
            play.EndStage();
            Assert.Equal(text, Game.Text("Result"));
            Assert.Equal(aWins, Game.Find("Left Arrow").activeSelf);
            Assert.Equal(!aWins, Game.Find("Right Arrow").activeSelf);
        }
    }

    /// <summary>
    /// Disposes every client when the four-player test ends, since its clients come back as one
    /// array rather than one using per client.
    /// </summary>
    sealed class Disposer : IDisposable
    {
        readonly IDisposable[] items;
        public Disposer(params IDisposable[] items) { this.items = items; }
        public void Dispose() { foreach (var i in items) i.Dispose(); }
    }
}
