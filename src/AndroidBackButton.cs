/*
 * Maps the Escape key, which is the Android back key, to a UI action. Outside the main menu it
 * presses the attached Button. On the main menu it asks whether to quit.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Button))]
public class AndroidBackButton : MonoBehaviour
{

    public bool isMainMenu = false;

	void Start ()
	{

	}
    void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!isMainMenu)
            {
                this.GetComponent<Button>().onClick.Invoke();
            }
            else
            {
                Message.instance.ShowResultMessage("Are you sure you want to quit?", MessageboxCase.ExitGame);
                
            }
        }
    }
}
