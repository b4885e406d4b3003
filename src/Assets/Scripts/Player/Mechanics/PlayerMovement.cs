/*
 * Drives the networked player body as a state machine over PlayerState. TransitionToState stores
 * the synced CurrentState and runs that state's Initialize method, which sets the move speed,
 * animator bools and layer weights, and may call PlayerThrowing, PlayerRagdoll or
 * PlayerDragController. On the owning client, Update reads the input axes and runs the current
 * state's per-frame method. FixedUpdate pushes the Rigidbody with force along the camera-relative
 * input and then clamps horizontal speed to the current state's speed. Only Walk and Aim have
 * per-frame logic and switch states from input; the other states are left only through calls to
 * TransitionToState from outside.
 */
using Mirror;
using UnityEngine;

public class PlayerMovement : NetworkBehaviour
{
    [Header("Player Movement Settings")]
    [SerializeField] private float walkSpeed;
    [SerializeField] private float aimSpeed;
    [SerializeField] private float crouchSpeed;
    [SerializeField] private float crouchRotationOffset;
    
    /// <summary>
    /// Used as a Slerp fraction scaled by Time.deltaTime; with 0.005 at 60 fps each frame turns
    /// about 0.008% of the remaining angle.
    /// </summary>
    [SerializeField] private float rotationSpeed = 0.005f;

    [Header("References")]
    [SerializeField] private Transform orientation;
    [SerializeField] private Transform player;
    [SerializeField] private Transform playerObj;

    public enum PlayerState
    {
        Walk,
        Aim,
        Kick,
        Ragdoll,
        StandUp,
        Death,
    }

    /// <summary>
    /// Mirror sends server-side changes to clients and runs OnStateChanged there.
    /// </summary>
    [SyncVar(hook = nameof(OnStateChanged))]
    public PlayerState CurrentState;
    /// <summary>
    /// When false, the input axes read as zero and Walk skips rotation, entering Aim and crouching.
    /// </summary>
    public bool canMove;
    
    private float _horizontalInput;
    private float _verticalInput;
    private float _currentSpeed;

    private Vector3 _moveDirection;
    private Quaternion _defaultRotation;
    private Quaternion _crouchRotationOffset;

    private Animator _anim;
    private Rigidbody _rb;
    private Camera _cam;
    private PlayerThrowing _playerThrowing;
    private PlayerRagdoll _playerRagdoll;
    private PlayerHealth _playerHealth;
    private PlayerDragController _playerDragController;
    
    private bool _isCrouching;

    #region Unity Methods

    /// <summary>
    /// The hook only stores the value; Initialize methods do not run for changes that arrive
    /// through it.
    /// </summary>
    private void OnStateChanged(PlayerState oldState, PlayerState newState)
    {
        CurrentState = newState;
    }

    private void Awake()
    {
        _anim = GetComponentInChildren<Animator>();
        _rb = GetComponentInChildren<Rigidbody>();
        _cam = FindFirstObjectByType<Camera>();
        _playerThrowing = GetComponentInChildren<PlayerThrowing>();
        _playerRagdoll = GetComponentInChildren<PlayerRagdoll>();
        _playerDragController = GetComponentInChildren<PlayerDragController>();
        _playerHealth = GetComponent<PlayerHealth>();
        
        // The player moves at walkSpeed until the first state transition.
        _currentSpeed = walkSpeed;
    }

    private void Start()
    {
        _defaultRotation = playerObj.localRotation;
        // Built once from the inspector angle in degrees, as a yaw around Y.
        _crouchRotationOffset = Quaternion.Euler(0, crouchRotationOffset, 0);
        // Requests ragdoll mode on the server at spawn; InitializeStandUpState is where it gets
        // disabled again.
        _playerRagdoll.CmdEnableRagdoll();
    }

    private void Update()
    {
        // Only the owning client reads input or moves the body.
        if (!isLocalPlayer)
        {
            return;
        }
        GetPlayerInput();
        HandleStateTransitions();
    }

    private void FixedUpdate()
    {
        if (!isLocalPlayer)
        {
            return;
        }
        MovePlayer();
        SpeedControl();
    }

    #endregion

    #region State transitions

