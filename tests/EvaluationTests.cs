/*
 * Runs evaluation mode end to end against the ContestServer from the base class. StartEvaluation
 * signs in, confirms, picks stage 0 at speed 5 and connects a StageClient. PlayRun answers each
 * view until the closing message shows. The first test expects stages 1 to 5 played in trials 0
 * and 1, three stars each and 125 posted to the server. The second checks that a failed stage ends
 * the run and that the message depends on whether the result post reached the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EvaluationTests : WithContestServer
{
    static StageClient StartEvaluation(string id, string key)
    {
        Game.Start("LauncherScene");
        // This uses the same launcher sign-in path as SignInTests, then Yes on the confirm popup.
        // Afterwards the game manager must be in MODE.EVALUTION.
        Game.Do("click Stage", $"type TeamID {id}", $"type TeamKey {key}", "click Start");
        Assert.True(Game.Until(() => Game.Active("Confirm Popup")));
        Game.Do("click Yes", "wait 0.1", "click Stage 0", "wait 0.1", "click Speed 5");
        Assert.Equal(MODE.EVALUTION, GameManager.manager.GetMode());
        return new StageClient();
    }

    /// <summary>Answers every view until the run's closing message shows; returns the (stage, trial) of each view.</summary>
    static List<(int, int)> PlayRun(StageClient client)
    {
        var played = new List<(int, int)>();
        bool skip = false;
        while (true)
        {
            // Waits up to 120 seconds for any of three events: a view for the client, the run's
            // closing message, or the Skip button shown after a stage.
            Assert.True(Game.Until(() => client.HasData || Game.Active("Static Message") || Game.Active("Skip"), 120));
            if (Game.Active("Static Message")) return played;
            if (Game.Active("Skip"))
            {
                Assert.True(Game.Active("Eval Success"));
                // The skip flag toggles on each Skip screen, so the button is clicked on every
                // other one. The rest of the time the test waits up to 10 seconds for the screen
                // to leave by itself; both paths must still lead on to the next view.
                if (skip = !skip) Game.Do("click Skip");
                else Assert.True(Game.Until(() => !Game.Active("Skip"), 10));
                continue;
            }
            client.Read();
            // Stage and trial are read after the view arrives, so they name the play that view
            // belongs to.
            played.Add((GameManager.manager.GetCurrentStage(), GameManager.manager.GetTrial()));
            // The base falls on this turn, so each stage ends on turn 1 with three stars.
            Game.Find("Game Controller").GetComponent<GameController>().turretB = 0;
            client.Send("S");
        }
    }

    [Fact]
    public void EvaluationPlaysEveryStageTwiceAndPostsTheTotal()
    {
        using var client = StartEvaluation("TEAM02", "KEY02");
        var played = PlayRun(client);
        var expected = Enumerable.Range(1, 5).SelectMany(s => new[] { (s, 0), (s, 1) }).ToList();
        Assert.Equal(expected, played);
        Assert.True(Game.Until(() => Game.Text("Static Message") == "결과 전송이\n완료되었습니다."));
        Assert.True(Game.Active("Main"));
        // This is 125 points over five stages, each kept at three stars.
        Assert.Equal(125, GameManager.manager.GetTotalScore());
        // Entry 0 stays 0, and entries 1 to 5 hold the three stars of each stage.
        Assert.Equal(new[] { 0, 3, 3, 3, 3, 3 }, GameManager.manager.GetTotalStars());
        Assert.Contains("result contest=CT00000026 league=LG00000110 team=TEAM02 point=125 -> recorded", server.Log);
        Assert.Equal("Stage 1\nStage 2\nStage 3\nStage 4\nStage 5\n", Game.Text("Eval Stage List"));

        Game.Do("click Main", "wait 0.1");
        Assert.Equal("StageScene", Engine.ActiveScene);
    }

    [Fact]
    public void FailedStageEndsTheRunAndReportsWhetherTheServerAnswered()
    {
        using var client = StartEvaluation("<MASTER_ID>", "<MASTER_KEY>");
        // One view is read and the socket is then closed without an answer. This fails the first
        // stage, which ends the whole run, and the master account posts no result line.
        client.Read();
        client.Dispose();
        Assert.True(Game.Until(() => Game.Active("Static Message")));
        Assert.Equal("평가 진행이\n종료되었습니다.", Game.Text("Static Message"));
        Assert.True(Game.Active("Eval Failed"));
        Assert.Empty(server.Log.Where(l => l.StartsWith("result")));

        using var second = StartEvaluation("TEAM01", "KEY01");
        // Stopping the server before the stage fails makes the result post fail, which shows the
        // communication-failure message instead.
        server.Stop();
        second.Read();
        second.Dispose();
        Assert.True(Game.Until(() => Game.Active("Static Message")));
        Assert.Equal("전송 실패\n서버와 통신할 수 없습니다.", Game.Text("Static Message"));
    }
}
