/*
 * Drives the player character's aim separately from its body. FaceTarget turns a stored aim vector
 * toward a target at a capped rate, and Simulate writes that stored vector back onto
 * attackFacingTransform every tick after the base simulation. Initialize seeds the stored aim from
 * the transform and puts this object into the static Instance slot. PerformAttack switches the
 * animator into attacking mode before handing the attack to the weapon.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    //Main script that allows players to controll the main character of the game
    public class PlayerCharacterScript : UnitScript
    {
        /// <summary>
        /// Set in Initialize, so it holds the most recently initialized character and is null
        /// before any.
        /// </summary>
        public static PlayerCharacterScript Instance;
        
        public InteractionDetectorScript interactionDetector;
        [SerializeField] public MechWeaponScript[] weaponScripts = new MechWeaponScript[0];
        public Transform attackFacingTransform;
        /// <summary>
        /// This field, not the transform, is the source of the aim: the transform is only written
        /// from it, so FaceTarget always turns from the last value it set.
        /// </summary>
        protected Vector3 lastAttackFacing = Vector3.forward;

        public override void Initialize(IUnitDisplayInstance unitDisplay, Unit unit, UnitDisplayManager unitDisplayManager)
        {
            base.Initialize(unitDisplay, unit, unitDisplayManager);
            lastAttackFacing = attackFacingTransform.forward;
            Instance = this;
        }

        /// <summary>
        /// deltaTime defaults to float.MaxValue, which makes the allowed turn effectively
        /// unbounded, so a call without it snaps straight to the target direction.
        /// </summary>
        public void FaceTarget(WorldPosition wantedFacing, float deltaTime = float.MaxValue)
        {
            var curFacing = lastAttackFacing;
            // The target is flattened to the current facing's height. The turn is capped at the
            // rate times deltaTime radians, and 0 keeps the vector length unchanged; with a rate
            // of 2 and deltaTime 0.5 it turns at most 1 radian.
            var newFacing = Vector3.RotateTowards(curFacing, wantedFacing.ToVector3(curFacing.y), NumericConstants.TempUnitRotationRate * deltaTime, 0);

            attackFacingTransform.forward = newFacing;
            lastAttackFacing = newFacing;
        }

        public void PerformAttack(MechWeaponScript script, System.Action createProjectileCallback)
        {
            // The flag is set before the weapon fires and is not cleared here, so callers must
            // call SetAttackingMode(false) themselves.
            SetAttackingMode(true);

            script.PerformAttack(createProjectileCallback);
        }

        public void SetAttackingMode(bool val)
        {
            unitAnimator.SetBool("Attacking", val);
        }

        public override void Simulate(float deltaTime, float unscaledTime)
        {
            base.Simulate(deltaTime, unscaledTime);
            // Reapplied after base.Simulate each tick, so any change the base step makes to this
            // transform's facing is overwritten by the stored aim.
            attackFacingTransform.forward = lastAttackFacing;
        }
    }
}
