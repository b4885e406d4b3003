/*
 * Base type for objects that react to a noise position reported by emitters.
 */
using Mirror;
using UnityEngine;

public abstract class NoiseListener : NetworkBehaviour
{
    public Vector3 lastHeardPosition;

    public abstract void DetectNoise(Vector3 noisePosition);
}
