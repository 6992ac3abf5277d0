/*
 * Builds the choice of destinations for the next map and shows it in a window.
 * StartFlightProcedure logs the end of the current map, then opens the window with options from
 * GetRandomDestOptions. That method generates map parameters around the world difficulty, rejects
 * options that IsSimilarParams judges alike, and halves a biome's weight each time it is picked.
 * Initialize splits the options over two lists and shows the world difficulty as skulls. It also
 * sets up a refresh button that spends fuel to regenerate the options. Picking an option loads a
 * new map, after a yes/no confirmation if its difficulty is above the world difficulty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RalsaNo
{
    public class DestinationSelectWindowScript : WindowPanelBaseScript
    {
        /// <summary>
        /// The window can be closed only while debug tools are enabled in DebugSettings.
        /// </summary>
        public override bool CanClose { get { return DebugSettings.Instance.enableDebugTools; } }

        /// <summary>
        /// Shows the first three generated options.
        /// </summary>
        [SerializeField] protected DestinationSelectionAutoListScript options;
        /// <summary>
        /// Shows every option after the first three, if there are any.
        /// </summary>
        [SerializeField] protected DestinationSelectionAutoListScript options2;
        
        [SerializeField] protected TextMeshProUGUI currentDifficultyText;
        [SerializeField] private GameObject[] skullsList;
        [SerializeField] private GameObject largeSkull;
        [SerializeField] private TextMeshProUGUI largeSkullText;
        [SerializeField] private Button refreshButton;
        [SerializeField] private TextMeshProUGUI fuelCostsText;

        /// <summary>
        /// Kept from Initialize so that RefreshDestinations can rebuild the window with the same
        /// difficulty.
        /// </summary>
        private int worldDifficulty;

        public static void StartFlightProcedure()
        {
            // Analytics are logged only when a current city map with generation parameters exists,
            // while the window opens either way.
            if (SystemsManager.Instance?.MapManager?.CityMap?.GenParams != null)
            {
                AnalyticsManager.LogMapEnded(SystemsManager.Instance.MapManager.CityMap.GenParams);
            }
            SystemsManager.Instance.PanelManager.OpenDestinationSelectWindow(
                GetRandomDestOptions(),
                SystemsManager.Instance.MapManager.WorldDifficulty
            );
        }


        public static List<MapGenParams> GetRandomDestOptions()
        {
            // Duplicates are kept out by checking IsSimilarParams before each add, not by the
            // set's own equality.
            HashSet<MapGenParams> set = new HashSet<MapGenParams>();
            List<BiomeType> allValidBiomes = TypesManager.Instance.GetAllEntities<BiomeType>().Where(x => x.IsValidDestination).ToList();
            // Counts how often each biome has been chosen. Its weight is 0.5 to the power of that
            // count, so a biome chosen twice weighs 0.25 against 1 for an unused one.
            Dictionary<BiomeType, int> selectedBiomes =  allValidBiomes.ToDictionary(x=>x, x=>0);

            for (int i = -1; i <= 1; i++)
            {
                // One option is tried per offset -1, 0 and +1, clamped to at least 1. World
                // difficulty 4 gives 3, 4 and 5, and world difficulty 1 gives 1, 1 and 2.
                int difficulty = Mathf.Max(1, SystemsManager.Instance.MapManager.WorldDifficulty + i);

                // Only biomes whose difficulty range contains this difficulty are candidates.
                // Their weights are fixed for all retries of this pass.
                var currentValidBiomesChances =
                    allValidBiomes.Where(x => x.DifficultyRange.IsInRange(difficulty)).ToDictionary(x => x, x =>
                        Mathf.Pow(0.5f, selectedBiomes[x]));


                // After 150 similar results this difficulty adds no option, and the fill loop
                // below makes up the count.
                for (int r = 0; r < 150; r++)
                {
                    BiomeType biome = Utils.GetRandomByChances(currentValidBiomesChances);
                    MapGenParams newParams =
                        MapGenParams.GenerateParams(SystemsManager.Instance.MapManager.MapNumber + 1, difficulty, biome);
                    if (set.Where(x => IsSimilarParams(x, newParams)).IsEmpty())
                    {
                        
                        set.Add(newParams);
                        selectedBiomes[biome]++;
                        break;
                    }
                }
            }
            //check if more are needed
            for (int i = set.Count; i < NumericConstants.TempTravelMapOptionsCount; i++)
            {
                // A slot gives up on its 501st similar result (r == 500): it logs a warning and
                // stays unfilled, and the outer loop still tries the slots that remain.
                for (int r = 0; r <= 1000; r++)
                {
                    // The int overload of Range excludes its maximum, so the extra options are at
                    // the current difficulty or one above, never below.
                    int diffLevel = UnityEngine.Random.Range(0, 2);
                    int difficulty = Mathf.Max(1, SystemsManager.Instance.MapManager.WorldDifficulty + diffLevel);

                    // The weights are rebuilt on every attempt, so they include the biomes added
                    // by earlier fills.
                    BiomeType biome = Utils.GetRandomByChances(allValidBiomes.Where(x => x.DifficultyRange.IsInRange(difficulty)).ToDictionary(x => x, x=> Mathf.Pow(0.5f, selectedBiomes[x])));
                    MapGenParams newParams =
                        MapGenParams.GenerateParams(SystemsManager.Instance.MapManager.MapNumber + 1, difficulty, biome);

                    if (!set.Where(x => IsSimilarParams(x, newParams)).IsEmpty())
                    {
                        if (r != 500)
                            continue;
                        Debug.LogWarning("Couldn't generate enough landing options");
                        break;
                    }

                    set.Add(newParams);
                    selectedBiomes[biome]++;

                    break;
                }
            }

            var list = new List<MapGenParams>(set);
            // Shuffled so that an option's position does not follow the -1, 0, +1 generation
            // order.
            list.RandomizeOrder();
            return list;
        }

        /// <summary>
        /// Two parameter sets count as similar when their difficulty, biome and resource levels all
        /// match. No other field is compared.
        /// </summary>
        public static bool IsSimilarParams(MapGenParams a, MapGenParams b)
        {
            if (a.mapDifficulty != b.mapDifficulty)
                return false;
            if (a.biome != b.biome)
                return false;
            if (!Utils.AreDictEqual(a.resourceSpawnInstance.resourceLevels, b.resourceSpawnInstance.resourceLevels))
                return false;

            return true;
        }

        public void Initialize(List<MapGenParams> genOptions, int worldDifficulty)
        {
            base.Initialize(TextUtils.GetText("windows.destinationselect.title"));

            this.worldDifficulty = worldDifficulty;

            // genOptions must hold at least three entries, or indexing throws.
            var items = new MyContainer<MapGenParams>();
            for (int i = 0; i < 3; i++)
            {
                items.Add(genOptions[i]);
            }

            options.Initialize(items);
            options.getActions = GetActions;
            options.ResetDisplay();

            items = new MyContainer<MapGenParams>();

            for (int i = 3; i < genOptions.Count; i++)
            {
                items.Add(genOptions[i]);
            }

            options2.Initialize(items);
            options2.getActions = GetActions;
            options2.ResetDisplay();
            
            currentDifficultyText.text = TextUtils.GetText("windows.destinationselect.worlddifficulty");


            // With 5 skull objects, difficulty 3 shows the first three skulls. Difficulty 7 hides
            // all of them and shows the large skull labelled "7".
            var skullsListLength = skullsList.Length;
            largeSkullText.text = worldDifficulty.ToString();
            for (int i = 0; i < skullsListLength; i++)
            {
                skullsList[i].SetActive(worldDifficulty <= skullsListLength && worldDifficulty > i);
            }

            largeSkull.SetActive(worldDifficulty > skullsListLength);

            refreshButton.SetOnClick(RefreshDestinations);
            // Refresh cost is the takeoff cost times the configured multiplier, rounded. Takeoff
            // cost 40 with multiplier 0.5 gives 20. The button is disabled while fuel is below
            // this cost.
            int refreshCost = Mathf.RoundToInt(SystemsManager.Instance.MapManager.CityMap.TakeoffManager.TakeoffCosts * GameConfig.Config.GetValue<float>("city.flight.refresh-dest-cost"));
            fuelCostsText.text = GameUtils.GetHaveNeedTextWithColor(TakeoffManager.GetFuelHave(), refreshCost);
            refreshButton.interactable = refreshCost <= TakeoffManager.GetFuelHave();
        }

        public override void Open()
        {
            base.Open();

            // The mission is queued each time the window opens.
            SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("destination-select");
        }

        protected void RefreshDestinations()
        {
            // The cost is computed again at click time. Options are regenerated only when
            // ConsumeFuel reports success.
            if (TakeoffManager.ConsumeFuel(Mathf.RoundToInt(SystemsManager.Instance.MapManager.CityMap.TakeoffManager.TakeoffCosts * GameConfig.Config.GetValue<float>("city.flight.refresh-dest-cost"))))
            {
                Initialize(GetRandomDestOptions(), worldDifficulty);
            }
        }

        protected UnityActions GetActions(MapGenParams item)
        {
            return new UnityActions {onClick = () => { LoadNewMap(item); }};
        }

        protected void LoadNewMap(MapGenParams genParams)
        {
            // Declining the confirmation does nothing and leaves the window open. Both paths
            // increase the map number before loading.
            if (genParams.mapDifficulty > SystemsManager.Instance.MapManager.WorldDifficulty)
            {
                PanelManagerScript.OpenYesNoWindow(TextUtils.GetText("windows.yesno.chosen-higher-difficulty.title"),
                    TextUtils.GetText("windows.yesno.chosen-higher-difficulty.text"), null, approved =>
                    {
                        if (approved)
                        {
                            SystemsManager.Instance.MapManager.IncreaseMapNumber();
                            GameStarterScript.LoadNewMap(SystemsManager.Instance.GameState, genParams);
                        }
                    });
            }
            else
            {
                SystemsManager.Instance.MapManager.IncreaseMapNumber();
                GameStarterScript.LoadNewMap(SystemsManager.Instance.GameState, genParams);
            }
        }
    }
}
