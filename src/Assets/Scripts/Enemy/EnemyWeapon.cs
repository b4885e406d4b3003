using UnityEngine;

public class EnemyWeapon : MonoBehaviour
{
    [SerializeField] private EnemyAttack _enemyAttack;

    // Pass reference of trigger to Enemy Attack
    private void OnTriggerEnter(Collider other)
    {
        // Every trigger contact is forwarded; EnemyAttack decides whether it counts as a hit.
        _enemyAttack.HandleWeaponAttack(other);
    }
}
