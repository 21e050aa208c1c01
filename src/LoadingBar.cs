using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingBar : MonoSingleton<LoadingBar>
{
    public GameObject MainObject;
    public int MultiplayerLevel = 1;

    public void LoadLevelMultiplayer()
    {
        MainObject.SetActive(true);
        SceneManager.LoadSceneAsync(MultiplayerLevel);
    }

    /// <summary>
    /// Both players are set: the bar goes and the race scene shows.
    /// </summary>
    public void StartScene()
    {
        MainObject.SetActive(false);
    }
}
