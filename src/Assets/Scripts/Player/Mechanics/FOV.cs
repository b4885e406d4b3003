/*
 * Once FindTargetsWithDelay runs as a coroutine, which being protected is started from a derived
 * class, every searchDelay seconds picks the nearest collider on targetMask within viewRadius that
 * lies inside the view cone with no obstacleMask collider in between, and stores its transform in
 * closestTarget.
 */
using System.Collections;
using UnityEngine;

public class FOV : MonoBehaviour
{
    [Header("Field Of View Settings")]
    [SerializeField] private float viewRadius;
    [SerializeField] private float viewAngle;
    [SerializeField] private LayerMask targetMask;
    [SerializeField] private LayerMask obstacleMask;
    [SerializeField] private float searchDelay;

    public Transform closestTarget;

    protected IEnumerator FindTargetsWithDelay()
    {
        while (true)
        {
            // The wait comes first, so the first search happens searchDelay seconds after the
            // coroutine starts.
            yield return new WaitForSeconds(searchDelay);
            FindClosestTarget();
        }
    }

    private void FindClosestTarget()
    {
        // Cleared first so a target that left view is not kept; when nothing qualifies it stays
        // null.
        closestTarget = null;
        float closestDistance = Mathf.Infinity;

        Collider[] targetsInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, targetMask);
        foreach (Collider targetCollider in targetsInViewRadius)
        {
            Transform target = targetCollider.transform;
            Vector3 directionToTarget = (target.position - transform.position).normalized;

            // viewAngle is the full cone width, so 90 accepts targets up to just under 45 degrees
            // either side of forward.
            if (Vector3.Angle(transform.forward, directionToTarget) < viewAngle / 2)
            {
                float distanceToTarget = Vector3.Distance(transform.position, target.position);

                // The ray stops at the target's distance, so obstacles behind the target do not
                // block it.
                if (!Physics.Raycast(transform.position, directionToTarget, distanceToTarget, obstacleMask) && distanceToTarget < closestDistance)
                {
                    closestDistance = distanceToTarget;
                    closestTarget = target;
                }
            }
        }
    }
}
