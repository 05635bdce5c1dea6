/*
 * Runs one tank in a turn-based grid game whose moves come from a remote client over a socket.
 * SendMapToClient builds a text snapshot of the map from this tank's side, sends it, and starts
 * one read with a deadline. DataReceived stores the reply through SetCommand, and Update passes it
 * to HandleReceivedData, which parses it and starts a pivot, move, fire, decode or stay. Each
 * action marks the turn as going through GameManager, and FixedUpdate animates it and then marks
 * the turn as passed. A missed deadline or an empty reply ends the game through GameController, or
 * through BGameController in battle mode.
 */
using System;
using System.Net.Sockets;
using UnityEngine;

public class Tank : MonoBehaviour {
    /// <summary>
    /// Used only as the log prefix. The tank's code on the map is uniqueName.
    /// </summary>
    readonly string UNIQUE_NAME = "TANK";

    public GameObject missilePrefab;
    public GameObject smartMissilePrefab;
    public GameObject blastPrefab;

    public string nickname = string.Empty;

    /// <summary>
    /// Stays -1 until SetPlayerNo or InitPlayer sets it. This is the number passed to
    /// BGameController when this tank times out or disconnects.
    /// </summary>
    public int playerNo = -1;
    /// <summary>
    /// Each holds one letter, compared against the first character of every map cell. InitPlayer
    /// sets enemy from side.
    /// </summary>
    public string side = string.Empty;
    public string enemy = string.Empty;
    /// <summary>
    /// The code this tank's cell holds on the map, such as "A2". Accelerate writes it into the
    /// destination cell.
    /// </summary>
    public string uniqueName = string.Empty;
    public int health = 100;
    public int missiles = 0;
    public int smartMissiles = 0;
    public int turn = 0;
    /// <summary>
    /// Degrees about the vertical axis: 0, 90, 180 and 270 are reported to the client as U, R, D
    /// and L.
    /// </summary>
    public int heading = 90;

    private GameObject networkController;

    /// <summary>
    /// Set by AssignSocket. Every send and read for this tank goes through it.
    /// </summary>
    public Socket socket;
    public int clientNo = -1;

    public bool isPlayer = false;

    /// <summary>
    /// Grid cell as [x, y]. Moves and missiles map it to the world point (x, 0, y).
    /// </summary>
    public int[] currentPosition = new int[2];

    public GameObject gameController;
    public GameObject bGameController;

    public GameObject mapController;

    /// <summary>
    /// Reply text handed from the socket callback to Update, paired with the isCommand flag.
    /// </summary>
    private string command = string.Empty;
    /// <summary>
    /// The action FixedUpdate is animating. STAY means nothing is running, and every other value
    /// ends by setting STAY again.
    /// </summary>
    private ACTION action = ACTION.STAY;
    private Vector3 startPosition;
    private Vector3 endPosition;
    private Quaternion startRotation;
    private Quaternion endRotation;
    /// <summary>
    /// Degrees still left between the shown rotation and rotatingTarget. FixedUpdate steps it
    /// toward 0 by 2 each fixed step.
    /// </summary>
    private int rotating = 0;
    private int rotatingTarget = 0;

    /// <summary>
    /// The missile in flight during a FIRE action. FixedUpdate destroys it when it arrives.
    /// </summary>
    private GameObject missile;

    /// <summary>
    /// Set by SetCommand and cleared by Update, so each reply is handled once.
    /// </summary>
    private bool isCommand = false;

    /// <summary>
    /// Reply deadline in seconds. OnEnable sets it to 6 in battle mode and 60 otherwise.
    /// </summary>
    private int WAITING_SECONDS = 60;
    /// <summary>
    /// DateTime.MaxValue means no deadline is pending.
    /// </summary>
    private DateTime targetTime = DateTime.MaxValue;
    private bool timeCounting = false;

    /// <summary>
    /// Index into codeList of the last drawn code, which Decode checks against. It stays -1 until a
    /// snapshot with an adjacent F cell is built.
    /// </summary>
    private int currentCode = -1;

    /// <summary>
    /// Follow-up command and argument that run in the same turn once a pivot finishes.
    /// </summary>
    private string leftCommand = string.Empty;
    private string leftArgunemt = string.Empty;

    bool onBog = false;
    bool selfDamageOccured = false;

    // 뽑기용 제시어(명언) 리스트
    private string[] codeList = { "TIMEISGOLD","SEIZETHEDAY","NOPAINNOGAIN","DONTDREAMBEIT","NOBEESNOHONEY",
                                  "NOSWEATNOSWEET","PASTISJUSTPAST","FOLLOWYOURHEART","WHATWILLBEWILLBE","BELIEVEINYOURSELF",
                                  "SEEINGISBELIEVING","ASKINGCOSTSNOTHING","DONTDWELLONTHEPAST","BETTERLATETHANNEVER","HABITISSECONDNATURE",
                                  "LETBYGONESBEBYGONES","THISTOOSHALLPASSAWAY","ROMEWASNOTBUILTINADAY","UNTILDEATHITISALLLIFE","LIFEISVENTUREORNOTHING",
                                  "LIFEITSELFISAQUOTATION","STEPBYSTEPGOESALONGWAY","WHATEVERYOUDOMAKEITPAY","EARLYBIRDCATCHESTHEWORM","LIFEISFULLOFUPSANDDOWNS",
                                  "IFYOUCANTBEATTHEMJOINTHEM","ONESUTMOSTMOVESTHEHEAVENS","APOETISTHEPAINTEROFTHESOUL","AROLLINGSTONEGATHERSNOMOSS","FAITHWITHOUTDEEDSISUSELESS",
                                  "GIVEMELIBERTYORGIVEMEDEATH","LITTLEBYLITTLEDOESTHETRICK","LIFEISNOTALLBEERANDSKITTLES","THEONLYCUREFORGRIEFISACTION","YOUWILLNEVERKNOWUNTILYOUTRY",
                                  "GOODFENCESMAKESGOODNEIGHBORS","LIVEASIFYOUWERETODIETOMORROW","NOTHINGVENTUREDNOTHINGGAINED","THEBEGINNINGISHALFOFTHEWHOLE","THEREISNOROYALROADTOLEARNING",
                                  "WHERETHEREISAWILLTHEREISAWAY","KNOWLEDGEINYOUTHISWISDOMINAGE","FORGIVENESSISBETTERTHANREVENGE","THEDIFFICULTYINLIFEISTHECHOICE","TRYYOURBESTRATHERTHANBETHEBEST" };

