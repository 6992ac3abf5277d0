/*
 * Active-ability action that sends the player back to the map start point. It can leave a visual
 * effect behind where the player stood.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class PlayerActionTeleportToCity : PlayerActionBase
    {
        public string DisappearEffect { get; protected set; }

        public PlayerActionTeleportToCity(ConfigEntity config, ActiveAbilityType ability) : base(config, ability)
        {
            DisappearEffect = config.GetValue<string>("disappear-effect");
        }

        public override void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo)
        {
            // The effect is spawned under the player's transform so it starts at the player, then
            // it is detached so it stays at the departure point when the player moves.
            if(!string.IsNullOrEmpty(EffectPrefab)) 
                Utils.InstantiateChild(
                        ResourceLoader<GameObject>.GetResource("Prefabs/Effects", EffectPrefab),
                        GameUtils.GetMapEntityScript(player.PlayerUnit).MonoBehaviour.transform
                    ).transform.SetParent(null);

            // Moves the player to the closest unblocked tile near the map centre, the same
            // position used for new player units.
            player.MoveBackToStartPoint();
        }

        public override string GetDesctiprionText(PlayerCharacter player)
        {
            return FullDescription;
        }

        protected override string GetFullDescription()
        {
            var sb = new MyStringBuilder();

            return sb.ToString();
        }
    }
}
