using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Server-driven state machine: each state runs as a coroutine started by TransitionToState, and
/// the state itself is a SyncVar so clients only mirror animations and sounds.
/// </summary>
public class EnemyAI : NetworkBehaviour
{
    public enum EnemyState
    {
        Idle,
        Patrol,
        Chase,
        Investigate,
        Attack,
        Ragdoll,
        StandUp
    };

    [Header("Movement Settings")]
    [SerializeField] private float patrolSpeed;
    [SerializeField] private float chaseSpeed;
    [SerializeField] private float idleWaitTime;
    [SerializeField] private float destinationSearchRadius = 10f;
    [SerializeField] private LayerMask destinationLayerMask;

    [Header("Animation States")]
    [SerializeField] private List<EnemyState> isWalkingStates;
    [SerializeField] private List<EnemyState> isAttackingStates;
    [SerializeField] private List<EnemyState> isStandingUpStates;

    // Components
    private NavMeshAgent _agent;
    private Animator _anim;
    private EnemyRagdoll _enemyRagdoll;
    private EnemyFOV _enemyFOV;
    private EnemyAttack _enemyAttack;
    private EnemyNoiseListener _noiseListener;
    private EnemyAnimationEvents _enemyAnimationEvents;

    // State management
    private Vector3 _lastKnownTargetPosition;
    private Transform _currentTarget;
    private Coroutine _stateCoroutine;

    // Synchronize the state across the server and all clients
    [SyncVar(hook = nameof(OnStateChanged))]
    public EnemyState CurrentState;

    void Awake()
    {
        _agent = GetComponent<NavMeshAgent>();
        _anim = GetComponentInChildren<Animator>();
        _enemyRagdoll = GetComponent<EnemyRagdoll>();
        _enemyFOV = GetComponent<EnemyFOV>();
        _enemyAttack = GetComponent<EnemyAttack>();
        _noiseListener = GetComponent<EnemyNoiseListener>();
        _enemyAnimationEvents = GetComponentInChildren<EnemyAnimationEvents>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        TransitionToState(EnemyState.Patrol);
    }

    [Server]
    private void TransitionToState(EnemyState newState)
    {
        // Re-entering the current state is a no-op, so a running coroutine is not restarted by
        // repeated requests such as CheckForTarget firing every frame.
        if (CurrentState == newState) return;

        // Stop previous state coroutine
        if (_stateCoroutine != null)
        {
            // Only one state coroutine may run at a time; without this the old loop would keep
            // issuing destinations alongside the new one.
            StopCoroutine(_stateCoroutine);
        }

        // Change the state (syncing it to the clients)
        CurrentState = newState;

        // Trigger the state logic on the server
        OnStateChanged(CurrentState, newState);
        switch (newState)
        {
            case EnemyState.Idle:
                _stateCoroutine = StartCoroutine(IdleState());
                break;
            case EnemyState.Patrol:
                _stateCoroutine = StartCoroutine(PatrolState());
                break;
            case EnemyState.Chase:
                _stateCoroutine = StartCoroutine(ChaseState());
                break;
            case EnemyState.Investigate:
                _stateCoroutine = StartCoroutine(InvestigateState());
                break;
            case EnemyState.Attack:
                _stateCoroutine = StartCoroutine(AttackState());
                break;
            case EnemyState.Ragdoll:
                RagdollState();
                break;
            case EnemyState.StandUp:
                _stateCoroutine = StartCoroutine(StandUpState());
                break;
        }
    }

    // Hook function that triggers when CurrentState changes on the client
    private void OnStateChanged(EnemyState oldState, EnemyState newState)
    {
        UpdateAnimations(newState);

        // Only the server fans the change out over RPC, so clients receive it from both the hook
        // and the RPC.
        if (isServer)
        {
            RpcUpdateVisualState(newState);
        }
    }

    [ClientRpc]
    private void RpcUpdateVisualState(EnemyState state)
    {
        // The server has already updated its own animations
        if (isServer) return;

        UpdateAnimations(state);
    }

