/*
 * Drives the battle screen around BGameController. It applies the stored game speed through
 * Time.timeScale, activates the battle object at Start, handles the pause, resume and return
 * buttons, and builds the result popup when BGameController calls EndStage. Pausing and ending
 * both set Time.timeScale to 0, which also halts BGameController's FixedUpdate turn loop.
 * ClickOptionButton saves the GameManager state so ClickResumeButton can restore it. The Network
 * Controller, found by name in Awake, is closed when a battle ends and destroyed on return.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayBattleController : MonoBehaviour
{

    readonly private string UNIQUE_NAME = "PLAY BATTLE";

    public GameObject mapController;
    public GameObject bGameController; // save battle controller
    public GameObject[] speedButtons;
    public GameObject stageName; // Battle name
    public GameObject popup; // Battle end text
    public GameObject overlay, options;
    public GameObject leftArrow, rightArrow; // Battle result

    private GameObject networkController; // destroy

    private Color PRESSED_BUTTON_COLOR = new Color(120f / 255f, 150f / 255f, 240f / 255f); // blue

    // 현재 게임 진행 상태를 담아두는 곳
    private STATE currentState;

    public SceneController sceneScript;

    private void Awake()
    {

        int curSpeed = GameManager.manager.GetCurrentSpeed();
        // Reapplies the speed stored in GameManager; speedButtons must already be assigned here
        // because SetSpeed indexes them.
        SetSpeed(curSpeed);

        // find network controller
        networkController = GameObject.Find("Network Controller");
    }

    private void Start()
    {
        // init button
        sceneScript = new SceneController("PlayBattleScene");

        stageName.GetComponentInChildren<Text>().text = "Battle";
        stageName.SetActive(true);
        // Activating the battle object runs BGameController's OnEnable and Start, which build the
        // map and load the players.
        bGameController.SetActive(true); // act battle script
    }

    public void EndStage()
    {
        GameManager GM = GameManager.manager;

        BGameController BGC = bGameController.GetComponentInChildren<BGameController>();
        string tmpText = string.Empty;

        // Causes are checked in a fixed priority, turrets first, then tanks destroyed, then tanks
        // alive, so when several hold at once only the first is reported. If none holds, the popup
        // text stays empty.
        if (BGC.turretB <= 0)
        {
            leftArrow.SetActive(true);
            rightArrow.SetActive(false);

            tmpText += "Team A 승리";
            tmpText += "\n\n(Team B의 포탑이 파괴되었습니다.)";
        }
        else if (BGC.turretA <= 0)
        {
            leftArrow.SetActive(false);
            rightArrow.SetActive(true);

            tmpText += "Team B 승리";
            tmpText += "\n\n(Team A의 포탑이 파괴되었습니다.)";
        }
        else if (BGC.destroyedB >= 2)
        {
            leftArrow.SetActive(true);
            rightArrow.SetActive(false);

            tmpText += "Team A 승리";
            tmpText += "\n\n(Team B의 탱크 2대가 파괴되었습니다.)";
        }
        else if (BGC.destroyedA >= 2)
        {
            leftArrow.SetActive(false);
            rightArrow.SetActive(true);

            tmpText += "Team B 승리";
            tmpText += "\n\n(Team A의 탱크 2대가 파괴되었습니다.)";
        }
        else if (BGC.aliveB <= 0)
        {
            leftArrow.SetActive(true);
            rightArrow.SetActive(false);

            tmpText += "Team A 승리";
            tmpText += "\n\n(Team B의 모든 탱크가 파괴되었습니다.)";
        }
        else if (BGC.aliveA <= 0)
        {
            leftArrow.SetActive(false);
            rightArrow.SetActive(true);

            tmpText += "Team B 승리";
            tmpText += "\n\n(Team A의 모든 탱크가 파괴되었습니다.)";
        }
        else if (BGC.disconnectedPlayer > -1)
        {
            string resultReason = BGC.nameOfReason;
            // Team follows player-number parity from LoadPlayers: even numbers are team A, so a
            // disconnected player 3 is on team B and team A wins.
            if (BGC.disconnectedPlayer % 2 == 0) // team A
            {
                leftArrow.SetActive(false);
                rightArrow.SetActive(true);

                tmpText += "Team B 승리";
            }
            else
            {
                leftArrow.SetActive(true);
                rightArrow.SetActive(false);

                tmpText += "Team A 승리";
            }
            tmpText = tmpText + "\n\n(" + resultReason + "의 연결이 끊어졌습니다.)";
        }
        else if (BGC.timeoutPlayer > -1)
        {
            string resultReason = BGC.nameOfReason;
            if (BGC.timeoutPlayer % 2 == 0) // team A
            {
                leftArrow.SetActive(false);
                rightArrow.SetActive(true);

                tmpText += "Team B 승리";
            }
            else
            {
                leftArrow.SetActive(true);
                rightArrow.SetActive(false);

                tmpText += "Team A 승리";
            }

            tmpText = tmpText + "\n\n(" + resultReason + "의 응답이 시간을 초과하였습니다.)";
        }

        popup.GetComponentInChildren<Text>().text = tmpText;
        overlay.SetActive(true);
        popup.SetActive(true);
        options.SetActive(false);

        // Sockets are closed only if the object is still active. Time.timeScale 0 then freezes the
        // scene, which stops FixedUpdate until a speed is set again.
        if (networkController.activeSelf)
        {
            networkController.GetComponent<NetworkController>().CloseConnection();
        }

        Time.timeScale = 0f;
    }

    public void ClickOptionButton()
    {
        GameManager GM = GameManager.manager;

        // Saved so that ClickResumeButton can put this state back after PAUSED.
        currentState = GM.GetState();

        Debug.Log("[" + UNIQUE_NAME + "] option clicked");
        Time.timeScale = 0f;

        GM.SetState(STATE.PAUSED);

        overlay.SetActive(true);
        popup.SetActive(false);
        options.SetActive(true);
    }

    public void ClickResumeButton()
    {
        // Resumes at 1x regardless of the speed button chosen before; the buttons and the stored
        // speed follow.
        SetSpeed(1);

        // 원래 State로 돌아감
        GameManager.manager.SetState(currentState);

        overlay.SetActive(false);
        options.SetActive(false);
    }

    public void ClickReturnButton()
    {

        GameManager GM = GameManager.manager;

        GM.SetState(STATE.NONE); // 초기화
        GM.SetProceed(PROCEED.STOPPED); // 시뮬레이션 정지

        // SceneController 생성, Preparescene 로드
        sceneScript.ChangeScene("BattleScene");
        // The Network Controller is kept across scene loads, so it must be destroyed here
        // explicitly.
        Destroy(networkController); // Destroy Network Controller
    }

    public void SetSpeed(int index)
    {
        GameManager.manager.SetCurrentSpeed(index);

        for (int i = 0; i < speedButtons.Length; i++)
        {
            speedButtons[i].GetComponent<Image>().color = Color.white;
        }

        speedButtons[index].GetComponent<Image>().color = PRESSED_BUTTON_COLOR;

        // Index 0 pauses, 1 to 3 give 1x to 3x, 4 gives 5x and 5 gives 10x. Any other index leaves
        // Time.timeScale unchanged after the buttons are recolored, and it must stay below
        // speedButtons.Length.
        if (index == 0) { Time.timeScale = 0f; }
        else if (index == 1) { Time.timeScale = 1f; }
        else if (index == 2) { Time.timeScale = 2f; }
        else if (index == 3) { Time.timeScale = 3f; }
        else if (index == 4) { Time.timeScale = 5f; }
        else if (index == 5) { Time.timeScale = 10f; }
    }
}