    /// <summary>
    /// Each letter of a code is replaced by the letter at the same index in charEncoded, so A
    /// becomes R and B becomes S. IndexOf finds a letter only for A–Z.
    /// </summary>
    string charOrigin = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    string charEncoded = "RSTUVWXYZABCDEFGHIJKLMNOPQ";

    /// <summary>
    /// Finds the controllers by object name, and drops any follow-up left from before so it cannot
    /// run on a later pivot.
    /// </summary>
    void OnEnable() {
        Debug.Log(string.Format("[{0}][{1}] Enabled.", this.UNIQUE_NAME, this.playerNo));
        this.networkController = GameObject.Find("Network Controller");
        this.mapController = GameObject.Find("Map Controller");
        this.gameController = GameObject.Find("Game Controller");
        this.bGameController = GameObject.Find("B Game Controller");

        this.leftCommand = string.Empty;
        this.leftArgunemt = string.Empty;

        if (GameManager.manager.GetMode() == MODE.BATTLE) {
            this.WAITING_SECONDS = 6;
        } else {
            this.WAITING_SECONDS = 60;
        }
    }

    /// <summary>
    /// The socket callback only stores the reply, and parsing happens here in Update. The flag is
    /// cleared before handling, so a SetCommand made during handling, as a failed resend does, is
    /// picked up on the next frame.
    /// </summary>
    void Update() {
        if (this.isCommand) {
            this.isCommand = false;
            HandleReceivedData(command);
        }
    }

    /// <summary>
    /// Advances whichever action is running by one step and then checks the reply deadline. Actions
    /// started in a frame are picked up here, and most end by calling SetProceed(STOPPED) and
    /// SetTurnPass(true).
    /// </summary>
    void FixedUpdate() {
        if (this.action == ACTION.ACCEL) {
            Debug.Log(string.Format("[{0}][{1}] Moves from {2} towards {3}.", this.UNIQUE_NAME, this.playerNo, this.startPosition, this.endPosition));
            Debug.Log(string.Format("[{0}][{1}] Moves from {2} towards {3}.", this.UNIQUE_NAME, this.playerNo, transform.position, this.endPosition));
            // Moves at 1 unit per second, so a one-cell move takes about a second. Exact equality
            // works because MoveTowards returns the target itself once it is within reach.
            transform.position = Vector3.MoveTowards(transform.position, this.endPosition, 1 * Time.deltaTime);
            if (transform.position == this.endPosition) {
                this.action = ACTION.STAY;
                GameManager.manager.SetProceed(PROCEED.STOPPED);
                GameManager.manager.SetTurnPass(true);
                Debug.Log(string.Format("[{0}][{1}] Move stopped.", this.UNIQUE_NAME, this.playerNo));
            }
        } else if (this.action == ACTION.PIVOT) {
            if (this.rotating != 0) {
                Debug.Log(string.Format("[{0}][{1}] Turns from {2} towards {3}.", this.UNIQUE_NAME, this.playerNo, this.startRotation, this.endRotation));
                // Example: turning from heading 90 to 0 gives rotating 90. The shown angles are
                // then 90, 88, … 2, and after 45 steps rotating reaches 0. With headings of 0, 90,
                // 180 or 270 the difference is even, so stepping by 2 lands on 0.
                transform.rotation = Quaternion.Euler(0, this.rotatingTarget + this.rotating, 0);
                if (this.rotating > 0) {
                    this.rotating -= 2;
                } else {
                    this.rotating += 2;
                }
            } else {
                // Snaps to the exact target rotation, ending the stepwise turn.
                transform.rotation = this.endRotation;
                Debug.Log(string.Format("[{0}][{1}] Pivot stopped.", this.UNIQUE_NAME, this.playerNo));
                // A pivot with no follow-up passes the turn and costs one health, as Stay does.
                // With a follow-up, that action starts now in the same turn, and its own
                // completion passes the turn.
                if (this.leftCommand.Equals(string.Empty)) {
                    this.action = ACTION.STAY;
                    GameManager.manager.SetProceed(PROCEED.STOPPED);
                    GameManager.manager.SetTurnPass(true);

                    SelfDamaged();
                } else {
                    // STAY is set first because each follow-up sets its own action, and a blocked
                    // Accelerate leaves none running.
                    this.action = ACTION.STAY;
                    if (this.leftCommand.Equals("A")) {
                        Accelerate();
                    } else if (this.leftCommand.Equals("F")) {
                        Fire(this.leftArgunemt);
                    } else if (this.leftCommand.Equals("G")) {
                        Decode(this.leftArgunemt);
                    } else if (this.leftCommand.Equals("S")) {
                        Stay();
                    } else {
                        // An unreadable follow-up passes the turn, as an unreadable command does.
                        GameManager.manager.SetProceed(PROCEED.STOPPED);
                        GameManager.manager.SetTurnPass(true);
                    }
                    // Cleared so the next pivot does not repeat this follow-up.
                    this.leftCommand = string.Empty;
                    this.leftArgunemt = string.Empty;
                }
            }
        } else if (this.action == ACTION.LOAD) {
            Debug.Log(string.Format("[{0}][{1}] Loads a missile.", this.UNIQUE_NAME, this.playerNo));
            GameManager.manager.SetTurnPass(true);
        } else if (this.action == ACTION.FIRE) {
            Debug.Log(string.Format("[{0}][{1}] Fires.", this.UNIQUE_NAME, this.playerNo));
            // The missile moves at 2 units per second. Its flight is only visual, because Fire has
            // already applied any damage.
            this.missile.transform.position = Vector3.MoveTowards(this.missile.transform.position, this.endPosition, 2 * Time.deltaTime);
            if (this.missile.transform.position == this.endPosition) {
                this.action = ACTION.STAY;
                Destroy(this.missile);
                GameManager.manager.SetProceed(PROCEED.STOPPED);
                GameManager.manager.SetTurnPass(true);
                Debug.Log(string.Format("[{0}][{1}] Fire stopped.", this.UNIQUE_NAME, this.playerNo));
            }
        } else if (this.action == ACTION.DECODE) {
            // A decode finishes on the next fixed step. Decode has already given any reward.
            this.action = ACTION.STAY;
            Debug.Log(string.Format("[{0}][{1}] Decodes.", this.UNIQUE_NAME, this.playerNo));
            GameManager.manager.SetProceed(PROCEED.STOPPED);
            GameManager.manager.SetTurnPass(true);
        } else if (this.action == ACTION.HOLD) {
            // A stay finishes on the next fixed step and costs one health through SelfDamaged.
            this.action = ACTION.STAY;
            Debug.Log(string.Format("[{0}][{1}] Stay.", this.UNIQUE_NAME, this.playerNo));
            GameManager.manager.SetProceed(PROCEED.STOPPED);
            GameManager.manager.SetTurnPass(true);

            SelfDamaged();
        }

        // The deadline is set by ReceiveFromClient and cleared by DataReceived.
        if (this.timeCounting) {
            if (GameManager.manager.GetState() == STATE.PAUSED) {
                // Waiting
            } else {
                // The deadline uses wall-clock time, and a pause does not move targetTime. A
                // deadline that passes during a pause fires on the first step after it.
                if (DateTime.Now > this.targetTime) {
                    this.timeCounting = false;
                    // Reset so the time-over handling runs once.
                    this.targetTime = DateTime.MaxValue;
                    this.command = "Time Over";
                    if (GameManager.manager.GetMode() == MODE.BATTLE) {
                        // In battle mode, records which player ran out of time and their nickname
                        // before the game is ended.
                        this.bGameController.GetComponent<BGameController>().timeoutPlayer = this.playerNo;
                        this.bGameController.GetComponent<BGameController>().nameOfReason = this.nickname;
                        this.bGameController.GetComponent<BGameController>().ForceEnd();
                    } else {
                        this.gameController.GetComponent<GameController>().ForceEnd();
                    }
                    Debug.Log(string.Format("[{0}][{1}] Time over.", this.UNIQUE_NAME, this.playerNo));
                }
            }
        }
    }

