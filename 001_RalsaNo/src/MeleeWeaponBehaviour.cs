using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// Melee behaviour that shows a charge progress window and swaps in a shockwave attack at full
    /// charge.
    /// </summary>
    public class MeleeWeaponBehaviour : ChargingWeaponBehaviourBase
    {
        //< Separate melee-only attack uses itemtype weapon but with stats from behavior config
        protected string shockwaveAttackPrefabName;
        protected InteractionProgressWindowScript interactionProgressPanel;

        public MeleeWeaponBehaviour(ItemComponentWeapon weapon,
            PlayerCharacter playerCharacter,
            int weaponIndex,
            ConfigEntity behaviourConfig) : base(weapon, playerCharacter, weaponIndex, behaviourConfig)
        {
            //^ Separate melee-only attack uses itemtype weapon but with stats from behavior config
            shockwaveAttackPrefabName = behaviourConfig.GetValue<string>("shockwave-prefab");
        }

        protected override void ChargingStarted()
        {
            base.ChargingStarted();

            //< Only needs to open if it has a charge time
            if (weapon.MaxChargeTime > 0)
            {
                // The panel exists only while charging with a charge time. Other code paths
                // null-check it or test MaxChargeTime first.
                interactionProgressPanel = SystemsManager.Instance.PanelManager.OpenInteractionProgressWindow("Attack Strength");
            }
        }

        protected override void ChargingEnded()
        {
            base.ChargingEnded();

            interactionProgressPanel?.Close();
            interactionProgressPanel = null;
        }

        protected override void ChargingHeld(float deltaTime, float unscaledTime)
        {
            base.ChargingHeld(deltaTime, unscaledTime);

            if (weapon.MaxChargeTime > 0)
            {
                interactionProgressPanel.SetProgress(currentCharge / weapon.MaxChargeTime);
            }
        }

        protected override void CreateBullet(WorldPosition facing, float chargeLevelPercent)
        {
            //^ Separate melee-only attack uses itemtype weapon but with stats from behavior config
            if (chargeLevelPercent >= 0.99f)
            {
                CreateBullet(facing, chargeLevelPercent, shockwaveAttackPrefabName);
            }
            else
            {
                //& Normal bullet 
                base.CreateBullet(facing, chargeLevelPercent);
            }
        }
    }
}
