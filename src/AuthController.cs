using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class AuthController : MonoBehaviour
{
    public GameObject launcherController;

    public InputField idInput;
    public InputField keyInput;

    public GameObject errorPopup;
    public GameObject confirmPopup;

    private const string MASTER_ID = "<MASTER_ID>";
    private const string MASTER_KEY = "<MASTER_KEY>";

    bool isHiddenAuth;

    // these might need to be modified annually or monthly
    public string baseUrl = "https://project.torbemex.example/torbemex/api/contests/event/oneshotssafy";

    private List<string> basicList = new List<string>
    {
        "초급반",
    };



    void OnEnable()
    {
        // Runs the check each time this object is enabled. Auth deactivates the object on every
        // path, so enabling it again starts a new attempt.
        StartCoroutine(Auth());

        GameManager.manager.WriteLog("INFO", "authentication activated.");
    }


    IEnumerator Auth()
    {
        GameManager gameManager = GameManager.manager;

        // Reset first so a starter flag from an earlier login does not carry over.
        gameManager.isStarter = false;

        string teamId = idInput.GetComponentInChildren<Text>().text.Trim();
        string teamKey = keyInput.GetComponentInChildren<Text>().text.Trim();

        if (teamId.Equals("") || teamKey.Equals(""))
        {
            // No request is sent when either field is blank.
            Debug.Log($"[AUTH] Not enough input data.");

            // alert something to enter
            errorPopup.GetComponentInChildren<Text>().text = "인증 정보를 입력해주세요.";
            errorPopup.SetActive(true);
        }
        else
        {
            GameManager.manager.WriteLog("INFO", $"trying to authenticate with {teamId}.");

            // check whether this is for real class or not ("(hidden actually)" to prevent someone from playing it as stage game!)
            int mode = GameManager.manager.GetMode() == MODE.STAGE ? 1 : 0;

            // these might need to be modified annually or monthly
            string authPath = "/check?type=auth";

            // this is same with league id (which are this year's contest and league ids)
            string contestId = "CT00000026";
            string officialLeagueId = "LG00000110";
            string testLeagueId = "LG00000111";
            string hiddenLeagueId = "LG00000112";

            // not to get complex to debug or test
            string leagueId = mode == 1 ? officialLeagueId : testLeagueId;

            // Stored before the prefix check, which overwrites only leagueId.
            gameManager.baseUrl = baseUrl;
            gameManager.authPath = authPath;
            gameManager.contestId = contestId;
            gameManager.leagueId = leagueId;
            gameManager.resultPath = "/result";

            // -------------------------------------------------------------------------------------------------------
            // this is to let professor check real team id inserted (hide password)
            if (teamId.Length > 3 && teamId.Substring(0, 2).Equals("BS"))
            {
                Debug.Log("[AUTH] Hidden Authenticattion.");

                isHiddenAuth = true;
                leagueId = hiddenLeagueId;
                gameManager.leagueId = leagueId;

                // Only IDs longer than 3 characters qualify, e.g. "BS1234" becomes team "1234" in
                // the hidden league.
                teamId = teamId.Substring(2);
            }

            // If id == master id && key == master key then authenticate with master
            if (teamId.Equals(MASTER_ID) && teamKey.Equals(MASTER_KEY))
            {
                // The prefixed form also matches, since the comparison uses the stripped ID. No
                // request is made and no user is set.
                GameManager.manager.WriteLog("INFO", "authenticated with masterID.");
                Debug.Log("[AUTH] Authenticated with master id.");

                gameManager.SetTeam("MASTER", "MASTER");
                gameManager.SetNickname("TEST USER");

                confirmPopup.GetComponentInChildren<Text>().text = "마스터 계정으로 인증되었습니다.";
                confirmPopup.SetActive(true);
            }
            else
            {
                // assign teamd id and team key to manager
                gameManager.SetTeam(teamId, teamKey);

                // -------------------------------------------------------------------------------------------------------
                // otherwise, get information from server API
                Debug.Log("[Auth] Online authentication will be tried.");
                
                // Team ID and key are URL-escaped; contest and league IDs are inserted as they
                // are.
                string requestUri = $"{baseUrl}{authPath}&contestId={contestId}&leagueId={leagueId}&teamId={UnityWebRequest.EscapeURL(teamId)}&teamToken={UnityWebRequest.EscapeURL(teamKey)}";

                // add header option application/json, utf-8 encoded
                using UnityWebRequest www = UnityWebRequest.Get(requestUri);
                www.SetRequestHeader("Content-Type", "application/json; charset=UTF-8");

                // send web request
                yield return www.SendWebRequest();

                // if server responds success
                if (www.responseCode == 200)
                {
                    // Only status 200 counts as success. Other codes, and 0 when no response
                    // arrives, go to the error popup.
                    GameManager.manager.WriteLog("INFO", "authentication succeed.");
                    Debug.Log($"[AUTH] Online authentication succeed.({teamId})");

                    ResponseRoot responseData = JsonConvert.DeserializeObject<ResponseRoot>(www.downloadHandler.text);

                    // Uses the first entry of userList. An empty list or missing data throws here,
                    // before any popup is shown.
                    string username = responseData.data.userList[0].name;
                    string userId = responseData.data.userList[0].resNo;
                    string clssName = responseData.data.clssName;

                    for (int i = 0; i < basicList.Count; i++)
                    {
                        // The class name must match a basicList entry exactly to mark a starter.
                        if (basicList[i].Equals(clssName))
                        {
                            gameManager.isStarter = true;

                            break;
                        }
                    }

                    GameManager.manager.SetUser(username, userId, clssName);

                    Debug.Log($"[AUTH] User data - username: {username}, userId: {userId}, clssName: {clssName}");

                    confirmPopup.GetComponentInChildren<Text>().text = $"{clssName} {username}(학번: {userId})님이 맞으십니까?\n본인이 아닐 경우, 부정행위로 간주될 수 있으니 주의하시기 바랍니다.";
                    confirmPopup.SetActive(true);
                }
                else
                {
                    // alert to check whether team id and team key is valid
                    GameManager.manager.WriteLog("ERROR", "authentication failed.");
                    Debug.Log($"[AUTH] Online authentication failed.({teamId})");

                    errorPopup.GetComponentInChildren<Text>().text = $"온라인 인증에 실패했습니다.\n인증키 또는 인터넷 연결 상태를 확인하십시오.";
                    errorPopup.SetActive(true);
                }
            }
        }

        // Runs after every branch, once the request has finished.
        this.gameObject.SetActive(false);
    }
}