    public void SetPlayerNo(int playerNo) {
        this.playerNo = playerNo;
        Debug.Log(string.Format("[{0}] Player Number is set to {1}", this.UNIQUE_NAME, playerNo));
    }
    public void SetPlayerNickname(string nickname) {
        this.nickname = nickname;
        Debug.Log("[" + this.UNIQUE_NAME + "] Player Nickname is set to " + nickname);
    }
    /// <summary>
    /// Example: side "B" gives enemy "A". Any other side gives enemy "B".
    /// </summary>
    public void InitPlayer(int playerNo, string side, string uniqueName) {
        this.mapController = GameObject.Find("Map Controller");
        this.gameController = GameObject.Find("Game Controller");
        this.bGameController = GameObject.Find("B Game Controller");

        this.playerNo = playerNo;
        this.side = side;
        if (side.Equals("B")) {
            this.enemy = "A";
        } else {
            this.enemy = "B";
        }
        this.uniqueName = uniqueName;
        Debug.Log(string.Format("[{0}] Player Initialized.(playerNo: {1}, side: {2}, uniquaName: {3}", this.UNIQUE_NAME, playerNo, side, uniqueName));
    }
    /// <summary>
    /// Also resets turn and turns the model at once to the given heading.
    /// </summary>
    public void InitPlayerStat(int health, int heading, int missiles, int smartMissiles) {
        this.health = health;
        this.missiles = missiles;
        this.smartMissiles = smartMissiles;
        this.turn = 0;
        this.heading = heading;
        transform.rotation = Quaternion.Euler(0, heading, 0);
        Debug.Log(string.Format("[{0}] Player Stat Initialized.(health: {1}, heading: {2}, missiles: {3}, smartMissiles: {4}", this.UNIQUE_NAME, health, heading, missiles, smartMissiles));
    }
    /// <summary>
    /// Keeps the caller's array itself. Accelerate later replaces it with a new array and does not
    /// write into it.
    /// </summary>
    public void InitPlayerPosition(int[] position) {
        this.currentPosition = position;
        Debug.Log(string.Format("[{0}] Player Position Initialized.(X: {1}, Y: {2})", this.UNIQUE_NAME, position[0], position[1]));
    }

    /// <summary>
    /// Uses networkController found in OnEnable, since InitPlayer does not look that one up.
    /// </summary>
    public void AssignSocket(int clientNo) {
        this.isPlayer = true;
        this.clientNo = clientNo;
        this.socket = this.networkController.GetComponent<NetworkController>().GetCilent(clientNo);
        Debug.Log(string.Format("[{0}][{1}] Client Socket is mapped with {2}.", this.UNIQUE_NAME, this.playerNo, clientNo));
    }

