/*
 * Combat contracts: one side supplies its position, a hit sound and the attack effects to apply to
 * a given target. Effect scripts are started with both sides, a spawn position and a hit callback.
 */
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public interface IAttacker
    {
        WorldPosition AttackerPosition { get; } 

        string HitSoundEffect { get; }

        IEnumerable<AttackEffectBase> GetAttackEffects(MapEntityComponentAttackable target);
    }

    public interface IAttackEffectScript
    {
        /// <summary>
        /// onHit receives the attackable target when the effect lands.
        /// </summary>
        void Initialize(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, Vector3 spawnPos, System.Action<MapEntityComponentAttackable> onHit);
    }
}
