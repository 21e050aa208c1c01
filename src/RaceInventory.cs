/*
 * Records the chosen race type and logs the choice.
 */
using UnityEngine;

public class RaceInventory : MonoSingleton<RaceInventory>
{
    public int RaceType;

    public void GetRaceType(int id)
    {
        RaceType = id;
        Debug.Log(string.Format("Race {0} chosen", id));
    }
}
