/*
 * Runs one play stage of the tank game. On enable it picks a map index different from the last one
 * played and builds that map, then places either preview tanks or the real player and B-side
 * tanks, depending on mode, stage and trial. Each fixed step it polls GameManager for a newly
 * connected client and refreshes the player panels. Once a turn has passed, it waits a fixed
 * number of steps and then either runs a scripted tank move or tile change (stages 4 and 5) or
 * sends the map to the current player's client. The stage ends when a turret counter drops to
 * zero, when a turn limit is passed, or through ForceEnd; ReachedEnd records stars and scores, and
 * after another delay PlayStageController.EndStage is called. State is shared mostly through the
 * GameManager singleton, and each tank's index in players must match the A1/B1/A2/B2/A3/B3 slot
 * numbering used by HitPlayer and the scenarios.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity calls Awake, OnEnable and Start once on activation and then FixedUpdate every physics
/// step; the public object and material fields can be assigned in the Inspector.
/// </summary>
public class GameController : MonoBehaviour {

    /// <summary>
    /// Prefix written at the start of every log line from this controller, so its messages can be
    /// told apart in the console.
    /// </summary>
    private readonly string UNIQUE_NAME = "GAME CONTROL";

    // game object and material reference
    public GameObject playStageController;
    /// <summary>
    /// Holds the MapController component; map creation, size lookup (GetMapSize) and cell writes
    /// (SetMap, ChangeTile) all go through it.
    /// </summary>
    public GameObject mapController;
    /// <summary>
    /// Parent transform for the player panels created in AddPlayerPanel.
    /// </summary>
    public GameObject mainScreen;
    /// <summary>
    /// Hidden as soon as a player connects in NewPlayerConnected.
    /// </summary>
    public GameObject notification;
    /// <summary>
    /// Its first Text child is overwritten with CreateDebugText at the end of every FixedUpdate.
    /// </summary>
    public GameObject debuggingPanel;
    /// <summary>
    /// Hidden on enable, filled and shown by GetTemporalData, and its text is cleared when a player
    /// connects.
    /// </summary>
    public GameObject bottomFrame;
    public GameObject mainCamera;
    public GameObject playGround;

    // player-related objects
    public int currentPlayer;
    /// <summary>
    /// Real, playable tanks come from tankPrefab in AddPlayer; demoTankPrefab only builds the
    /// preview tanks in TemporalPlacing.
    /// </summary>
    public GameObject tankPrefab;
    public GameObject demoTankPrefab;
    public GameObject missilePrefab;
    public GameObject blastPrefab;
    public GameObject playerPanelPrefab;
    /// <summary>
    /// Indexed by player slot through ChangeTankMaterial, so stage 5, which uses slot 5 for B3,
    /// needs at least six entries here.
    /// </summary>
    public Material[] tankMaterials;
    /// <summary>
    /// The index is a tank's identity: 0 A1, 1 B1, 2 A2, 3 B2, 4 A3, 5 B3, as HitPlayer maps
    /// labels. Entries may be null, either as placeholders added by AddPlayer or after HitPlayer
    /// destroys a tank.
    /// </summary>
    public List<GameObject> players = new List<GameObject>();
    /// <summary>
    /// Panel i shows players[i]; one panel is added per connected player.
    /// </summary>
    public List<GameObject> playerPanels = new List<GameObject>();
    /// <summary>
    /// Preview tanks from TemporalPlacing; they are destroyed when a real player connects.
    /// </summary>
    public List<GameObject> temporalObjects = new List<GameObject>();

    // for enemy tank
    public Material matBlue;
    public Material matGreen;
    public Material matSkyblue;
    public Material matRed;
    public Material matYellow;
    public Material matOrange;

    // for movement
    private bool isMoving = false;
    private Vector3 currentPosition;
    private Vector3 targetPosition;
    private Quaternion currentRotation;
    private Quaternion targetRotation;
    private int rotating = 0;
    private int rotatingTarget = 0;

    // for state transition
    private GameObject networkController;
    /// <summary>
    /// Number of scripted steps already taken; IsScenario only returns step indexes at or above
    /// this value.
    /// </summary>
    private int scenarioDone = 0;
    private string currentCommand = string.Empty;
    private string handlingCommand = string.Empty;
    private string handlingArgument = string.Empty;
    /// <summary>
    /// Countdown in FixedUpdate steps, used both between a passed turn and the next action and
    /// between ENDED and EndStage; it is reset to 60 after each use.
    /// </summary>
    private int effectDelay = 60;
    /// <summary>
    /// Public counters lowered by other code. ReachedEnd ends the stage when either one is zero or
    /// below, and turretA reaching that point counts as a failure.
    /// </summary>
    public int turretA = 10;
    public int turretB = 10;

    /// <summary>
    /// Stage number captured in OnEnable; together with thistime it selects the entry of
    /// GetTemporalData's table.
    /// </summary>
    private int stageNumberofThis = 0;
    /// <summary>
    /// Map index chosen in OnEnable; it stays -1 until the first draw.
    /// </summary>
    private int thistime = -1;

    private bool endForced = false;

    /// <summary>
    /// Resets GameManager to STATE.NONE and PROCEED.STOPPED, and caches the scene object named
    /// "Network Controller". That object becomes the parent of every tank instantiated here, so
    /// TemporalPlacing and AddPlayer depend on it having been found.
    /// </summary>
    private void Awake() {
        Debug.Log($"[{UNIQUE_NAME}] Awaken");
        GameManager gameManager = GameManager.manager;
        gameManager.SetState(STATE.NONE);
        gameManager.SetProceed(PROCEED.STOPPED);

        networkController = GameObject.Find("Network Controller");
    }

    /// <summary>
    /// Runs before Start on the same activation. Chooses a random map for the current stage, builds
    /// it through MapController and stores the index as the latest one, so that the next enable
    /// avoids repeating it.
    /// </summary>
    private void OnEnable() {
        Debug.Log($"[{UNIQUE_NAME}] Enabled");

        bottomFrame.SetActive(false);
        int currentStage = GameManager.manager.GetCurrentStage();
        stageNumberofThis = GameManager.manager.GetCurrentStage();
        int maxMap = mapController.GetComponent<MapController>().GetMapLength(currentStage);

        int latestMapIndex = GameManager.manager.GetLatestMapIndex();

        // Starting at -1 forces at least one draw, because the loop also repeats while thistime is
        // negative.
        thistime = -1;
        // Random.Range with int arguments excludes maxMap, so draws fall in 0 to maxMap-1.
        // Example: with maxMap 5 and latest index 2, every draw of 2 is rejected until another
        // index comes up. The loop only ends if some index other than latestMapIndex is in range.
        while (latestMapIndex == thistime || thistime < 0) {
            thistime = Random.Range(0, maxMap);
        }

        Debug.Log($"[{UNIQUE_NAME}] Trying to create Map index {thistime}.");

        GameManager.manager.SetLatestMapIndex(thistime);
        mapController.GetComponent<MapController>().CreateMap(currentStage, thistime);
    }

    // Start is called before the first frame update
    void Start() {
        // In STAGE mode, and in EVALUTION mode on stage 1 trial 0, only preview tanks are placed
        // and FixedUpdate waits for a client. Any other evaluation run connects slot 0 with client
        // 0 at once, which takes AddPlayer's branch that reuses the existing "player0" object.
        GameManager gameManager = GameManager.manager;
        if (gameManager.GetMode() == MODE.STAGE) {
            TemporalPlacing();
            gameManager.SetState(STATE.WAITING);
        } else if (gameManager.GetMode() == MODE.EVALUTION) {
            if(gameManager.GetCurrentStage() == 1 && gameManager.GetTrial() == 0) {
                TemporalPlacing();
                gameManager.SetState(STATE.WAITING);
                return;
            }
            NewPlayerConnected(0, 0);
        }
    }

    /// <summary>
    /// Drives the stage state machine once per physics step. In WAITING it takes a pending client;
    /// a going turn refreshes the panels; a passed turn either ends the stage or, after the delay,
    /// triggers the next action; ENDED counts down to EndStage. The debug panel is rewritten at the
    /// end of every step, whatever the state.
    /// </summary>
    void FixedUpdate() {
        GameManager gameManager = GameManager.manager;

        if (gameManager.GetState() == STATE.WAITING) {
            // GetConnectingClient is -1 when nothing is pending. Resetting it to -1 before
            // connecting consumes the request, so the same client is not added again on the next
            // step.
            int clientNo = gameManager.GetConnectingClient(); 
            if (clientNo >= 0) {
                gameManager.SetConnectingClient(-1);
                // The new player's slot is the current list length, so the first connection gets
                // slot 0.
                int playerNo = players.Count;
                NewPlayerConnected(playerNo, clientNo);
            }
        }

        // The flag is cleared after handling, so one signal causes one panel refresh.
        if (gameManager.IsTurnGoing()) {
            UpdatePlayerPanels();
            gameManager.SetTurnGoing(false);
        }

        // Passed turns are ignored while still waiting for a player.
        if ((gameManager.GetState()!=STATE.WAITING) && (gameManager.IsTurnPassed())) {
            UpdatePlayerPanels();
            // ReachedEnd also writes stars and scores. Switching to ENDED and clearing the
            // turn-pass flag keeps this branch from running again for the same ending.
            if (ReachedEnd()) {
                gameManager.SetState(STATE.ENDED);
                gameManager.SetTurnPass(false);

                // Only STAGE mode sends the end signal to the current player's tank.
                if (gameManager.GetMode() == MODE.STAGE) {
                    players[currentPlayer].GetComponent<Tank>().SendEndSignal();
                }
            } else {
                // The turn-pass flag stays set during the countdown, so this branch is entered
                // again each step. Starting from 60, the action happens on the 61st step after the
                // turn passed.
                if (effectDelay > 0) {
                    effectDelay--;
                } else {
                    gameManager.SetTurnPass(false);

                    effectDelay = 60;
                    
                    // A scripted step due on this turn replaces sending the map. Otherwise the
                    // current player's client receives the map for its next move.
                    int curScenarioNo = IsScenario();

                    if (curScenarioNo >= 0) {
                        TakeScenarioAction(curScenarioNo);
                    } else {
                        players[currentPlayer].GetComponent<Tank>().SendMapToClient();
                    }
                }
            }
        }

        // The same 60-step countdown runs after ENDED. The state switches to NONE before EndStage,
        // so EndStage is reached once per ending.
        if (gameManager.GetState() == STATE.ENDED) {
            if(effectDelay > 0) { 
                effectDelay--;
            } else {
                gameManager.SetState(STATE.NONE);
                playStageController.GetComponent<PlayStageController>().EndStage();
                effectDelay = 60;
            }
        }

        // Rewritten every step so the panel always shows the live GameManager flags.
        string debugText = CreateDebugText();
        debuggingPanel.GetComponentInChildren<Text>().text = debugText;
    }

    /// <summary>
    /// Ends the stage at once with zero current stars; in evaluation mode it also stores zero stars
    /// and a zero score for the current stage. Setting ENDED hands control to the ENDED countdown
    /// in FixedUpdate, which then calls EndStage.
    /// </summary>
    public void ForceEnd() {
        endForced = true;
        GameManager gameManager = GameManager.manager;
        gameManager.SetCurrentStars(0);

        if (gameManager.GetMode() == MODE.EVALUTION) {
            int curStage = gameManager.GetCurrentStage();
            gameManager.SetStageStars(curStage, 0);
            gameManager.SetStageScore(curStage, 0);            
        }

        gameManager.SetState(STATE.ENDED);
        GameManager.manager.SetProceed(PROCEED.STOPPED);
        // A turn pass still pending would send the map again after the end.
        gameManager.SetTurnPass(false);
    }

    /// <summary>
    /// Returns the index of the scripted step due on this turn, or -1. The turn is read from
    /// players[0], so slot 0 must hold a tank. Only stages 4 and 5 have scripts.
    /// </summary>
    private int IsScenario() {
        GameManager gameManager = GameManager.manager;
        Tank currentTank = players[0].GetComponent<Tank>();
        if (gameManager.GetCurrentStage() == 4) {
            // Entry i holds turn i+1, so a match needs turn == i+1 and scenarioDone <= i. Example:
            // on turn 3 with scenarioDone 2 it returns 2; TakeScenarioAction raises scenarioDone
            // to 3, after which turn 3 no longer matches.
            int[] scenarioTurn = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            for (int i = 0; i < scenarioTurn.Length; i++) {
                if (currentTank.turn == scenarioTurn[i] && scenarioDone <= i) {
                    return i;
                }
            }
        } else if (gameManager.GetCurrentStage() == 5) {
            // Stage 5 has 35 entries covering turns 1 to 35, matched by the same rule as stage 4.
            int[] scenarioTurn = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35 };
            for (int i = 0; i < scenarioTurn.Length; i++) {
                if (currentTank.turn == scenarioTurn[i] && scenarioDone <= i) {
                    return i;
                }
            }
        }        
        return -1;
    }

    /// <summary>
    /// Performs step scenarioNo. Stage 4 moves B1 (slot 1) or B2 (slot 3). Stage 5 first sets one
    /// map tile to "W" for the step, then moves B1, B2 or B3 (slots 1, 3, 5). Pivot arguments are
    /// passed as they stand. When no move applies, or the tank's slot is null, the turn flags are
    /// set as after a passed turn, so FixedUpdate waits its delay again and then looks for another
    /// step or sends the map.
    /// </summary>
    private void TakeScenarioAction(int scenarioNo) {
        // The counter is raised before any branch, so a step that only falls through to the pass
        // branch still counts as taken.
        scenarioDone++;
        if (GameManager.manager.GetCurrentStage() == 4) { 
            // A slot becomes null once HitPlayer destroys that tank; the check sends such a step
            // to the pass branch instead of touching a missing object.
            if (scenarioNo == 0 && players[1]!=null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 1 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 2 && players[1] != null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 3 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 4 && players[1] != null) {
                players[1].GetComponent<Tank>().Pivot("U", "A");
                return;
            } else if (scenarioNo == 5 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 6 && players[1] != null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 7 && players[3] != null) {
                players[3].GetComponent<Tank>().Pivot("U", "A");
                return;
            } else if (scenarioNo == 8 && players[1] != null) {
                players[1].GetComponent<Tank>().Pivot("L", "S");
                return;
            } else if (scenarioNo == 9 && players[3] != null) {
                players[3].GetComponent<Tank>().Pivot("L", "S");
                return;
            } else {
                // Clearing turn-going and setting turn-pass makes FixedUpdate treat this as a
                // finished turn on its next step.
                GameManager.manager.SetTurnGoing(false);
                GameManager.manager.SetTurnPass(true);
                return;
            }
        } else if (GameManager.manager.GetCurrentStage() == 5) {
            // Each step writes one cell with ChangeTile(x, y, code) before any tank move is chosen
            // below.
            MapController mc = mapController.GetComponent<MapController>();
            if(scenarioNo == 0) {                
                mc.ChangeTile(5, 2, "W");
            } else if(scenarioNo == 1) {                
                mc.ChangeTile(6, 2, "W");
            } else if(scenarioNo == 2) {                
                mc.ChangeTile(7, 2, "W");
            } else if(scenarioNo == 3) {                
                mc.ChangeTile(8, 3, "W");
            } else if(scenarioNo == 4) {                
                mc.ChangeTile(8, 4, "W");
            } else if(scenarioNo == 5) {                
                mc.ChangeTile(9, 4, "W");
            } else if(scenarioNo == 6) {                
                mc.ChangeTile(10, 4, "W");
            } else if(scenarioNo == 7) {                
                mc.ChangeTile(13, 6, "W");
            } else if(scenarioNo == 8) {                
                mc.ChangeTile(5, 11, "W");
            } else if(scenarioNo == 9) {                
                mc.ChangeTile(5, 10, "W");
            } else if(scenarioNo == 10) {                
                mc.ChangeTile(3, 14, "W");
            } else if(scenarioNo == 11) {                
                mc.ChangeTile(6, 12, "W");
            } else if(scenarioNo == 12) {                
                mc.ChangeTile(3, 15, "W");
            } else if(scenarioNo == 13) {                
                mc.ChangeTile(7, 12, "W");
            } else if(scenarioNo == 14) {                
                mc.ChangeTile(3, 16, "W");
            } else if(scenarioNo == 15) {                
                mc.ChangeTile(7, 11, "W");
            } else if(scenarioNo == 16) {                
                mc.ChangeTile(4, 16, "W");
            } else if(scenarioNo == 17) {                
                mc.ChangeTile(7, 10, "W");
            } else if(scenarioNo == 18) {                
                mc.ChangeTile(5, 16, "W");
            } else if(scenarioNo == 19) {                
                mc.ChangeTile(7, 9, "W");
            } else if(scenarioNo == 20) {                
                mc.ChangeTile(5, 15, "W");
            } else if(scenarioNo == 21) {                
                mc.ChangeTile(7, 8, "W");
            } else if(scenarioNo == 22) {                
                mc.ChangeTile(5, 14, "W");
            } else if(scenarioNo == 23) {                
                mc.ChangeTile(8, 8, "W");
            } else if(scenarioNo == 24) {                
                mc.ChangeTile(5, 13, "W");
            } else if(scenarioNo == 25) {                
                mc.ChangeTile(9, 8, "W");
            } else if(scenarioNo == 26) {                
                mc.ChangeTile(4, 14, "W");
            } else if(scenarioNo == 27) {                
                mc.ChangeTile(9, 7, "W");
            } else if(scenarioNo == 28) {                
                mc.ChangeTile(4, 15, "W");
            } else if(scenarioNo == 29) {                
                mc.ChangeTile(9, 6, "W");
            } else if(scenarioNo == 30) {                
                mc.ChangeTile(13, 5, "W");
            } else if(scenarioNo == 31) {                
                mc.ChangeTile(9, 5, "W");
            } else if(scenarioNo == 32) {                
                mc.ChangeTile(5, 14, "W");
            } else if(scenarioNo == 33) {                
                mc.ChangeTile(9, 3, "W");
            } else if(scenarioNo == 34) {                
                mc.ChangeTile(5, 14, "W");
            } else if(scenarioNo == 35) {                
                mc.ChangeTile(10, 3, "W");
            }

            // In stage 5 a step can both change a tile above and move one tank here; slots 1, 3
            // and 5 rotate through the steps.
            if (scenarioNo == 0 && players[1]!=null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 1 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 2 && players[5] != null) {
                players[5].GetComponent<Tank>().Pivot("D", "A");
                return;
            } else if (scenarioNo == 3 && players[1] != null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 4 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 5 && players[5] != null) {
                players[5].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 6 && players[1] != null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 7 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 8 && players[5] != null) {
                players[5].GetComponent<Tank>().Pivot("U", "A");
                return;
            } else if (scenarioNo == 9 && players[1] != null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 10 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 11 && players[5] != null) {
                players[5].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 12 && players[1] != null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 13 && players[3] != null) {
                players[3].GetComponent<Tank>().Pivot("D", "A");
                return;
            } else if (scenarioNo == 14 && players[5] != null) {
                players[5].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 15 && players[1] != null) {
                players[1].GetComponent<Tank>().Pivot("D", "A");
                return;
            } else if (scenarioNo == 16 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 17 && players[5] != null) {
                players[5].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 18 && players[1] != null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 19 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 20 && players[5] != null) {
                players[5].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 21 && players[1] != null) {
                players[1].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 22 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 23 && players[5] != null) {
                players[5].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 24 && players[1] != null) {
                players[1].GetComponent<Tank>().Pivot("L", "A");
                return;
            } else if (scenarioNo == 25 && players[3] != null) {
                players[3].GetComponent<Tank>().Accelerate();
                return;
            } else if (scenarioNo == 26 && players[5] != null) {
                players[5].GetComponent<Tank>().Pivot("D", "S");
                return;
            } else {
                // Also reached by stage 5 steps numbered above 26, which only change a tile.
                GameManager.manager.SetTurnGoing(false);
                GameManager.manager.SetTurnPass(true);
                return;
            }
        }
    }

    /// <summary>
    /// Switches from preview to live play. It destroys the demo tanks, clears the preset text, adds
    /// the tank and its panel, and in STAGE or EVALUTION mode sets PLAYING and sends the map to the
    /// current player's client to start the first turn.
    /// </summary>
    private void NewPlayerConnected(int playerNo, int clientNo) {

        // The list keeps its references after Destroy; only the scene objects go away.
        foreach(GameObject tanks in temporalObjects) {
            Destroy(tanks);
        }

        bottomFrame.GetComponentInChildren<Text>().text = string.Empty;

        // AddPlayer must run first, because the panel update inside AddPlayerPanel reads
        // players[playerNo].
        AddPlayer(playerNo, clientNo);
        AddPlayerPanel(playerNo);

        GameManager gameManager = GameManager.manager;

        // Hiding the notification and refreshing every panel happen only in the two modes handled
        // here.
        if (gameManager.GetMode() == MODE.STAGE || gameManager.GetMode() == MODE.EVALUTION) {
            gameManager.SetState(STATE.PLAYING);
            notification.SetActive(false);
            UpdatePlayerPanels();
            players[currentPlayer].GetComponent<Tank>().SendMapToClient();
        }
    }

    // Called when a playercloudTank is hitted
    public void HitPlayer(string targetTank) {
        // 99 marks an unrecognised label. With fewer than 100 players the Count check below skips
        // it, so such a hit changes nothing.
        int pos = 99;
        // A labels map to even slots and B labels to odd ones, in the same order that AddPlayer
        // fills players.
        if (targetTank.Equals("A1")) {
            pos = 0;
        } else if (targetTank.Equals("B1")) {
            pos = 1;
        } else if (targetTank.Equals("A2")) {
            pos = 2;
        } else if (targetTank.Equals("B2")) {
            pos = 3;
        } else if (targetTank.Equals("A3")) {
            pos = 4;
        } else if (targetTank.Equals("B3")) {
            pos = 5;
        }

        if (players.Count > pos) {
            // Each hit removes 10 health, so a tank starting at 100 survives nine hits and one
            // starting at 10 is destroyed by the first.
            players[pos].GetComponent<Tank>().health -= 10;
            
            // A destroyed tank has its map cell reset to "G", is deactivated, and its slot is set
            // to null rather than removed, so the other tanks keep their indexes.
            if (players[pos].GetComponent<Tank>().health <= 0) {
                int[] position = players[pos].GetComponent<Tank>().GetPosition();
                mapController.GetComponent<MapController>().SetMap(position[0], position[1], "G");
                players[pos].SetActive(false);                
                players[pos] = null;
            }

            // Any hit on slot 0 ends the stage through ForceEnd, whether or not it was lethal.
            if (pos == 0) {
                ForceEnd();
            }

            // An exception from a null or missing slot while refreshing is logged instead of
            // stopping the hit handling.
            try {
                UpdatePlayerPanels();
            } catch (System.Exception _e) {
                Debug.Log(_e.ToString());
            }
        }
    }

    /// <summary>
    /// Places non-playing demo tanks as a preview while WAITING. A1 always goes to (0, 1), and each
    /// stage's B tanks use the same positions, headings and material slots that AddPlayer later
    /// uses for the real tanks. Every clone is recorded in temporalObjects so NewPlayerConnected
    /// can remove it.
    /// </summary>
    private void TemporalPlacing() {
        GameManager gameManager = GameManager.manager;
        MapController mapController = this.mapController.GetComponent<MapController>();

        int playerNo = 0;
        // Material slot 0 colours the A1 preview like the real slot-0 tank.
        GameObject clone = Instantiate(demoTankPrefab, networkController.transform);
        ChangeTankMaterial(clone, playerNo);

        int[] mapSize = mapController.GetMapSize();
        // Transform x and z match the map coordinates passed to SetMap elsewhere.
        int xpos = 0, zpos = 1;
        clone.transform.position = new Vector3(xpos, 0, zpos);        

        temporalObjects.Add(clone);

        // Stage 1 places no B tanks; stages 2 to 5 each place their own set.
        if (GameManager.manager.GetCurrentStage() == 2) {
            // B1 tank
            xpos = 6;
            zpos = 5;

            clone = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 1);

            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.transform.rotation = Quaternion.Euler(0, 180f, 0);

            // for temporal
            temporalObjects.Add(clone);
        } else if (GameManager.manager.GetCurrentStage() == 3) {
            // B1 tank
            xpos = 8;
            zpos = 4;

            clone = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 1);

            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.transform.rotation = Quaternion.Euler(0, 180f, 0);

            // for temporal
            temporalObjects.Add(clone);
        } else if (GameManager.manager.GetCurrentStage() == 4) {
            // B1 tank
            xpos = 8;
            zpos = 1;
            clone = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 1);
            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.transform.rotation = Quaternion.Euler(0, 270f, 0);
            // for temporal
            temporalObjects.Add(clone);

            // B2 tank
            xpos = 9;
            zpos = 5;
            clone = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 3);
            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.transform.rotation = Quaternion.Euler(0, 270f, 0);
            // for temporal
            temporalObjects.Add(clone);
        } else if (GameManager.manager.GetCurrentStage() == 5) {
            // B1 tank
            xpos = 19;
            zpos = 18;
            clone = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 1);
            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.transform.rotation = Quaternion.Euler(0, 270f, 0);
            // for temporal
            temporalObjects.Add(clone);

            // B2 tank
            xpos = 19;
            zpos = 16;
            clone = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 3);
            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.transform.rotation = Quaternion.Euler(0, 270f, 0);
            // for temporal
            temporalObjects.Add(clone);

            // B5 tank
            xpos = 19;
            zpos = 14;
            clone = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 5);
            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.transform.rotation = Quaternion.Euler(0, 270f, 0);
            // for temporal
            temporalObjects.Add(clone);
        }

        // temporal getting of initial data
        if(gameManager.GetMode() == MODE.STAGE && gameManager.GetTrial() == 0) { 
            // The preset input text is only shown in STAGE mode on the first trial.
            GetTemporalData();
        }
    }

    /// <summary>
    /// Shows the preset input text for the current stage and chosen map in the bottom frame.
    /// </summary>
    public void GetTemporalData() {
        // Table indexed [stage, map index]. Row 0 is filler so that stage numbers 1 to 5 index
        // rows directly, and each row holds five entries, so the map index chosen in OnEnable must
        // be 0 to 4. A rectangular C# array needs every row to have the same length, so adding a
        // map means adding an entry to every row.
        string[,] lists = { 
            { "", "", "", "", "" }
        , { "R G G G G G G X\nG G G R R G G G\nG G G R R G G G\nG R R R R R R G\nG R R R R R R G\nG G G R R G G G\nA G G R R G G G\nG G G G G G G R\nA 100 R 1 0\nX 10"
            , "R R G G G G G X\nG G G R R G G G\nG G G R R G G G\nG R R R R R R G\nG R R R R R R G\nG G G R R G G G\nA G G R R G G G\nG G G G G G G R\nA 100 R 1 0\nX 10"
            , "R G G G G G G X\nG G R R R R G G\nG G G R R G G G\nG R R R R R R G\nG R R R R R R G\nG G G R R G G G\nA G R R R R G G\nG G G G G G G R\nA 100 R 1 0\nX 10"
            , "R G R R R R G X\nG G G G G G G R\nG G G R R G G G\nG R R R R R R G\nG R R R R R R G\nG G G R R G G G\nA G G G G G G G\nG G R R R R G R\nA 100 R 1 0\nX 10"
            , "R G G G G R G X\nG G G R G G G G\nG G R R R R G G\nG G R G G G G G\nG G G G G R G G\nG G R R R R G G\nA G G G R G G G\nG G R G G G G R\nA 100 R 1 0\nX 10" }
        , { "G G G G G G G X\nG T G G G R G R\nG T R R R T E1 R\nG G G R T T G R\nG R R R R R G G\nG G R G G G G G\nA G G G R G G G\nG R R R R R G G\nA 100 R 1 1\nE1 10\nX 10"
            , "T T G R G G G X\nT G G G G R G R\nG G G R R T E1 R\nG G G R T T G R\nR R G R R R G G\nG G G G G G G G\nA R G R G G G G\nG G G R R R G G\nA 100 R 1 1\nE1 10\nX 10"
            , "T G G R G G G X\nT G G G G G G R\nT G R G G T E1 R\nT G G G G R G G\nR R R R G R G G\nG G G R G R G G\nA G G G G G G G\nG T T R R R G G\nA 100 R 1 1\nE1 10\nX 10"
            , "G G G R G G G X\nG G G G G R G R\nG G T T T T E1 R\nG G G R T T G R\nR G R R R R G G\nG G R G G G G G\nA G G G R G G G\nG R R R R R G G\nA 100 R 1 1\nE1 10\nX 10"
            , "T T T G G G G X\nT T G G T G G G\nT T G G T T E1 R\nG T G G R T G R\nG R G G R R G G\nG G R G R R G G\nA G G G G G G G\nG R R R R R G G\nA 100 R 1 1\nE1 10\nX 10" }
        , { "R G G G R G G G R X\nG G R G G G R G G G\nR G G R R G G W W G\nG G R T T R G W W G\nG R R T T R G G G G\nG G T T T T R R E1 R\nR G W W G G G G G G\nG G W W G R R G G G\nA G G G G R R G G R\nG G G G F G R R G G\nA 100 R 1 0\nE1 10\nX 10"
            , "R G G G R G G G R X\nG G R G G G R G G G\nR G G R R G G W W G\nG G R T T R G W W G\nG R R T T R G G G G\nG R T T T T R R E1 R\nG G W W G R F G G G\nR G W W G G G G G G\nA G G G G R R G G R\nG G G G R R R R G G\nA 100 R 1 0\nE1 10\nX 10"
            , "R G G G R G G G R X\nG G R G G G R G G G\nG G G R R G G W W G\nG R R T T R G W W G\nG G R T T R G G G G\nR G T T T T R R E1 R\nR G W W G G G G G G\nG G W W R R R G G G\nA G G G G G G G R R\nG G G G F G R R T T\nA 100 R 1 0\nE1 10\nX 10"
            , "G G G R G G G R G X\nG R G G G R G G G G\nG R G R R G G W W G\nG G R T T R G W W G\nR G R T T R G G G G\nG G T T T T R R E1 R\nG R W W W T R G G G\nG G G G G G G G G G\nA G G W W R R G G R\nG G F W W G R R G G\nA 100 R 1 0\nE1 10\nX 10"
            , "R G G G R R R G G X\nG G R G R G G G G R\nG R R G G G W W G R\nG G R T T R W W G R\nR G R T T R G G G G\nG G T T T T R R E1 R\nG R W W G F R R G G\nG G W W G G G G G G\nA G G G G G G R G R\nG G G G G G R R G G\nA 100 R 1 0\nE1 10\nX 10" } 
                , 
            { "G G G F R G G G R X\nG G G G R G R G R G\nG R R G G G R G R G\nG R R G G G G G G G\nG G T T T R R G G E2\nG G T T T R G G G G\nG G G G G G G R G G\nG G G G R R G R G G\nA G G G G R G G E1 G\nG G G G F W W W W W\nA 100 R 1 0\nE2 10\nE1 10\nX 10"
            , "G G F R R G G G R X\nG G G G R G R G R G\nR G R G G G R G R G\nR G R G G G G G G G\nG G T T T R R G G E2\nG G T T T R R G G G\nG G G G G G G G R G\nG G G G R R G R G G\nA G G G G R G G E1 G\nG G G G F W W W W W\nA 100 R 1 0\nE2 10\nE1 10\nX 10"
            , "G G G F R G R G R X\nG G G G R G G G R G\nG G R G G G R G R G\nG G R G G G G G R G\nG R W W W R R G G E2\nG R W W W R R R R G\nG G G G G G G G G G\nG G G G R R G R G G\nA G G G G F G G E1 G\nG G G G G R R R G G\nA 100 R 1 0\nE2 10\nE1 10\nX 10"
            , "G G F R G G G R G X\nG G G R G R G R G R\nG R G G G R G R G R\nG R R G G G G G G G\nG T T T T G R G G E2\nG T T T T G R R G G\nG T T G G G G G G G\nG T T G R R G R G G\nA G G G G R G G E1 G\nG G G G F R G G G G\nA 100 R 1 0\nE2 10\nE1 10\nX 10"
            , "G G G F R G G R R X\nG G G G G G R R G G\nR R G R G G R R G R\nR R G G G G G G G R\nG G G T T R R G G E2\nG G T T T R G G G G\nG G G G G G G R G G\nG G G R R R G R G G\nA G G G F R G G E1 G\nG G G G R R G G G G\nA 100 R 1 0\nE2 10\nE1 10\nX 10" }
    , 
        { "G G G G F G G R R G G G G T G G G G G X\nG G G G G G G R R G G G G T G G G G G E1\nG G G G G G G R R G G G G T G G G G G G\nG G G G G G G R R G G G G T G G G G G E2\nG G G G G G G R R G G G G G G G G G G G\nG G G W W G G G G G G G G T T G G G G E3\nG G G W W G G G G G G G G T T G G G G G\nG G G W W W G G F G G G G T T G G G G G\nF G G G G G G G G G G G G T T G T R G G\nG G G G G G G G G R R G G G G G T R G G\nG G W W G R G G G R R G G G G G T R G G\nG G W W G R R G G G G G G G G G T R G G\nG G G G G G R R R G G G G G T T T R G G\nG G G G G G G R R G G W W G R R R R G G\nG G G G G G G G R G G W W G R R G G G G\nG G G G G G G G G G G W W G G R R G G G\nG G G W W G G G G G G G G G G R R G G G\nG G G W W G G G W W G G G G G G G G G G\nA G G G G G G G W W G G G G G G G G G G\nX1 G G G G G G G W W G G G F G G G G G G\nA 100 R 1 0\nH 10\nE1 10\nE2 10\nE3 10\nX 10"
            , "G G G F G G G R R G G G G T G G G G G X\nG G G G G G G R R G G G G T G G G G G E1\nG G G G G G G R R G G G G T G G G G G G\nG G G G G G G R R G G G G T G G G G G E2\nG G G G G G G R R G G G G G G G G G G G\nF G G W W G G G G G G G G T T G G G G E3\nR G G W W G G G G G G G G T T G G G G G\nG G G W W W G G F G G G G T T G G G G G\nG G G G G G G G G G G G G T T G T R G G\nG G G G G G G G G R R G G G G G T R G G\nG R W W G R G G G R R G G G G G T R G G\nG R W W G R R G G G G G G G G G T R G G\nG R G G G G R R R G G G G G T T T R G G\nG R G G G G G R R G G W W G R R R R G G\nG R G G G G G G R G G W W G R R G G G G\nG R G G G G G G G G G W W G G R R G G G\nG G G W W G G G G G G G G G G R R G G G\nG G G W W G G G W W G G G G G G G G G G\nA G G G G G G G W W G G G G G G G G G G\nX1 G G G G G G G W W G G G F G G G G G G\nA 100 R 1 0\nH 10\nE1 10\nE2 10\nE3 10\nX 10"
            , "G G G G G G F R R G G G G T G G G G G X\nG G G G G G G R R G G G G T G G G G G E1\nG G G G G G G R R G G G G T G G G G G G\nG F G G G G G R R G G G G T G G G G G E2\nG G G G G G G R R G G G G G G G G G G G\nG G G W W G G G G G G G G T T G G G G E3\nG G G W W G G G G G G G G T T G G G G G\nG G G W W W G G F G G G G T T G G G G G\nG G G G G G G G G G G G G T T G T R G G\nG G G G G G G G G R R G G G G G T R G G\nG G W W G R G G G R R G G G G G T R G G\nG G W W G R R G G G G G G G G G T R G G\nG G G G G G R R R G G G G G T T T R G G\nR G G G G G G R R G G W W G R R R R G G\nR G G G G G G G R G G W W G R R G G G G\nG G G G G G G G G G G W W G G R R G G G\nG G W W W G G G G G G G G G G R R G G G\nG G W W W G G G W W G G G G G G G G G G\nA G G G G G G G W W G G G G G G G G G G\nX1 G G G G G G G W W G G G F G G G G G G\nA 100 R 1 0\nH 10\nE1 10\nE2 10\nE3 10\nX 10"
            , "G F G G G G G R R G G G G T G G G G G X\nG G G G G G G R R G G G G T G G G G G E1\nG G G G G G G R R G G G G T G G G G G G\nG G G G G G G R R G G G G T G G G G G E2\nG G G G G G G R R G G G G G G G G G G G\nG G G W W G G G G G G G G T T G G G G E3\nG G G W W G G G G G G G G T T G G G G G\nG G G W W W G G F G G G G T T G G G G G\nG G G G G G G G G G G G G T T G T R G G\nG G G G G G G G G R R G G G G G T R G G\nG F W W G R G G G R R G G G G G T R G G\nG G W W G R R G G G G G G G G G T R G G\nG G W G G G R R R G G G G G T T T R G G\nG G W G G G G R R G G W W G R R R R G G\nG G G G G G G G R G G W W G R R G G G G\nG G G G G G G G G G G W W G G R R G G G\nG G G W W G G G G G G G G G G R R G G G\nG G G W W G G G W W G G G G G G G G G G\nA G G G G G G G W W G G G G G G G G G G\nX1 G G G G G G G W W G G G F G G G G G G\nA 100 R 1 0\nH 10\nE1 10\nE2 10\nE3 10\nX 10"
            , "G G G G G G G F R G G G G T G G G G G X\nG G G G G G G R R G G G G T G G G G G E1\nG G G G G G G R R G G G G T G G G G G G\nG G G G G G G R R G G G G T G G G G G E2\nG G G G G G G R R G G G G G G G G G G G\nG G F W W G G G G G G G G T T G G G G E3\nG G G W W G G G G G G G G T T G G G G G\nG G G W W W G G F G G G G T T G G G G G\nG G G G G G G G G G G G G T T G T R G G\nG G G G G G G G G R R G G G G G T R G G\nG G W W G R G G G R R G G G G G T R G G\nG G W W G R R G G G G G G G G G T R G G\nG G G G G G R R R G G G G G T T T R G G\nG G G G G G G R R G G W W G R R R R G G\nG G G G G G G G R G G W W G R R G G G G\nG G G G G G G G G G G W W G G R R G G G\nG G G W W G G G G G G G G G G R R G G G\nG G G W W G G G W W G G G G G G G G G G\nA G G W W W W W W W G G G G G G G G G G\nX1 G G W W W W W W W G G G F G G G G G G\nA 100 R 1 0\nH 10\nE1 10\nE2 10\nE3 10\nX 10" }};

        // A fixed heading line is put in front of the selected entry.
        string predefinedInputData = $"<초기 입력데이터>\n" + lists[stageNumberofThis, thistime];

        // The frame is activated only after its text is set; OnEnable had hidden it.
        bottomFrame.GetComponentInChildren<Text>().text = predefinedInputData;
        bottomFrame.SetActive(true);
    }

    /// <summary>
    /// Puts the player's tank into players and then adds the stage's B tanks. Evaluation runs past
    /// stage 1, or stage 1 trial 1, reuse the existing "player0" object. Every other case destroys
    /// all tanks first and builds a new tank bound to the client.
    /// </summary>
    private void AddPlayer(int playerNo, int clientNo) {
        // player stack
        GameManager gameManager = GameManager.manager;
        MapController mapController = this.mapController.GetComponent<MapController>();

        Debug.Log($"[{UNIQUE_NAME}] {gameManager.GetMode()} / {gameManager.GetCurrentStage()} / {gameManager.GetTrial()}");

        // This condition is the complement of Start's stage 1 trial 0 check for evaluation, plus
        // stage 1 trial 1.
        if (gameManager.GetMode() == MODE.EVALUTION && (gameManager.GetCurrentStage() > 1 || (gameManager.GetCurrentStage() == 1 && gameManager.GetTrial() == 1))) {
            // if A1 jeep is placed in same position, use it
            GameObject jeep = GameObject.Find("player0");
            // Deactivating and then reactivating makes Unity call OnDisable and OnEnable on the
            // object's components before its stats are reset below.
            jeep.SetActive(false);
            jeep.SetActive(true);
            
            // The reused tank is always placed at the A1 cell (0, 1), whatever its earlier
            // position.
            int xpos = 0, zpos = 1;
            string addedPosition = "A1";
            jeep.transform.position = new Vector3(xpos, 0, zpos);

            if (gameManager.GetCurrentStage() == 2) {
                // Stage 2 passes 1 as the last stat value; all other stages pass 0. The same rule
                // is repeated in the new-tank branch.
                jeep.GetComponent<Tank>().InitPlayerStat(100, 90, 1, 1);
            } else {
                jeep.GetComponent<Tank>().InitPlayerStat(100, 90, 1, 0);
            }

            // update mapcontroller
            jeep.GetComponent<Tank>().InitPlayerPosition(new int[] { xpos, zpos });
            // The map cell is labelled so that map lookups see the tank at its start cell.
            mapController.SetMap(xpos, zpos, addedPosition);

            players.Add(jeep);
        } else {
            // DestroyPlayers also clears playerPanels, so the panel added next lands at index 0.
            DestroyPlayers();

            GameObject clone = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(clone, playerNo);

            int[] mapSize = mapController.GetComponent<MapController>().GetMapSize();

            int xpos = 0, zpos = 1;
            string addedPosition = "A1";

            // Even slots start on column 0 at rows 1, 3 and 5; odd slots start on the far column.
            if (playerNo == 0) {
                xpos = 0;
                zpos = 1;
                addedPosition = "A1";
            } else if (playerNo == 2) {
                xpos = 0;
                zpos = 3;
                addedPosition = "A2";
            } else if (playerNo == 4) {
                xpos = 0;
                zpos = 5;
                addedPosition = "A3";
            } else if (playerNo == 1) {
                // B positions come from the map size: x is mapSize[1] - 1 and z counts back from
                // mapSize[0]. Example: mapSize {8, 10} puts B1 at x 9, z 6.
                xpos = mapSize[1] - 1;
                zpos = mapSize[0] - 2;
                addedPosition = "B1";
            } else if (playerNo == 3) {
                xpos = mapSize[1] - 1;
                zpos = mapSize[0] - 6;
                addedPosition = "B2";
            } else if (playerNo == 5) {
                xpos = mapSize[1] - 1;
                zpos = mapSize[0] - 6;
                addedPosition = "B3";
            }

            // Every newly built player tank gets the name "player0", whatever its slot; the reuse
            // branch above finds the tank by that name.
            clone.name = "player0";
            
            clone.transform.position = new Vector3(xpos, 0, zpos);
            // InitPlayer gets the slot, the first letter of the label and the full label; "B1"
            // gives "B".
            clone.GetComponent<Tank>().InitPlayer(playerNo, addedPosition.Substring(0, 1), addedPosition);

            if (gameManager.GetCurrentStage() == 2) {             
                clone.GetComponent<Tank>().InitPlayerStat(100, 90, 1, 1);
            } else {
                clone.GetComponent<Tank>().InitPlayerStat(100, 90, 1, 0);
            }
            // update mapcontroller
            clone.GetComponent<Tank>().InitPlayerPosition(new int[] { xpos, zpos });
            mapController.SetMap(xpos, zpos, addedPosition);            

            players.Add(clone);
            Tank cloneTank = clone.GetComponent<Tank>();            
            cloneTank.SetPlayerNo(playerNo);
            // Only a newly built tank is bound to the client number and starts receiving; the
            // reused tank gets neither call here.
            cloneTank.AssignSocket(clientNo);

            cloneTank.ReceiveFromClient();
        }        

        // B tanks for stages 2 to 5 are built in both branches, but they get no socket. Stage 1
        // adds none.
        if (GameManager.manager.GetCurrentStage() == 2) {
            // B1 tank
            int xpos = 6;
            int zpos = 5;
            string addedPosition = "B1";

            GameObject clone = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 1);

            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.GetComponent<Tank>().InitPlayer(1, addedPosition.Substring(0, 1), addedPosition);
            // B tanks start with 10 health, so one HitPlayer call destroys them.
            clone.GetComponent<Tank>().InitPlayerStat(10, 180, 0, 0);

            // update mapcontroller
            clone.GetComponent<Tank>().InitPlayerPosition(new int[] { xpos, zpos });
            mapController.SetMap(xpos, zpos, addedPosition);

            // add tank prefab
            players.Add(clone);
        } else if (GameManager.manager.GetCurrentStage() == 3) {
            // B1 tank
            int xpos = 8;
            int zpos = 4;
            string addedPosition = "B1";

            GameObject clone = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 1);

            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.GetComponent<Tank>().InitPlayer(1, addedPosition.Substring(0, 1), addedPosition);
            clone.GetComponent<Tank>().InitPlayerStat(10, 180, 0, 0);

            // update mapcontroller
            clone.GetComponent<Tank>().InitPlayerPosition(new int[] { xpos, zpos });
            mapController.SetMap(xpos, zpos, addedPosition);

            // add tank prefab
            players.Add(clone);
        } else if (GameManager.manager.GetCurrentStage() == 4) {
            // B1 tank
            int xpos = 8;
            int zpos = 1;
            string addedPosition = "B1";

            GameObject clone = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 1);

            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.GetComponent<Tank>().InitPlayer(1, addedPosition.Substring(0, 1), addedPosition);
            clone.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);

            // update mapcontroller
            clone.GetComponent<Tank>().InitPlayerPosition(new int[] { xpos, zpos });
            mapController.SetMap(xpos, zpos, addedPosition);

            // add tank prefab
            players.Add(clone);
            // The null placeholder puts B2 at slot 3, matching HitPlayer's "B2" mapping and the
            // stage 4 scenarios; the list becomes [A1, B1, null, B2].
            players.Add(null);

            // B2 tank
            xpos = 9;
            zpos = 5;
            addedPosition = "B2";

            clone = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 3);

            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.GetComponent<Tank>().InitPlayer(1, addedPosition.Substring(0, 1), addedPosition);
            clone.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);

            // update mapcontroller
            clone.GetComponent<Tank>().InitPlayerPosition(new int[] { xpos, zpos });
            mapController.SetMap(xpos, zpos, addedPosition);

            // add tank prefab
            players.Add(clone);

        } else if (GameManager.manager.GetCurrentStage() == 5) {
            // B1 tank
            int xpos = 19;
            int zpos = 18;
            string addedPosition = "B1";

            GameObject clone = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 1);

            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.GetComponent<Tank>().InitPlayer(1, addedPosition.Substring(0, 1), addedPosition);
            clone.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);

            // update mapcontroller
            clone.GetComponent<Tank>().InitPlayerPosition(new int[] { xpos, zpos });
            mapController.SetMap(xpos, zpos, addedPosition);

            // add tank prefab
            players.Add(clone);
            // Placeholders at slots 2 and 4 give stage 5 the list [A1, B1, null, B2, null, B3],
            // which matches HitPlayer's mapping and the slots that stage 5 scenarios move.
            players.Add(null);

            // B2 tank
            xpos = 19;
            zpos = 16;
            addedPosition = "B2";

            clone = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 3);

            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.GetComponent<Tank>().InitPlayer(1, addedPosition.Substring(0, 1), addedPosition);
            clone.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);

            // update mapcontroller
            clone.GetComponent<Tank>().InitPlayerPosition(new int[] { xpos, zpos });
            mapController.SetMap(xpos, zpos, addedPosition);

            // add tank prefab
            players.Add(clone);
            players.Add(null);

            // B3 tank
            xpos = 19;
            zpos = 14;
            addedPosition = "B3";

            clone = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(clone, 5);

            clone.transform.position = new Vector3(xpos, 0, zpos);
            clone.GetComponent<Tank>().InitPlayer(1, addedPosition.Substring(0, 1), addedPosition);
            clone.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);

            // update mapcontroller
            clone.GetComponent<Tank>().InitPlayerPosition(new int[] { xpos, zpos });
            mapController.SetMap(xpos, zpos, addedPosition);

            // add tank prefab
            players.Add(clone);
        }
    }

    /// <summary>
    /// Creates a panel under mainScreen at a fixed local position and fills it for playerNo. It
    /// must come after AddPlayer, and playerNo must equal the index of the panel just added,
    /// because UpdatePlayerPanel reads both lists by that index.
    /// </summary>
    private void AddPlayerPanel(int playerNo) {
        Debug.Log($"[{UNIQUE_NAME}] Player Added {playerNo}");
        GameObject clone = Instantiate(playerPanelPrefab, mainScreen.transform);
        // Sibling index 1 makes the panel the second child of mainScreen, which sets where it sits
        // in the UI draw order.
        clone.transform.SetSiblingIndex(1);
        clone.transform.localPosition = new Vector2(-510, 180);
        playerPanels.Add(clone);
        UpdatePlayerPanel(playerNo);
        clone.SetActive(true);
    }

    /// <summary>
    /// Panels are updated one at a time. An exception, for example from a null player slot, is
    /// logged and the loop moves on to the next panel.
    /// </summary>
    public void UpdatePlayerPanels() {
        for (int i = 0; i < playerPanels.Count; i++) {
            try {
                UpdatePlayerPanel(i);
            } catch (System.Exception _e) {
                Debug.Log(_e.ToString());
            }            
        }
    }
    
    /// <summary>
    /// Fills the named children of panel i from players[i]. Children are matched by exact name, and
    /// any child with another name is left untouched.
    /// </summary>
    public void UpdatePlayerPanel(int playerNo) {
        Debug.Log($"[{UNIQUE_NAME}] Player Panel Updated {playerNo}");
        GameObject playerPanel = playerPanels[playerNo];
        int childCount = playerPanel.transform.childCount;
        Tank tank = players[playerNo].GetComponent<Tank>();

        for (int i = 0; i < childCount; i++) {    
            Transform child = playerPanel.transform.GetChild(i);
            if (child.name == "Player Name") {
                child.GetComponentInChildren<Text>().text = $"{tank.nickname}";
            } else if (child.name == "Tank Health") {
                string healthString = string.Empty;
                // One square for each started 10 points of health: 25 runs j = 0, 10, 20 and gives
                // three squares; 0 or less gives an empty string.
                for(int j = 0; j < tank.health; j += 10) {
                    healthString += "■";
                }
                child.GetComponentInChildren<Text>().text = healthString;
            } else if (child.name == "Missiles") {
                child.GetComponentInChildren<Text>().text = $"× {tank.missiles}";
            } else if (child.name == "Smart Missiles") {
                child.GetComponentInChildren<Text>().text = $"× {tank.smartMissiles}";
            } else if (child.name == "Turn Count") {
                child.GetComponentInChildren<Text>().text = tank.turn.ToString(); 
            } else if (child.name == "Command Box") {
                // Checks run in order and the first match wins. A command starting with G shows "G
                // ***". One starting with C, or "INIT" followed by more text, shows "Connected".
                // One whose third character is G shows its first character plus " G ***", so "A G
                // x" becomes "A G ***". Anything else is shown as it is.
                string thisCommand = tank.GetCommand();
                Debug.Log($"[{UNIQUE_NAME}] thisCommand: " + thisCommand);
                if (thisCommand.Length > 0 && thisCommand.Substring(0, 1).Equals("G")) {
                    child.GetComponentInChildren<Text>().text = $"G ***";
                } else if (thisCommand.Length > 0 && thisCommand.Substring(0, 1).Equals("C")) {
                    child.GetComponentInChildren<Text>().text = $"Connected";
                } else if (thisCommand.Length > 4 && thisCommand.Substring(0, 4).Equals("INIT")) {
                    child.GetComponentInChildren<Text>().text = $"Connected";
                } else if (thisCommand.Length > 2 && thisCommand.Substring(2, 1).Equals("G")) {
                    child.GetComponentInChildren<Text>().text = thisCommand.Substring(0, 1) + " G ***";
                } else {
                    child.GetComponentInChildren<Text>().text = tank.GetCommand();
                }
            }
        }
    }

    /// <summary>
    /// Sets the material of the first direct child named "tank_tower" to tankMaterials[materialNo].
    /// Deeper descendants are not searched, and an object without that child keeps its materials.
    /// </summary>
    private void ChangeTankMaterial(GameObject tankObject, int materialNo) {
        int childCount = tankObject.transform.childCount;
        for (int i = 0; i < childCount; i++) {
            Transform child = tankObject.transform.GetChild(i);
            if (child.name.Equals("tank_tower")) {
                child.GetComponent<MeshRenderer>().material = tankMaterials[materialNo];
                break;
            }
        }
    }

    /// <summary>
    /// Builds a two-row table for GameManager's mode and flags and one for the turn flags, with
    /// every field padded to 10 characters; a longer value pushes the later columns to the right.
    /// </summary>
    private string CreateDebugText() {
        GameManager gameManager = GameManager.manager;

        string modeString = gameManager.GetMode().ToString();
        string stateString = gameManager.GetState().ToString();
        string proceedString = gameManager.GetProceed().ToString();
        string networkString = gameManager.GetNetwork().ToString();
        string connectingString = gameManager.GetConnectingClient().ToString();

        string debugText = $"==== GameManager ====\n";
        debugText += $"{"MODE".PadRight(10)}{"STAGE".PadRight(10)}{"PROCEED".PadRight(10)}{"NETWORK".PadRight(10)}{"CLIENT".PadRight(10)}\n";
        debugText += $"{modeString.PadRight(10)}{stateString.PadRight(10)}{proceedString.PadRight(10)}{networkString.PadRight(10)}{connectingString.PadRight(10)}\n";
        debugText += $"{"TURNGOING".PadRight(10) }{"TURNPASS".PadRight(10) }{"CURPLAYER".PadRight(10) }\n";
        debugText += $"{gameManager.IsTurnGoing().ToString().PadRight(10) }{gameManager.IsTurnPassed().ToString().PadRight(10) }{currentPlayer.ToString().PadRight(10) }";
        return debugText;
    }

    /// <summary>
    /// Decides whether the stage is over and, if it is, records the result in GameManager. It ends
    /// when either turret counter is zero or below, or when players[0]'s turn passes the stage
    /// limit (49, 45, 28, 34 and 99 for stages 1 to 5). Because it writes scores, it should only be
    /// called when the result is meant to be recorded.
    /// </summary>
    private bool ReachedEnd() {
        Debug.Log($"Check if ended. A: {turretA}, B: {turretB}");

        bool ret = false;
        bool isFailed = false;

        
        // Only turretA reaching zero counts as a failure; an ending through turretB, or through
        // the turn limit, gets stars by turn count.
        if (turretA <= 0 || turretB <= 0) {
            ret = true;
            if (turretA <= 0) {
                isFailed = true;
            }
        }

        GameManager gameManager = GameManager.manager;
        int currentStage = gameManager.GetCurrentStage();
        // The turn limit is checked even when a turret has already ended the stage; either way ret
        // becomes true.
        if (currentStage == 1 && players[0].GetComponent<Tank>().turn > 49) {
            ret = true;
        } else if (currentStage == 2 && players[0].GetComponent<Tank>().turn > 45) {
            ret = true;
        } else if (currentStage == 3 && players[0].GetComponent<Tank>().turn > 28) {
            ret = true;
        } else if (currentStage == 4 && players[0].GetComponent<Tank>().turn > 34) {
            ret = true;
        } else if (currentStage == 5 && players[0].GetComponent<Tank>().turn > 99) {
            ret = true;
        }

        if (ret) {
            if (gameManager.GetMode() == MODE.STAGE || gameManager.GetMode() == MODE.EVALUTION) {
                int cur = 0;
                int thistun = players[0].GetComponent<Tank>().turn;
                int currentTrial = gameManager.GetTrial();
                // Stage 1 trial 0 starts a new run, so the total score, stars and stage scores are
                // cleared before this result is recorded.
                if (currentStage == 1 && currentTrial == 0) {
                    gameManager.SetTotalScore(0);
                    gameManager.ClearTotalStars();
                    gameManager.ClearStageScores();
                }

                // A failure stores 0 stars and 0 points for the stage and skips star calculation.
                if (isFailed) {
                    gameManager.SetCurrentStars(0);
                    gameManager.SetStageStars(currentStage, 0);
                    gameManager.SetStageScore(currentStage, 0);
                } else if (currentStage == 1) {
                    // Stage 1 awards either 3 stars or none; ending through the turn limit means
                    // turn 50 or more, which gives 0.
                    if (thistun <= 49) {
                        cur = 3;
                    }
                    gameManager.SetCurrentStars(cur);
                    
                    if (gameManager.GetMode() == MODE.EVALUTION) {                        
                        // Stars turn into points as 1 → 10, 2 → 20, 3 → 25 and 0 → 0. Both
                        // isStarter branches hold the same numbers.
                        int cost = 0;
                        if (gameManager.isStarter) {
                            if(cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        } else {
                            if (cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        }

                        GameManager.manager.WriteLog("INFO.EVAL", $"stage end.(c{currentStage}, t{currentTrial}, tu{thistun}, s{cur}, c{cost})");

                        // Trial 0 stores this result. A later trial replaces the stored stars and
                        // score only when the stored star count is higher than this run's, then
                        // adds the stored stage score to the total. Example: trial 0 gives 3 stars
                        // and 25 points, then trial 1 gives 2 stars; the stored result becomes 2
                        // and 20, and the total rises by 20.
                        if (currentTrial == 0) {
                            gameManager.SetStageScore(currentStage, cost);
                            gameManager.SetStageStars(currentStage, cur);
                        } else {
                            if (gameManager.GetStageStars(currentStage) > cur) {
                                gameManager.SetStageStars(currentStage, cur);
                                gameManager.SetStageScore(currentStage, cost);                                    
                            }
                            var totalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStage) + totalScore);
                        }
                    }                  
                } else if (currentStage == 2) {
                    // Stage 2 bands: turn 13 or less gives 3 stars, 14 to 30 gives 2, 31 to 45
                    // gives 1. For example, ending on turn 20 gives 2 stars and 20 points in
                    // evaluation.
                    if (thistun <= 13) {
                        cur = 3;
                    } else if (thistun <= 30) {
                        cur = 2;
                    } else if (thistun <= 45) {
                        cur = 1;
                    }
                    gameManager.SetCurrentStars(cur);

                    if (gameManager.GetMode() == MODE.EVALUTION) {
                        int cost = 0;
                        if (gameManager.isStarter) {
                            if (cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        } else {
                            if (cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        }

                        GameManager.manager.WriteLog("INFO.EVAL", $"stage end.(c{currentStage}, t{currentTrial}, tu{thistun}, s{cur}, c{cost})");

                        if (currentTrial == 0) {
                            gameManager.SetStageScore(currentStage, cost);
                            gameManager.SetStageStars(currentStage, cur);
                        } else {
                            if (gameManager.GetStageStars(currentStage) > cur) {
                                gameManager.SetStageStars(currentStage, cur);
                                gameManager.SetStageScore(currentStage, cost);
                            }
                            var totalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStage) + totalScore);
                        }
                    }
                } else if (currentStage == 3) {
                    // Stage 3 bands: turn 19 or less gives 3 stars, 20 to 25 gives 2, 26 to 28
                    // gives 1.
                    if (thistun <= 19) {
                        cur = 3;
                    } else if (thistun <= 25) {
                        cur = 2;
                    } else if (thistun <= 28) {
                        cur = 1;
                    }
                    gameManager.SetCurrentStars(cur);

                    if (gameManager.GetMode() == MODE.EVALUTION) {
                        int cost = 0;
                        if (gameManager.isStarter) {
                            if (cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        } else {
                            if (cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        }

                        GameManager.manager.WriteLog("INFO.EVAL", $"stage end.(c{currentStage}, t{currentTrial}, tu{thistun}, s{cur}, c{cost})");

                        if (currentTrial == 0) {
                            gameManager.SetStageScore(currentStage, cost);
                            gameManager.SetStageStars(currentStage, cur);
                        } else {
                            if (gameManager.GetStageStars(currentStage) > cur) {
                                gameManager.SetStageStars(currentStage, cur);
                                gameManager.SetStageScore(currentStage, cost);
                            }
                            var totalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStage) + totalScore);
                        }
                    }
                } else if (currentStage == 4) {
                    // Stage 4 bands: turn 21 or less gives 3 stars, 22 to 28 gives 2, 29 to 34
                    // gives 1.
                    if (thistun <= 21) {
                        cur = 3;
                    } else if (thistun <= 28) {
                        cur = 2;
                    } else if (thistun <= 34) {
                        cur = 1;
                    }
                    gameManager.SetCurrentStars(cur);

                    if (gameManager.GetMode() == MODE.EVALUTION) {
                        int cost = 0;
                        if (gameManager.isStarter) {
                            if (cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        } else {
                            if (cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        }

                        GameManager.manager.WriteLog("INFO.EVAL", $"stage end.(c{currentStage}, t{currentTrial}, tu{thistun}, s{cur}, c{cost})");

                        if (currentTrial == 0) {
                            gameManager.SetStageScore(currentStage, cost);
                            gameManager.SetStageStars(currentStage, cur);
                        } else {
                            if (gameManager.GetStageStars(currentStage) > cur) {
                                gameManager.SetStageStars(currentStage, cur);
                                gameManager.SetStageScore(currentStage, cost);
                            }
                            var totalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStage) + totalScore);
                        }
                    }
                } else if (currentStage == 5) {
                    // Stage 5 bands: turn 48 or less gives 3 stars, 49 to 60 gives 2, 61 to 99
                    // gives 1; turn 100 or more, past the limit, gives 0.
                    if (thistun <= 48) {
                        cur = 3;
                    } else if (thistun <= 60) {
                        cur = 2;
                    } else if (thistun <= 99) {
                        cur = 1;
                    }
                    gameManager.SetCurrentStars(cur);

                    if (gameManager.GetMode() == MODE.EVALUTION) {
                        int cost = 0;
                        if (gameManager.isStarter) {
                            if (cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        } else {
                            if (cur == 1) {
                                cost += 10;
                            } else if (cur == 2) {
                                cost += 20;
                            } else if (cur == 3) {
                                cost += 25;
                            }
                        }

                        GameManager.manager.WriteLog("INFO.EVAL", $"stage end.(c{currentStage}, t{currentTrial}, tu{thistun}, s{cur}, c{cost})");

                        if (currentTrial == 0) {
                            gameManager.SetStageScore(currentStage, cost);
                            gameManager.SetStageStars(currentStage, cur);
                        } else {
                            if (gameManager.GetStageStars(currentStage) > cur) {
                                gameManager.SetStageStars(currentStage, cur);
                                gameManager.SetStageScore(currentStage, cost);
                            }
                            var totalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStage) + totalScore);
                        }
                    }
                }
            }

            // True whenever the stage has ended, including failures and modes in which nothing was
            // recorded.
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Destroys every tank except slot 0 and leaves the list length and order unchanged, so slot 0
    /// keeps its tank, which AddPlayer names "player0".
    /// </summary>
    public void DestroyExceptZero() {
        for (int i = 1; i < players.Count; i++) {
            if (players[i] != null) {
                Destroy(players[i]);
            }
        }
    }
    /// <summary>
    /// Destroys every non-null tank and empties players, so the next AddPlayer starts again from
    /// slot 0.
    /// </summary>
    public void DestroyPlayers() {
        for (int i = 0; i < players.Count; i++) {
            if (players[i] != null) {
                Destroy(players[i]);
            }
        }
        players.Clear();
        // Only the list of panels is emptied; the panel objects themselves are not destroyed here.
        playerPanels.Clear();
    }
}
