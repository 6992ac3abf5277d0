/*
 * Extension helpers for map objects, entities, loot givers and UI objects. A component counts as
 * enabled when its owning map object is, and that in turn is decided by the map's disable system.
 * The file also rolls loot drops, attaches or reuses a hover component, and sets up a button with
 * only a click action.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.Events;


namespace RalsaNo
{
    public static class GameExtensionUtils
    {
        
        public static bool IsEnabled(this MapObject obj)
        {
            return obj.MapInstance.DisableSystem.IsObjectEnabled(obj);
        }

        public static bool IsEnabled(this MapObjectComponent comp)
        {
            return comp.MapObject.IsEnabled();
        }

        public static bool IsEntityPlayerUnit(this MapEntity entity)
        {
            return entity is Unit unit && unit.IsPlayerUnit;
        }
        
        public static bool DoesDropLoot(this ILootGiver lootGiver, float chanceMul = 1f)
        {
            // The scaled chance is rolled through BoolWithMemoryManager and keyed by the giver's
            // DropChanceEntity; for example, a chance of 0.2 with a multiplier of 1.5 is passed as
            // 0.3.
            return BoolWithMemoryManager.GetBool(lootGiver.DropChanceEntity, lootGiver.DropChance * chanceMul);
        }
        
        public static HoverFromKey SetHover(this GameObject obj, string title, string hoverText, HoverFromKey cachedHover = null)
        {
            // A cached hover skips the component lookup. Without one, an existing HoverFromKey is
            // reused, and a new one is added only if the object has none.
            if (cachedHover == null)
            {
                cachedHover = obj.GetComponent<HoverFromKey>();
                if (cachedHover == null)
                    cachedHover = obj.AddComponent<HoverFromKey>();
            }

            cachedHover.SetTexts(title, hoverText);

            return cachedHover;
        }
        
        public static void SetActionOnly(this TextButtonSlabScript obj, UnityAction action)
        {
            // The first Initialize argument is null, so only the click action is set up.
            obj.Initialize(null, new UnityActions { onClick = action });
        }
    }
}
