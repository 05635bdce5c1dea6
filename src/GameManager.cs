/*
 * Holds state shared across scenes behind get and set methods on one static instance, manager,
 * taken from the first GameManager to wake. Controllers read and write mode, progress, turn flags,
 * stage results, and team and user data through it. Client messages pass through a one-message
 * slot: text is stored with SetCommand and flagged with SetIsCommand. A polling reader then takes
 * it with GetCommand and empties it with ClearCommand. WriteLog appends timestamped lines to a log
 * file.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

public class GameManager : MonoBehaviour
{
    public static GameManager manager;

    private const string _GAMENAME = "Battle TORBEMEX";
    private const int _VERSION_MAJOR = 1;
    private const int _VERSION_MINOR = 1;
    private const int _VERSION_PATCH = 1;
    private const int _VERSION_RELEASE = 0;
    private const int _VERSION_BUILD = 0;

    MODE currentMode;

    STATE currentState;

    PROCEED currentProceed;

    NETWORK currentNetwork;
    
    /// <summary>
    ///
    ///     - 0~5: client number, -1: stand-by(or all were closed)
    /// </summary>
    int connectingClient = -1;

    int currentWidth = 1280;
    int currentHeight = 720;
    bool isFullscreen;

    bool isTurnGoing;
    bool isTurnPassed;

    int currentStage;
    int currentSpeed = 1;
    int currentPlayer;
    int currentStars;

    Team team;
    User user;

    string nickname = string.Empty;

    // should get zeros
    int[] totalStars = new int[6];
    /// <summary>
    /// Both arrays have 6 entries, so stage numbers must be 0 to 5; larger numbers throw
    /// IndexOutOfRangeException in the stage accessors.
    /// </summary>
    int[] stageScores = new int[6];

    int totalScore;
    int numOfTried;

    int lastestMapIndex;
    public int battleMapIndex;

    /// <summary>
    /// Holds one message; a new SetCommand replaces text that has not been taken yet.
    /// </summary>
    string command = string.Empty;
    bool isCommand;

    public string baseUrl;
    public string authPath;
    public string resultPath;

    public string contestId;
    public string leagueId;

    public bool isStarter;


    void Awake()
    {
        // Later instances leave the static reference on the first one, but they still write a
        // launch log line.
        if (manager == null)
            manager = this;

        WriteLog("INFO", "Application launched.");
    }


    /* ***** GET & SET Methods ***** */
    /** Mode **/
    public MODE GetMode()
    {
        return currentMode;
    }

    public void SetMode(MODE mode)
    {
        currentMode = mode;
    }


    /** State **/
    public STATE GetState()
    {
        return currentState;
    }

    public void SetState(STATE state)
    {
        currentState = state;
    }


    /** Proceed **/
    public PROCEED GetProceed()
    {
        return currentProceed;
    }

    public void SetProceed(PROCEED proceed)
    {
        currentProceed = proceed;
    }


    /** Network **/
    public NETWORK GetNetwork()
    {
        return currentNetwork;
    }

    public void SetNetwork(NETWORK network)
    {
        currentNetwork = network;
    }

    /* For Battle Mode */
    public int GetConnectingClient()
    {
        return connectingClient;
    }

    public void SetConnectingClient(int clientNo)
    {
        connectingClient = clientNo;
    }


    /** Screen **/
    public int GetCurrentWIdth()
    {
        return currentWidth;
    }

    public int GetCurrentHeight()
    {
        return currentHeight;
    }

    public bool GetIsFullscreen()
    {
        return isFullscreen;
    }


    /** Resolution **/
    public void ChangeResolution(int width, int height, bool isFullscreen)
    {
        // Applies the resolution without updating currentWidth, currentHeight or isFullscreen, so
        // the getters keep the last ChangeFullscreen values.
        Screen.SetResolution(width, height, isFullscreen);
    }


    /** Fullscreen **/
    public void ChangeFullscreen()
    {
        // The fields start at 1280x720 windowed, so the first call goes fullscreen.
        isFullscreen = !isFullscreen;

        // 1920x1080, 1280x720
        currentWidth = isFullscreen ? 1920 : 1280;
        currentHeight = isFullscreen ? 1080 : 720;

        Screen.SetResolution(currentWidth, currentHeight, isFullscreen);

        Debug.Log($"[GAME MANAGER] Change resolution (Full screen: {isFullscreen})");
    }


    /** Stage **/
    public int GetCurrentStage()
    {
        return currentStage;
    }

    public void SetCurrentStage(int stage)
    {
        currentStage = stage;
    }


    /** Speed **/
    public int GetCurrentSpeed()
    {
        return currentSpeed;
    }

    public void SetCurrentSpeed(int speed)
    {
        currentSpeed = speed;
    }


    /** Player **/
    public int GetCurrentPlayer()
    {
        return currentPlayer;
    }

    public void SetCurrentPlayer(int currentPlayer)
    {
        this.currentPlayer = currentPlayer;
    }


    /** Stars **/
    public int GetCurrentStars()
    {
        return currentStars;
    }

    public void SetCurrentStars(int stars)
    {
        currentStars = stars;
    }


    /** Nickname **/
    public string GetNickname()
    {
        return nickname;
    }

    public void SetNickname(string nickname)
    {
        this.nickname = nickname;
    }


    /** Command **/
    public string GetCommand()
    {
        return command;
    }

    public void SetCommand(string command)
    {
        Debug.Log($"[GAME MANAGER] Set command: {command} (from connected client)");

        this.command = command;
    }


    /** isCommand **/
    public bool GetIsCommand()
    {
        return isCommand;
    }

    public void SetIsCommand(bool isCommand)
    {
        Debug.Log($"[GAME MANAGER] Command Queue: {isCommand}");

        this.isCommand = isCommand;
    }


    /** Command Clear **/
    public void ClearCommand()
    {
        Debug.Log($"[GAME MANAGER] Clear command");

        command = string.Empty;
        isCommand = false;
    }


    /** TurnGoing **/
    public bool IsTurnGoing()
    {
        return isTurnGoing;
    }

    public void SetTurnGoing(bool pass)
    {
        isTurnGoing = pass;
    }


    /** TurnPass **/
    public bool IsTurnPassed()
    {
        return isTurnPassed;
    }

    public void SetTurnPass(bool pass)
    {
        isTurnPassed = pass;
    }


    /** Team **/
    public Team GetTeam()
    {
        return team;
    }

    public void SetTeam(string teamId, string teamKey)
    {
        // Each call replaces the previous Team object.
        team = new Team(teamId, teamKey);
    }


    /** User **/
    public User GetUser()
    {
        return user;
    }

    public void SetUser(string username, string userId, string clssName)
    {
        // The argument order differs from the User constructor, which takes userId first.
        user = new User(userId, username, clssName);
    }


    /** Stage Stars **/
    public int[] GetTotalStars()
    {
        // Returns the live array, so a caller's changes show up here. ClearTotalStars swaps in a
        // new zeroed array and leaves arrays handed out earlier unchanged.
        return totalStars;
    }

    public int GetStageStars(int stageNo)
    {
        return totalStars[stageNo];
    }

    public void SetStageStars(int stageNo, int numOfStars)
    {
        totalStars[stageNo] = numOfStars;
    }

    public void ClearTotalStars()
    {
        totalStars = new int[6];
    }


    /** Stage Score **/
    public int GetStageScore(int stageNo)
    {
        return stageScores[stageNo];
    }
    
    public void SetStageScore(int stageNo, int score)
    {
        stageScores[stageNo] = score;
    }

    
    public void ClearStageScores()
    {
        stageScores = new int[6];
    }


    /** Total Score **/
    public int GetTotalScore()
    {
        return totalScore;
    }

    public void SetTotalScore(int score)
    {
        totalScore = score;
    }


    /** Trial **/
    public int GetTrial()
    {
        return numOfTried;
    }

    public void SetTrial(int trial)
    {
        numOfTried = trial;
    }


    /* Bring up latest map index for continuation */
    public int GetLatestMapIndex()
    {
        return lastestMapIndex;
    }

    public void SetLatestMapIndex(int mapIndex)
    {
        lastestMapIndex = mapIndex;
    }


    public string GetGameVersion()
    {
        // The release and build constants are not part of the returned string.
        return $"{_VERSION_MAJOR}.{_VERSION_MINOR}.{_VERSION_PATCH}";
    }


    /* ***** Internal file log method ***** */
    public void WriteLog(string logLevel, string log)
    {
        // The relative path resolves against the process working directory. The file is opened for
        // append and the writer is disposed on every call, which flushes each line as WriteLog
        // returns.
        using (StreamWriter sw = new StreamWriter("./battle_torbemex.log", true))
        {
            // Local time, not UTC.
            string datetimeStamp = System.DateTime.Now.ToString("yyyyMMdd.HHmmss");

            sw.WriteLine("[" + datetimeStamp + "][" + logLevel + "] " + log);
        }
    }
}
