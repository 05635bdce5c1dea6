/*
 * Runs the battle lobby. It resets the shared GameManager state, opens the network listener, and
 * turns join messages from clients into player boxes and tanks. Messages arrive through
 * GameManager's command slot, which FixedUpdate polls before passing the text to
 * HandleReceivedData, and only "INIT <nickname>" is accepted. Each accepted join gets the next
 * join number, which fixes its team, its screen slot and its tank's socket. The listener then
 * waits for another client until maxClients is reached, and the Go button checks team sizes before
 * loading the battle scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Newtonsoft.Json;

public class BattleController : MonoBehaviour
{
    private readonly string UNIQUE_NAME = "BATTLE";

    public GameObject networkController;
    public GameObject mainScreen;
    public GameObject teamA;
    public GameObject teamB;
    public GameObject alertPopup;
    public GameObject tankPrefab;
    public GameObject playerBoxPrefab;
    public int maxClients = 6;
    /// <summary>
    /// Count of accepted joins, which is also the index of the next client, its socket and its team
    /// slot.
    /// </summary>
    private int playerJoinNo;

    /// <summary>
    /// Initialize adds the keys waiting, teama and teamb; each list holds player box objects.
    /// </summary>
    public Dictionary<string, List<GameObject>> players = new Dictionary<string, List<GameObject>>();
    public List<string> playerNames = new List<string>();

    public GameObject[] mapButtons;

    private SceneController sceneScript;


    void OnEnable()
    {
        Debug.Log($"[{UNIQUE_NAME}] Enabled.");

        GameManager.manager.SetState(STATE.WAITING);
        GameManager.manager.SetProceed(PROCEED.STOPPED);
        GameManager.manager.SetTurnGoing(false);
        GameManager.manager.SetTurnPass(false);
        GameManager.manager.SetCurrentSpeed(1);

        // Replaces any Inspector value before the socket is opened with it.
        maxClients = 6;

        Time.timeScale = 1;

        // OnEnable runs before Start, so sceneScript is still null here; only the button handlers
        // use it.
        Initialize();
        ResetNetwork();
    }


    void Start()
    {
        Debug.Log($"[{UNIQUE_NAME}] Scene Started.");

        sceneScript = new SceneController("BattleScene");
    }


    void FixedUpdate()
    {
        GameManager gameManager = GameManager.manager;

        // Takes at most one command per fixed step and clears the slot before handling it, so the
        // same text is not handled twice.
        if (gameManager.GetIsCommand())
        {
            string encodedCommand = gameManager.GetCommand();

            Debug.Log($"[{UNIQUE_NAME}] Command caught: {encodedCommand}");

            gameManager.ClearCommand();

            HandleReceivedData(encodedCommand);
        }
    }


    private void Initialize()
    {
        Debug.Log($"[{UNIQUE_NAME}] Initializing...");

        GameManager gameManager = GameManager.manager;

        gameManager.SetMode(MODE.BATTLE);
        gameManager.SetState(STATE.NONE);
        gameManager.SetProceed(PROCEED.STOPPED);

        gameManager.SetCurrentStage(0);
        gameManager.SetCurrentSpeed(1);
        gameManager.SetCurrentPlayer(0);

        gameManager.ClearCommand();

        // Add throws on an existing key, so this needs players to be empty, as it is on a fresh
        // instance.
        players.Add("waiting", new List<GameObject>());
        players.Add("teama", new List<GameObject>());
        players.Add("teamb", new List<GameObject>());
    }


    private void ResetNetwork()
    {
        Debug.Log($"[{UNIQUE_NAME}] Network reset...");

        // Looks up an object named DontDestroyOnLoad and destroys it before the network controller
        // is activated and opened.
        GameObject dontDestroyOnload = GameObject.Find("DontDestroyOnLoad");

        if (dontDestroyOnload != null)
            Destroy(dontDestroyOnload);

        networkController.SetActive(true);
        Debug.Log($"[{UNIQUE_NAME}] Network activated.");

        networkController.GetComponent<NetworkController>().OpenMainSocket(maxClients);

        Debug.Log($"[{UNIQUE_NAME}] Network opened for new connection up to {maxClients}.");
    }


    public void HandleReceivedData(string dataString)
    {
        Debug.Log($"[{UNIQUE_NAME}] dataString: {dataString}");

        string[] dataArray = dataString.Split(' ');

        Debug.Log($"[{UNIQUE_NAME}] dataArray Length: {dataArray.Length}");

        string command;
        string option;

        // Splitting an empty string yields one empty token, so an empty message is replaced by
        // NONE NONE and falls through to the rejection below.
        if (dataString == null || dataString.Equals(string.Empty))
        {
            Debug.Log($"[{UNIQUE_NAME}] data currupted or got end signal from client.");
            dataArray = new string[] { "NONE", "NONE" };
        }

        // A single-token message keeps only its first character as command. Example: "INIT Alice
        // Bob" gives command INIT and option Alice, while "INIT" alone gives command I.
        command = dataArray.Length > 1 ? dataArray[0] : dataString[0].ToString();
        option = dataArray.Length > 1 ? dataArray[1] : string.Empty;

        Debug.Log($"[{UNIQUE_NAME}] command: {command}, argument: {option}");


        if (command.Equals("INIT") && option.Length > 0)
        {
            Debug.Log($"[{UNIQUE_NAME}] New player has been added.(nickname: {option})");

            // Nicknames longer than 8 characters are cut, so "ABCDEFGHIJ" becomes "ABCDEFGH".
            AddPlayer(option.Length > 8 ? option.Substring(0, 8) : option);

            return;
        }

        Debug.Log($"[{UNIQUE_NAME}] Received data is not appropriate to read.");

        GameManager.manager.SetProceed(PROCEED.STOPPED);

        // The client that sent it has not joined yet and holds the next join number: read its next
        // message.
        NetworkController network = networkController.GetComponent<NetworkController>();
        network.ReceiveFromClient(network.GetCilent(playerJoinNo));
    }


    public void AddPlayer(string playerName)
    {
        GameObject playerBox = Instantiate(playerBoxPrefab, mainScreen.transform);
        playerBox.name = $"player{playerJoinNo}";
        playerBox.GetComponentInChildren<Text>().text = playerName;

        // Even join numbers go to team A on the left and odd ones to team B on the right, in rows
        // at y -170, -240 and -310. Example: join number 3 is team B's second row at (510, -240).
        // Numbers 6 and above get no position or team, but a tank is still created.
        if (playerJoinNo == 0)
        {
            playerBox.transform.localPosition = new Vector2(-510f, -170f);
            players["teama"].Add(playerBox);
        }
        else if (playerJoinNo == 2)
        {
            playerBox.transform.localPosition = new Vector2(-510f, -240f);
            players["teama"].Add(playerBox);
        }
        else if (playerJoinNo == 4)
        {
            playerBox.transform.localPosition = new Vector2(-510f, -310f);
            players["teama"].Add(playerBox);
        }
        else if (playerJoinNo == 1)
        {
            playerBox.transform.localPosition = new Vector2(510f, -170f);
            players["teamb"].Add(playerBox);
        }
        else if (playerJoinNo == 3)
        {
            playerBox.transform.localPosition = new Vector2(510f, -240f);
            players["teamb"].Add(playerBox);
        }
        else if (playerJoinNo == 5)
        {
            playerBox.transform.localPosition = new Vector2(510f, -310f);
            players["teamb"].Add(playerBox);
        }

        GameObject prefabTank = Instantiate(tankPrefab, networkController.transform);
        prefabTank.transform.name = $"player{playerJoinNo}";

        Tank newTank = prefabTank.GetComponent<Tank>();

        newTank.SetPlayerNickname(playerName);
        // The socket is assigned before the increment, so tank, box and socket share one number.
        newTank.AssignSocket(playerJoinNo);

        playerJoinNo++;

        Debug.Log($"[{UNIQUE_NAME}] New player has been added to waiting.(current waiting: {players["waiting"].Count})");

        // Once playerJoinNo reaches maxClients, no further connection is awaited.
        if (playerJoinNo < maxClients)
            networkController.GetComponent<NetworkController>().WaitingForConnection();
    }


    public void ClickMoveButton(string targetScene)
    {
        // Unlike ClickGoButton, this path destroys the network controller before loading the
        // scene.
        Destroy(networkController);

        sceneScript.ChangeScene(targetScene);
    }

    
    public void ClickGoButton()
    {
        // Checks run in order: unassigned waiting players block silently, then an empty lobby,
        // then unequal teams. Example: 3 in team A and 2 in team B shows the unequal-teams popup.
        if (players["waiting"].Count > 0)
        {
            Debug.Log($"[{UNIQUE_NAME}] There's a waiting player, not assigned to any team.");

            return;
        }

        if (players["teama"].Count == 0 && players["teamb"].Count == 0)
        {
            string message = "연결된 플레이어가 없어\n시작할 수 없습니다.";
            alertPopup.GetComponentInChildren<Text>().text = message;
            alertPopup.SetActive(true);

            Debug.Log($"[{UNIQUE_NAME}] No players assigned.");

            return;
        }

        if (players["teama"].Count != players["teamb"].Count)
        {
            string message = "팀원 수가 대등하지 않아\n시작할 수 없습니다.";
            alertPopup.GetComponentInChildren<Text>().text = message;
            alertPopup.SetActive(true);

            Debug.Log($"[{UNIQUE_NAME}] Team players of A and B are not equal.");

            return;
        }

        sceneScript.ChangeScene("PlayBattleScene");
    }

    
    public void ClickBattleIndex(int indexNo)
    {
        // The index is stored even when it matches no button, in which case every button shows
        // white.
        GameManager.manager.battleMapIndex = indexNo;

        for (int i = 0; i <= mapButtons.Length - 1; i++)
        {
            if (i == indexNo)
                mapButtons[i].GetComponent<Image>().color = Color.gray;
            else
                mapButtons[i].GetComponent<Image>().color = Color.white;
        }
    }

    
    public void ClickExpandButton()
    {
        GameManager.manager.ChangeFullscreen();
    }


    public void ClickExitButton()
    {
        sceneScript.ExitGame();
    }
}
