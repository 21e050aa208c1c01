/*
 * Shows only the career map at the given index; an index outside the array hides every map.
 */
using UnityEngine;

public class CareerManager : MonoSingleton<CareerManager>
{
    public GameObject[] CareerMaps;

    public void OpenCareerMap(int id)
    {
        for (int i = 0; i < CareerMaps.Length; i++)
        {
            CareerMaps[i].SetActive(i == id);
        }
    }
}
