/*
 * Status effect loaded from config: icon, hidden flag, modifier set, effect prefab, ongoing sound
 * and attack effects. GenerateFullDescription joins the description, modifier text and attack
 * effect texts into paragraphs.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class StatusEffectType : TypeBase, IHasIcon
    {
        public Sprite Icon { get; private set; }

        public bool Hidden { get; protected set; }

        public ModifierSet Modifiers { get; protected set; }

        public string EffectPrefab { get; protected set; }
        public string OngoingSound { get; protected set; }
        public List<AttackEffectBase> AtackEffects { get; protected set; }

        protected override string TypeConfigKey => "statuseffects";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            Hidden = configEntity.GetValueOrDefault<bool>("hidden", false);
            // The sprite name defaults to statuseffect_<Key>, with statuseffect_missingimage as
            // the fallback. The Hidden flag is passed on to GetSpriteWithFallback.
            Icon = Utils.GetSpriteWithFallback("Sprites/Abilities",
                configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite, "statuseffect_" + Key),
                "statuseffect_missingimage", null, Hidden);
            Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "statuseffect-" + Key);

            // Both stay null when the config has no entry, so callers must handle null.
            EffectPrefab = configEntity.GetValueOrDefault<string>("effect-prefab", null);
            OngoingSound = configEntity.GetValueOrDefault<string>("ongoing-sound", null);

            AtackEffects = new List<AttackEffectBase>();
            // Each child of attack-effects becomes one entry via
            // AttackEffectBase.CreateFromConfig. Without that child, the list stays empty rather
            // than null.
            if (configEntity.HasChild("attack-effects"))
            {
                foreach (var entity in configEntity.GetChild("attack-effects").GetChildEntities())
                {
                    AtackEffects.Add(AttackEffectBase.CreateFromConfig(entity));
                }
            }
        }

        /// <summary>
        /// Output order: description, blank paragraph, modifier description if there is one, blank
        /// paragraph, then one line per attack effect. AtackEffects is not null-checked, so
        /// LoadFromConfig must run first.
        /// </summary>
        public override string GenerateFullDescription()
        {
            var sb = new MyStringBuilder();
            sb.AddTextNextParagraph(Description);
            sb.AddTextNextParagraph("");
            if (Modifiers != null)
            {
                sb.AddTextNextParagraph(Modifiers.Desc);
            }
            sb.AddTextNextParagraph("");
            AtackEffects.Iterate(x => {sb.AddTextNextLine(x.GetDescriptionText());});


            return sb.ToString();
        }
    }
}
