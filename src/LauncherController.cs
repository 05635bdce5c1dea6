/*
 * Runs the launcher screen: it fixes a windowed 1280 by 720 resolution, shows the game version,
 * and switches between mode selection, help, login and scene changes. Choosing a mode resets every
 * panel, records the mode in GameManager, and opens either help or the login area. EnterMode later
 * loads the scene for the stored mode. ResetAll is the common reset used at start and on each mode
 * choice.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class LauncherController : MonoBehaviour
{
    public GameObject subCamera;
    public GameObject demoArea;
    public GameObject playGround;
    public GameObject authController;
    public GameObject loginArea;
    public GameObject startButton;
    public GameObject errorPopup;
    public GameObject confirmPopup;
    public GameObject helpArea;
    public GameObject[] modeButtons;
    public GameObject versionText;
    private Color DEFAULT_BUTTON_COLOR = Color.white;
    private Color SELECTED_BUTTON_COLOR = Color.cyan;
    /// <summary>
    /// Indexed by the mode button number, in the same order as modeButtons: 0 stage, 1 battle, 2
    /// help, 3 none.
    /// </summary>
    private MODE[] MODE_LIST = { MODE.STAGE, MODE.BATTLE, MODE.HELP, MODE.NONE };

    
    private const int LAUNCHER_SCREEN_WIDTH = 1280;
    private const int LAUNCHER_SCREEN_HEIGHT = 720;
    private const bool LAUNCHER_FULLSCREEN = false;



    private SceneController sceneScript;

    void Awake()
    {
        Screen.SetResolution(LAUNCHER_SCREEN_WIDTH, LAUNCHER_SCREEN_HEIGHT, LAUNCHER_FULLSCREEN);
    }


    void Start()
    {
        GameManager.manager.WriteLog("INFO", "version: " + GameManager.manager.GetGameVersion());
        versionText.GetComponentInChildren<Text>().text = "v " + GameManager.manager.GetGameVersion();
        sceneScript = new SceneController("LauncherScene");
        ResetAll();
    }


    public void ResetAll()
    {
        // The mode returns to NONE and the login fields are cleared, so a new choice starts from
        // an empty form.
        GameManager.manager.SetMode(MODE.NONE);
        InputField[] allInputFields = loginArea.GetComponentsInChildren<InputField>();
        foreach (InputField thisField in allInputFields)
        {
            thisField.text = string.Empty;
        }
        for (int i = 0; i < modeButtons.Length; i++)
        {
            modeButtons[i].GetComponent<Image>().color = DEFAULT_BUTTON_COLOR;
        }

        authController.SetActive(false);
        loginArea.SetActive(false);
        errorPopup.SetActive(false);
        confirmPopup.SetActive(false);
        helpArea.SetActive(false);
        subCamera.SetActive(false);
        demoArea.SetActive(false);
        playGround.SetActive(false);
    }


    public void EnableStartButton()
    {
        // Re-enables the start button that ClickStartButton disables when it activates
        // authentication.
        if (!startButton.GetComponent<Button>().IsInteractable())
        {
            startButton.GetComponent<Button>().interactable = true;
        }
    }


    public void DisableConfirmPopup()
    {
        confirmPopup.SetActive(false);
    }


    public void ClickModeButton(int modeNumber)
    {
        GameManager.manager.WriteLog("INFO", "mode selected: " + modeNumber);
        // Reset first so only the newly chosen button stays highlighted and only one panel opens.
        ResetAll();
        MODE targetMode = MODE_LIST[modeNumber];
        GameManager.manager.SetMode(targetMode);
        modeButtons[modeNumber].GetComponent<Image>().color = SELECTED_BUTTON_COLOR;

        // Button 2 is the help mode; every other choice, including the none entry, opens the login
        // area.
        if (modeNumber == 2)
        {
            helpArea.SetActive(true);
        }
        else
        {
            loginArea.SetActive(true);
        }
    }


    public void ClickStartButton()
    {
        startButton.GetComponent<Button>().interactable = false;
        authController.SetActive(true);
    }


    public void ClickMoveButton(string targetScene)
    {
        sceneScript.ChangeScene(targetScene);
    }


    public void EnterMode()
    {
        loginArea.SetActive(false);
        // Any mode other than STAGE, including NONE, loads the battle scene.
        if (GameManager.manager.GetMode() == MODE.STAGE)
        {
            sceneScript.ChangeScene("StageScene");
        }
        else
        {
            sceneScript.ChangeScene("BattleScene");
        }
    }


    public void ClickExitButton()
    {
        GameManager.manager.WriteLog("INFO", "application exit.");
        sceneScript.ExitGame();
    }
}
