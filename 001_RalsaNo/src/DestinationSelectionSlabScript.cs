/*
 * Fills a destination card from map generation parameters: the biome title and picture, one
 * resource row per resource level entry, an optional relic slab, and a skull row for difficulty.
 * Initialize hands the parameters to the base slab and then calls Refresh. Refresh rebuilds every
 * part from obj, clearing the resource and relic containers first so that repeated refreshes do
 * not stack children.
 */
using UnityEngine;
using Infrastructure;
using TMPro;
using UnityEngine.UI;
namespace RalsaNo
{
    public class DestinationSelectionSlabScript : SlabBaseScript<MapGenParams>
    {
        [SerializeField]
        protected TextMeshProUGUI title = default;
        [SerializeField]
        protected Image mapImage = default;

        [SerializeField]
        protected GridLayoutGroup relicSlabs = default;
        [SerializeField]
        protected GameObject[] skullsList = default;
        [SerializeField]
        protected GameObject largeSkull;
        [SerializeField]
        protected TextMeshProUGUI difficultyText = default;


        [SerializeField]
        protected Transform resourcesContainer = default;
        [SerializeField]
        protected DestinationSelectResourceSlabScript resourcePrefab = default;

        public void Initialize(MapGenParams obj, UnityActions actions, object[] properties = null)
        {
            base.Initialize(actions, obj);
            Refresh();
        }
        public override void Refresh()
        {
            title.text = obj.biome.Name;
            mapImage.sprite = obj.biome.Sprites.GetRandomElement();

            //resources display
            resourcesContainer.DestroyChildren();
            foreach (var spawnPair in obj.resourceSpawnInstance.resourceLevels)
            {
                var res = spawnPair.Key.ResourceDisplayItem;
                // Resources with no display item get no row.
                if (res != null)
                {
                    var color = GetColor(spawnPair.Value);
                    // The parse result is not checked; if parsing fails, myColor keeps the default
                    // Color value.
                    ColorUtility.TryParseHtmlString(color, out Color myColor);
                    var newRes = Utils.InstantiateChild(resourcePrefab, resourcesContainer);
                    newRes.Initialize(res, spawnPair.Value,myColor);
                }
            }


            //skulls+relic display
            relicSlabs.transform.DestroyChildren();
            var prefab = ResourceLoader<IconTextSlabScript>.GetResource("Prefabs/UI/Slabs", "ItemIconTextSlabPrefab", false);
            // A map with no ruin type leaves the relic grid empty.
            if (obj.ruinType != null)
            {
                var slab = Utils.InstantiateChild(prefab, relicSlabs.transform);
                var data = new IconTextSlabData(obj.ruinType.Icon, obj.ruinType.Key, "", obj.ruinType.Hover);
                slab.Initialize(data, null);
            }
            
            int numOfSkulls = skullsList.Length;            
            difficultyText.text = "x" + obj.mapDifficulty.ToString();
            // Small skull i shows only while the difficulty fits in the row and exceeds i. With
            // five skulls, difficulty 3 lights skulls 0 to 2, while difficulty 7 hides all of them
            // and shows the large skull next to the x7 text.
            for (var i = 0; i < numOfSkulls; i++)
            {
                skullsList[i].SetActive(obj.mapDifficulty <= numOfSkulls && obj.mapDifficulty > i);
            }
            largeSkull.SetActive(obj.mapDifficulty > numOfSkulls);
        }


        /// <summary>
        /// Maps a resource level to an HTML color string for the bar. Levels 4 and 5 share a color,
        /// and any other level, 3 included, gets the fallback string.
        /// </summary>
        protected string GetColor(int amount)
        {
            switch (amount)
            {
                case 1: return "#E27D7F";
                case 2: return "#FFD57E";
                case 4:
                case 5: return "#7DE286";
            }
            return "#00000000";

        }

    }
}
