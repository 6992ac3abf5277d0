/*
 * Unit template loaded from config: icon, speed, blocking tags, size randomness, value and enemy
 * flag. It also creates new unit states that carry this type's Id and its instance component
 * states.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class UnitType : MapEntityType
    {
        public Sprite Icon { get; private set; }

        public float Speed { get; private set; }

        public HashSet<string> BlockedByTags { get; private set; }
        
        public Vector2 SizeRandom { get; private set; }

        public float Value { get; private set; }
        
        public bool IsEnemy { get; protected set; }

        protected override string TypeConfigKey => "units";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            Icon = Utils.GetSprite("Sprites/Units",
                configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite, "unit_" + Key), true);
            Speed = configEntity.GetValue<float>(ConfigConstants.PropertySpeed);
            BlockedByTags = configEntity.ParseSet(ConfigConstants.PropertyBlockedBy);
            // The default is Vector3.one, and a Vector3 result only passes its x and y to
            // SizeRandom, which is a Vector2.
            SizeRandom = configEntity.GetValueOrDefault("sizerandom", Vector3.one);

            // float.NaN is passed as the fallback, so a NaN Value marks a unit with no configured
            // value.
            Value = configEntity.ParseMultiNumber("value", float.NaN);
            IsEnemy = configEntity.GetValueOrDefault<bool>("is-enemy", false);
        }

        /// <summary>
        /// Each call takes an id from GameUtils.GetNewUnitId. The method is virtual, so subtypes
        /// can build a different state.
        /// </summary>
        public virtual UnitState CreateUnitState(WorldPosition position)
        {
            return new UnitState(GameUtils.GetNewUnitId(), Id, position, GetInstanceComponentStates());
        }
    }
}
