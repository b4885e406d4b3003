/*
 * Holds the FMOD event references set in the Inspector for player, enemy and item sounds, which
 * code can read but not change, and makes the first instance to wake the static Instance. A second
 * instance only logs an error, so Instance keeps pointing at the first one and the second one's
 * events are not reached through it.
 */
using FMODUnity;
using UnityEngine;

public class FMODEvents : MonoBehaviour
{
    [field: Header("Player SFX")]
    [field: SerializeField] public EventReference playerFootsteps { get; private set; }

    [field: Header("Enemy SFX")]
    [field: SerializeField] public EventReference enemyFootsteps { get; private set; }
    [field: SerializeField] public EventReference enemyChaseStarted { get; private set; }
    [field: SerializeField] public EventReference enemyNoiseHeard { get; private set; }
    [field: SerializeField] public EventReference weaponHit { get; private set; }

    [field: Header("Item SFX")]
    [field: SerializeField] public EventReference itemPickUp { get; private set; }
    [field: SerializeField] public EventReference itemImpact { get; private set; }
    [field: SerializeField] public EventReference crateBreak { get; private set; }

    public static FMODEvents Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogError("Found more than one FMOD Events instance in the scene.");
        }
    }
}
