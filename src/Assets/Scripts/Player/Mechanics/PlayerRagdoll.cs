/*
 * Turns a player into a physics ragdoll and back, kept in step over the network. Any client may
 * send CmdEnableRagdoll or CmdDisableRagdoll; the server sets the isRagdollEnabled SyncVar, whose
 * hook calls EnableRagdoll or DisableRagdoll, and also sends a ClientRpc that only non-server
 * clients act on. While knocked down the rigidbodies move freely and, unless the player is dead,
 * PlayerMovement goes to Ragdoll and after knockoutTime to StandUp. StartGetUpSequence then snaps
 * the root to the hips and makes the rigidbodies kinematic again.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class PlayerRagdoll : NetworkBehaviour
{
    [Header("Ragdoll Variables")]
    [SerializeField] private float knockoutTime = 5f;
    [SerializeField] private Rigidbody[] ragdollRigidbodies;

    [SyncVar(hook = nameof(OnRagdollStateChanged))]
    private bool isRagdollEnabled;

    private Transform _hipsBone;
    private Animator _anim;
    private PlayerMovement _playerMovement;
    private PlayerHealth _playerHealth;
    private bool _isKnockedDown;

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
        _playerMovement = GetComponent<PlayerMovement>();
        _playerHealth = GetComponent<PlayerHealth>();
        _anim = GetComponentInChildren<Animator>();
        _hipsBone = _anim.GetBoneTransform(HumanBodyBones.Hips);

        // Rigidbodies start kinematic so the limbs follow the animation until a knock-down
        // releases them.
        foreach (var rigidbody in ragdollRigidbodies)
        {
            rigidbody.isKinematic = true;
        }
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
        AlignPositionToHips();
        // Temporary disable rigidbody physics to prevent knockback force continuing to the raycast hit
        foreach (var rigidbody in ragdollRigidbodies)
        {
            rigidbody.isKinematic = true;
        }
    }

    /// <summary>
    /// Only clears the flag so the next EnableRagdoll acts again; the rigidbodies become kinematic
    /// in StartGetUpSequence, not here.
    /// </summary>
    private void DisableRagdoll()
    {
        _isKnockedDown = false;
    }

    private void EnableRagdoll()
    {
        // On a client both the SyncVar hook and the Rpc can reach here for one knock-down; this
        // guard stops the second call from starting GetUpAfterDelay twice.
        if (_isKnockedDown)
        {
            return;
        }

        _isKnockedDown = true;

        if (!_playerHealth.isDead)
        {
            // A dead player's rigidbodies still go loose, but the movement state is left
            // unchanged.
            _playerMovement.TransitionToState(PlayerMovement.PlayerState.Ragdoll);
        }

        // Enable physics on all ragdoll rigidbodies
        foreach (var rigidbody in ragdollRigidbodies)
        {
            rigidbody.isKinematic = false;
        }

        StartCoroutine(GetUpAfterDelay());
    }

    IEnumerator GetUpAfterDelay()
    {
        yield return new WaitForSeconds(knockoutTime);

        // A dead player stays down
        if (_playerHealth.isDead)
        {
            yield break;
        }

        _playerMovement.TransitionToState(PlayerMovement.PlayerState.StandUp);
    }

    /// <summary>
    /// Moving the root drags the child hips along, so the hips' world position is saved and put
    /// back; for example hips at (2, 0.4, 3) over ground at y 0 leave the root at (2, 0, 3) and the
    /// hips still at (2, 0.4, 3).
    /// </summary>
    private void AlignPositionToHips()
    {
        Vector3 originalHipsPosition = _hipsBone.position;
        transform.position = _hipsBone.position;

        // Cast with no distance limit or layer mask; if nothing lies below, the root stays at hips
        // height.
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hitInfo))
        {
            transform.position = new Vector3(transform.position.x, hitInfo.point.y, transform.position.z);
        }

        _hipsBone.position = originalHipsPosition;
    }
}
