using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoSingleton<GameManager>
{
    public InputField PlayerNameInput;
    public GameObject Victory;

    /// <summary>
    /// Shows the victory mark of race id when a win of it is saved.
    /// </summary>
    public void OpenVictory(int id)
    {
        Victory.SetActive(PlayerPrefs.GetInt("RaceWon" + id) == 1);
    }
}
