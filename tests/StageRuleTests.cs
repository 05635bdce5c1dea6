/*
 * Plays single practice stages through a StageClient and checks the rules from both sides: the
 * view text the client receives, and the state of the map, game controller and player tank.
 * Practice loads the stage scene, picks a stage at speed 5 and reads the first view. Answer sends
 * one command and returns the next view. ReachedEnd sets stage, turn and base health and then
 * calls the controller's non-public end check by reflection, so turn limits and stars can be
 * tabled without playing.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StageRuleTests
{
    static StageClient Practice(int stage)
    {
        Game.Start("StageScene");
        Game.Do($"click Stage {stage}", "wait 0.1", "click Speed 5");
        var client = new StageClient();
        client.Read();
        return client;
    }

    static GameController Controller => Game.Find("Game Controller").GetComponent<GameController>();
    static MapController Map => Game.Find("Map Controller").GetComponent<MapController>();
    static Tank Player => Controller.players[0].GetComponent<Tank>();

    static string Answer(StageClient client, string command)
    {
        client.Send(command);
        return client.Read();
    }

    [Fact]
    public void ViewListsOwnAllyBaseAndEnemyLines()
    {
        using var client = Practice(5);
        var lines = client.Lines;
        // The view is a header, then 20 rows of 20 cells, then one status line per unit: own tank
        // A, ally H, enemies E1 to E3 and base X.
        Assert.Equal("20 20 2 4 0", lines[0]);
        Assert.Equal(20, client.Rows.Length);
        Assert.All(client.Rows, r => Assert.Equal(20, r.Split(' ').Length));
        Assert.Equal("H", client.Rows[19].Split(' ')[0]);
        Assert.Equal("A", client.Rows[18].Split(' ')[0]);
        Assert.Equal(new[] { "X", "E1" }, new[] { client.Rows[0].Split(' ')[19], client.Rows[1].Split(' ')[19] });
        Assert.Equal(new[] { "A 100 R 1 0", "H 10", "E1 10", "E2 10", "E3 10", "X 10" }, lines.Skip(21).ToArray());
    }

    [Fact]
    public void DecodingThePhraseNextToAFacilityGivesMissiles()
    {
        using var client = Practice(1);
        // A facility F is placed at (0, 2), next to the tank's start at (0, 1).
        Map.SetMap(0, 2, "F");
        // After C, the header reads 8 8 1 1 1 and the last line holds the coded phrase.
        string view = Answer(client, "C");
        Assert.StartsWith("8 8 1 1 1\n", view);
        // A wrong phrase leaves the tank's status line unchanged.
        Answer(client, "G WRONGANSWER");
        Assert.Equal("A 100 R 1 0", client.Lines[9]);
        Assert.Equal(1, Player.turn);

        // Each letter is shifted by 17: coded[i] equals origin[(i + 17) % 26]. So decoding finds a
        // letter's index in coded and takes the same index in origin, and R maps back to A.
        const string origin = "ABCDEFGHIJKLMNOPQRSTUVWXYZ", coded = "RSTUVWXYZABCDEFGHIJKLMNOPQ";
        string phrase = new string(client.Lines.Last().Select(c => origin[coded.IndexOf(c)]).ToArray());
        Answer(client, "G " + phrase);
        // The right phrase turns the status line from A 100 R 1 0 into A 100 R 2 1, and the
        // command box masks the phrase as ***.
        Assert.Equal("A 100 R 2 1", client.Lines[9]);
        Assert.Equal("G ***", Game.Text("Command Box"));
    }

    [Fact]
    public void TankMovesOnlyIntoGroundOrSand()
    {
        using var client = Practice(1);
        // With a rock R at (1, 1), A leaves the tank at (0, 1).
        Map.SetMap(1, 1, "R");
        Answer(client, "A");
        Assert.Equal(new[] { 0, 1 }, Player.GetPosition());
        Assert.Equal(1, Player.turn);
        // Sand can be entered: the tank reaches (1, 1), the cell it left becomes G and the new one
        // reads A1.
        Map.SetMap(1, 1, "S");
        Answer(client, "A");
        Assert.Equal(new[] { 1, 1 }, Player.GetPosition());
        Assert.Equal("G", Map.GetThing(0, 1));
        Assert.Equal("A1", Map.GetThing(1, 1));
        // Headings are in degrees, so D gives 180 and L gives 270.
        Answer(client, "D A");
        Assert.Equal(new[] { 1, 0 }, Player.GetPosition());
        Assert.Equal(180, Player.heading);
        Answer(client, "L L");
        Assert.Equal(270, Player.heading);
    }

    [Fact]
    public void SmartMissilesHitEnemyTanksAndMissilesHitTrees()
    {
        using var client = Practice(2);
        var b1 = Controller.players[1].GetComponent<Tank>();
        Assert.Contains("E1 10", client.Lines);
        // Enemy B1 is moved to (1, 1) on both the map and its Tank.
        Map.SetMap(6, 5, "G");
        Map.SetMap(1, 1, "B1");
        b1.InitPlayerPosition(new[] { 1, 1 });

        // A plain missile F leaves B1 at 10 health and uses up the tank's only missile. The smart
        // missile F S then destroys B1, clearing its map cell, its players slot and its E1 line.
        Answer(client, "F");
        Assert.Equal(10, b1.health);
        Assert.Equal(0, Player.missiles);
        Answer(client, "F S");
        Assert.Null(Controller.players[1]);
        Assert.Equal("G", Map.GetThing(1, 1));
        Assert.DoesNotContain("E1 10", client.Lines);
        Assert.StartsWith("8 8 1 1 0", client.View);

        // A plain missile turns a tree T into ground.
        Player.missiles = 1;
        Map.SetMap(1, 1, "T");
        Answer(client, "F");
        Assert.Equal("G", Map.GetThing(1, 1));
    }

    static bool ReachedEnd(int stage, int turn, bool baseHit = true)
    {
        GameManager.manager.SetCurrentStage(stage);
        Player.turn = turn;
        // turretB at 0 means the enemy base has fallen; 10 leaves it standing.
        Controller.turretB = baseHit ? 0 : 10;
        return (bool)typeof(GameController).GetMethod("ReachedEnd", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Controller, null);
    }

    [Fact]
    public void TurnLimitsAndStarsPerStage()
    {
        using var client = Practice(1);
        // Each row is stage, final turn and expected stars, taken at the edges. Stage 2, for
        // example, gives 3 stars up to turn 13, 2 up to 30, 1 up to 45 and none from 46.
        int[][] cases =
        {
            new[] { 1, 49, 3 }, new[] { 1, 50, 0 },
            new[] { 2, 13, 3 }, new[] { 2, 14, 2 }, new[] { 2, 30, 2 }, new[] { 2, 31, 1 }, new[] { 2, 45, 1 }, new[] { 2, 46, 0 },
            new[] { 3, 19, 3 }, new[] { 3, 20, 2 }, new[] { 3, 25, 2 }, new[] { 3, 26, 1 }, new[] { 3, 28, 1 }, new[] { 3, 29, 0 },
            new[] { 4, 21, 3 }, new[] { 4, 22, 2 }, new[] { 4, 28, 2 }, new[] { 4, 29, 1 }, new[] { 4, 34, 1 }, new[] { 4, 35, 0 },
            new[] { 5, 48, 3 }, new[] { 5, 49, 2 }, new[] { 5, 60, 2 }, new[] { 5, 61, 1 }, new[] { 5, 99, 1 }, new[] { 5, 100, 0 },
        };
        foreach (var c in cases)
        {
            Assert.True(ReachedEnd(c[0], c[1]));
            Assert.Equal(c[2], GameManager.manager.GetCurrentStars());
        }
        // If the base is still standing, a stage ends only at its limit: turn 50 for stage 1 and
        // 100 for stage 5.
        Assert.False(ReachedEnd(1, 49, false));
        Assert.True(ReachedEnd(1, 50, false));
        Assert.False(ReachedEnd(5, 99, false));
        Assert.True(ReachedEnd(5, 100, false));

        Assert.True(ReachedEnd(1, 10));
        // With turretA also at 0 the stage still ends, but it earns no stars even at turn 10.
        Controller.turretA = 0;
        Assert.True(ReachedEnd(1, 10));
        Assert.Equal(0, GameManager.manager.GetCurrentStars());
    }

    [Fact]
    public void EvaluationKeepsTheWorseTrialAndAddsItToTheTotal()
    {
        using var client = Practice(1);
        var gm = GameManager.manager;
        // The preset total of 99 is gone after trial 0 of stage 1. From then on, each stage's kept
        // score is added only once trial 1 ends.
        gm.SetMode(MODE.EVALUTION);
        gm.SetTotalScore(99);
        gm.SetTrial(0);
        ReachedEnd(1, 10);
        Assert.Equal(0, gm.GetTotalScore());
        // Three stars on stage 1 are worth 25 points, and two stars on stage 2 are worth 20.
        Assert.Equal(25, gm.GetStageScore(1));
        gm.SetTrial(1);
        ReachedEnd(1, 60);
        // Turn 60 is past stage 1's limit, so the kept score falls to 0.
        Assert.Equal(0, gm.GetStageScore(1));
        Assert.Equal(0, gm.GetTotalScore());

        gm.SetTrial(0);
        ReachedEnd(2, 20);
        Assert.Equal(20, gm.GetStageScore(2));
        gm.SetTrial(1);
        // A better second trial does not raise the two stars kept from the first.
        ReachedEnd(2, 10);
        Assert.Equal(2, gm.GetStageStars(2));
        Assert.Equal(20, gm.GetTotalScore());

        gm.SetTrial(0);
        // With turretA down, stage 3 gives no stars and no points even at turn 5.
        Controller.turretA = 0;
        ReachedEnd(3, 5);
        Assert.Equal(0, gm.GetStageStars(3));
        Assert.Equal(0, gm.GetStageScore(3));
    }

    [Fact]
    public void ClosedOrSilentClientEndsTheStageWithoutStars()
    {
        var client = Practice(1);
        // Closing the socket fails the stage, and the first star is shown gray.
        client.Dispose();
        Assert.True(Game.Until(() => Game.Active("Popup")));
        Assert.True(Game.Active("Failed Image"));
        Assert.Equal(Color.gray, Game.Colour("Star 1"));

        Game.Do("click Retry", "wait 0.1", "click Speed 5");
        using var silent = new StageClient();
        silent.Read();
        // The tank's non-public timeCounting becomes true once it is waiting for an answer. Moving
        // targetTime into the past then makes that wait expire at once.
        Assert.True(Game.Until(() => (bool)typeof(Tank).GetField("timeCounting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Player)));
        // Sixty seconds of silence have passed.
        typeof(Tank).GetField("targetTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Player, DateTime.Now.AddSeconds(-1));
        Assert.True(Game.Until(() => Game.Active("Popup")));
        // A timeout records Time Over as the command and fails the stage.
        Assert.Equal("Time Over", Player.GetCommand());
        Assert.True(Game.Active("Failed Image"));

        Game.Do("click Retry", "wait 0.1", "click Speed 5");
        using var dying = new StageClient();
        dying.Read();
        // With 1 health the stage fails after this answer, and no further view is sent.
        Player.health = 1;
        dying.Send("S");
        Assert.True(Game.Until(() => Game.Active("Popup")));
        Assert.False(dying.HasData);
        Assert.True(Game.Active("Failed Image"));
    }

    [Fact]
    public void ScriptedEnemiesMoveAndWaterSpreads()
    {
        using (var client = Practice(4))
        {
            // On stage 4 the enemies move by script: B1 is at (7, 1) after one turn and B2 at (8,
            // 5) after the next.
            Answer(client, "S");
            Assert.Equal("B1", Map.GetThing(7, 1));
            Answer(client, "S");
            Assert.Equal("B2", Map.GetThing(8, 5));
        }
        using (var client = Practice(5))
        {
            // On stage 5, water spreads to (5, 2) after one turn, and the view shows it at row 19
            // − 2 = 17, column 5.
            Assert.Equal("G", Map.GetThing(5, 2));
            Answer(client, "S");
            Assert.Equal("W", Map.GetThing(5, 2));
            Assert.Equal("B1", Map.GetThing(18, 18));
            Assert.Equal("W", client.Rows[17].Split(' ')[5]);
        }
    }
}