    /// <summary>
    /// Builds the snapshot sent to the client from this tank's side. The snapshot holds a header
    /// "rows cols friends enemies items", the map rows, an "A health heading missiles
    /// smartMissiles" line, friend health lines, an optional H line, enemy health lines, an
    /// optional X line, and an encoded code when an F cell is adjacent.
    /// </summary>
    public string GetGamedata() {
        string[,] map = this.mapController.GetComponent<MapController>().GetMap();
        int row = map.GetLength(0);
        int col = map.GetLength(1);
        int numFriends = 0;
        int numEnemies = 0;
        int numItems = FindAround("F");
        string mapData = string.Empty;

        // Ordered A1, B1, A2, B2, A3, B3, which matches the order of gameController.players.
        int[] healths = new int[6];
        GameController gameController = this.gameController.GetComponent<GameController>();

        string strFriends = string.Empty;
        string strEnemies = string.Empty;

        for (int i = 0; i < map.GetLength(0); i++) {
            for (int j = 0; j < map.GetLength(1); j++) {
                // Every cell must be a non-empty string, since Substring(0, 1) runs on each one.
                // The health of a tank cell is read before its own friend or enemy line is written
                // in the same iteration.
                string item = map[i, j];

                // Extract Health
                if (item.Equals("A1")) {
                    healths[0] = gameController.players[0].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("B1")) {
                    healths[1] = gameController.players[1].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("A2")) {
                    healths[2] = gameController.players[2].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("B2")) {
                    healths[3] = gameController.players[3].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("A3")) {
                    healths[4] = gameController.players[4].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("B3")) {
                    healths[5] = gameController.players[5].GetComponent<Tank>().GetHealth();
                }

                // Make Code
                //A: me or friend, E: enemy, H: own base structure, X: enemy base structure
                if (item.Equals(this.uniqueName)) {
                    // Example for side A with uniqueName "A2": the A2 cell becomes "A", A1 becomes
                    // "A1", B3 becomes "E3", X1 becomes "H" and X2 becomes "X". Any other cell is
                    // copied as it is.
                    mapData += "A";
                } else if (item.Substring(0, 1).Equals(this.side)) {
                    mapData += "A" + item.Substring(1);
                } else if (item.Substring(0, 1).Equals(this.enemy)) {
                    mapData += "E" + item.Substring(1);
                } else if (item.Equals("X1")) {
                    if (this.side.Equals("A")) {
                        mapData += "H";
                    } else {
                        mapData += "X";
                    }
                } else if (item.Equals("X2")) {
                    if (this.side.Equals("B")) {
                        mapData += "H";
                    } else {
                        mapData += "X";
                    }
                } else {
                    mapData += item;
                }

                // numFriends counts this tank's own cell too. Its health goes in the separate "A"
                // line, not in strFriends.
                if (item.Substring(0, 1).Equals("A")) {
                    if (this.side.Equals("A")) {
                        numFriends++;
                        if (!item.Equals(this.uniqueName)) {
                            //A1 100 A2 100 A3 100
                            if (item.Equals("A1")) {
                                strFriends += string.Format("\nA1 {0}", healths[0]);
                            } else if (item.Equals("A2")) {
                                strFriends += string.Format("\nA2 {0}", healths[2]);
                            } else if (item.Equals("A3")) {
                                strFriends += string.Format("\nA3 {0}", healths[4]);
                            }
                        }
                    } else {
                        numEnemies++;
                        //E1 100 E2 100 E3 100
                        if (item.Equals("A1")) {
                            strEnemies += string.Format("\nE1 {0}", healths[0]);
                        } else if (item.Equals("A2")) {
                            strEnemies += string.Format("\nE2 {0}", healths[2]);
                        } else if (item.Equals("A3")) {
                            strEnemies += string.Format("\nE3 {0}", healths[4]);
                        }
                    }
                } else if (item.Substring(0, 1).Equals("B")) {
                    if (this.side.Equals("B")) {
                        numFriends++;
                        if (!item.Equals(this.uniqueName)) {
                            //A1 100 A2 100 A3 100
                            if (item.Equals("B1")) {
                                // Side B's tanks are relabelled A1 to A3, and enemies are always
                                // E1 to E3, so both sides get the same labels.
                                strFriends += string.Format("\nA1 {0}", healths[1]);
                            } else if (item.Equals("B2")) {
                                strFriends += string.Format("\nA2 {0}", healths[3]);
                            } else if (item.Equals("B3")) {
                                strFriends += string.Format("\nA3 {0}", healths[5]);
                            }
                        }
                    } else {
                        numEnemies++;
                        //E1 100 E2 100 E3 100
                        if (item.Equals("B1")) {
                            strEnemies += string.Format("\nE1 {0}", healths[1]);
                        } else if (item.Equals("B2")) {
                            strEnemies += string.Format("\nE2 {0}", healths[3]);
                        } else if (item.Equals("B3")) {
                            strEnemies += string.Format("\nE3 {0}", healths[5]);
                        }
                    }
                }

                // Cells are joined by spaces and rows by newlines, with nothing after the last
                // cell or row.
                if (j < map.GetLength(1) - 1) {
                    mapData += " ";
                }
            }
            if (i < map.GetLength(0) - 1) {
                mapData += "\n";
            }
        }

        // headed to
        string headedTo = "U";
        // Any heading other than 90, 180 or 270 is reported as U.
        if (this.heading == 90) {
            headedTo = "R";
        }
        if (this.heading == 180) {
            headedTo = "D";
        }
        if (this.heading == 270) {
            headedTo = "L";
        }


        // A standing enemy turret always counts as an enemy. The own turret counts as a friend
        // only in battle mode or stage 5.
        if (gameController.turretA > 0) {
            if (this.side.Equals("A")) {
                if (GameManager.manager.GetMode() == MODE.BATTLE || GameManager.manager.GetCurrentStage() == 5) {
                    numFriends++;
                }
            } else {
                numEnemies++;
            }
        }
        if (gameController.turretB > 0) {
            if (this.side.Equals("B")) {
                if (GameManager.manager.GetMode() == MODE.BATTLE || GameManager.manager.GetCurrentStage() == 5) {
                    numFriends++;
                }
            } else {
                numEnemies++;
            }
        }

        // Example: a 10 by 12 map with three friends, four enemies and one adjacent F cell gives
        // the header "10 12 3 4 1".
        string data = string.Format("{0} {1} {2} {3} {4}", row, col, numFriends, numEnemies, numItems);
        data += "\n" + mapData;
        data += string.Format("\nA {0} {1} {2} {3}", this.health, headedTo, this.missiles, this.smartMissiles);

        // Friends' and enemies' healths
        if (strFriends.Length > 0) {
            data += strFriends;
        }
        // The H line follows the same rule as counting the own turret.
        if (GameManager.manager.GetMode() == MODE.BATTLE || GameManager.manager.GetCurrentStage() == 5) {
            if (this.side.Equals("A") && gameController.turretA > 0) {
                data += string.Format("\nH {0}", gameController.turretA);
            } else if (this.side.Equals("B") && gameController.turretB > 0) {
                data += string.Format("\nH {0}", gameController.turretB);
            }
        }
        if (strEnemies.Length > 0) {
            data += strEnemies;
        }
        // The X line is written whenever the enemy turret has health left, in any mode or stage.
        if (this.side.Equals("A") && gameController.turretB > 0) {
            data += string.Format("\nX {0}", gameController.turretB);
        } else if (this.side.Equals("B") && gameController.turretA > 0) {
            data += string.Format("\nX {0}", gameController.turretA);
        }

        // Decode key!
        if (numItems > 0) {
            // A new code is drawn on every snapshot that has an adjacent F cell. Random.Range with
            // ints excludes the upper bound, so the index is always valid, and Decode checks the
            // latest draw.
            currentCode = UnityEngine.Random.Range(0, codeList.Length);

            string strCurrentCode = codeList[currentCode];
            string strEncodedCode = string.Empty;

            // Example: TIMEISGOLD is sent as KZDVZJXFCU.
            for (int i = 0; i < strCurrentCode.Length; i++) {
                int index = charOrigin.IndexOf(strCurrentCode[i]);
                strEncodedCode += charEncoded[index];
            }

            data += "\n" + strEncodedCode;
        }

        return data;
    }
    /// <summary>
    /// Same output as GetGamedata, but healths and turret values come from BGameController.
    /// SendMapToClient picks between the two by mode, so a format change must be made in both.
    /// </summary>
    public string GetBattleGamedata() {
        string[,] map = this.mapController.GetComponent<MapController>().GetMap();
        int row = map.GetLength(0);
        int col = map.GetLength(1);
        int numFriends = 0;
        int numEnemies = 0;
        int numItems = FindAround("F");
        string mapData = string.Empty;

        int[] healths = new int[6];
        BGameController bGameController = this.bGameController.GetComponent<BGameController>();

        string strFriends = string.Empty;
        string strEnemies = string.Empty;

        for (int i = 0; i < map.GetLength(0); i++) {
            for (int j = 0; j < map.GetLength(1); j++) {
                // As in GetGamedata, the index order is A1, B1, A2, B2, A3, B3, which matches
                // bGameController.players.
                string item = map[i, j];

                // Extract Health
                if (item.Equals("A1")) {
                    healths[0] = bGameController.players[0].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("B1")) {
                    healths[1] = bGameController.players[1].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("A2")) {
                    healths[2] = bGameController.players[2].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("B2")) {
                    healths[3] = bGameController.players[3].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("A3")) {
                    healths[4] = bGameController.players[4].GetComponent<Tank>().GetHealth();
                } else if (item.Equals("B3")) {
                    healths[5] = bGameController.players[5].GetComponent<Tank>().GetHealth();
                }

                // Make Code
                //A: me or friend, E: enemy, H: own base structure, X: enemy base structure
                if (item.Equals(this.uniqueName)) {
                    mapData += "A";
                } else if (item.Substring(0, 1).Equals(this.side)) {
                    mapData += "A" + item.Substring(1);
                } else if (item.Substring(0, 1).Equals(this.enemy)) {
                    mapData += "E" + item.Substring(1);
                } else if (item.Equals("X1")) {
                    if (this.side.Equals("A")) {
                        mapData += "H";
                    } else {
                        mapData += "X";
                    }
                } else if (item.Equals("X2")) {
                    if (this.side.Equals("B")) {
                        mapData += "H";
                    } else {
                        mapData += "X";
                    }
                } else {
                    mapData += item;
                }

                if (item.Substring(0, 1).Equals("A")) {
                    if (this.side.Equals("A")) {
                        numFriends++;
                        if (!item.Equals(this.uniqueName)) {
                            //A1 100 A2 100 A3 100
                            if (item.Equals("A1")) {
                                strFriends += string.Format("\nA1 {0}", healths[0]);
                            } else if (item.Equals("A2")) {
                                strFriends += string.Format("\nA2 {0}", healths[2]);
                            } else if (item.Equals("A3")) {
                                strFriends += string.Format("\nA3 {0}", healths[4]);
                            }
                        }
                    } else {
                        numEnemies++;
                        //E1 100 E2 100 E3 100
                        if (item.Equals("A1")) {
                            strEnemies += string.Format("\nE1 {0}", healths[0]);
                        } else if (item.Equals("A2")) {
                            strEnemies += string.Format("\nE2 {0}", healths[2]);
                        } else if (item.Equals("A3")) {
                            strEnemies += string.Format("\nE3 {0}", healths[4]);
                        }
                    }
                } else if (item.Substring(0, 1).Equals("B")) {
                    if (this.side.Equals("B")) {
                        numFriends++;
                        if (!item.Equals(this.uniqueName)) {
                            //A1 100 A2 100 A3 100
                            if (item.Equals("B1")) {
                                strFriends += string.Format("\nA1 {0}", healths[1]);
                            } else if (item.Equals("B2")) {
                                strFriends += string.Format("\nA2 {0}", healths[3]);
                            } else if (item.Equals("B3")) {
                                strFriends += string.Format("\nA3 {0}", healths[5]);
                            }
                        }
                    } else {
                        numEnemies++;
                        //E1 100 E2 100 E3 100
                        if (item.Equals("B1")) {
                            strEnemies += string.Format("\nE1 {0}", healths[1]);
                        } else if (item.Equals("B2")) {
                            strEnemies += string.Format("\nE2 {0}", healths[3]);
                        } else if (item.Equals("B3")) {
                            strEnemies += string.Format("\nE3 {0}", healths[5]);
                        }
                    }
                }

                if (j < map.GetLength(1) - 1) {
                    mapData += " ";
                }
            }
            if (i < map.GetLength(0) - 1) {
                mapData += "\n";
            }
        }

        // headed to
        string headedTo = "U";
        if (this.heading == 90) {
            headedTo = "R";
        }
        if (this.heading == 180) {
            headedTo = "D";
        }
        if (this.heading == 270) {
            headedTo = "L";
        }


        if (bGameController.turretA > 0) {
            if (this.side.Equals("A")) {
                if (GameManager.manager.GetMode() == MODE.BATTLE || GameManager.manager.GetCurrentStage() == 5) {
                    numFriends++;
                }
            } else {
                numEnemies++;
            }
        }
        if (bGameController.turretB > 0) {
            if (this.side.Equals("B")) {
                if (GameManager.manager.GetMode() == MODE.BATTLE || GameManager.manager.GetCurrentStage() == 5) {
                    numFriends++;
                }
            } else {
                numEnemies++;
            }
        }

        string data = string.Format("{0} {1} {2} {3} {4}", row, col, numFriends, numEnemies, numItems);
        data += "\n" + mapData;
        data += string.Format("\nA {0} {1} {2} {3}", this.health, headedTo, this.missiles, this.smartMissiles);

        // Friends' and enemies' healths
        if (strFriends.Length > 0) {
            data += strFriends;
        }
        if (GameManager.manager.GetMode() == MODE.BATTLE || GameManager.manager.GetCurrentStage() == 5) {
            if (this.side.Equals("A") && bGameController.turretA > 0) {
                data += string.Format("\nH {0}", bGameController.turretA);
            } else if (this.side.Equals("B") && bGameController.turretB > 0) {
                data += string.Format("\nH {0}", bGameController.turretB);
            }
        }
        if (strEnemies.Length > 0) {
            data += strEnemies;
        }
        if (this.side.Equals("A") && bGameController.turretB > 0) {
            data += string.Format("\nX {0}", bGameController.turretB);
        } else if (this.side.Equals("B") && bGameController.turretA > 0) {
            data += string.Format("\nX {0}", bGameController.turretA);
        }

        // Decode key!
        if (numItems > 0) {
            // Drawn on each call with an adjacent F cell, exactly as in GetGamedata.
            currentCode = UnityEngine.Random.Range(0, codeList.Length);

            string strCurrentCode = codeList[currentCode];
            string strEncodedCode = string.Empty;

            for (int i = 0; i < strCurrentCode.Length; i++) {
                int index = charOrigin.IndexOf(strCurrentCode[i]);
                strEncodedCode += charEncoded[index];
            }

            data += "\n" + strEncodedCode;
        }

        return data;
    }

