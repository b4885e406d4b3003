/*
 * Makes a thrown small item knock over what it strikes. ThrowItem applies an impulse and marks the
 * item as moving through CmdChangeIsInMotion, and OnCollisionEnter reacts only while that flag is
 * set. A world hit just stops the item. An enemy or player hit also switches the target to ragdoll
 * and pushes the struck body before stopping the item.
 */
using Mirror;
using UnityEngine;

public class SmallItem : Item 
{
    [SerializeField] LayerMask worldLayerMask;
    [SerializeField] LayerMask enemyMask;
    [SerializeField] LayerMask playerRagdollMask;

    [field: Header("Small item Settings")]
    [field: SerializeField] public string IdentifierName { get; private set; }
    [field: SerializeField] public float hitForce { get; private set; }

    public void ThrowItem(Vector3 direction, float throwForce)
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb)
            rb.AddForce(Vector3.up + direction * throwForce, ForceMode.Impulse);

        CmdChangeIsInMotion(true);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!isInMotion)
            return;
        Collider collider = collision.collider;
        Vector3 collisionPoint = collision.contacts[0].point;

        // Shifting 1 by the layer index gives that layer's bit, so layer 8 gives 256, and the AND
        // is nonzero only if the mask includes that layer.
        if ((worldLayerMask.value & (1 << collider.gameObject.layer)) != 0) // Inanimate Object 
        {
            CmdChangeIsInMotion(false);
            ImpactItem();
        }
        if ((enemyMask.value & (1 << collider.gameObject.layer)) != 0) // Enemy
        {
            collider.gameObject.GetComponentInParent<EnemyRagdoll>().CmdEnableRagdoll();

            // The push runs from the item toward the contact point; enemies get four times
            // hitForce, players get hitForce alone.
            Vector3 forceApplied = (collisionPoint - transform.position).normalized * hitForce * 4;
            collider.gameObject.GetComponent<Rigidbody>().AddForceAtPosition(forceApplied, collisionPoint, ForceMode.Impulse);

            CmdChangeIsInMotion(false);
            ImpactItem();
        }
        if ((playerRagdollMask.value & (1 << collider.gameObject.layer)) != 0) // Player
        {
            if (collider.gameObject.GetComponentInParent<PlayerRagdoll>() != null)
            {
                collider.gameObject.GetComponentInParent<PlayerRagdoll>().CmdEnableRagdoll();

                Vector3 forceApplied = (collisionPoint - transform.position).normalized * hitForce;
                collider.gameObject.GetComponent<Rigidbody>().AddForceAtPosition(forceApplied, collisionPoint, ForceMode.Impulse);

                CmdChangeIsInMotion(false);
                ImpactItem();
            }
        }
    }
}
