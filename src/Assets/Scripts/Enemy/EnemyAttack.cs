using Mirror;
using UnityEngine;

public class EnemyAttack : NetworkBehaviour
{
    [Header("Enemy Attack Settings")]
    [SerializeField] private int attackDamage;
    [SerializeField] private float attackForce;
    [SerializeField] private LayerMask playerRigidbodiesLayerMask;

    private EnemyAI _enemyAI;
    private EnemyWeapon _enemyWeapon;

    private void Awake()
    {
        _enemyAI = GetComponent<EnemyAI>();
        _enemyWeapon = GetComponentInChildren<EnemyWeapon>();
    }

    // Handle the attack when the weapon's collider enters a player hitbox
    public void HandleWeaponAttack(Collider other)
    {
        // Contacts outside the Attack state are ignored, so a weapon brushing a player while
        // chasing or idling deals no damage.
        if (_enemyAI.CurrentState != EnemyAI.EnemyState.Attack)
            return;

        // Layer test: 1 is shifted by the collider's layer index and that bit is checked in the
        // mask; e.g. layer 9 tests bit value 512.
        if ((playerRigidbodiesLayerMask.value & 1 << other.gameObject.layer) != 0)
        {
            PlayerRagdoll playerRagdoll = other.gameObject.GetComponentInParent<PlayerRagdoll>();
            PlayerHealth playerHealth = other.gameObject.GetComponentInParent<PlayerHealth>();

            // Only perform an attack if playerRagdoll and playerHealth are both not null
            if (playerRagdoll && playerHealth)
            {
                AudioManager.Instance.PlayOneShot(FMODEvents.Instance.weaponHit, other.transform.position);
                playerHealth.TakeDamage(attackDamage);
                playerRagdoll.CmdEnableRagdoll();

                // Calculate the knockback direction
                Vector3 knockbackDirection = (other.ClosestPoint(transform.position) - transform.position).normalized;
                // The impulse goes to the touched collider's own Rigidbody, pointing from the
                // enemy origin to the nearest point on that collider.
                other.gameObject.GetComponent<Rigidbody>().AddForce(knockbackDirection * attackForce, ForceMode.Impulse);

                // Disable the weapon collider after making contact
                DisableWeaponCollider();
            }
        }
    }

    // Disable the weapon collider
    public void DisableWeaponCollider()
    {
        // Without a child EnemyWeapon, both collider toggles do nothing.
        if (_enemyWeapon)
        {
            _enemyWeapon.GetComponent<Collider>().enabled = false;
        }
    }

    // Enable the weapon collider
    public void EnableWeaponCollider()
    {
        if (_enemyWeapon)
        {
            _enemyWeapon.GetComponent<Collider>().enabled = true;
        }
    }
}