    /// <summary>
    /// The state is stored before the switch so the initializers and anything they call see the new
    /// state. Calling this with the current state runs its initializer again.
    /// </summary>
    public void TransitionToState(PlayerState newState)
    {
        CurrentState = newState;

        switch (CurrentState)
        {
            case PlayerState.Walk:
                InitializeWalkState();
                break;
            case PlayerState.Aim:
                InitializeAimState();
                break;
            case PlayerState.Kick:
                InitializeKickState();
                break;
            case PlayerState.Ragdoll:
                InitializeRagdollState();
                break;
            case PlayerState.StandUp:
                InitializeStandUpState();
                break;
            case PlayerState.Death:
                InitializeDeathState();
                break;
        }
    }

    private void GetPlayerInput()
    {
        if (canMove)
        {
            _horizontalInput = Input.GetAxisRaw("Horizontal");
            _verticalInput = Input.GetAxisRaw("Vertical");
        }
        else
        {
            // Zeroed input makes MovePlayer add no force, while SpeedControl still runs.
            _horizontalInput = 0f;
            _verticalInput = 0f;
        }
    }

    /// <summary>
    /// Runs the per-frame method of the current state; only Walk and Aim contain logic.
    /// </summary>
    private void HandleStateTransitions()
    {
        switch (CurrentState)
        {
            case PlayerState.Walk:
                UpdateWalkState();
                break;
            case PlayerState.Aim:
                UpdateAimState();
                break;
            case PlayerState.Kick:
                UpdateKickState();
                break;
            case PlayerState.Ragdoll:
                UpdateRagdollState();
                break;
            case PlayerState.StandUp:
                UpdateStandUpState();
                break;
            case PlayerState.Death:
                UpdateDeathState();
                break;
        }
    }
    #endregion

    #region State Initialization

    /// <summary>
    /// Walk resets every bool and all five layer weights, so it cancels what any earlier state
    /// configured.
    /// </summary>
    private void InitializeWalkState()
    {
        ChangePlayerSpeed(walkSpeed);
        _anim.enabled = true;
        _anim.SetBool("isWalking", false);
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isThrowing", false);
        _anim.SetBool("isKicking", false);
        _anim.SetBool("isCrouching", false);
        _anim.SetLayerWeight(0, 0f);
        _anim.SetLayerWeight(1, 0f);
        _anim.SetLayerWeight(2, 0f);
        _anim.SetLayerWeight(3, 0f);
        _anim.SetLayerWeight(4, 0f);
    }

    private void InitializeAimState()
    {
        ChangePlayerSpeed(aimSpeed);
        _anim.enabled = true;
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isWalking", true);
        _anim.SetBool("isThrowing", false);
        _anim.SetBool("isKicking", false);
        _anim.SetBool("isCrouching", false);
        _anim.SetLayerWeight(0, 0f);
        _anim.SetLayerWeight(1, 1f);
        _anim.SetLayerWeight(2, 0f);
        _anim.SetLayerWeight(3, 0f);
        _anim.SetLayerWeight(4, 0f);
    }

    /// <summary>
    /// Kick, Ragdoll, StandUp and Death leave layer 0's weight unchanged.
    /// </summary>
    private void InitializeKickState()
    {
        _anim.enabled = true;
        // Speed 0 means MovePlayer adds no force and SpeedControl scales any horizontal velocity
        // to zero, stopping the body on the next physics step.
        FreezePlayer();
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isWalking", true);
        _anim.SetBool("isThrowing", false);
        _anim.SetBool("isKicking", false);
        _anim.SetBool("isCrouching", false);
        _anim.SetLayerWeight(1, 0f);
        _anim.SetLayerWeight(2, 0f);
        _anim.SetLayerWeight(3, 0f);
        _anim.SetLayerWeight(4, 0f);
        _playerThrowing.StartKickAnimation();
    }

    private void InitializeRagdollState()
    {
        _anim.enabled = false;
        FreezePlayer();
        // Ragdoll and Death both release every dragged object through the server.
        _playerDragController.CmdDetachAllObjects();
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isWalking", false);
        _anim.SetBool("isThrowing", false);
        _anim.SetBool("isKicking", false);
        _anim.SetBool("isCrouching", false);
        _anim.SetLayerWeight(1, 0f);
        _anim.SetLayerWeight(2, 0f);
        _anim.SetLayerWeight(3, 0f);
        _anim.SetLayerWeight(4, 0f);
    }