    private void UpdateAnimations(EnemyState state)
    {
        _anim.SetBool("isWalking", isWalkingStates.Contains(state));
        _anim.SetBool("isAttacking", isAttackingStates.Contains(state));
        _anim.SetBool("isStandingUp", isStandingUpStates.Contains(state));
        // Layer 1 carries the melee swing that AttackState plays, so it is fully weighted only
        // during Attack.
        _anim.SetLayerWeight(1, state == EnemyState.Attack ? 1 : 0);
    }

    [Server]
    private IEnumerator IdleState()
    {
        // Setting the destination to the current position halts the agent without disabling it.
        _agent.SetDestination(transform.position); // Stop movement

        ChangeSpeed(patrolSpeed);
        yield return new WaitForSeconds(idleWaitTime);

        // Lazy check to make sure we are still in Idle state after waiting
        // idleWaitTime seconds
        if (CurrentState == EnemyState.Idle)
        {
            TransitionToState(EnemyState.Patrol);
        }
    }

    [Server]
    private IEnumerator PatrolState()
    {
        ChangeSpeed(patrolSpeed);

        while (CurrentState == EnemyState.Patrol)
        {
            // Randomly start searching for nearby destinations
            if (!_agent.hasPath || _agent.remainingDistance < 0.5f)
            {
                FindNewDestination();
            }

            // Continuously check for targets
            CheckForTarget();

            yield return null;
        }
    }

    [Server]
    private IEnumerator ChaseState()
    {
        ChangeSpeed(chaseSpeed);
        PlayGlobalSoundThroughAudioManager(FMODEvents.Instance.enemyChaseStarted, transform.position);

        while (CurrentState == EnemyState.Chase)
        {
            if (_currentTarget == null)
            {
                TransitionToState(EnemyState.Patrol);
                yield break;
            }

            _lastKnownTargetPosition = _currentTarget.position;
            _agent.SetDestination(_lastKnownTargetPosition);

            // Within 2 units the enemy switches to Attack.
            if (_agent.remainingDistance < 2f)
            {
                // Get the attack animation's clip length and disable agent movement
                // during the attack nimation
                TransitionToState(EnemyState.Attack);
            }

            yield return null;
        }
    }

    [Server]
    private IEnumerator InvestigateState()
    {
        ChangeSpeed(chaseSpeed);
        PlayGlobalSoundThroughAudioManager(FMODEvents.Instance.enemyNoiseHeard, transform.position);

        // Move to location of the noise
        _agent.SetDestination(_noiseListener.lastHeardPosition);

        while (CurrentState == EnemyState.Investigate)
        {
            // Once it reaches a destination close enough to the check,
            // go back to patrol
            if (_agent.remainingDistance < 0.5f)
            {
                TransitionToState(EnemyState.Patrol);
            }

            CheckForTarget();

            yield return null;
        }
    }

    [Server]
    private IEnumerator AttackState()
    {
        // Play attack animation and disable movement while the clip is playing
        _anim.Play("enemySwingMelee", 1, 0f);
        // A missing clip yields 0, so the wait loop below ends at once.
        float animationLength = _enemyAnimationEvents.GetAnimationClipLength("enemySwingMelee");
        float timer = 0;
        // The agent keeps tracking the target while the swing plays, falling back to the last
        // known position once the target is gone.
        while (timer < animationLength)
        {
            // always update the last known target position from previous frame
            if (_currentTarget != null)
            {
                _lastKnownTargetPosition = _currentTarget.position;
            }

            _agent.SetDestination(_lastKnownTargetPosition);
            timer += Time.deltaTime;
            yield return null;
        }

        // Ignore target position by an arbitrary
        // amount to give the player some room to keep dodging the enemy
        Vector3 dodgingLocation = transform.position - transform.forward * 3;
        _agent.SetDestination(dodgingLocation);

        // wait until close point to the dodging location
        while (_agent.hasPath && _agent.remainingDistance > 0.5f)
        {
            yield return null;
        }

        // Switch back to other states (in this case go to idle until
        // we see a player and chase it or wander around without 
        // seeing a player)
        TransitionToState(EnemyState.Idle);
    }

