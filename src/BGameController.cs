/*
 * Runs the turn order and scoring of a battle. At Start it turns each child of the object named
 * "Network Controller" into a numbered tank. Even numbers go to team A at column 0 and odd numbers
 * to team B at the far column, and the first tank is then asked to send the map to its client.
 * FixedUpdate reacts to GameManager flags: a raised turn-pass flag leads to an end check, then
 * after a 60-step effect delay the turn goes to the next live player. HitPlayer lowers health and
 * removes tanks, and its team counters decide when ReachedEnd stops the game, after which the
 * delay runs again before PlayBattleController.EndStage shows the result.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class BGameController : MonoBehaviour
{

    // Object Variables //

    readonly private string UNIQUE_NAME = "BATTLE GAME CONTROL";

    // for init Map, Player and check end condition
    public GameObject playBattleController;
    public GameObject mapController;
    public GameObject debuggingPanel;
    /// <summary>
    /// Each panel shows one glyph per 10 points of its turret field, turretPanel0 for turretA and
    /// turretPanel1 for turretB.
    /// </summary>
    public GameObject turretPanel0, turretPanel1; // turret health panel

    // player list
    public List<GameObject> players = new List<GameObject>();
    /// <summary>
    /// Indexed by player number, like players, so playerPanels[i] must exist for every child of the
    /// network controller.
    /// </summary>
    public List<GameObject> playerPanels = new List<GameObject>();
    /// <summary>
    /// Index into players of the tank whose turn it is; FixedUpdate advances it modulo
    /// players.Count.
    /// </summary>
    public int currentPlayer;
    public Material[] tankMaterials;

    // connected Network Controller
    private GameObject networkController;

    /// <summary>
    /// Counted in FixedUpdate steps, so with Time.timeScale at 2 the 60 steps pass in about half
    /// the real time; it is reset to 60 each time the turn moves on.
    /// </summary>
    private int effectDelay = 60; // 한 플레이어의 시뮬레이션이 끝나고 effect player 가 재생될 때 딜레이 시간(60fps // 해당 시간동안 effect player 작동)

    // init turret health
    public int turretA = 50;
    public int turretB = 50;
    public int destroyedA = 0;
    public int destroyedB = 0;
    /// <summary>
    /// aliveA and aliveB are counted up in LoadPlayers and down in HitPlayer, while destroyedA and
    /// destroyedB grow in HitPlayer and are reset in OnEnable; ReachedEnd and EndStage read all
    /// four.
    /// </summary>
    public int aliveA = 0;
    public int aliveB = 0;

    // variables for End Condition
    public int disconnectedPlayer = -1;
    /// <summary>
    /// -1 means no player; EndStage reads these and nameOfReason only after every turret and tank
    /// check has failed, and picks the losing team by the parity of the number.
    /// </summary>
    public int timeoutPlayer = -1;
    public string nameOfReason = string.Empty;
    private bool endForced = false;


    // Core Method //
    // - Awake
    // - OnEnable
    // - FIxedUpdate

    // Start & Enabled
    private void Awake()
    {
        Debug.Log("[" + UNIQUE_NAME + "] Awaken");
        GameManager GM = GameManager.manager;

        // The battle starts from a clear GameManager state; LoadPlayers later switches it to
        // PLAYING.
        GM.SetState(STATE.NONE);
        GM.SetProceed(PROCEED.STOPPED);

        // Looked up by name, so that object must already exist when this scene loads; its children
        // become the tanks.
        networkController = GameObject.Find("Network Controller");
    }

    private void OnEnable()
    {
        Debug.Log("[" + UNIQUE_NAME + "] Enabled");

        int mapIdx = GameManager.manager.battleMapIndex;

        // connected host에 의해서 결정되는 부분(서버에서는 dummy)
        mapController.GetComponent<MapController>().CreateMap(0, 0);


        // turret health 초기화
        turretA = 50;
        // All counters are reset here because OnEnable runs before Start, where LoadPlayers counts
        // the alive tanks again.
        turretB = 50;

        disconnectedPlayer = -1;
        timeoutPlayer = -1;
        nameOfReason = string.Empty;
        destroyedA = 0;
        destroyedB = 0; 
        aliveA = 0;
        aliveB = 0;

        // Draws both full turrets, five glyphs each at health 50.
        UpdateTurretPanel();
    }

    private void Start()
    {
        // Runs once, after OnEnable has zeroed the counters that LoadPlayers increments.
        LoadPlayers();
    }

    private void FixedUpdate()
    {
        GameManager GM = GameManager.manager;

        // The turn-going flag is one-shot: the panels refresh once and the flag is cleared so the
        // next step does not redraw.
        if (GM.IsTurnGoing()) // 시뮬레이션이 시작되었을 때(패널 업데이트)
        {
            UpdatePlayerPanels();
            GM.SetTurnGoing(false);
        }

        // A raised turn-pass flag means the current turn has finished. It stays raised through the
        // delay, so this branch runs on every step until the delay is spent or the game ends.
        if (GM.GetState() != STATE.WAITING && GM.IsTurnPassed()) // 백그라운드 시뮬레이션
        {
            UpdatePlayerPanels();

            if (ReachedEnd())
            {
                GM.SetState(STATE.ENDED);
                GM.SetTurnPass(false);
                try
                {
                    // Only the player holding the turn is told the game is over. The exception is
                    // caught and logged, so the ENDED check below still runs in this same step.
                    players[currentPlayer].GetComponent<Tank>().SendEndSignal();
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                }
            }
            else
            {
                if (effectDelay > 0) // effect player 가 재생 중 일 때 딜레이
                {
                    effectDelay--;
                }
                else
                {
                    GM.SetTurnPass(false);
                    effectDelay = 60;

                    // Wraps around; for example, with four players currentPlayer 3 moves to 0.
                    int nextPlayer = (currentPlayer + 1) % players.Count;
                    Debug.Log(string.Format("[{0}] currentPlayer change from {1} to {2}.", UNIQUE_NAME, currentPlayer, nextPlayer));
                    currentPlayer = nextPlayer;
                    
                    // A tank removed by HitPlayer leaves a null slot. Raising the flag again makes
                    // the next step repeat the end check, wait another 60 steps and then move past
                    // it.
                    if (players[currentPlayer] == null)
                    {
                        GM.SetTurnPass(true);
                    }
                    else
                    {
                        UpdatePlayerPanels();
                        players[currentPlayer].GetComponent<Tank>().SendMapToClient();
                    }
                }
            }
        }

        // Reached through ReachedEnd above or through ForceEnd. The countdown reuses whatever
        // effectDelay remains, so the result waits up to 60 more steps.
        if (GM.GetState() == STATE.ENDED)
        {
            if (effectDelay > 0)
            {
                effectDelay--;
            }
            else
            {
                // Leaving ENDED keeps this branch from calling EndStage again on later steps.
                GM.SetState(STATE.NONE);
                playBattleController.GetComponent<PlayBattleController>().EndStage();
            }
            
        }
    }

    // end Core Method //




    //  Support Method // 


    private void LoadPlayers()
    {
        // create player
        GameManager GM = GameManager.manager;
        MapController mapSC = mapController.GetComponent<MapController>();

        int networkChildCount = networkController.transform.childCount;
        // Child i becomes player number i, and players, playerPanels and tankMaterials are all
        // indexed by that number, so the last two need at least as many entries as there are
        // children.
        for (int i = 0; i < networkChildCount; i++)
        {
            int playerno = i;
            GameObject player = networkController.transform.GetChild(i).gameObject;
            ChangeTankMaterial(player, playerno);

            int[] mapSize = mapController.GetComponent<MapController>().GetMapSize();
            // These defaults apply to any player number above 5, which takes the A1 spot without
            // being counted as alive.
            int x = 0, y = 1, deg = 90;
            string sName = "A1";
            if (playerno == 0)
            {
                x = 0; y = 1; deg = 90; sName = "A1";
                aliveA++;
            }
            else if (playerno == 2)
            {
                x = 0; y = 3; deg = 90; sName = "A2";
                aliveA++;
            }
            else if (playerno == 4)
            {
                x = 0; y = 5; deg = 90; sName = "A3";
                aliveA++;
            }
            else if (playerno == 1)
            {
                // mapSize[1] is used as the width and mapSize[0] as the height, so B tanks sit in
                // the last column. Their rows mirror A's rows 1, 3 and 5 by counting down from the
                // top; for example, on a map 10 high B1 lands at y 8.
                x = mapSize[1] - 1; y = mapSize[0] - 2; deg = 270; sName = "B1";
                aliveB++;
            }
            else if (playerno == 3)
            {
                x = mapSize[1] - 1; y = mapSize[0] - 4; deg = 270; sName = "B2";
                aliveB++;
            }
            else if (playerno == 5)
            {
                x = mapSize[1] - 1; y = mapSize[0] - 6; deg = 270; sName = "B3";
                aliveB++;
            }

            // init tank
            player.transform.position = new Vector3(x, 0, y);
            // The team letter is the first character of the spot name, so "B2" gives team "B".
            player.GetComponent<Tank>().InitPlayer(playerno, sName.Substring(0, 1), sName);
            player.GetComponent<Tank>().InitPlayerStat(30, deg, 99, 99);
            player.GetComponent<Tank>().InitPlayerPosition(new int[] { x, y });

            // Marks the tank's cell with its spot name; when the tank dies, HitPlayer writes "G"
            // at the position that GetPosition returns.
            mapSC.SetMap(x, y, sName);

            // add list
            players.Add(player);
            player.GetComponent<Tank>().SetPlayerNo(playerno);

            UpdatePlayerPanel(playerno);
            // Only the panels of players that exist are activated here.
            playerPanels[i].SetActive(true);
        }

        // set STATE.PLAYING & start simulation
        GM.SetState(STATE.PLAYING); // simulation start  
            
        // start simulation
        players[currentPlayer].GetComponent<Tank>().SendMapToClient();
    }

    /// <summary>
    /// Recolors only the first direct child named "tank_tower" with tankMaterials[materialNo];
    /// deeper children are not searched.
    /// </summary>
    private void ChangeTankMaterial(GameObject tankObject, int materialNo)
    {
        for (int i = 0; i < tankObject.transform.childCount; i++)
        {
            Transform child = tankObject.transform.GetChild(i);
            if (child.name.Equals("tank_tower"))
            {
                child.GetComponent<MeshRenderer>().material = tankMaterials[materialNo];
                break;
            }
        }
    }

    public void UpdatePlayerPanels()
    {
        UpdateTurretPanel();

        // A null slot means HitPlayer removed the tank, so its panel is blacked out without
        // reading any Tank.
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] == null)
            {
                playerPanels[i].GetComponent<Image>().color = Color.black;
            }
            else
            {
                UpdatePlayerPanel(i);
            }
        }
    }

    public void UpdateTurretPanel()
    {
        string topStr = string.Empty;
        string botStr = string.Empty;
        // Adds one glyph for each started 10 points, with a line break before the sixth. For
        // example, 50 gives five glyphs on one line, 60 gives five, a break and one more, and 0 or
        // less gives an empty string.
        for (int i = 0; i < turretA; i += 10)
        {
            if (i == 50) { topStr += "\n"; }
            topStr += "\u25A0";
        }

        for (int i = 0; i < turretB; i += 10)
        {
            if (i == 50) { botStr += "\n"; }
            botStr += "\u25A0";
        }

        turretPanel0.GetComponentInChildren<Text>().text = topStr;
        turretPanel1.GetComponentInChildren<Text>().text = botStr;
    }

    public void UpdatePlayerPanel(int playerNo)
    {
        Debug.Log(string.Format("[{0}] Player Panel Updated {1}", UNIQUE_NAME, playerNo));

        GameObject tmpPanel = playerPanels[playerNo];
        int childCount = tmpPanel.transform.childCount;
        Tank tmpTank = players[playerNo].GetComponent<Tank>();

        // Health at or below zero is drawn like a removed tank, in black.
        bool died = (tmpTank.health <= 0);
        
        if (died)
        {
            playerPanels[playerNo].GetComponent<Image>().color = Color.black;
        }
        else if (playerNo == currentPlayer)
        {
            // Highlights the player whose turn it is.
            playerPanels[playerNo].GetComponent<Image>().color = new Color(255f / 255f, 80f / 255f, 120f / 255f);
        }
        else
        {
            playerPanels[playerNo].GetComponent<Image>().color = Color.white;
        }
        
        for (int i = 0; i < childCount; i++)
        {
            Transform t = tmpPanel.transform.GetChild(i);

            if (t.name == "Player Name")
            {
                if (died)
                {
                    t.GetComponent<Image>().color = Color.gray;
                }
                else
                {
                    t.GetComponentInChildren<Text>().text = tmpTank.nickname; // name is nickname
                    t.gameObject.SetActive(true);
                }
            }
            else if (t.name == "Tank Health")
            {
                string healthString = string.Empty;
                // Rounds up to whole glyphs: at health 25 the loop runs at 0, 10 and 20 and shows
                // three.
                for (int j = 0; j < tmpTank.health; j += 10)
                {
                    healthString += "\u25A0";
                }

                t.GetComponentInChildren<Text>().text = healthString;
            }
            else if (t.name == "Missiles")
            {
                t.GetComponentInChildren<Text>().text = "\u00D7 " + tmpTank.missiles;
            }
            else if (t.name == "Smart Missiles")
            {
                t.GetComponentInChildren<Text>().text = "\u00D7 " + tmpTank.smartMissiles;
            }
            else if (t.name == "Turn Count")
            {
                t.GetComponentInChildren<Text>().text = tmpTank.turn.ToString();
            }
            else if (t.name == "Command Box")
            {
                // The command is shown only for the live player holding the turn; every other
                // panel hides the box.
                if (currentPlayer == playerNo && !died)
                {
                    string command = tmpTank.GetCommand();
                    // The checks run in this order, so a command starting with G or C never
                    // reaches the later tests. Commands whose first or third letter is G are
                    // masked after the G, and C or INIT commands show as Connected.
                    if (command.Length > 0 && command.Substring(0, 1).Equals("G"))
                    {
                        t.GetComponentInChildren<Text>().text = "G ***";
                    }
                    else if (command.Length > 0 && command.Substring(0, 1).Equals("C"))
                    {
                        t.GetComponentInChildren<Text>().text = "Connected";
                    }
                    else if (command.Length > 4 && command.Substring(0, 4).Equals("INIT"))
                    {
                        t.GetComponentInChildren<Text>().text = "Connected";
                    }
                    else if (command.Length > 2 && command.Substring(2, 1).Equals("G"))
                    {
                        // For example, the command "M G 5" becomes "M G ***", keeping only its
                        // first character.
                        t.GetComponentInChildren<Text>().text = command.Substring(0, 1) + " G ***";
                    }
                    else
                    {
                        t.GetComponentInChildren<Text>().text = tmpTank.GetCommand();
                    }
                    t.gameObject.SetActive(true);
                }
                else
                {
                    t.gameObject.SetActive(false);
                }
            }
        }
    }

    private string CreateDebugText()
    {
        GameManager GM = GameManager.manager;
        string mode = GM.GetMode().ToString();
        string stage = GM.GetState().ToString();
        string proceed = GM.GetProceed().ToString();
        string network = GM.GetNetwork().ToString();
        string connectingClient = GM.GetConnectingClient().ToString();

        string debugText = "==== GameManager ====\n";
        // Each column is padded to 10 characters, so headers and values line up in fixed-width
        // text.
        debugText += "MODE".PadRight(10) + "STAGE".PadRight(10) + "PROCEED".PadRight(10) + "NETWORK".PadRight(10) +  "CLIENT".PadRight(10) + "\n";
        debugText += mode.PadRight(10) + stage.PadRight(10) + proceed.PadRight(10) + network.PadRight(10) + connectingClient.PadRight(10) + "\n";
        debugText += "TURNGOING".PadRight(10) + "TURNPASS".PadRight(10) + "CURPLAYER".PadRight(10) + "\n";
        debugText += GM.IsTurnGoing().ToString().PadRight(10) + GM.IsTurnPassed().ToString().PadRight(10) + currentPlayer.ToString().PadRight(10);
        return debugText;
    }

    public void ForceEnd()
    {
        endForced = true;
        GameManager.manager.SetState(STATE.ENDED);
        GameManager.manager.SetProceed(PROCEED.STOPPED);
        // A turn pass still pending would go on to the next player after the end.
        GameManager.manager.SetTurnPass(false);
    }

    public void HitPlayer(string targetTank)
    {
        // 99 stands for an unknown name, and the Count check below skips it. The name-to-index
        // mapping mirrors LoadPlayers, with A spots even and B spots odd.
        int gotHit = 99;
        if (targetTank.Equals("A1"))
        {
            gotHit = 0;
        }
        else if (targetTank.Equals("B1"))
        {
            gotHit = 1;
        }
        else if (targetTank.Equals("A2"))
        {
            gotHit = 2;
        }
        else if (targetTank.Equals("B2"))
        {
            gotHit = 3;
        }
        else if (targetTank.Equals("A3"))
        {
            gotHit = 4;
        }
        else if (targetTank.Equals("B3"))
        {
            gotHit = 5;
        }

        // Each hit takes 10 health and refreshes all panels before the death check, so a dying
        // tank is already drawn black by UpdatePlayerPanel.
        if (players.Count > gotHit)
        {
            players[gotHit].GetComponent<Tank>().health -= 10;

            UpdatePlayerPanels();
            Debug.Log(string.Format("[{0}] {1} got damaged -10. current health: {2}", UNIQUE_NAME, targetTank, players[gotHit].GetComponent<Tank>().health));
            if (players[gotHit].GetComponent<Tank>().health <= 0)
            {
                int[] targetPos = players[gotHit].GetComponent<Tank>().GetPosition();
                mapController.GetComponent<MapController>().SetMap(targetPos[0],targetPos[1], "G");

                players[gotHit].SetActive(false);
                // The slot stays in the list as null so player numbers and panel indexes keep
                // lining up; FixedUpdate passes over it when turns rotate.
                players[gotHit] = null;
                if (targetTank.Substring(0,1).Equals("A"))
                {
                    destroyedA++;
                    aliveA--;
                }
                else if (targetTank.Substring(0,1).Equals("B"))
                {
                    destroyedB++;
                    aliveB--;
                }
            }
        }
    }

    // 끝나는 조건 반환
    private bool ReachedEnd()
    {
        Debug.Log(string.Format("Check if ended. A: {0}, B: {1}", turretA, turretB));
        bool ret = false;

        // Any one condition ends the game: a turret at 0 or below, two tanks lost by one team, or
        // a team with no tanks left.
        if (turretA <= 0 || turretB <= 0)
        {
            ret = true;
        }

        if (destroyedA >= 2 || destroyedB >= 2)
        {
            ret = true;
        }

        if (aliveA <= 0 || aliveB <= 0)
        {
            ret = true;
        }

        if (ret)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Null slots left by HitPlayer are skipped; both lists are then emptied, which leaves the
    /// panel objects themselves in place.
    /// </summary>
    public void DestroyPlayers()
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                Destroy(players[i]);
            }
        }
        players.Clear();
        playerPanels.Clear();
    }

    void OnDestroy()
    {
        // The tanks are destroyed before the Network Controller object is.
        DestroyPlayers();
        Destroy(networkController);
    }
}
