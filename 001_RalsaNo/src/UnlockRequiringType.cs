/*
 * Base for config types that can be locked behind an unlock. It reads the unlock flag, gamepedia
 * flags and missions to start, and asks UnlocksManager whether the type is unlocked. Subclasses
 * supply TypeConfigKey, which also selects the localized name of the unlock type.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public abstract class UnlockRequiringType : TypeBase, IIconTextSlabData, IHasIcon
    {
        protected string _unlockText;
        public bool IsRequiresUnlock { get; protected set; }
        /// <summary>
        /// A type that needs no unlock counts as unlocked without asking UnlocksManager.
        /// </summary>
        public bool IsUnlocked => !IsRequiresUnlock || UnlocksManager.Instance.IsUnlocked(this);

        /// <summary>
        /// Rebuilt on every read from the localized format, using the type name and Name.
        /// </summary>
        public string UnlockText =>
            "unlocks.text-format".GetText(UnlockTypeName, this.Name);

        public Sprite Icon { get; protected set; }

        public virtual string UnlockTypeName { get; protected set; }

        public virtual bool ShowInGamepedia { get; protected set; }
        public virtual bool ShowAsNewInGamepedia { get; protected set; }
        public virtual bool ShowUnlock { get; protected set; }

        public virtual HashSet<PlayerMissionType> MissionsOnUnlock { get; protected set; }
        public virtual Sprite UnlockTypeIcon { get; protected set; }

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            IsRequiresUnlock = configEntity.GetValueOrDefault<bool>("requires-unlock", true);
            UnlockTypeName = $"unlocks.types.{TypeConfigKey}".GetText();
            ShowInGamepedia = configEntity.GetValueOrDefault<bool>("show-gamepedia", true);
            // show-new defaults to the requires-unlock value, so a type that must be unlocked is
            // shown as new unless the config says otherwise.
            ShowAsNewInGamepedia = configEntity.GetValueOrDefault<bool>("show-new", IsRequiresUnlock);

            MissionsOnUnlock = configEntity.ParseSetType<PlayerMissionType>("missions-on-unlock");

            ShowUnlock = configEntity.GetValueOrDefault("show-research-unlock", true);
        }

        string IIconTextSlabData.GetDisplayText()
        {
            return this.Name;
        }
    }
}
