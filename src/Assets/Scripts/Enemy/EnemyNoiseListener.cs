/*
 * Forwards heard noises to the enemy AI on the server: DetectNoise stores the position in
 * lastHeardPosition, then hands it to EnemyAI.HandleNoiseDetected.
 */
using Mirror;
using UnityEngine;

public class EnemyNoiseListener : NoiseListener
{
    private EnemyAI _enemyAI;

    private void Start()
    {
        _enemyAI = GetComponent<EnemyAI>();
    }

    [Server]
    public override void DetectNoise(Vector3 noisePosition)
    {
        if (!isServer) return;

        // Update the lastHeardPosition and trigger any state changes
        lastHeardPosition = noisePosition;
        _enemyAI.HandleNoiseDetected(lastHeardPosition);
    }
}
