using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// What an ability does when it is used. The class is named in the ability's "action" config
    /// and built by reflection with (config, ability); AfterConstructor must be called before use.
    /// </summary>
    public abstract class PlayerActionBase
    {
        public ActiveAbilityType Ability { get; protected set; }

        /// <summary>
        /// Optional effect shown when the action is performed ("effect-prefab").
        /// </summary>
        public string EffectPrefab { get; protected set; }

        /// <summary>
        /// Built once by AfterConstructor from GetFullDescription.
        /// </summary>
        public string FullDescription { get; protected set; }

        protected PlayerActionBase(ConfigEntity config, ActiveAbilityType ability)
        {
            Ability = ability;
            EffectPrefab = config.GetValueOrDefault<string>("effect-prefab", null);
        }

        /// <summary>
        /// Runs after the subclass constructor, so the description can use what it set up.
        /// </summary>
        public virtual void AfterConstructor()
        {
            FullDescription = GetFullDescription();
        }

        /// <summary>
        /// Whether the action could be performed right now; any time by default.
        /// </summary>
        public virtual bool CanUseNow()
        {
            return true;
        }

        public void PerformAction(PlayerCharacter player, PlayerActionInfo actionInfo)
        {
            PerformActionInternal(player, actionInfo);
        }

        public abstract void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo);

        /// <summary>
        /// Description for the given player; the full description unless an action depends on the
        /// player.
        /// </summary>
        public virtual string GetDesctiprionText(PlayerCharacter player)
        {
            return FullDescription;
        }

        protected virtual string GetFullDescription()
        {
            return "";
        }
    }
}
