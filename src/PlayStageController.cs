/*
 * Runs the play-stage screen around one run. Start labels the stage and, depending on the
 * GameManager mode, hides the frames and may show a waiting notice while the network controller
 * opens a socket; it then enables the game controller. EndStage shows either the practice result
 * popup or the evaluation popup. In evaluation it chooses between advancing through GoNextStage,
 * ending the run, or enabling the score register to upload the result. The option, resume, retry
 * and return buttons share the saved state in currentState, and SetSpeed turns a speed index into
 * Time.timeScale.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayStageController : MonoBehaviour
{
    readonly string UNIQUE_NAME = "PLAY STAGE";

    public GameObject mapController;
    public GameObject gameController;
    public GameObject scoreRegister;

    public GameObject wholeFrame;
    public GameObject halfFrame;
    public GameObject miniFrame;
    public GameObject codeEditor;
    public GameObject stageName;

    public GameObject[] speedButtons;

    // 3 of the overlays
    public GameObject notification;
    public GameObject overlay;
    public GameObject popup;
    public Sprite[] POPUP_TITLE_IMAGES;
    public GameObject popupTitle;
    public GameObject evalPopup;

    public GameObject[] starIcons;
    public GameObject[] resultImages;

    public GameObject options;
    // evalution
    public GameObject evalStageList;
    public GameObject evalFailed;
    public GameObject evalSuccess;
    public GameObject evalMessage;
    public GameObject staticMessage;
    public GameObject evalSkipButton;
    public GameObject evalMainButton;

    public GameObject hintPopup;
    public GameObject socreGuide;

    // star prefab for result
    public GameObject starPrefab;

    /// <summary>
    /// Tint for the selected speed button, RGB (120, 150, 240) scaled to the 0..1 range that Color
    /// expects.
    /// </summary>
    readonly Color PRESSED_BUTTON_COLOR = new Color(120f / 255f, 150f / 255f, 240f / 255f);

    private GameObject networkController;

    /// <summary>
    /// Filled by ClickOptionButton and restored by ClickResumeButton. If resume runs without an
    /// earlier option click, it holds the enum's default value.
    /// </summary>
    private STATE currentState;
    private bool isTestOnly = true;

    /// <summary>
    /// Runs before Start, so the stored speed sets Time.timeScale and the button highlight before
    /// play begins. GameObject.Find returns only active objects, so the Network Controller must be
    /// active when this runs.
    /// </summary>
    void Awake() {
      int curSpeed = GameManager.manager.GetCurrentSpeed();
      SetSpeed(curSpeed);
      isTestOnly = true;
      networkController = GameObject.Find("Network Controller");
    }

    private void OnEnable() {
      hintPopup.SetActive(false);
    }

    public SceneController sceneScript;
    void Start()
    {
        // Created on each Start for this scene; every ChangeScene call in this class goes through
        // it.
        sceneScript = new SceneController("PlayStageScene");


        stageName.GetComponentInChildren<Text>().text = "Stage " + GameManager.manager.GetCurrentStage().ToString();
        stageName.SetActive(true);

        // A mode that is neither STAGE nor EVALUTION skips both branches and only shows the stage
        // name and enables the game controller.
        if (GameManager.manager.GetMode() == MODE.STAGE) {
          StartToPractice();
        }
        else if (GameManager.manager.GetMode() == MODE.EVALUTION) {
          StartToEvaluation();
        }


        gameController.SetActive(true);
    }

    /// <summary>
    /// All four panels are hidden here, and in practice the socket is opened for every stage and
    /// trial.
    /// </summary>
    private void StartToPractice() {
      // 1. 처음엔 whole frame으로 시작
      wholeFrame.SetActive(false);
      halfFrame.SetActive(false);
      miniFrame.SetActive(false);
      codeEditor.SetActive(false);

      // 2. 연습모드에서 다른 client에게 접속 요청이 들어올 때까지 기다린다.
      notification.GetComponentInChildren<Text>().text = "Waiting for a player...";
      notification.SetActive(true);

      networkController.SetActive(true);
      networkController.GetComponent<NetworkController>().OpenMainSocket(1);
    }

    private void StartToEvaluation() {
      // 1. 처음엔 whole frame으로 시작
      wholeFrame.SetActive(false);
      halfFrame.SetActive(false);
      miniFrame.SetActive(false);
      codeEditor.SetActive(false);

      // 평가모드에서는 stage1 trial1에서만 클라이언트 접속을 기다린다.
      if (GameManager.manager.GetCurrentStage() == 1 && GameManager.manager.GetTrial() == 0) {
        // 2. 평가모드에서 다른 client에게 접속 요청이 들어올 때까지 기다린다.
        notification.GetComponentInChildren<Text>().text = "Waiting for a player...";
        notification.SetActive(true);

        networkController.SetActive(true);
        networkController.GetComponent<NetworkController>().OpenMainSocket(1);
      }
    }

    public void EndStage() {
      GameManager.manager.WriteLog("INFO", "Stage ended.");

      GameManager gm = GameManager.manager;
      if (gm.GetMode() == MODE.STAGE) {
        // The title sprite is picked by stage number, so the array needs a slot at every stage
        // index in use.
        popupTitle.GetComponent<Image>().sprite = POPUP_TITLE_IMAGES[GameManager.manager.GetCurrentStage()];

        int stars = gm.GetCurrentStars();
        // The first `stars` icons are lit and the rest are grey; for example, 2 stars with 3 icons
        // lights icons 0 and 1 and greys icon 2.
        for (int i = 0; i < starIcons.Length; i++) {
          if (i < stars) {
            starIcons[i].GetComponent<Image>().color = Color.white;
          }
          else {
            starIcons[i].GetComponent<Image>().color = Color.gray;
          }
        }
        // Image 0 shows for a zero-star result and image 1 for any other result.
        resultImages[0].SetActive(stars == 0);
        resultImages[1].SetActive(stars > 0);
        overlay.SetActive(true);
        popup.SetActive(true);
        evalPopup.SetActive(false);
        options.SetActive(false);
        // The connection is closed only when the network object is active. Setting the time scale
        // to 0 freezes play behind the popup.
        if (networkController.activeSelf) networkController.GetComponent<NetworkController>().CloseConnection();
        Time.timeScale = 0;
      }
      else if (gm.GetMode() == MODE.EVALUTION) {
        overlay.SetActive(true);
        popup.SetActive(false);
        evalPopup.SetActive(true);
        options.SetActive(false);

        int stars = gm.GetCurrentStars();
        Debug.Log("CURRENT STARS: " + stars);
        // Entries are read from index 1 up to the current stage number, so the array must hold at
        // least stageNo + 1 entries.
        int[] totalStars = gm.GetTotalStars();
        int stageNo = gm.GetCurrentStage();
        string stageStr = string.Empty;

        Debug.LogFormat("totalStars: {0}, Stage1Stars: {1}", totalStars.Length, totalStars[1]);

        // Builds one text row per stage played and one star per stage point. Star j of stage i
        // sits at (-210 + 50j, 178 - 53i); for example, the third star of stage 2 lands at (-110,
        // 72).
        for (int i=1; i<=stageNo; i++) {
          stageStr += string.Format("Stage {0}\n", i);
          for (int j=0; j<totalStars[i]; j++) {
            GameObject evalStar = Instantiate(starPrefab, evalPopup.transform);
            int xx = -210 + 50*j;
            int yy = 178 - 53*i;
            evalStar.transform.localPosition = new Vector2(xx, yy);
            evalStar.SetActive(true);
          }
        }

        evalStageList.GetComponentInChildren<Text>().text = stageStr;
        evalStageList.SetActive(true);


        // A zero-star result ends the evaluation run, whatever the stage.
        if (stars == 0) {
          // reset and out
          gameController.GetComponent<GameController>().DestroyPlayers();

          evalSuccess.SetActive(false);
          evalFailed.SetActive(true);

          // The MASTER team gets the closing message and the main button with no upload. Any other
          // team enables the score register.
          if (gm.GetTeam().GetTeamId().Equals("MASTER")) {
            staticMessage.GetComponentInChildren<Text>().text = "평가 진행이\n종료되었습니다.";

            evalMessage.SetActive(false);
            staticMessage.SetActive(true);
            evalSkipButton.SetActive(false);
            evalMainButton.SetActive(true);
          }
          else {
            int trial = GameManager.manager.GetTrial();
            GameManager.manager.WriteLog("INFO.EVAL", string.Format("trying to send result...(c{0}, t{1}, s{2})", stageNo, trial, stars));
            evalMessage.GetComponentInChildren<Text>().text = "결과를\n서버에\n전송중입니다.";

            evalMessage.SetActive(true);
            staticMessage.SetActive(false);
            evalSkipButton.SetActive(false);
            evalMainButton.SetActive(false);

            // Enabling the register fires its OnEnable upload, which replaces the sending message
            // when the request returns.
            scoreRegister.SetActive(true);
          }

        }
        else {
          // can go next
          evalSuccess.SetActive(true);
          evalFailed.SetActive(false);

          // Stages 1 to 4 move on after 3 seconds. GoNextStage calls CancelInvoke, so reaching it
          // earlier drops this timed call.
          if (stageNo < 5) {
            gameController.GetComponent<GameController>().DestroyExceptZero();

            int trial = GameManager.manager.GetTrial();
            GameManager.manager.WriteLog("INFO.EVAL", string.Format("to move next...(c{0}, t{1}, s{2})", stageNo, trial, stars));
            evalMessage.GetComponentInChildren<Text>().text = "잠시 후\n자동으로\n넘어갑니다.";

            evalMessage.SetActive(true);
            staticMessage.SetActive(false);
            evalSkipButton.SetActive(true);
            evalMainButton.SetActive(false);

            Invoke("GoNextStage", 3.0f);
          }
          else if (stageNo == 5 && GameManager.manager.GetTrial() == 0) {
            gameController.GetComponent<GameController>().DestroyExceptZero();

            int trial = GameManager.manager.GetTrial();
            GameManager.manager.WriteLog("INFO.EVAL", string.Format("to move next...(c{0}, t{1}, s{2})", stageNo, trial, stars));
            evalMessage.GetComponentInChildren<Text>().text = "잠시 후\n자동으로\n넘어갑니다.";

            evalMessage.SetActive(true);
            staticMessage.SetActive(false);
            evalSkipButton.SetActive(true);
            evalMainButton.SetActive(false);

            Invoke("GoNextStage", 3.0f);
          }
          else {
            gameController.GetComponent<GameController>().DestroyPlayers();

            if (gm.GetTeam().GetTeamId().Equals("MASTER")) {
              staticMessage.GetComponentInChildren<Text>().text = "평가 진행이\n종료되었습니다.";

              evalMessage.SetActive(false);
              staticMessage.SetActive(true);
              evalSkipButton.SetActive(false);
              evalMainButton.SetActive(true);
            }
            else {
              int trial = GameManager.manager.GetTrial();
              GameManager.manager.WriteLog("INFO.EVAL", string.Format("trying to send result...(c{0}, t{1}, s{2})", stageNo, trial, stars));
              evalMessage.GetComponentInChildren<Text>().text = "결과를\n서버에\n전송중입니다.";

              evalMessage.SetActive(true);
              staticMessage.SetActive(false);
              evalSkipButton.SetActive(false);
              evalMainButton.SetActive(false);

              scoreRegister.SetActive(true);
            }

          }
        }
      }
    }

    /// <summary>
    /// Resets the stage to its current value, so the reloaded scene rebuilds the same map.
    /// </summary>
    public void ClickRetryButton() {
      int stageNo = GameManager.manager.GetCurrentStage();
      GameManager.manager.SetCurrentStage(stageNo); // let sceneLoader know which map to build

      gameController.GetComponent<GameController>().DestroyPlayers();

      sceneScript.ChangeScene("playStageScene"); // change scene
    }

    public void ClickOptionButton() {
      GameManager gm = GameManager.manager;

      // Saves the state before it is overwritten with PAUSED, so resume can restore it.
      currentState = gm.GetState();
      Debug.Log("[PLAY STAGE] option clicked");

      Time.timeScale = 0;
      gm.SetState(STATE.PAUSED);
      overlay.SetActive(true);
      popup.SetActive(false);
      options.SetActive(true);
    }

    /// <summary>
    /// Trials alternate within a stage: trial 0 moves to trial 1 of the same stage, and trial 1
    /// moves to trial 0 of the next stage. For example, stage 3 trial 1 goes to stage 4 trial 0.
    /// </summary>
    public void GoNextStage() {
      // Clears every pending Invoke on this behaviour, including the 3-second call from EndStage.
      CancelInvoke();
      GameManager gm = GameManager.manager;
      int stageNo = gm.GetCurrentStage();

      if (gm.GetTrial() == 0) {
        gm.SetTrial(1);
      }
      else {
        gm.SetCurrentStage(stageNo + 1);
        gm.SetTrial(0);
      }

      // The state and proceed flags are reset before the reload so the new scene starts stopped.
      gm.SetState(STATE.NONE);
      gm.SetProceed(PROCEED.STOPPED);
      sceneScript.ChangeScene("playStageScene");
    }

    public void ClickResumeButton() {
      // Resume always sets speed 1, whichever speed button was chosen before; the buttons and the
      // stored speed follow.
      SetSpeed(1);
      // Puts back the state saved by ClickOptionButton, undoing the PAUSED state.
      GameManager.manager.SetState(currentState);
      overlay.SetActive(false);
      options.SetActive(false);
    }

    /// <summary>
    /// Leaves for the stage scene and destroys the network controller.
    /// </summary>
    public void ClickReturnButton() {
      GameManager gm = GameManager.manager;
      gm.SetState(STATE.NONE);
      gm.SetProceed(PROCEED.STOPPED);
      sceneScript.ChangeScene("StageScene");

      // destroy Network Controller
      Destroy(networkController);
    }

    /// <summary>
    /// Indexes 0 to 5 map to time scales 0, 1, 2, 3, 5 and 10. An index past the button array
    /// throws. An index within the array but above 5 tints a button and leaves the time scale as it
    /// was.
    /// </summary>
    public void SetSpeed(int index) {
      GameManager.manager.SetCurrentSpeed(index);

      // stop -> normal -> fast -> faster -> 5X -> 10X
      foreach (GameObject b in speedButtons) {
        b.GetComponent<Image>().color = Color.white;
      }
      speedButtons[index].GetComponent<Image>().color = PRESSED_BUTTON_COLOR;

      if (index == 0) {
        Time.timeScale = 0;
      }
      else if (index == 1) {
        Time.timeScale = 1;
      }
      else if (index == 2) {
        Time.timeScale = 2;
      }
      else if (index == 3) {
        Time.timeScale = 3;
      }
      else if (index == 4) {
        Time.timeScale = 5;
      }
      else if (index == 5) {
        Time.timeScale = 10;
      }
    }

}