    private void InitializeStandUpState()
    {
        _anim.enabled = true;
        FreezePlayer();
        // The ragdoll is disabled first, then the stand-up clip restarts on layer 4 from
        // normalized time 0 with that layer at full weight, and PlayerRagdoll runs its get-up
        // sequence.
        _playerRagdoll.CmdDisableRagdoll();
        _anim.Play("playerStandUp", 4, 0f);
        _anim.SetBool("isStandingUp", true);
        _anim.SetBool("isWalking", false);
        _anim.SetBool("isThrowing", false);
        _anim.SetBool("isKicking", false);
        _anim.SetBool("isCrouching", false);
        _anim.SetLayerWeight(1, 0f);
        _anim.SetLayerWeight(2, 0f);
        _anim.SetLayerWeight(3, 0f);
        _anim.SetLayerWeight(4, 1f);
        _playerRagdoll.StartGetUpSequence();
    }

    private void InitializeDeathState()
    {
        _anim.enabled = false;
        FreezePlayer();
        _playerDragController.CmdDetachAllObjects();
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isWalking", false);
        _anim.SetBool("isThrowing", false);
        _anim.SetBool("isKicking", false);
        _anim.SetBool("isCrouching", false);
        _anim.SetLayerWeight(1, 0f);
        _anim.SetLayerWeight(2, 0f);
        _anim.SetLayerWeight(3, 0f);
        _anim.SetLayerWeight(4, 0f);
    }
    #endregion

    #region State Updates

    private void UpdateWalkState()
    {
        if (!canMove)
        {
            return;
        }
        RotatePlayer();
        // Pressing the right mouse button enters Aim. HandleCrouching still runs afterward in this
        // same frame and overwrites the speed with walk or crouch speed.
        if (Input.GetMouseButtonDown(1))
        {
            TransitionToState(PlayerState.Aim);
        }

        HandleCrouching();
    }