    public int[] GetPosition() {
        return this.currentPosition;
    }
    /// <summary>
    /// Example: at [3, 4] with heading 90 the result is [4, 4], and with heading 180 it is [3, 3].
    /// </summary>
    public int[] GetFrontPosition() {
        Debug.Log(string.Format("[{0}][{1}] Get Front Position.", this.UNIQUE_NAME, playerNo));
        int x = 0, y = 0;

        if (this.heading == 0) {
            y = 1;
        } else if (this.heading == 90) {
            x = 1;
        } else if (this.heading == 180) {
            y = -1;
        } else if (heading == 270) {
            x = -1;
        }

        return new int[] { this.currentPosition[0] + x, this.currentPosition[1] + y };
    }
    public string GetFrontObject() {
        return this.mapController.GetComponent<MapController>().GetFrontThing(this.currentPosition[0], this.currentPosition[1], this.heading);
    }
    /// <summary>
    /// Checks only the four orthogonal neighbours, so the result is 0 to 4. Diagonal cells are not
    /// counted.
    /// </summary>
    public int FindAround(string targetCharacter) {
        int count = 0;

        // Check Left & Right
        if (this.mapController.GetComponent<MapController>().GetThing(this.currentPosition[0] + 1, this.currentPosition[1]).Equals(targetCharacter)) {
            count++;
        }
        if (this.mapController.GetComponent<MapController>().GetThing(this.currentPosition[0] - 1, this.currentPosition[1]).Equals(targetCharacter)) {
            count++;
        }

        // Check Up & Down
        if (this.mapController.GetComponent<MapController>().GetThing(this.currentPosition[0], this.currentPosition[1] + 1).Equals(targetCharacter)) {
            count++;
        }
        if (this.mapController.GetComponent<MapController>().GetThing(this.currentPosition[0], this.currentPosition[1] - 1).Equals(targetCharacter)) {
            count++;
        }

        return count;
    }

