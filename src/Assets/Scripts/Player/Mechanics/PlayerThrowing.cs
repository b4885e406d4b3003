/*
 * Lets the local player throw the first inventory item while aiming, and kick the closest large
 * item. Throws and kicks share one isOnCooldown flag. Update sends a throw command only on a fresh
 * left click in Aim state. The command spawns a copy of the inventory's first object at throwPoint
 * and starts Cooldown. StartKickAnimation runs at most one Kick coroutine at a time, which waits
 * kickDelay, kicks, returns the player to Walk and then starts the cooldown.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class PlayerThrowing : NetworkBehaviour
{
    [Header("Throw Settings")]
    [SerializeField] private Transform throwPoint;
    [SerializeField] private float throwForce;

    [Header("Kick Settings")]
    [SerializeField] private float upwardKickForce;
    [SerializeField] private float kickForce;
    [SerializeField] private float kickDelay;

    [Header("Cooldown Settings")]
    [SerializeField] private float cooldownTime;

    public bool isOnCooldown;

    private Inventory _inventory;
    private PlayerMovement _playerMovement;
    private PlayerInteraction _playerInteraction;
    private Animator _anim;
    private Coroutine _kickCoroutine;

    private void Awake()
    {
        _inventory = GetComponentInParent<Inventory>();
        _playerMovement = GetComponentInParent<PlayerMovement>();
        _playerInteraction = GetComponent<PlayerInteraction>();
        // The Animator sits above this object, not below it, so it is looked up from
        // PlayerMovement's object downward.
        _anim = _playerMovement.GetComponentInChildren<Animator>();
    }

    private void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        if (_playerMovement.CurrentState == PlayerMovement.PlayerState.Aim && Input.GetMouseButtonDown(0) && !isOnCooldown)
        {
            CmdThrowItem(transform.forward);
        }
    }

    [Command(requiresAuthority = false)]
    void CmdThrowItem(Vector3 direction)
    {
        GameObject prefab = _inventory.GetFirstGameObjectInInventory();
        if (prefab == null || isOnCooldown)
        {
            return;
        }

        // Durability is read before the item is removed, so the spawned copy keeps the value the
        // inventory held rather than the prefab's.
        int durability = _inventory.GetDurabilityOfFirstInventoryObject();
        GameObject thrownItem = Instantiate(prefab, throwPoint.position, throwPoint.rotation);
        SmallItem smallItem = thrownItem.GetComponent<SmallItem>();
        smallItem.durability = durability;

        NetworkServer.Spawn(thrownItem);
        _inventory.CmdRemoveFirstItem();

        smallItem.ThrowItem(direction, throwForce);
        Debug.Log($"Threw {prefab.name}");

        StartCoroutine(Cooldown());
    }

    public void StartKickAnimation()
    {
        // InitializeKickState resets "isKicking", so set it again even if a kick is already running
        _anim.SetBool("isKicking", true);

        if (_kickCoroutine != null)
        {
            return;
        }

        _kickCoroutine = StartCoroutine(Kick());
    }

    IEnumerator Kick()
    {
        // The flag goes up at kick start so a click during kickDelay cannot throw; with World's
        // values the player is blocked for 0.3 + 1 = 1.3 seconds.
        isOnCooldown = true;
        yield return new WaitForSeconds(kickDelay);

        // closestTarget is tested with Unity's bool conversion, so a destroyed target counts as
        // none.
        LargeItem largeItem = _playerInteraction.closestTarget ? _playerInteraction.closestTarget.GetComponent<LargeItem>() : null;
        if (largeItem != null)
        {
            largeItem.KickItem(transform.forward, upwardKickForce, kickForce);
            Debug.Log($"Kicked {largeItem.name}");
        }

        _anim.SetBool("isKicking", false);

        // Do not pull a knocked down or dead player back to Walk
        if (_playerMovement.CurrentState == PlayerMovement.PlayerState.Kick)
        {
            _playerMovement.TransitionToState(PlayerMovement.PlayerState.Walk);
        }

        // Cleared before the cooldown starts; StartKickAnimation checks only this field, not
        // isOnCooldown.
        _kickCoroutine = null;
        StartCoroutine(Cooldown());
    }

    IEnumerator Cooldown()
    {
        isOnCooldown = true;
        yield return new WaitForSeconds(cooldownTime);
        isOnCooldown = false;
    }
}
