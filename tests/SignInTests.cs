/*
 * Tests the launcher's sign-in against the ContestServer that the base class starts on a free
 * port. SignIn fills the team fields, presses Start and waits for the auth step to finish. The
 * tests then check the confirm or error popup, the server's check line, and the scene entered on
 * Yes. An empty field and the master account never reach the server, a battle sign-in switches the
 * league, and a wrong key or a stopped server shows the error popup. Two more tests cover the
 * stage select scene opened directly and the firewall rule check logged at launch.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SignInTests : WithContestServer
{
    static void SignIn(string mode, string id, string key)
    {
        Game.Start("LauncherScene");
        Game.Do($"click {mode}", $"type TeamID {id}", $"type TeamKey {key}", "click Start");
        // Start is disabled right after the click, before the auth step ends.
        Assert.False(Game.Interactable("Start"));
        Assert.True(Game.Until(() => !Game.Active("Auth Controller")));
    }

    [Fact]
    public void KnownTeamConfirmsAndEntersTheStageScene()
    {
        SignIn("Stage", "TEAM02", "KEY02");
        Assert.Equal("고급반 Lee Jiwoo(학번: 2024002)님이 맞으십니까?\n본인이 아닐 경우, 부정행위로 간주될 수 있으니 주의하시기 바랍니다.", Game.Text("Confirm Message"));
        // A stage-mode sign-in leaves isStarter false, while the battle sign-in below sets it.
        Assert.False(GameManager.manager.isStarter);
        // The check carries the contest and league ids, and stage mode uses league LG00000110.
        Assert.Contains("check contest=CT00000026 league=LG00000110 team=TEAM02 -> ok", server.Log);

        Game.Do("click Yes", "wait 0.1");
        Assert.Equal("StageScene", Engine.ActiveScene);
        Assert.Equal("고급반\nLee Jiwoo\n2024002", Game.Text("User Info"));
        Assert.True(Game.Active("Network Controller"));
    }

    [Fact]
    public void SignInBranches()
    {
        SignIn("Stage", "", "KEY01");
        Assert.True(Game.Active("Error Popup"));
        Assert.Equal("인증 정보를 입력해주세요.", Game.Text("Error Message"));
        Game.Do("click Close");
        Assert.True(Game.Interactable("Start"));
        // An empty team id is refused in the launcher: Start comes back and the server log stays
        // empty.
        Assert.Empty(server.Log);

        SignIn("Stage", "<MASTER_ID>", "<MASTER_KEY>");
        Assert.Equal("마스터 계정으로 인증되었습니다.", Game.Text("Confirm Message"));
        Assert.Equal("MASTER", GameManager.manager.GetTeam().GetTeamId());
        Game.Do("click No");
        Assert.False(Game.Active("Confirm Popup"));
        Assert.True(Game.Interactable("Start"));
        Assert.Empty(server.Log);

        // The BS prefix changes the request: the server sees TEAM01 under league LG00000112
        // instead of LG00000111, and isStarter is set.
        SignIn("Battle", "BSTEAM01", "KEY01");
        Assert.True(GameManager.manager.isStarter);
        Assert.Equal("LG00000112", GameManager.manager.leagueId);
        Assert.Contains("check contest=CT00000026 league=LG00000112 team=TEAM01 -> ok", server.Log);
        Game.Do("click Yes", "wait 0.1");
        Assert.Equal("BattleScene", Engine.ActiveScene);

        SignIn("Battle", "TEAM01", "WRONG");
        Assert.Contains("check contest=CT00000026 league=LG00000111 team=TEAM01 -> refused", server.Log);
        Assert.True(Game.Active("Error Popup"));
        Assert.StartsWith("온라인 인증에 실패했습니다.", Game.Text("Error Message"));

        // With the server stopped the check fails, so the error popup shows and no confirm popup
        // appears.
        server.Stop();
        SignIn("Stage", "TEAM01", "KEY01");
        Assert.True(Game.Active("Error Popup"));
        Assert.False(Game.Active("Confirm Popup"));
    }

    [Fact]
    public void StageSelectShowsNoUserPanelWithoutSignInAndItsButtonsWork()
    {
        // Opened directly, the stage scene has no signed-in team, so the user area stays hidden.
        // The network controller still runs in stage mode.
        Game.Start("StageScene");
        Assert.False(Game.Active("User Area"));
        Assert.True(Game.Active("Network Controller"));
        Assert.Equal(MODE.STAGE, GameManager.manager.GetMode());

        Game.Do("click Full Screen");
        Assert.True(Screen.fullScreen);
        Assert.Equal(1920, Screen.width);
        Game.Do("click Full Screen");
        Assert.False(Screen.fullScreen);

        Game.Do("click Back", "wait 0.1");
        Assert.Equal("LauncherScene", Engine.ActiveScene);
        // Going back to the launcher removes the network controller.
        Assert.Null(Game.Find("Network Controller"));

        Game.Start("StageScene");
        Game.Do("click Exit");
        Assert.True(Engine.Quit);
    }

    [Fact]
    public void FirewallCheckLogsTheRule()
    {
        // NETSH_RULES names a per-process file for the netsh found first on PATH, which is set up
        // by Game's static constructor. Deleting the file starts the test with no rules.
        string rules = Environment.GetEnvironmentVariable("NETSH_RULES");
        File.Delete(rules);
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        try
        {
            Game.Start("LauncherScene");
            // At launch the rule check is written to standard error, with a line of False when no
            // rule exists.
            Assert.Contains("\nFalse", log.ToString().Replace("\r", ""));

            // Adding the inbound TCP rule for port 8747, the port StageClient uses, makes the next
            // launch log True.
            var add = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("netsh",
                "advfirewall firewall add rule name=\"Battle_TORBEMEX\" protocol=TCP dir=in localport=8747 action=allow"));
            add.WaitForExit();
            log.GetStringBuilder().Clear();
            Game.Start("LauncherScene");
            Assert.Contains("\nTrue", log.ToString().Replace("\r", ""));
        }
        finally { Console.SetError(stderr); File.Delete(rules); }
    }
}
