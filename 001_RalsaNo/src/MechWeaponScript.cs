/*
 * Attacker script for mechs that drives a unit Animator. It mirrors attack-ready mode into an
 * animator bool, and it either plays an attack trigger or creates the projectile at once.
 */
using UnityEngine;

namespace RalsaNo
{
    public class MechWeaponScript : AttackerScript
    {
        [SerializeField] protected Animator unitAnimator;
        [SerializeField] protected AttackCallbackScript attackCallbackScript;
        [SerializeField] protected string mechAttackAnimationTrigger;
        [SerializeField] protected string attackReadyAnimParam;
        [SerializeField] protected bool tempShouldAnimate;

        public void SetAttackReadyParam(bool val)
        {
            base.SetAttackingMode(val);

            if (!string.IsNullOrEmpty(attackReadyAnimParam))
            {
                unitAnimator.SetBool(attackReadyAnimParam, val);
            }
        }

        protected override void TriggerAttackAnimation(float animSpeed)
        {
            // With no animator assigned, the projectile callback is never run, so this attack
            // creates no projectile.
            if (unitAnimator == null)
            {
                return;
            }

            if (tempShouldAnimate)
            {
                unitAnimator.SetTrigger(mechAttackAnimationTrigger);
                // In the animated path the callback is handed to the callback script instead of
                // being invoked here.
                attackCallbackScript.createProjectileCallback = createProjectileCallback;
            }
            else
            {
                createProjectileCallback.Invoke();
            }
        }
    }
}
