/*
 * Kickable item that wears down and knocks targets over while moving. KickItem applies an impulse
 * and marks the item as in motion. Each collision while in motion tests the hit layer against
 * three masks. World hits end the motion and cost durability. Enemy and player ragdoll hits also
 * ragdoll the target and push it away. Breaking adds a random burst of spawned items to the base
 * break.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class LargeItem : Item
{
    [SerializeField] private LayerMask worldLayerMask;
    [SerializeField] private LayerMask enemyLayerMask;
    [SerializeField] private LayerMask playerRagdollLayerMask;

    [field: Header("Large item Settings")]
    [field: SerializeField] public float hitForce { get; private set; }

    [Header("Potential Crate Items")]
    [SerializeField] private List<GameObject> crateItems;
    [SerializeField] private int maxItemSpawn;

    public void KickItem(Vector3 direction, float upwardKickForce, float kickForce)
    {
        Rigidbody rb = GetComponent<Rigidbody>();

        if (rb)
        {
            rb.AddForce(Vector3.up * upwardKickForce + direction * kickForce, ForceMode.Impulse);
        }
        // Sent even when no Rigidbody is found, so the item counts as moving either way.
        CmdChangeIsInMotion(true);
    }

    [Server]
    protected override void BreakItem()
    {
        base.BreakItem();
        SpawnRandomSmallItem();
    }

    private void SpawnRandomSmallItem()
    {
        // The integer Random.Range excludes its upper bound, so the +1 lets maxItemSpawn itself
        // come up: with 3, from 0 to 3 items spawn.
        int number = Random.Range(0, maxItemSpawn + 1);
        for (int i = 0; i < number; i++)
        {
            // Each pick is independent, so the same prefab can spawn more than once.
            int itemIndex = Random.Range(0, crateItems.Count);
            var spawnedItem = Instantiate(crateItems[itemIndex], transform.position, Quaternion.identity);
            NetworkServer.Spawn(spawnedItem);
            //Very Simple force added
            Rigidbody itemRb = spawnedItem.GetComponent<Rigidbody>();
            if (itemRb)
            {
                itemRb.AddForce(Vector3.up * 5, ForceMode.Impulse);
            }
        }        
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (isInMotion)
        {
            Collider collider = collision.collider;
            // Only the first contact point is used, both as the push location and to aim the push.
            Vector3 contactPoint = collision.contacts[0].point;

            // The shift-and-mask tests whether the collider's layer bit is set; the three checks
            // are separate ifs, so overlapping masks could match more than one.
            if ((worldLayerMask.value & 1 << collider.gameObject.layer) != 0)
            {
                CmdChangeIsInMotion(false);
                ImpactItem();
            }

            if ((enemyLayerMask.value & 1 << collider.gameObject.layer) != 0)
            {
                collider.gameObject.GetComponentInParent<EnemyRagdoll>().CmdEnableRagdoll();
                // Enemies are pushed four times harder than players, along the line from the
                // item's centre to the contact point.
                collider.gameObject.GetComponent<Rigidbody>().AddForceAtPosition((contactPoint - transform.position).normalized * hitForce * 4, contactPoint, ForceMode.Impulse);
                CmdChangeIsInMotion(false);
                ImpactItem();
            }

            // Collider is the right one to use here as it the conveyor and the target one made contact
            // https://answers.unity.com/questions/1048931/unity-trigger-force.html
            if ((playerRagdollLayerMask.value & 1 << collider.gameObject.layer) != 0
                && collider.gameObject.GetComponentInParent<PlayerRagdoll>() != null)
            {
                // The parent lookup is repeated here because the null check above only guards this
                // block's entry.
                collider.gameObject.GetComponentInParent<PlayerRagdoll>().CmdEnableRagdoll();
                collider.gameObject.GetComponent<Rigidbody>().AddForceAtPosition((contactPoint - transform.position).normalized * hitForce, contactPoint, ForceMode.Impulse);
                CmdChangeIsInMotion(false);
                ImpactItem();
            }
        }
    }
}
