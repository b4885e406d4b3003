/*
 * Sits beside the enemy's Animator and passes its animation events to the parent's EnemyAttack,
 * plays enemy footsteps, and tells EnemyAI how long a named clip runs so its attack and stand-up
 * states can time their waits.
 */
using UnityEngine;

public class EnemyAnimationEvents : MonoBehaviour
{
    private EnemyWeapon _enemyWeapon;
    private EnemyRagdoll _enemyRagdoll;
    private EnemyAI _enemyAI;
    private EnemyAttack _enemyAttack;
    private Animator _anim;

    void Awake()
    {
        _enemyRagdoll = GetComponentInParent<EnemyRagdoll>();
        _enemyAI = GetComponentInParent<EnemyAI>();
        _enemyAttack = GetComponentInParent<EnemyAttack>();
        _anim = GetComponent<Animator>();
    }

    private void GetUpAnimationFinished()
    {
    }

    private void AttackAnimationComplete()
    {
    }

    public void DisableWeaponCollider()
    {
        _enemyAttack.DisableWeaponCollider();
    }

    public void EnableWeaponCollider()
    {
        _enemyAttack.EnableWeaponCollider();
    }

    /// <summary>
    /// Returns the length of the first clip in the controller with exactly this name; a missing
    /// Animator or name gives 0, so EnemyAI's timed waits end at once.
    /// </summary>
    public float GetAnimationClipLength(string clipName)
    {
        if (_anim == null) return 0f;
        foreach (AnimationClip clip in _anim.runtimeAnimatorController.animationClips)
        {
            if (clip.name == clipName)
            {
                return clip.length;
            }
        }
        Debug.LogWarning("Animation clip " + clipName + " not found.");
        return 0f;
    }

    private void PlayFootstepSound()
    {
        AudioManager.Instance.PlayOneShot(FMODEvents.Instance.enemyFootsteps, transform.position);
    }
}
