/*
 * Plays stage 1 in practice mode through a StageClient, drives it until the base is hit, then
 * checks the cleared popup, the star count, the turn counter and the scene changes made by Retry,
 * Options, Resume and Return. The Practice helper always leaves the game in PlayStageScene before
 * a client is created.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class StageTests
{
    static StageClient Practice(int stage)
    {
        Game.Start("StageScene");
        // The short wait lets the scene switch finish before the speed button is clicked.
        Game.Do($"click Stage {stage}", "wait 0.1", "click Speed 5");
        Assert.Equal("PlayStageScene", Engine.ActiveScene);
        return new StageClient();
    }

    [Fact]
    public void PracticeStageEndsWithStarsWhenTheBaseIsHit()
    {
        using var client = Practice(1);
        Assert.Equal("Stage 1", Game.Text("Stage Name"));
        Assert.StartsWith("<초기 입력데이터>\n", Game.Text("Bottom Frame"));
        client.Read();
        // The client must Read before View and Lines hold anything.
        Assert.StartsWith("8 8 1 1 0\n", client.View);
        Assert.Equal("A 100 R 1 0", client.Lines[9]);
        Assert.Equal("X 10", client.Lines[10]);
        Assert.Null(Game.Find("Preview Tank(Clone)"));
        Assert.Equal("Stage 1", Game.Text("Stage Name"));

        // Starts at 1 to count the Send just below, since PlayToBase returns only the turns it
        // plays itself.
        int turns = 1;
        client.Send(client.NextMove());
        turns += client.PlayToBase();
        Assert.StartsWith("0 0 0 0 0", client.View);
        Assert.True(Game.Until(() => Game.Active("Popup")));
        Assert.Equal(3, GameManager.manager.GetCurrentStars());
        Assert.Equal(Color.white, Game.Colour("Star 3"));
        Assert.True(Game.Active("Cleared Image"));
        // A time scale of zero shows that the result popup has frozen the game.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(turns.ToString(), Game.Text("Turn Count"));

        Game.Do("click Retry", "wait 0.1");
        Assert.Equal("PlayStageScene", Engine.ActiveScene);
        Assert.True(Game.Active("Notification"));
        Game.Do("click Options");
        Assert.True(Game.Active("Options Panel"));
        // Opening Options pauses the game, and Resume returns it to WAITING with normal time, so
        // both are checked in that order.
        Assert.Equal(STATE.PAUSED, GameManager.manager.GetState());
        Game.Do("click Resume");
        Assert.Equal(STATE.WAITING, GameManager.manager.GetState());
        Assert.Equal(1f, Time.timeScale);
        Game.Do("click Options", "click Return", "wait 0.1");
        Assert.Equal("StageScene", Engine.ActiveScene);
    }
}
