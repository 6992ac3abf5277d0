using System.Collections.Generic;
using System.Linq;
using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// Ranks the city by its population, the workers held in global storage. Every size whose
    /// minimum population is reached is in effect and its modifiers apply globally; when the
    /// population falls below a size again, that size's modifiers are taken away. Nothing is
    /// saved: the size follows from the saved population, and the modifiers are applied again
    /// after a load like every other modifier.
    /// </summary>
    public class CitySizeManager
    {
        /// <summary>
        /// Sizes in rising order of population.
        /// </summary>
        protected List<CitySizeConfig> sizes;
        protected ItemType populationItem;
        /// <summary>
        /// Number of sizes reached, whose modifiers are applied.
        /// </summary>
        protected int reachedCount;

        /// <summary>
        /// The largest size reached, or null below the first one.
        /// </summary>
        public CitySizeConfig CurrentSizeConfig => reachedCount > 0 ? sizes[reachedCount - 1] : null;

        /// <summary>
        /// The size reached next, or null at the largest size.
        /// </summary>
        public CitySizeConfig NextSizeConfig => reachedCount < sizes.Count ? sizes[reachedCount] : null;

        public CitySizeManager()
        {
            sizes = GameConfig.Config.GetChild("city.sizes").GetChildEntities()
                .Select(x => new CitySizeConfig(x))
                .OrderBy(x => x.MinPopulation)
                .ToList();
            populationItem = TypesManager.GetByKeyWithNull<ItemType>(ConfigConstants.ItemWorker);
        }

        public int GetCurrentPopulation()
        {
            return SystemsManager.Instance.GlobalStorageSystem.GlobalInventory.GetItemCount(populationItem);
        }

        /// <summary>
        /// The most workers the city can hold, or -1 when they have no cap.
        /// </summary>
        public int GetCurrentCapacity()
        {
            return SystemsManager.Instance.GlobalStorageSystem.GetGlobalLimit(populationItem);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            int population = GetCurrentPopulation();
            int newCount = sizes.Count(x => x.MinPopulation <= population);
            while (reachedCount < newCount)
            {
                ModifiersManager.Instance.SetModifiers(null, sizes[reachedCount].Modifiers);
                reachedCount++;
            }

            while (reachedCount > newCount)
            {
                reachedCount--;
                ModifiersManager.Instance.RemoveModifiers(null, sizes[reachedCount].Modifiers);
            }
        }
    }
}
