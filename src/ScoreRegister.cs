/*
 * Uploads the team's total score once each time this object is enabled. The coroutine builds a
 * JSON body, including a SHA-256 hash over the contest, league, team, token and point values, and
 * posts it to baseUrl + "/result". It then swaps the sending message for a success or failure
 * message and shows the main button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ScoreRegister : MonoBehaviour
{
  public GameObject playStageController;
  public GameObject evalMessage;
  public GameObject staticMessage;
  public GameObject evalSkipButton;
  public GameObject evalMainButton;

  void OnEnable() {
    StartCoroutine(DoRegister());
  }

  /// <summary>
  /// The body sent looks like
  /// {"contestId":"c","leagueId":"l","clientId":"id","gameResult":[{"teamId":"t","teamToken":"k","point":120}],"hash":"…"}.
  /// The values are concatenated as they are, with no escaping.
  /// </summary>
  IEnumerator DoRegister() {
    GameManager gm = GameManager.manager;

    string clientId = GetClientId();
    string baseUrl = gm.baseUrl;
    string contestId = gm.contestId;
    string leagueId = gm.leagueId;
    string teamId = gm.GetTeam().GetTeamId();
    string teamToken = gm.GetTeam().GetTeamKey();
    int point = gm.GetTotalScore();

    string api = "/result";
    string url = baseUrl + api;

    string hash = CreateHash(contestId, leagueId, teamId, teamToken, point);

    Debug.Log("url: " + url);
    string jsonStr = "{" + DictToJsonString("contestId", contestId) + "," + DictToJsonString("leagueId", leagueId) + "," + DictToJsonString("clientId", clientId) + ",";
    jsonStr += DictToJsonString("gameResult") + ":[{" + DictToJsonString("teamId", teamId) + "," + DictToJsonString("teamToken", teamToken) + "," + DictToJsonString("point", point) + "}],";
    jsonStr += DictToJsonString("hash", hash) + "}";

    using UnityWebRequest www = UnityWebRequest.PostWwwForm(url, jsonStr);

    byte[] postBytes = new System.Text.UTF8Encoding().GetBytes(jsonStr);
    // The form-encoded upload built by PostWwwForm is replaced with the raw UTF-8 JSON bytes and a
    // JSON content type.
    www.uploadHandler = new UploadHandlerRaw(postBytes);
    www.downloadHandler = new DownloadHandlerBuffer();
    www.SetRequestHeader("Content-Type", "application/json");

    yield return www.SendWebRequest();

    // Only status 200 counts as success. Any other code, or a failed connection, shows the failure
    // text. Both paths end on the same buttons.
    if (www.responseCode == 200) {
      Debug.Log("전송 완료");
      staticMessage.GetComponentInChildren<Text>().text = "결과 전송이\n완료되었습니다.";

      evalMessage.SetActive(false);
      staticMessage.SetActive(true);
      evalSkipButton.SetActive(false);
      evalMainButton.SetActive(true);
    }
    else {
      Debug.Log("전송 실패");
      Debug.Log(www.error);
      staticMessage.GetComponentInChildren<Text>().text = "전송 실패\n서버와 통신할 수 없습니다.";

      evalMessage.SetActive(false);
      staticMessage.SetActive(true);
      evalSkipButton.SetActive(false);
      evalMainButton.SetActive(true);
    }
  }

  /// <summary>
  /// Hashes the UTF-8 string "contestId,leagueId,[teamId,teamToken,point]," including its trailing
  /// comma. For example, point 120 ends the string with ",120],". The result is returned as
  /// lowercase hex with the dashes removed.
  /// </summary>
  public string CreateHash(string contestId, string leagueId, string teamId, string teamToken, int point) {
    string hashStr = contestId + "," + leagueId + ",[" + teamId + "," + teamToken + "," + point.ToString() + "],";
    Debug.Log("hashing str for team: " + teamId);
    using System.Security.Cryptography.SHA256CryptoServiceProvider hasher = new System.Security.Cryptography.SHA256CryptoServiceProvider();

    byte[] targetBytes = System.Text.Encoding.UTF8.GetBytes(hashStr);
    return System.BitConverter.ToString(hasher.ComputeHash(targetBytes)).Replace("-", "").ToLowerInvariant().Trim();
  }

  /// <summary>
  /// Returns only the quoted key. The caller appends the colon and the array that follows it.
  /// </summary>
  private string DictToJsonString(string key) {
      string jsonStr = "\"" + key + "\"";
      Debug.Log("jsonStr(string, string): " + jsonStr);
      return jsonStr;
  }
  private string DictToJsonString(string key, string value) {
      string jsonStr = "\"" + key + "\":\"" + value + "\"";
      Debug.Log("jsonStr(string, string): " + key);
      return jsonStr;
  }
  private string DictToJsonString(string key, int value) {
      string jsonStr = "\"" + key + "\":" + value.ToString();
      Debug.Log("jsonStr(string, int): " + jsonStr);
      return jsonStr;
  }

  public string GetClientId() {
    return "YOUR_CLIENT_ID";
  }
}
