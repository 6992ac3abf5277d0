/*
 * Restores normal animator speed when leaving the attached state, so a changed attack speed does
 * not leak into later states.
 */
using UnityEngine;

namespace RalsaNo
{
    public class AttackMechanimBehaviour : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.speed = 1f;
        }
    }
}