    public void Accelerate() {
        Debug.Log(string.Format("[{0}][{1}] Got Accel Command.", this.UNIQUE_NAME, this.playerNo));

        // The tank moves only onto a G or S cell. Any other front cell passes the turn without
        // moving and without costing health.
        if (GetFrontObject().Equals("G") || GetFrontObject().Equals("S")) {
            int[] destination = GetFrontPosition();

            // The map is changed before the animation starts, so any map read during the move
            // already shows the tank in its new cell.
            this.mapController.GetComponent<MapController>().SetMap(destination[0], destination[1], this.uniqueName);
            this.mapController.GetComponent<MapController>().SetMap(this.currentPosition[0], this.currentPosition[1], "G");
            this.startPosition = new Vector3(this.currentPosition[0], 0, this.currentPosition[1]);
            this.currentPosition = destination;
            this.endPosition = new Vector3(destination[0], 0, destination[1]);

            Debug.Log(string.Format("[{0}][{1}] Accel: {2} to {3}", this.UNIQUE_NAME, this.playerNo, this.startPosition, this.endPosition));

            this.action = ACTION.ACCEL;
            GameManager.manager.SetProceed(PROCEED.MOVING);
            GameManager.manager.SetTurnGoing(true);
        } else {
            GameManager.manager.SetProceed(PROCEED.STOPPED);
            GameManager.manager.SetTurnPass(true);
        }
    }
    /// <summary>
    /// Turns to an absolute direction and stores an optional follow-up command, so a reply such as
    /// "L F S" turns left and then fires a smart missile in one turn.
    /// </summary>
    public void Pivot(string direction, string afterCommand, string afterArgument = "") {
        Debug.Log(string.Format("[{0}][{1}] Got Pivot Command. (with {2}, {3})", this.UNIQUE_NAME, this.playerNo, afterCommand, afterArgument));
        this.leftCommand = afterCommand;
        this.leftArgunemt = afterArgument;

        this.startRotation = Quaternion.Euler(0, this.heading, 0);
        int beforeHeading = this.heading;
        // A direction outside U, R, D and L leaves the heading unchanged, which gives a
        // zero-degree turn.
        if (direction.Equals("U")) {
            this.heading = 0;
        } else if (direction.Equals("R")) {
            this.heading = 90;
        } else if (direction.Equals("D")) {
            this.heading = 180;
        } else if (direction.Equals("L")) {
            this.heading = 270;
        }

        if (this.heading < 0) {
            this.heading += 360;
        } else if (this.heading >= 360) {
            this.heading -= 360;
        }

        // Chooses the shorter way round. Example: turning from 0 to 270 gives -270, which becomes
        // 90.
        this.rotating = beforeHeading - this.heading;
        if (this.rotating > 180) {
            this.rotating -= 360;
        } else if (this.rotating < -180) {
            this.rotating += 360;
        }
        this.endRotation = Quaternion.Euler(0, this.heading, 0);
        this.rotatingTarget = this.heading;

        this.action = ACTION.PIVOT;
        GameManager.manager.SetProceed(PROCEED.MOVING);
        GameManager.manager.SetTurnGoing(true);
    }
    public void Load(string missileType) {
        Debug.Log(string.Format("[{0}][{1}] Got Load Command: {2}", this.UNIQUE_NAME, this.playerNo, missileType));
    }
    /// <summary>
    /// The target is only the cell directly in front. Damage is applied here, and FixedUpdate only
    /// flies the missile.
    /// </summary>
    public void Fire(string missileType) {
        Debug.Log(string.Format("[{0}][{1}] Got Fire Command.", this.UNIQUE_NAME, this.playerNo));

        string usingMissile = string.Empty;
        // "S" asks for a smart missile, and any other argument, including an empty one, asks for a
        // regular missile.
        if (missileType.Equals("S")) {
            if (this.smartMissiles > 0) {
                usingMissile = "S";
            }
        } else {
            if (this.missiles > 0) {
                usingMissile = "M";
            }
        }

        // With none of the chosen kind left, the turn passes, no missile is spawned and neither
        // count changes.
        if (usingMissile.Equals(string.Empty)) {
            Debug.Log(string.Format("[{0}][{1}] Missiles not enough.", this.UNIQUE_NAME, this.playerNo));
            GameManager.manager.SetProceed(PROCEED.STOPPED);
            GameManager.manager.SetTurnPass(true);
            return;
        }

        int[] targetPos = GetFrontPosition();

        if (usingMissile.Equals("S")) {
            this.missile = Instantiate(this.smartMissilePrefab);
            this.missile.transform.position = new Vector3(this.currentPosition[0], 0, this.currentPosition[1]);
            this.missile.SetActive(true);
            this.startPosition = this.missile.transform.position;
            this.endPosition = new Vector3(targetPos[0], 0, targetPos[1]);
            this.smartMissiles--;
        } else {
            this.missile = Instantiate(this.missilePrefab);
            this.missile.transform.position = new Vector3(this.currentPosition[0], 0, this.currentPosition[1]);
            this.missile.SetActive(true);
            this.startPosition = this.missile.transform.position;
            this.endPosition = new Vector3(targetPos[0], 0, targetPos[1]);
            this.missiles--;
        }

        Debug.Log(string.Format("[{0}][{1}] Fire from {2} to {3}", this.UNIQUE_NAME, this.playerNo, this.startPosition, this.endPosition));

        // If Hit Player
        string targetObject = GetFrontObject();
        string tempSide = targetObject.Substring(0, 1);
        GameManager gameManager = GameManager.manager;
        // A smart missile hurts only an enemy-side tank. A regular missile hitting that tank
        // spends ammunition and does nothing else.
        if ((this.side.Equals("A") && tempSide.Equals("B")) || (this.side.Equals("B") && tempSide.Equals("A"))) {
            if (usingMissile.Equals("S")) {
                if (gameManager.GetMode() == MODE.BATTLE) {
                    this.bGameController.GetComponent<BGameController>().HitPlayer(targetObject);
                } else {
                    this.gameController.GetComponent<GameController>().HitPlayer(targetObject);
                }
                GameObject blast = Instantiate(this.blastPrefab);
                blast.transform.position = this.endPosition;
                blast.SetActive(true);
            }
        } else if (tempSide.Equals("T") || tempSide.Equals("X")) {
            if (usingMissile.Equals("M")) {
                if (gameManager.GetMode() == MODE.BATTLE) {
                    this.bGameController.GetComponent<BGameController>().HitPlayer(targetObject);
                } else {
                    this.gameController.GetComponent<GameController>().HitPlayer(targetObject);
                }
                GameObject blast = Instantiate(this.blastPrefab);
                blast.transform.position = this.endPosition;
                blast.SetActive(true);

                if (targetObject.Equals("T")) {
                    // A T cell is turned back into G and its object is removed, so it is gone
                    // after one hit.
                    this.mapController.GetComponent<MapController>().SetMap(targetPos[0], targetPos[1], "G");
                    this.mapController.GetComponent<MapController>().RemoveThing(targetPos[0], targetPos[1]);
                } else if (targetObject.Equals("X1")) {
                    int turretAHealth = 99;
                    if (gameManager.GetMode() == MODE.BATTLE) {
                        // Each hit takes 10 from turret health, so a turret at 30 is removed on
                        // the third hit.
                        this.bGameController.GetComponent<BGameController>().turretA -= 10;
                        turretAHealth = this.bGameController.GetComponent<BGameController>().turretA;
                    } else {
                        this.gameController.GetComponent<GameController>().turretA -= 10;
                        turretAHealth = this.gameController.GetComponent<GameController>().turretA;
                    }
                    if (turretAHealth <= 0) {
                        this.mapController.GetComponent<MapController>().RemoveThing(targetPos[0], targetPos[1]);
                    }
                } else if (targetObject.Equals("X2")) {
                    int turretBHealth = 99;
                    if (gameManager.GetMode() == MODE.BATTLE) {
                        this.bGameController.GetComponent<BGameController>().turretB -= 10;
                        turretBHealth = this.bGameController.GetComponent<BGameController>().turretB;
                    } else {
                        this.gameController.GetComponent<GameController>().turretB -= 10;
                        turretBHealth = this.gameController.GetComponent<GameController>().turretB;
                    }
                    if (turretBHealth <= 0) {
                        this.mapController.GetComponent<MapController>().RemoveThing(targetPos[0], targetPos[1]);
                    }
                }
            }
        }
        // FIRE is set whether or not anything was hit, so the missile still flies and the turn
        // still ends.
        this.action = ACTION.FIRE;
        GameManager.manager.SetProceed(PROCEED.MOVING);
        GameManager.manager.SetTurnGoing(true);
    }
    public void Decode(string decodedText) {
        Debug.Log(string.Format("[{0}][{1}] Got Decode Command.", this.UNIQUE_NAME, this.playerNo));

        // The reply must equal the plaintext of the last code drawn, and an F cell must still be
        // adjacent. A hit gives one regular and one smart missile, and a miss still spends the
        // turn.
        if (FindAround("F") > 0 && decodedText.Equals(this.codeList[currentCode])) {
            this.missiles++;
            this.smartMissiles++;
        }

        this.action = ACTION.DECODE;
        GameManager.manager.SetProceed(PROCEED.MOVING);
        GameManager.manager.SetTurnGoing(true);
    }
    /// <summary>
    /// The turn ends on the next fixed step and costs one health.
    /// </summary>
    public void Stay() {
        Debug.Log(string.Format("[{0}][{1}] Got Stay Command.", this.UNIQUE_NAME, this.playerNo));
        this.action = ACTION.HOLD;
        GameManager.manager.SetProceed(PROCEED.MOVING);
        GameManager.manager.SetTurnGoing(true);
    }

