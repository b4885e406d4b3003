/*
 * Turns the local player's sound into an alert on the server. The server notifies every
 * NoiseListener within the sound's range, and the owning client zeroes currentNoise after a short
 * hold.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class NoiseEmitter : NetworkBehaviour
{
    private const float NOISE_HOLD_DURATION = 0.2f;

    public float currentNoise;

    public void EmitSound(float noiseAmount)
    {
        if (!isLocalPlayer)
            return;

        CmdEmitSound(noiseAmount);
        StartCoroutine(HoldCurrentNoise(NOISE_HOLD_DURATION));
    }

    [Command]
    private void CmdEmitSound(float noiseAmount)
    {
        currentNoise = noiseAmount;

        // noiseAmount is used as the sphere radius, so a value of 10 reaches listeners up to 10
        // units away.
        Collider[] overlappingSpheres = Physics.OverlapSphere(transform.position, currentNoise);
        foreach (Collider listener in overlappingSpheres)
        {
            if (listener.TryGetComponent(out NoiseListener noiseListener))
            {
                noiseListener.DetectNoise(transform.position);
            }
        }
    }

    IEnumerator HoldCurrentNoise(float delay)
    {
        yield return new WaitForSeconds(delay);

        currentNoise = 0;
    }
}
