using UnityEngine;

public class SoundManager : MonoSingleton<SoundManager>
{
    public AudioClip _buttonClick;
    public AudioSource FxSource;

    /// <summary>
    /// Silent while the "SoundPP" key is set.
    /// </summary>
    public void PlaySoundFx(AudioClip clip)
    {
        if (!PlayerPrefs.HasKey("SoundPP"))
        {
            FxSource.PlayOneShot(clip);
        }
    }
}
