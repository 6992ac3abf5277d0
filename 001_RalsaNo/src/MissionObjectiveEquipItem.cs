/*
 * Completes once the player character has the item from the config equipped. The item name is
 * passed to the objective text.
 */
using Infrastructure;

namespace RalsaNo
{
    public class MissionObjectiveEquipItem : MissionObjectiveBase
    {
        protected ItemType item;

        public MissionObjectiveEquipItem(ConfigEntity objectiveConfig) : base(objectiveConfig)
        {
            item = objectiveConfig.GetValue<ItemType>("item");
            SetTexts(item.Name);
        }

        public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
        {
            return PlayerCharacter.Instance.IsEquipped(item);
        }
    }
}