    /// <summary>
    /// Resends the snapshot and waits again without counting a turn. A new code is drawn if an F
    /// cell is adjacent.
    /// </summary>
    public void CheckConnection() {
        Debug.Log(string.Format("[{0}][{1}] Resend.", this.UNIQUE_NAME, this.playerNo));
        SendMapToClient();
    }

    /// <summary>
    /// Each send is followed right away by a receive for the reply. A failed send is handled as a
    /// closed connection, since no reply can come.
    /// </summary>
    public void SendMapToClient() {
        // The try covers building the snapshot, starting the send and starting the read.
        try {
            if (GameManager.manager.GetMode() == MODE.BATTLE) {
                string gameData = GetBattleGamedata();
                SendToClient(gameData);
                ReceiveFromClient();
            } else {
                string gameData = GetGamedata();
                SendToClient(gameData);
                ReceiveFromClient();
            }
        } catch (Exception e) {
            Debug.Log(e.ToString());
            SetCommand(string.Empty);
        }
    }
    /// <summary>
    /// Sends the header shape of a snapshot with every field set to zero.
    /// </summary>
    public void SendEndSignal() {
        SendToClient("0 0 0 0 0");
    }
    /// <summary>
    /// Text is sent as UTF-8. BeginSend returns before the data is out, and DataSent finishes the
    /// send.
    /// </summary>
    public void SendToClient(string sendData) {
        AsyncObject writeObj = new AsyncObject(1024);
        writeObj.workingSocket = this.socket;
        var oSendData = System.Text.Encoding.UTF8.GetBytes(sendData);
        this.socket.BeginSend(oSendData, 0, oSendData.Length, SocketFlags.None, new AsyncCallback(DataSent), writeObj);
    }
    void DataSent(IAsyncResult ar) {
        AsyncObject obj = (AsyncObject)ar.AsyncState;
        obj.workingSocket.EndSend(ar);
        Debug.Log(string.Format(
            "[{0}][{1}] Host data has been sent.",
            this.UNIQUE_NAME, this.playerNo
        ));
    }
    /// <summary>
    /// Only one read is started, so a reply must arrive within a single read of bufferSize bytes.
    /// Extra data stays on the socket for the next turn's read.
    /// </summary>
    public void ReceiveFromClient() {
        AsyncObject obj = new AsyncObject(1024);
        obj.workingSocket = this.socket;
        // The reply deadline starts before the read, so a reply that comes before the send has
        // completed cannot be followed by a deadline.
        this.targetTime = DateTime.Now.AddSeconds(this.WAITING_SECONDS);
        this.timeCounting = true;
        this.socket.BeginReceive(obj.buffer, 0, obj.bufferSize, SocketFlags.None, DataReceived, obj);
    }
    /// <summary>
    /// The deadline is cleared first, so the check in FixedUpdate cannot end the game once a reply
    /// has come.
    /// </summary>
    private void DataReceived(IAsyncResult ar) {
        this.timeCounting = false;
        this.targetTime = DateTime.MaxValue;
        AsyncObject obj = (AsyncObject)ar.AsyncState;
        // EndReceive returns 0 when the peer has closed the connection, and a reset connection is
        // taken the same way. The resulting empty string reaches HandleReceivedData, which treats
        // it as a disconnect.
        int recv = 0;
        try {
            recv = obj.workingSocket.EndReceive(ar);
        } catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) {
            Debug.Log(e.ToString());
        }

