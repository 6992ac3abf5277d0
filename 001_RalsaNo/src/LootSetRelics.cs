/*
 * Hands out the city map's relics one per call in list order. It advances the shared
 * lastGivenRelic index so no relic is given twice, and returns an empty inventory once all are
 * given. The genParams argument is not used.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class LootSetRelics : LootSetBase
    {
        protected string path;

        public LootSetRelics()
        {
        }

        public override Inventory GenerateLoot(ILootSetGenParams genParams)
        {
            MapGenParams mapGenParams = SystemsManager.Instance.MapManager.CityMap.GenParams;
            Inventory resultInventory = new Inventory();

            if(mapGenParams.lastGivenRelic >= mapGenParams.relics.Count)
            {
                return resultInventory;
            }

            ItemType itemType = mapGenParams.relics[mapGenParams.lastGivenRelic];

            mapGenParams.lastGivenRelic++;
            resultInventory.AddItem(itemType, 1);

            return resultInventory;
        }
    }
}
