/*
 * Covers the launcher scene. This includes the version label and log line, and the mode buttons
 * that turn cyan and open the login or help area. It also covers the help pages with next,
 * previous and tab controls, and the demo tank that runs typed commands on a small grid. Each test
 * types and clicks through Game.Do, then checks state on the components it finds by name.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void LauncherShowsVersionLogsAndOpensTheModeAreas()
    {
        Game.Start("LauncherScene");
        Assert.Equal("v 1.1.1", Game.Text("Version Text"));
        // The log file is read relative to the tests' working directory.
        Assert.Contains("[INFO] version: 1.1.1", File.ReadAllText("battle_torbemex.log"));

        Game.Do("click Stage");
        Assert.Equal(Color.cyan, Game.Colour("Stage"));
        Assert.True(Game.Active("Login Area"));
        Assert.False(Game.Active("Help Area"));

        Game.Do("click Help");
        Assert.Equal(Color.white, Game.Colour("Stage"));
        Assert.Equal(Color.cyan, Game.Colour("Help"));
        Assert.True(Game.Active("Help Area"));
        Assert.False(Game.Active("Login Area"));

        // Battle reuses the login area and only switches the game manager's mode.
        Game.Do("click Battle");
        Assert.True(Game.Active("Login Area"));
        Assert.Equal(MODE.BATTLE, GameManager.manager.GetMode());

        Game.Do("click Exit");
        // Exit raises the engine's Quit flag.
        Assert.True(Engine.Quit);
    }

    [Fact]
    public void HelpPagesFollowNextPreviousAndTabs()
    {
        Game.Start("LauncherScene");
        Game.Do("click Help");
        Assert.True(Game.Active("Help Page 1"));
        Assert.False(Game.Active("Previous"));
        Assert.Equal(Color.cyan, Game.Colour("Tab 1"));

        // Two Next clicks go from page 1 to page 3, which belongs to tab 2.
        Game.Do("click Next", "click Next");
        Assert.True(Game.Active("Help Page 3"));
        Assert.False(Game.Active("Help Page 2"));
        Assert.True(Game.Active("Previous"));
        Assert.Equal(Color.cyan, Game.Colour("Tab 2"));

        // Tab 5 jumps to the last page, 11, where Next is hidden just as Previous is on page 1.
        Game.Do("click Tab 5");
        Assert.True(Game.Active("Help Page 11"));
        Assert.False(Game.Active("Next"));
        Assert.Equal(Color.cyan, Game.Colour("Tab 5"));

        Game.Do("click Previous");
        Assert.True(Game.Active("Help Page 10"));
        Assert.True(Game.Active("Next"));
        Assert.Equal(Color.cyan, Game.Colour("Tab 4"));

        Game.Do("click Tab 1");
        Assert.False(Game.Active("Previous"));
    }

    [Fact]
    public void HelpTabHighlightFollowsEveryPage()
    {
        Game.Start("LauncherScene");
        Game.Do("click Help");
        var help = Game.Find("Help Area").GetComponent<HelpController>();
        // Maps each zero-based page to its tab: one page for tab 1, two for tab 2, five for tab 3,
        // two for tab 4 and one for tab 5, eleven pages in all.
        int[] tabOfPage = { 1, 2, 2, 3, 3, 3, 3, 3, 4, 4, 5 };
        for (int page = 0; page < tabOfPage.Length; page++)
        {
            help.MoveToPage(page);
            for (int tab = 1; tab <= 5; tab++)
                Assert.Equal(tab == tabOfPage[page] ? Color.cyan : Color.white, Game.Colour($"Tab {tab}"));
        }
        // Opening the demo leaves no tab highlighted.
        help.ClickDemoButton();
        Assert.All(Enumerable.Range(1, 5), tab => Assert.Equal(Color.white, Game.Colour($"Tab {tab}")));
    }

    /// <summary>
    /// Types the command, submits it, then waits long enough for the tank to act.
    /// </summary>
    static void Command(string command, float seconds)
    {
        Game.Do($"type Command {command}", "click Submit");
        Game.Do($"wait {seconds}");
    }

    [Fact]
    public void DemoTankMovesTurnsFiresAndStaysOnItsGrid()
    {
        Game.Start("LauncherScene");
        Game.Do("click Help", "click Demo");
        var tank = Game.Find("Demo Tank").GetComponent<DemoTank>();

        Command("A", 0.5f);
        // Submit stays disabled while a command runs. Half a second into the move it is still off;
        // a second later the tank has moved one cell along x and the button is back on.
        Assert.False(Game.Interactable("Submit"));
        Game.Do("wait 1");
        Assert.True(Game.Interactable("Submit"));
        Assert.Equal(new[] { 1, 0 }, tank.currentPosition);
        Assert.True(new Vector3(1, 0, 0) == tank.transform.position);

        // U turns the tank to heading 0, then A moves it one cell up to (1, 1).
        Command("U A", 3);
        Assert.Equal(new[] { 1, 1 }, tank.currentPosition);
        Assert.Equal(0f, tank.transform.eulerAngles.y, 3);

        // After turning left, the first A reaches x = 0. The second A, from the edge, does not
        // move the tank, and Submit is usable again within 0.2 s.
        Command("L", 2);
        Command("A", 1.5f);
        Command("A", 0.2f);
        Assert.Equal(new[] { 0, 1 }, tank.currentPosition);
        Assert.True(Game.Interactable("Submit"));

        // F spawns a missile with a blast effect, and the missile is gone within a second. F S
        // fires a smart missile instead.
        Command("F", 0.1f);
        Assert.NotNull(Game.Find("Missile(Clone)"));
        Assert.NotNull(Game.Find("Blast(Clone)"));
        Game.Do("wait 1");
        Assert.Null(Game.Find("Missile(Clone)"));
        Command("F S", 0.1f);
        Assert.NotNull(Game.Find("Smart Missile(Clone)"));
        Game.Do("wait 1");

        // G with or without a phrase, S, and a bare G each finish within 0.1 s and re-enable
        // Submit.
        Command("G TIMEISGOLD", 0.1f);
        Assert.True(Game.Interactable("Submit"));
        Command("S", 0.1f);
        Assert.True(Game.Interactable("Submit"));
        Command("G", 0.1f);
        Assert.True(Game.Interactable("Submit"));

        // An empty command leaves the command field usable.
        Game.Do("type Command", "click Submit");
        Assert.True(Game.Interactable("Command"));
    }

    [Fact]
    public void DemoTankFrontCellFollowsHeading()
    {
        Game.Start("LauncherScene");
        Game.Do("click Help", "click Demo");
        var tank = Game.Find("Demo Tank").GetComponent<DemoTank>();
        // From (2, 2) each heading's front cell is one step along it: U raises y, R raises x, D
        // lowers y and L lowers x.
        tank.currentPosition = new[] { 2, 2 };
        string[] turns = { "U", "R", "D", "L" };
        int[][] fronts = { new[] { 2, 3 }, new[] { 3, 2 }, new[] { 2, 1 }, new[] { 1, 2 } };
        for (int i = 0; i < 4; i++)
        {
            tank.Pivot(turns[i], "", "");
            Assert.Equal(fronts[i], tank.GetFrontPosition());
        }
        // At (3, 3) facing R, Accelerate leaves the tank where it is, so that front cell is off
        // the grid.
        tank.currentPosition = new[] { 3, 3 };
        tank.Pivot("R", "", "");
        tank.Accelerate();
        Assert.Equal(new[] { 3, 3 }, tank.currentPosition);
    }
}