    [Server]
    private void RagdollState()
    {
        // Stop movement and animations
        _agent.enabled = false;
        _anim.enabled = false;
    }

    [Server]
    private IEnumerator StandUpState()
    {
        // The get-up sequence starts before the ragdoll is disabled and before agent and animator
        // come back.
        _enemyRagdoll.StartGetUpSequence();
        _enemyRagdoll.CmdDisableRagdoll();

        // Re-enable movement and animations
        _agent.enabled = true;
        _anim.enabled = true;

        _anim.Play("enemyStandUpB", 0, 0f);

        float standAnimation = _enemyAnimationEvents.GetAnimationClipLength("enemyStandUpB");
        // The enemy stays in StandUp for the clip's length; a missing clip means it returns to
        // Patrol on the next frame.
        yield return new WaitForSeconds(standAnimation);

        TransitionToState(EnemyState.Patrol);
    }

    [Server]
    private void FindNewDestination()
    {
        // Find a random target's transform to pass in as a new destination
        // for the enemy to move to
        Collider[] destinationObjects = Physics.OverlapSphere(transform.position,
                                              destinationSearchRadius, destinationLayerMask);
        if (destinationObjects.Length > 0)
        {
            // The int overload of Random.Range excludes the max, so any index from 0 to Length-1
            // can be picked. With no hits the agent keeps its state and retries next frame.
            Transform newDestination = destinationObjects[Random.Range(0, destinationObjects.Length)].transform;
            _agent.SetDestination(newDestination.position);
        }
    }

    [Server]
    private void CheckForTarget()
    {
        // Check for closest target to chase and if the target is not
        // ragdolled, dead or invalid (null)
        _currentTarget = _enemyFOV.closestTarget;
        // Targets without a PlayerMovement in their parents count as alive and are chased.
        if (_currentTarget != null && !IsTargetDeadOrRagdoll(_currentTarget))
        {
            TransitionToState(EnemyState.Chase);
        }
    }

    [Server]
    private bool IsTargetDeadOrRagdoll(Transform target)
    {
        PlayerMovement targetPlayer = target.GetComponentInParent<PlayerMovement>();
        return targetPlayer != null &&
               (targetPlayer.CurrentState == PlayerMovement.PlayerState.Ragdoll ||
                targetPlayer.CurrentState == PlayerMovement.PlayerState.Death);
    }

    [Server]
    private void ChangeSpeed(float newSpeed)
    {
        _agent.speed = newSpeed;
    }

    [Server]
    private void PlayGlobalSoundThroughAudioManager(FMODUnity.EventReference soundEvent,
                                       Vector3 position)
    {
        // Run on server
        AudioManager.Instance.PlayOneShot(soundEvent, position);

        // Also call RPC to play sound on all clients 
        RpcPlayGlobalSoundThroughAudioManager(soundEvent.Guid, position);
    }

    [ClientRpc]
    private void RpcPlayGlobalSoundThroughAudioManager(FMOD.GUID soundGuid, Vector3 position)
    {
        // The server already played the sound locally.
        if (isServer) return;

        AudioManager.Instance.PlayOneShot(soundGuid, position);
    }

    // Called from EnemyNoiseListener
    [Server]
    public void HandleNoiseDetected(Vector3 noisePosition)
    {
        // Don't investigate noises if ragdolled
        if (CurrentState == EnemyState.Ragdoll ||
            CurrentState == EnemyState.StandUp ||
            CurrentState == EnemyState.Idle)
        {
            return;
        }

        // Don't interrupt attack mode just for a noise either
        if (CurrentState == EnemyState.Chase ||
            CurrentState == EnemyState.Attack)
        {
            return;
        }
        TransitionToState(EnemyState.Investigate);
    }

    [Server]
    public void TriggerRagdoll()
    {
        TransitionToState(EnemyState.Ragdoll);
    }

    [Server]
    public void StandUpFromRagdoll()
    {
        TransitionToState(EnemyState.StandUp);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, destinationSearchRadius);
    }
}
