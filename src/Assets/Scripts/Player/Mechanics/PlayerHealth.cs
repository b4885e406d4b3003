/*
 * Keeps a local integer health that starts at maxHealth and sends a server command that sets the
 * synced isDead flag once health reaches zero or below. The flag's hook switches the player to
 * Death wherever the value changes to true. Healing is capped at maxHealth.
 */
using Mirror;
using UnityEngine;

public class PlayerHealth : NetworkBehaviour
{
    [Header("Health Settings")]
    public int Health;
    [SerializeField] private int maxHealth;

    [SyncVar(hook = nameof(OnIsDeadChanged))]
    public bool isDead;

    private PlayerMovement _playerMovement;

    private void Awake()
    {
        _playerMovement = GetComponent<PlayerMovement>();
    }

    private void Start()
    {
        Health = maxHealth;
    }

    private void OnIsDeadChanged(bool oldValue, bool newValue)
    {
        // Only a change to true reacts; returning to false does not leave the Death state.
        if (newValue)
        {
            _playerMovement.TransitionToState(PlayerMovement.PlayerState.Death);
        }
    }

    [Command(requiresAuthority = false)]
    void CmdPlayerDie()
    {
        isDead = true;
    }

    public void TakeDamage(int damage)
    {
        Health = Health - damage;
        Debug.Log($"Damage Take {damage}. Current Health {Health}");

        // For example, 10 health taking 15 damage reaches -5 and triggers the death command.
        if (Health <= 0)
        {
            CmdPlayerDie();
        }
    }

    public void GiveHealth(int health)
    {
        Health += health;
        // With a maximum of 100, healing 30 at 90 health gives 120, which is cut back to 100.
        if (Health > maxHealth)
        {
            Health = maxHealth;
        }
    }
}
