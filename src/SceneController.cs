/*
 * A plain helper that holds the scene it was created for. ChangeScene loads by name only when the
 * target differs, and ExitGame quits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneController
{
    string currentScene;

    public SceneController(string currentScene)
    {
        this.currentScene = currentScene;
    }

    public void ChangeScene(string sceneName)
    {
        if (currentScene != sceneName)
            SceneManager.LoadScene(sceneName);
    }

    public string GetCurrentScene()
    {
        return currentScene;
    }

    public void ExitGame()
    {
        Application.Quit();
    }
}
