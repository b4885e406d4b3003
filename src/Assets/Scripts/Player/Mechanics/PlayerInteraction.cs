/*
 * Turns the player's current state and the inherited closestTarget into actions. In Walk, Space on
 * a SmallItem adds it to the inventory through a command and plays a pickup sound. In Aim, Space
 * on a LargeItem switches PlayerMovement to Kick unless PlayerThrowing is on cooldown. While
 * aiming, a two-point line is drawn from this transform to whatever the forward ray hits, and the
 * line is hidden in every other state.
 */
using UnityEngine;

public class PlayerInteraction : FOV
{
    private Inventory _inventory;
    private PlayerMovement _playerMovement;
    private PlayerDragController _playerDragController;
    private PlayerThrowing _playerThrowing;
    private LineRenderer _lineRenderer;

    private void Awake()
    {
        // Inventory, movement and drag controller sit on a parent object, while throwing and the
        // line renderer are on this object.
        _inventory = GetComponentInParent<Inventory>();
        _playerMovement = GetComponentInParent<PlayerMovement>();
        _playerDragController = GetComponentInParent<PlayerDragController>();
        _playerThrowing = GetComponent<PlayerThrowing>();
        _lineRenderer = GetComponent<LineRenderer>();
    }

    private void Start()
    {
        // Started in Start, after Awake has cached the component references.
        StartCoroutine(FindTargetsWithDelay());
    }
    
    
    private void Update()
    {
        HandleInteractions();
        if (_playerMovement.CurrentState == PlayerMovement.PlayerState.Aim)
        {
            DisplayThrowLine();
        }
        else
        {
            // Any state other than Aim hides the throw line.
            _lineRenderer.enabled = false;
        }
    }
    
    private void HandleInteractions()
    {
        switch (_playerMovement.CurrentState)
        {
            case PlayerMovement.PlayerState.Walk:
                if (Input.GetKeyDown(KeyCode.Space) && closestTarget != null)
                {
                    if (closestTarget.GetComponent<SmallItem>() != null)
                    {
                        PickUpSmallObject(closestTarget.gameObject);
                    }
                }
                break;
            
            case PlayerMovement.PlayerState.Aim:
                if (Input.GetKeyDown(KeyCode.Space) && closestTarget != null)
                {
                    // This break leaves the whole switch, so during cooldown Space does nothing
                    // here.
                    if (_playerThrowing.isOnCooldown)
                    {
                        break;
                    }
                    if (closestTarget.GetComponent<LargeItem>() != null)
                    {
                        _playerMovement.TransitionToState(PlayerMovement.PlayerState.Kick);
                    }
                }
                break;
        }
    }

    private void PickUpSmallObject(GameObject obj)
    {
        // The component is checked again, so the method also rejects objects that are not small
        // items when called on its own.
        if (obj.GetComponent<SmallItem>())
        {
            _inventory.CmdAddItem(obj);
            AudioManager.Instance.PlayOneShot(FMODEvents.Instance.itemPickUp, obj.transform.position);
        }
    }

    private void DisplayThrowLine()
    {
        // The ray has no length limit. If nothing is hit, the endpoints keep their previous
        // values.
        if (Physics.Raycast(transform.position, transform.forward, out var hit, Mathf.Infinity))
        {
            _lineRenderer.SetPosition(0, transform.position);
            _lineRenderer.SetPosition(1, hit.point);
        }
        else
        {
            _lineRenderer.enabled = false;
        }
            
        _lineRenderer.enabled = true;
    }
}
