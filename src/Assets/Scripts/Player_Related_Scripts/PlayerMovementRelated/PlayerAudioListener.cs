/*
 * Enables the FMOD listener only on this client's own player object.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

public class PlayerAudioListener : NetworkBehaviour
{
    [SerializeField] StudioListener audioListener;

    private void Awake()
    {
        audioListener = GetComponent<StudioListener>();
    }

    void Start()
    {
        // This runs in Start because Mirror sets isLocalPlayer after Awake.
        audioListener.enabled = isLocalPlayer;
    }
}
