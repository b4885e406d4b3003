/*
 * Knocks the enemy into a networked physics ragdoll and later helps it stand up again. Any client
 * may call CmdEnableRagdoll, which sets the synced flag and sends an RPC. The SyncVar hook and, on
 * non-server clients, the RPC both lead to EnableRagdoll. That method turns off the Animator and
 * NavMeshAgent, frees the rigidbodies, tells EnemyAI and schedules EnemyAI.StandUpFromRagdoll
 * after knockoutTime. StartGetUpSequence then moves the root transform to where the hips came to
 * rest and makes the rigidbodies kinematic again.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class EnemyRagdoll : NetworkBehaviour
{
    [Header("Ragdoll Variables")]
    [SerializeField] private float knockoutTime = 5f;

    [Header("Stunned Variables")]
    [SerializeField] private float stunTime = 3f;

    /// <summary>
    /// The hook can fire on the same machine as the RPC, so EnableRagdoll is guarded against
    /// running twice.
    /// </summary>
    [SyncVar(hook = nameof(OnRagdollStateChanged))]
    private bool isRagdollEnabled;

    private Transform hipsBone;
    private Animator _anim;
    private NavMeshAgent agent;
    private EnemyAI _enemyAI;

    [SerializeField] private Rigidbody[] ragdollRigidbodies;

    /// <summary>
    /// Stores one bone's position and rotation, indexed in step with the bones array.
    /// </summary>
    class BoneTransform
    {
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
    }

    private BoneTransform[] standUpBoneTransforms;
    private BoneTransform[] ragdollBoneTransforms;
    private Transform[] bones;

    [SerializeField] private float timeToResetBones;
    private bool isKnockedDown;
    private bool isStunned;
    private float elapsedResetBonesTime;

    void OnRagdollStateChanged(bool oldState, bool newState)
    {
        if (newState)
        {
            EnableRagdoll();
        }
        else
        {
            DisableRagdoll();
        }
    }

    private void Awake()
    {
        _anim = GetComponentInChildren<Animator>();
        agent = GetComponent<NavMeshAgent>();
        hipsBone = _anim.GetBoneTransform(HumanBodyBones.Hips);
        _enemyAI = GetComponentInParent<EnemyAI>();        
        // The result includes the hips transform itself first, so index 0 of bones and of both
        // pose arrays refers to the hips.
        bones = hipsBone.GetComponentsInChildren<Transform>();
        standUpBoneTransforms = new BoneTransform[bones.Length];
        ragdollBoneTransforms = new BoneTransform[bones.Length];

        for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
        {
            standUpBoneTransforms[boneIndex] = new BoneTransform();
            ragdollBoneTransforms[boneIndex] = new BoneTransform();
        }

        // Rigidbodies start kinematic so the Animator, not physics, drives the body until a
        // knockdown.
        foreach (var rigidbody in ragdollRigidbodies)
        {
            rigidbody.isKinematic = true;
        }
    }

    private void Start()
    {
        isKnockedDown = false;
    }

    #region Rpc / Cmd
    [Command(requiresAuthority = false)]
    public void CmdEnableRagdoll()
    {
        isRagdollEnabled = true;
        RpcEnableRagdoll();
    }

    [Command(requiresAuthority = false)]
    public void CmdDisableRagdoll()
    {
        isRagdollEnabled = false;
        RpcDisableRagdoll();
    }

    [ClientRpc]
    private void RpcDisableRagdoll()
    {
        // Only do this if we are not running on the server
        if (!isServer)
        {
            DisableRagdoll();
        }
    }

    [ClientRpc]
    private void RpcEnableRagdoll()
    {
        // Only do this if we are not running on the server
        if (!isServer)
        {
            EnableRagdoll();
        }
    }
    #endregion

    public void StartGetUpSequence()
    {
        // Rotation is aligned first because the position step rotates its offset by the root's
        // current rotation.
        AlignRotationToHips();
        AlignPositionToHips();
        // Temporary disable rigidbody physics to prevent knockback force continuing to the raycast hit
        foreach (var rigidbody in ragdollRigidbodies)
        {
            rigidbody.isKinematic = true;
        }
    }

    private void DisableRagdoll()
    {
        // Only clears the guard flag, so a later EnableRagdoll can knock the enemy down again.
        isKnockedDown = false;
    }

    private void EnableRagdoll()
    {
        // A repeat call from the hook or RPC returns here, which avoids a second coroutine and a
        // second TriggerRagdoll.
        if (isKnockedDown)
        {
            return;
        }

        _enemyAI.TriggerRagdoll();
        isKnockedDown = true;

        _anim.enabled = false;
        agent.enabled = false;

        // Enable physics on all ragdoll rigidbodies
        foreach (var rigidbody in ragdollRigidbodies)
        {
            rigidbody.isKinematic = false;
        }

        // The stand-up request comes from this coroutine, not from Update, so it happens once per
        // knockdown.
        StartCoroutine(GetUpAfterDelay());
    }

    IEnumerator GetUpAfterDelay()
    {
        yield return new WaitForSeconds(knockoutTime);
        _enemyAI.StandUpFromRagdoll();
    }
    
    private void AlignPositionToHips()
    {
        Vector3 originalHipsPosition = hipsBone.position;
        // Moving the root also moves the hips as its child, which is why the hips' world position
        // is saved first and restored at the end.
        transform.position = hipsBone.position;
        Vector3 positionOffset = standUpBoneTransforms[0].Position;
        positionOffset.y = 0;
        // The horizontal offset is turned into world space; for example, with a 90° yaw root, an
        // offset of (0,0,1) becomes (1,0,0).
        positionOffset = transform.rotation * positionOffset;
        transform.position -= positionOffset;

        // Drops the root onto the first surface below it; if nothing is hit, the height stays at
        // the hips' height.
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hitInfo))
        {
            transform.position = new Vector3(transform.position.x, hitInfo.point.y, transform.position.z);
        }

        hipsBone.position = originalHipsPosition;
    }

    private void AlignRotationToHips()
    {
        Vector3 originalHipsPosition = hipsBone.position;
        Quaternion originalHipsRotation = hipsBone.rotation;

        // Points the root's forward along the hips' down axis, flattened onto the ground plane so
        // the enemy stays upright.
        Vector3 desiredDirection = hipsBone.up * -1;
        desiredDirection.y = 0;
        desiredDirection.Normalize();

        Quaternion fromToRotation = Quaternion.FromToRotation(transform.forward, desiredDirection);
        transform.rotation *= fromToRotation;

        // Restoring the hips keeps the ragdoll pose in place even though its parent turned.
        hipsBone.position = originalHipsPosition;
        hipsBone.rotation = originalHipsRotation;
    }
}
