/*
 * Enemy field-of-view component that starts the inherited target search coroutine when it starts.
 */
using UnityEngine;
using Mirror;

public class EnemyFOV : FOV
{
    void Start()
    {
        StartCoroutine(FindTargetsWithDelay());
    }
}
