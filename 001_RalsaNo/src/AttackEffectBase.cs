/*
 * Base for attack effects built from config. CreateFromConfig reads a class name from the config
 * and instantiates that subclass, passing the same config on. The subclass constructor reads an
 * optional specifier and hit-effect prefab through this base. Subclasses implement DoAttackEffect
 * and may supply description text, which is wrapped with the specifier only when it is non-empty.
 * IsSpecifiersMatch decides whether a holder's set of specifiers meets the effect's requirement.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public abstract class AttackEffectBase
    {
        public abstract void DoAttackEffect(IAttacker attacker, MapEntityComponentAttackable target, float dmg);

        public static AttackEffectBase CreateFromConfig(ConfigEntity config)
        {
            var className = config.GetValue<string>(InfraConfigConstants.PropertyClass);
            return Utils.InstantiateByClass<AttackEffectBase>(className, typeof(AttackEffectBase), new object[] { config });
        }

        public string ReqSpecifier;
        public string HitEffectPrefab;

        public AttackEffectBase(ConfigEntity config)
        {
            ReqSpecifier = config.GetValueOrDefault<string>("~spec", null);
            HitEffectPrefab = config.GetValueOrDefault<string>("effect-prefab", null);
        }

        public virtual string GetDescriptionText()
        {
            var innerText = GetDescriptionTextInternal();
            return string.IsNullOrEmpty(innerText) ? 
                innerText
                : TextUtils.GetTextWithSpecifier(ReqSpecifier, innerText);
        }

        protected virtual string GetDescriptionTextInternal()
        {
            return "";
        }

        public bool IsSpecifiersMatch(HashSet<string> haveSpec)
        {
            // An effect with no specifier always matches, even against a null set. An effect with
            // a specifier never matches a null set.
            return string.IsNullOrEmpty(ReqSpecifier) ? 
                true
                : haveSpec == null ?
                false
                : haveSpec.Contains(ReqSpecifier);
        }
    }
}
