/*
 * Logs that the countdown begins and shows the CountDown object.
 */
using UnityEngine;

public class GamePlayController : MonoSingleton<GamePlayController>
{
    public GameObject CountDown;
    public float OpponentTimer;

    public void BeginCountDown()
    {
        Debug.Log("Count down begins");
        CountDown.SetActive(true);
    }
}
