/*
 * Moves the menu camera to one of the stored local positions, picked by index.
 */
using UnityEngine;

public class MenuCameraPositions : MonoSingleton<MenuCameraPositions>
{
    public Transform MenuCamera;
    public Vector3[] Positions;

    public void ChangePosition(int index)
    {
        MenuCamera.localPosition = Positions[index];
    }
}
