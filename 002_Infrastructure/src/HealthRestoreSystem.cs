using System.Collections.Generic;
using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// Repairs damaged buildings standing in the city: each tick, every map object with a health
    /// component whose centre is on a city tile regains HealPerSecond of its max health per
    /// second (from the component's "cycles-to-heal"). Objects outside the city, and health
    /// components without a positive heal rate, are left alone. The player's mech heals through
    /// PlayerCharacter instead.
    /// </summary>
    public class HealthRestoreSystem
    {
        protected MapInstance map;
        protected HashSet<MapEntityComponentHealth> healths = new HashSet<MapEntityComponentHealth>();

        public HealthRestoreSystem(MapInstance map)
        {
            this.map = map;
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentHealth>(HealthAdded, HealthRemoved);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            foreach (var health in healths)
            {
                if (health.HealPerSecond <= 0 || health.HealthPercent >= 1)
                {
                    continue;
                }

                if (map.CityAreaManager.IsCityTile(health.MapEntity.CenterPosition.ToGridPosition()))
                {
                    health.ChangeHealthPercent(health.HealPerSecond * deltaTime);
                }
            }
        }

        protected void HealthAdded(MapEntityComponentHealth health)
        {
            healths.Add(health);
        }

        protected void HealthRemoved(MapEntityComponentHealth health)
        {
            healths.Remove(health);
        }
    }
}
