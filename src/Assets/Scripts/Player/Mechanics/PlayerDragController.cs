/*
 * Lets the local player tether nearby draggable objects to itself and pull them along with physics
 * forces. In Walk state, F sends a server command that attaches the closest draggable target from
 * PlayerInteraction, and G sends one that detaches everything. The server changes its list and
 * broadcasts the whole list to every client, and each client replaces its own list and shows or
 * hides the line. Every physics step pulls each attached object toward this transform, and every
 * frame the line renderer draws a spoke from a point above the player to each object.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class PlayerDragController : NetworkBehaviour
{
    [SerializeField] private LineRenderer lineRenderer;

    [Header("Drag Settings")]
    [SerializeField] private float _dragForce = 50f;
    [SerializeField] private float _maxDistance = 5f;

    private PlayerInteraction _playerInteraction;
    private PlayerMovement _playerMovement;
    private Rigidbody _playerRb;
    private SpringJoint _springJoint;
    private Transform _closestTarget;
    /// <summary>
    /// Replaced wholesale by RpcUpdateDraggedObjects on clients; entries can become null when an
    /// object is destroyed, which both ApplyDragForces and UpdateLineVisual tolerate.
    /// </summary>
    private List<GameObject> _currentDraggedObjects = new List<GameObject>();
    private List<Vector3> _linePositions = new List<Vector3>();

    private void Awake()
    {
        _playerInteraction = GetComponent<PlayerInteraction>();
        _playerMovement = GetComponentInParent<PlayerMovement>();
        _playerRb = GetComponentInParent<Rigidbody>();
        lineRenderer.enabled = false;
    }

    private void Update()
    {
        // Copied before HandleInput so this frame's input acts on this frame's closest target.
        _closestTarget = _playerInteraction.closestTarget;

        HandleInput();
        UpdateLineVisual();
    }

    private void FixedUpdate()
    {
        if (_currentDraggedObjects.Count > 0)
        {
            ApplyDragForces();
        }
    }

    private void HandleInput()
    {
        // Only the owning client reads keys, and any state other than Walk (aiming, kicking,
        // ragdoll, death) ignores both F and G.
        if (!isLocalPlayer || _playerMovement.CurrentState != PlayerMovement.PlayerState.Walk)
        {
            return;
        }

        // Tested before the target check so G still releases everything when nothing is in range.
        if (_currentDraggedObjects.Count > 0 && Input.GetKeyDown(KeyCode.G))
        {
            CmdDetachAllObjects();
        }

        // Unity's bool conversion also treats a destroyed target as absent.
        if (!_closestTarget) return;

        var draggableItem = _closestTarget.GetComponent<DraggableItem>();

        if (draggableItem != null && Input.GetKeyDown(KeyCode.F))
        {
            CmdAttachObject(draggableItem.gameObject);
        }
    }

    private void ApplyDragForces()
    {
        foreach (var obj in _currentDraggedObjects)
        {
            if (obj == null)
            {
                continue;
            }

            var rb = obj.GetComponent<Rigidbody>();
            var direction = transform.position - obj.transform.position;
            var distance = direction.magnitude;

            // Objects within 80% of _maxDistance get no force; beyond it the force ramps linearly
            // to full at _maxDistance. With 5 and 50: at 4.5 units the multiplier is (4.5-4)/1 =
            // 0.5, giving 25; at 6 units it clamps to 1, giving 50.
            if (distance > _maxDistance * 0.8f)
            {
                var forceMultiplier = Mathf.Clamp01((distance - _maxDistance * 0.8f) / (_maxDistance * 0.2f));
                rb.AddForce(direction.normalized * _dragForce * forceMultiplier);
            }
        }
    }

    private void UpdateLineVisual()
    {
        if (_currentDraggedObjects.Count == 0) return;

        // Each object adds an out-and-back pair, so two objects give 5 points: anchor, A, anchor,
        // B, anchor.
        int positionCount = 1 + _currentDraggedObjects.Count * 2;

        Vector3[] positions = new Vector3[positionCount];
        positions[0] = transform.position + Vector3.up * 1.5f;

        for (int i = 0; i < _currentDraggedObjects.Count; i++)
        {
            int index = 1 + (i * 2);
            // A destroyed object collapses its spoke onto the anchor instead of leaving a stale
            // point.
            positions[index] = _currentDraggedObjects[i] ? _currentDraggedObjects[i].transform.position : positions[0];
            positions[index + 1] = positions[0];
        }

        lineRenderer.positionCount = positionCount;
        lineRenderer.SetPositions(positions);
    }

    [Command(requiresAuthority = false)]
    void CmdAttachObject(GameObject draggableGameObject)
    {

        // No duplicate check, so attaching the same object twice adds a second entry and doubles
        // its pull.
        _currentDraggedObjects.Add(draggableGameObject);

        // Notify all clients about the change
        RpcUpdateDraggedObjects(_currentDraggedObjects);
    }

    [Command(requiresAuthority = false)]
    public void CmdDetachAllObjects()
    {
        _currentDraggedObjects.Clear();

        RpcUpdateDraggedObjects(_currentDraggedObjects);
    }

    /// <summary>
    /// The only place the line's visibility changes; UpdateLineVisual only rewrites positions and
    /// skips empty lists.
    /// </summary>
    [ClientRpc]
    void RpcUpdateDraggedObjects(List<GameObject> draggableGameObjects)
    {
        // Update the local list of dragged objects.
        _currentDraggedObjects = draggableGameObjects;

        // Show or hide the line renderer based on whether objects are being dragged.
        lineRenderer.enabled = _currentDraggedObjects.Count > 0;
    }
}
