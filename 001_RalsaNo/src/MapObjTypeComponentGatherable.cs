/*
 * Makes a map object type gatherable by the player. The constructor reads item ranges, time, hint
 * texts, the destroy flag and experience from config. PerformAction then rolls the items and
 * scales each amount by the player's gather modifiers. It hands the items out, optionally removes
 * the gathered entity, then grants experience and plays a sound. HasInteractionAvailable always
 * reports the interaction as offered.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// This TypeComponent makes the MapObject gatherable
    /// 
    /// Config options:
    ///     "items": Dictionary<ItemType, RangeValue>. 
    ///         The items given when gathering the object.
    ///         Supports multiple ItemTypes for different amounts of gather.
    ///     "time": The time in seconds it takes to gather the object
    ///     "destroy-after": If true the object will be removed after gathering, default is true.
    /// </summary>
    public class MapObjTypeComponentGatherable : TypeComponent, IInteractableComponent
    {
        public Dictionary<ItemType, RangeValue> Items { get; protected set; }
        public float PerformTime { get; protected set; }
        public string ActionText { get; protected set; }
        public string PerformingText { get; protected set; }
        public bool DestroyAfterGathering { get; protected set; }
        public int ExpValue { get; protected set; }

        protected MapObjectType MapObjectType => (MapObjectType)TypeEntity.Type;

        public MapObjTypeComponentGatherable(
            GameComponentState state,
            TypeEntity entity,
            ConfigEntity componentConfig)
            : base(state, entity, componentConfig)
        {
            if (!(entity.Type is MapObjectType))
            {
                Debug.LogException(new LoggedException("MapObjectComponentGatherable did not receive a MapObjectType but " + entity.Type.GetType().Name));
            }
            Items = ConfigUtils.ParseDictionarySpecificKey<ItemType, RangeValue>(componentConfig, "items");
            PerformTime = componentConfig.GetValue<float>(ConfigConstants.PropertyTime);
            // Both hint texts are localized strings formatted with the type's name, built once
            // here rather than on each interaction.
            ActionText = TextUtils.GetText("contexthints.gather", entity.Type.Name);
            PerformingText = TextUtils.GetText("contexthints.gathering", entity.Type.Name);
            DestroyAfterGathering = componentConfig.GetValueOrDefault("destroy-after", true);
            ExpValue = componentConfig.GetValueOrDefault(ConfigConstants.PropertyExperienceValue, 0);
        }
        
        /// <summary>
        /// Items are given before the entity is removed, so mapEntity.CenterPosition is read while
        /// the entity is still on its map. Experience and the sound follow whether or not removal
        /// happens.
        /// </summary>
        public void PerformAction(MapEntity mapEntity, PlayerCharacter player)
        {
            foreach (ItemInstance itemInstance in GameUtils.GenerateInventory(Items))
            {
                // Each rolled amount goes through the "gatheramount" modifiers of the player's
                // unit. Utils.RoundToRandomInt then turns the result into a whole count, so a
                // fractional value such as 2.5 still gives an integer amount for that item type.
                int itemAmount = Utils.RoundToRandomInt(StatModifiersManager.Instance.ApplyModifiers(itemInstance.Amount, player.PlayerUnit, "gatheramount", null));
                GameUtils.GivePlayerItems(
                    itemInstance.ItemType,
                    itemAmount, 
                    true,
                    mapEntity.CenterPosition);
            }
            
            if (DestroyAfterGathering)
            {
                mapEntity.MapInstance.RemoveMapEntity(mapEntity);
            }

            player.PlayerExperience.AddExperience(ExpValue);
            AudioManager.PlayClipAtCamera("gather-pickup");
        }

        public bool HasInteractionAvailable()
        {
            return true;
        }
    }
}