    private void UpdateAimState()
    {
        AimingBehaviour();
        // Reapplied every frame, which restores aimSpeed after the overwrite made on the frame Aim
        // was entered.
        ChangePlayerSpeed(aimSpeed);
        if(Input.GetMouseButtonUp(1))
        {
            TransitionToState(PlayerState.Walk);
        }
        // Checked after the release test, so pressing Space in the same frame the button is
        // released still ends in Kick.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            TransitionToState(PlayerState.Kick);
        }
    }

    private void UpdateKickState()
    {
    }
    
    private void UpdateRagdollState()
    {
    }

    private void UpdateStandUpState() { }

    private void UpdateDeathState()
    {
    }
    #endregion

    #region Player actions
    
    #region Crouching and Speed

    private void ChangePlayerSpeed(float newSpeed)
    {
        _currentSpeed = newSpeed;
    }

    /// <summary>
    /// Crouching lasts only while LeftShift is held; releasing it restores walkSpeed every frame.
    /// </summary>
    private void HandleCrouching()
    {
        if (!canMove)
        {
            return;
        }
        if (Input.GetKey(KeyCode.LeftShift))
        {
            _anim.SetBool("isCrouching", true);
            _isCrouching = true;
            ChangePlayerSpeed(crouchSpeed);
        }
        else
        {
            _anim.SetBool("isCrouching", false);
            _isCrouching = false;
            ChangePlayerSpeed(walkSpeed);
        }
    }

    private void FreezePlayer()
    {
        ChangePlayerSpeed(0f);
        _anim.SetBool("isCrouching", false);
        _anim.SetBool("isThrowing", false);
        _anim.SetBool("isWalking", false);
    }

    /// <summary>
    /// Restores speed only for Walk and Aim; other states keep speed 0, and crouch speed is not
    /// restored until HandleCrouching next runs.
    /// </summary>
    public void UnFreezePlayer()
    {
        switch (CurrentState)
        {
            case PlayerState.Walk:
                ChangePlayerSpeed(walkSpeed);
                break;
            
            case PlayerState.Aim:
                ChangePlayerSpeed(aimSpeed);
                break;
        }
    }

    #endregion
    
    #region Player functionallity

    private void MovePlayer()
    {
        // Direction is relative to orientation and normalized, so diagonals push no harder than
        // straight moves. The force is speed times 10, so walkSpeed 5 applies 50 each step.
        _moveDirection = orientation.forward * _verticalInput + orientation.right * _horizontalInput;
        _rb.AddForce(_moveDirection.normalized * _currentSpeed * 10f, ForceMode.Force);

        // A zero or near-zero velocity normalizes to zero. Any other velocity, including pure
        // falling, counts as walking.
        if (_rb.linearVelocity.normalized == Vector3.zero)
        {
            HandlePlayerAnimations(false);
        }
        else
        {
            HandlePlayerAnimations(true);
        }
    }

    private void SpeedControl()
    {
        // Only horizontal speed is limited, and vertical velocity is kept. At speed 4, a flat
        // velocity of (6, 0, 8) with magnitude 10 becomes (2.4, 0, 3.2).
        var flatVel = new Vector3(_rb.linearVelocity.x, 0f, _rb.linearVelocity.z);

        if (flatVel.magnitude > _currentSpeed)
        {
            var limitedVel = flatVel.normalized * _currentSpeed;
            _rb.linearVelocity = new Vector3(limitedVel.x, _rb.linearVelocity.y, limitedVel.z);
        }
    }

    private void RotatePlayer()
    {
        // Points from this transform toward player at player's height, so orientation stays level.
        var viewDir = player.position - new Vector3(transform.position.x, player.position.y, transform.position.z);
        if (viewDir != Vector3.zero)
        {
            orientation.forward = viewDir.normalized;
        }

        // The ray only draws a green debug line to the hit point; the result affects nothing else.
        if (Physics.Raycast(orientation.position, orientation.TransformDirection(Vector3.forward), out var hit, 100f))
        {
            Debug.DrawRay(orientation.position, orientation.TransformDirection(Vector3.forward) * hit.distance, Color.green);
        }

        var inputDir = orientation.forward * _verticalInput + orientation.right * _horizontalInput;
        if (inputDir != Vector3.zero)
        {
            var targetRotation = Quaternion.LookRotation(inputDir);
            
            if (_isCrouching)
            {
                // Multiplying on the right applies the crouch yaw in the target's local frame.
                targetRotation *= _crouchRotationOffset;
            }

            playerObj.rotation = Quaternion.Slerp(playerObj.rotation, targetRotation, Time.deltaTime * rotationSpeed);
        }
    }

    private void AimingBehaviour()
    {
        // A horizontal plane at the player's height. Raycast returns false when the mouse ray is
        // parallel to the plane or points away from it, and the rotation is then left unchanged.
        var groundPlane = new Plane(Vector3.up, player.position);
        var ray = _cam.ScreenPointToRay(Input.mousePosition);

        if (groundPlane.Raycast(ray, out var hitDist))
        {
            var mousePos = ray.GetPoint(hitDist);
            var lookDir = mousePos - player.position;

            // Zeroing y keeps the character's rotation to yaw only.
            lookDir.y = 0;

            if (lookDir != Vector3.zero)
            {
                playerObj.rotation = Quaternion.LookRotation(lookDir);
            }
        }
    }

    private void HandlePlayerAnimations(bool isWalking)
    {
        _anim.SetBool("isWalking", isWalking);
        _anim.SetBool("isAimWalking", isWalking);

        // In Aim, the generic walk bool is forced off and layers 1 and 2 blend in. walkDirection
        // comes from the angle between facing and velocity: under 45° gives 1 and over 135° gives
        // 3. Otherwise the sign of the cross product's y picks the value. Facing +Z while moving
        // +X gives an angle of 90° and cross y = +1, so 2; moving -X gives -1, so 4.
        if (CurrentState == PlayerState.Aim)
        {
            _anim.SetBool("isWalking", false);
            _anim.SetBool("isAimWalking", isWalking);
            _anim.SetLayerWeight(1, 1f);
            _anim.SetLayerWeight(2, 1f);

            var targetForward = playerObj.forward.normalized;
            var targetVelocity = _rb.linearVelocity.normalized;
            
            var angle = Vector3.Angle(targetForward, targetVelocity);
            var crossProduct = Vector3.Cross(targetForward, targetVelocity);
            
            if (angle < 45f) 
            {
                _anim.SetInteger("walkDirection", 1);
            } 
            else if (angle > 135f)
            {
                _anim.SetInteger("walkDirection", 3);
            } 
            else if (crossProduct.y < 0)
            {
                _anim.SetInteger("walkDirection", 4);
            }
            else
            {
                _anim.SetInteger("walkDirection", 2);
            }
        }
        else
        {
            // Outside Aim, layers 1 and 2 are switched off on every physics step.
            _anim.SetLayerWeight(1, 0f);
            _anim.SetLayerWeight(2, 0f);
        }
    }
    #endregion
    
    #endregion
}