        // Only the bytes actually read are decoded, so a read of 0 gives an empty string.
        var tempBuffer = new byte[recv];
        Array.Copy(obj.buffer, tempBuffer, recv);

        var receivedData = System.Text.Encoding.UTF8.GetString(tempBuffer);
        obj.ClearBuffer();
        Debug.Log(string.Format("[{0}][{1}] Data has been received from Client. (", this.UNIQUE_NAME, this.playerNo) + receivedData + ")");

        // This callback does not run the command itself. SetCommand hands it to Update.
        SetCommand(receivedData);
    }
    private void HandleReceivedData(string dataString) {
        Debug.Log(string.Format("[{0}][{1}] HandleReceived called with dataString: {2}({3})", this.UNIQUE_NAME, this.playerNo, dataString, dataString.Length));
        if (dataString.Length > 0) {
            // Replies longer than one character are split on spaces. A one-character reply has no
            // array, so it falls back to {"NONE"} and the command is read from the first
            // character.
            var drArr = dataString.Length > 1 ? dataString.Split(' ') : null;
            if (dataString == null || drArr == null || dataString.Equals(string.Empty)) {
                drArr = new string[] { "NONE" };
            }
            // Examples: "S" gives command S. "F S" gives F with argument S. "R A" gives R with
            // follow-up A. "AB" has no space, so it splits into one item, and its command is just
            // "A".
            var commandString = drArr.Length > 1 ? drArr[0] : dataString[0].ToString();
            var argumentString = drArr.Length > 1 ? drArr[1] : string.Empty;
            var afterArgumentString = drArr.Length > 2 ? drArr[2] : string.Empty;
            Debug.Log(string.Format("[{0}][{1}] Received command: {2}, argument: {3}", this.UNIQUE_NAME, this.playerNo, commandString, argumentString));

            // INIT sets the nickname only. It neither counts a turn nor ends one.
            if (commandString.Equals("INIT") && argumentString.Length > 0) {
                SetPlayerNickname(argumentString);
            } else if (commandString.Equals("U") || commandString.Equals("D") || commandString.Equals("L") || commandString.Equals("R")) {
                // turn counts each game command, including those that end up doing nothing, such
                // as a blocked move.
                this.turn++;
                Pivot(commandString, argumentString, afterArgumentString);
            } else if (commandString.Equals("A")) {
                this.turn++;
                Accelerate();
            } else if (commandString.Equals("F")) {
                this.turn++;
                Fire(argumentString);
            } else if (commandString.Equals("G") && argumentString.Length > 0) {
                this.turn++;
                Decode(argumentString);
            } else if (commandString.Equals("S")) {
                this.turn++;
                Stay();
            } else if (commandString.Equals("C")) {
                CheckConnection();
            } else {
                // Anything else passes the turn unused but does not add to turn.
                Debug.Log(string.Format("[{0}][{1}] Received data is not properly readable:", this.UNIQUE_NAME, this.playerNo) + dataString);
                GameManager.manager.SetProceed(PROCEED.STOPPED);
                GameManager.manager.SetTurnPass(true);
            }
        } else {
            // An empty reply, from a closed connection or a failed resend, ends the game. In
            // battle mode it first records who disconnected.
            if (GameManager.manager.GetMode() == MODE.BATTLE) {
                this.bGameController.GetComponent<BGameController>().disconnectedPlayer = this.playerNo;
                this.bGameController.GetComponent<BGameController>().nameOfReason = this.nickname;
                this.bGameController.GetComponent<BGameController>().ForceEnd();
            } else {
                this.gameController.GetComponent<GameController>().ForceEnd();
            }
            Debug.Log(string.Format("[{0}][{1}] Disconnected.", this.UNIQUE_NAME, this.playerNo));
        }
    }

    /// <summary>
    /// Costs one health. At 0 or below, battle mode reports the tank as hit, and other modes end
    /// the game.
    /// </summary>
    public void SelfDamaged() {
        this.health--;

        Debug.Log("Self Damaged!!");
        if (this.health <= 0) {
            if (GameManager.manager.GetMode() == MODE.BATTLE) {
                this.bGameController.GetComponent<BGameController>().HitPlayer(this.uniqueName);
            } else {
                this.gameController.GetComponent<GameController>().ForceEnd();
            }
        }
    }

    public string GetCommand() {
        return this.command;
    }
    public bool IsCommanded() {
        return this.isCommand;
    }
    /// <summary>
    /// The single handoff point between the socket callbacks and Update, which parses the reply on
    /// its next frame.
    /// </summary>
    public void SetCommand(string command) {
        this.command = command;
        this.isCommand = true;
    }
    /// <summary>
    /// Drops a pending command so Update does not handle it.
    /// </summary>
    public void ClearCommand() {
        this.command = string.Empty;
        this.isCommand = false;
    }
    public int GetHealth() {
        return health;
    }
}
