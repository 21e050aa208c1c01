using UnityEngine;

/// <summary>
/// Base of the managers: Instance is the live T of the scene that is running.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance
    {
        get
        {
            return FindObjectOfType<T>();
        }
    }
}
