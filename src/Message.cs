using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The message box: a prompt with Yes and No for a MessageboxCase, or a plain message.
/// </summary>
public class Message : MonoSingleton<Message>
{
    public GameObject MessageBox;
    public Text MessageText;
    public GameObject YesNoButtons;

    private MessageboxCase _messageboxCase;

    public static Message instance
    {
        get
        {
            return Instance;
        }
    }

    public void ShowResultMessage(string text, MessageboxCase messageboxCase)
    {
        _messageboxCase = messageboxCase;
        MessageText.text = text;
        YesNoButtons.SetActive(true);
        MessageBox.SetActive(true);
    }

    public void AppearMessage(string text)
    {
        MessageText.text = text;
        YesNoButtons.SetActive(false);
        MessageBox.SetActive(true);
    }

    public void CloseMessageBox()
    {
        MessageBox.SetActive(false);
    }

    public void Yes()
    {
        CloseMessageBox();

        switch (_messageboxCase)
        {
            case MessageboxCase.ExitGame:
                Application.Quit();
                break;
            case MessageboxCase.Sound:
                SwitchKey("SoundPP");
                break;
            case MessageboxCase.Music:
                SwitchKey("MusicPP");
                break;
            case MessageboxCase.Tilt:
                PlayerPrefs.SetInt("Joystick", 1);
                break;
            case MessageboxCase.FirstBuyTruck:
                break;
            default:
                // Every other case is an offer: the store decides, and nothing is given here.
                if (!Store.Purchase(_messageboxCase.ToString()))
                {
                    AppearMessage("Purchase was not completed");
                }
                break;
        }
    }

    public void No()
    {
        CloseMessageBox();
    }

    /// <summary>
    /// A set key means muted, so Yes clears it when set and sets it when clear.
    /// </summary>
    private void SwitchKey(string key)
    {
        if (PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.DeleteKey(key);
        }
        else
        {
            PlayerPrefs.SetInt(key, 1);
        }
    }
}
