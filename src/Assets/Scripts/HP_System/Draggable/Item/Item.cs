/*
 * Base for breakable networked items. On the server, ImpactItem lowers durability and either plays
 * an impact sound or calls BreakItem. BreakItem plays a break sound and destroys the object after
 * two seconds. Each sound plays on the server and through a ClientRpc. The motion flag is changed
 * through a command that any client may call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public abstract class Item : NetworkBehaviour
{
    public int durability;

    [field: Header("Item Settings")]
    [field: SerializeField] public bool isInMotion { get; private set; }

    // Command to change the value across the server
    [Command(requiresAuthority = false)]
    protected void CmdChangeIsInMotion(bool newValue)
    {
        // Runs on the server, so only the server's copy of the flag changes here.
        isInMotion = newValue;
    }

    [Server]
    private void PlayGlobalImpactSound()
    {
        AudioManager.Instance.PlayOneShot(FMODEvents.Instance.itemImpact, transform.position);
        RpcPlayImpactSound();
    }

    [Server]
    private void PlayGlobalBreakSound()
    {
        AudioManager.Instance.PlayOneShot(FMODEvents.Instance.crateBreak, transform.position);
        RpcPlayBreakSound();
    }

    [ClientRpc]
    private void RpcPlayImpactSound()
    {
        // The server already played the sound itself, so a host skips it here and hears it once.
        if (isServer)
        {
            return;
        }

        AudioManager.Instance.PlayOneShot(FMODEvents.Instance.itemImpact, transform.position);
    }

    [ClientRpc]
    private void RpcPlayBreakSound()
    {
        if (isServer)
        {
            return;
        }

        AudioManager.Instance.PlayOneShot(FMODEvents.Instance.crateBreak, transform.position);
    }

    [Server]
    protected virtual void BreakItem()
    {
        PlayGlobalBreakSound();
        StartCoroutine(DelayedDestroy());
    }

    [Server]
    private IEnumerator DelayedDestroy()
    {
        yield return new WaitForSeconds(2f);
        NetworkServer.Destroy(gameObject);
        Destroy(gameObject);
    }

    //Reduces durability with every impact
    [Server]
    protected void ImpactItem()
    {
        // With durability 3, the first two hits play the impact sound and the third breaks the
        // item; a value already at 0 or below breaks it on the first hit.
        durability--;
        if (durability <= 0)
        {
            BreakItem();
            return;
        }
        PlayGlobalImpactSound();
    }
}
