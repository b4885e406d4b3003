/*
 * Loads the main menu scene named by CustomNetworkManager.Instance on this machine through
 * SceneManager.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerSceneHandler : NetworkBehaviour
{
    public void GoToMainMenu()
    {
        SceneManager.LoadScene(CustomNetworkManager.Instance.mainMenuScene);
    }
}
