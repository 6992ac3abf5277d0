/*
 * Wraps one saved status-effect record, resolving its effect type by id and its entity by
 * reference against the given map. It supplies the icon, hover text and remaining-time text used
 * for HUD slabs. onUpdated fires whenever the end time changes or Refresh is called.
 */
using System;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class TemporaryModifierEntry : IIconTextSlabData, IUpdating
    {        
        [Serializable]
        public class State
        {
            public int statusEffectId;
            public float endTime;
            public MapEntityComponentRefState entityRef;
        }

        public StatusEffectType StatusEffect { get; protected set; }
        public float EndTime
        {
            get => state.endTime;
            set
            {
                state.endTime = value;
                // Any assignment notifies listeners, even when the value is unchanged.
                Refresh();
            }
        }
        public MapEntity Entity { get; protected set; }

        public event Action onUpdated;


        protected State state;
        public Sprite Icon => StatusEffect.Icon;

        public string Hover => StatusEffect.Hover;

        public string Key => StatusEffect.Key;
        
        public TemporaryModifierEntry(State state, MapInstance map)
        {
            this.state = state;
            this.StatusEffect = TypesManager.GetByIdWithNull<StatusEffectType>(state.statusEffectId);
            this.Entity = map.GetObjectFromRef<MapEntity>(state.entityRef);
        }

        public State GetState()
        {
            return state;
        }

        public void ExtendEndTime(float newEndTime)
        {
            // The end time only moves later; an earlier or equal value is ignored and fires no
            // update.
            if (state.endTime < newEndTime)
            {
                state.endTime = newEndTime;
                Refresh();
            }
        }

        public string GetDisplayText()
        {
            // Permanent effects show no number.
            if (float.IsInfinity(EndTime))
                return "";

            // The remaining time is rounded up. For example, an end time of 12.3 at game time 10
            // shows "3".
            return Mathf.CeilToInt(EndTime - SystemsManager.Instance.TimeManager.GameTime).ToString();
        }

        public void Refresh()
        {
            onUpdated?.Invoke();
        }
    }
}
