/*
 * Makes the first AudioManager to wake the static Instance and passes one-shot sounds, by event
 * reference or by FMOD GUID, to FMOD's RuntimeManager at a world position; a later copy only logs
 * an error and leaves Instance unchanged.
 */
using FMODUnity;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogError("Found more than one Audio Manager in the scene.");
        }
    }

    public void PlayOneShot(EventReference sound, Vector3 worldPos)
    {
        RuntimeManager.PlayOneShot(sound, worldPos);
    }

    public void PlayOneShot(FMOD.GUID sound, Vector3 worldPos)
    {
        RuntimeManager.PlayOneShot(sound, worldPos);
    }
}
