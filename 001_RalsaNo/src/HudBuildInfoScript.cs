/*
 * Fills the info box for one construction type: name, description, weight, cost list, and a merged
 * list of effect icons gathered from every component config of the built object. The costs come
 * from a CostsContainer component that Open adds and Close destroys, so only the current one stays
 * attached. While the box is active, each frame it rechecks how many free builds of the
 * construction the global storage holds, and it shows either the costs or the free-builds text.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class HudBuildInfoScript : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI objName;
        [SerializeField] protected TextMeshProUGUI objDesc;
        [SerializeField] protected IconTextAutoListScript upkeepList;
        [SerializeField] protected IconTextAutoListScript benefitsList;
        [SerializeField] protected IconTextAutoListScript costsList;
        [SerializeField] protected GameObject costsListObj;
        [SerializeField] protected TextMeshProUGUI freeText;
        [SerializeField] protected TextMeshProUGUI weightText;
        [SerializeField] protected GameObject freeTextObj;
        /// <summary>
        /// Component created per Open on this GameObject and passed to costsList as its data
        /// source.
        /// </summary>
        protected CostsContainer costsAdapter;
        protected ConstructionType construction;


        /// <summary>
        /// Update is used so the free-builds count stays current while the box is open, since the
        /// storage can change at any time.
        /// </summary>
        private void Update()
        {
            if (gameObject.activeInHierarchy && construction != null)
            {
                UpdateFreeBuildings();
            }
        }

        public void Close()
        {
            if (costsAdapter != null)
            {
                Destroy(costsAdapter);
            }

            gameObject.SetActive(false);
        }


        public void Open(ConstructionType construction)
        {
            this.construction = construction;
            gameObject.SetActive(true);

            objName.text = construction.Name;
            objDesc.text = construction.ConstructedObject.Description;

            // Removes the adapter left by a previous Open that was not closed, so adapters do not
            // pile up on the GameObject.
            if (costsAdapter != null)
            {
                Destroy(costsAdapter);
            }

            costsAdapter = gameObject.AddComponent<CostsContainer>();
            costsAdapter.Initialize(construction.Costs,
                GameUtils.SharedInventory);
            costsList.Initialize(costsAdapter);
            costsList.ResetDisplay();

            var weight = construction.ConstructedObject.Weight;

            // The format "0.##" keeps at most two decimals and drops trailing zeros: 2.5 shows
            // "2.5", 3 shows "3", 1.256 shows "1.26".
            weightText.text = weight.ToString("0.##");

            MyContainer<IIconTextSlabData> isDatasContainer = new MyContainer<IIconTextSlabData>();
            var summableDatas = new Dictionary<string, IconNumberSlabData>();

            // Walks every component config; only those implementing IHasEffectIcons contribute
            // icons.
            foreach (var comps in construction.ConstructedObject.componentsConfigs.Values)
            {
                foreach (var effectIconsProvider in comps.Values.OfType<IHasEffectIcons>())
                {
                    if (effectIconsProvider.EffectIcons == null)
                    {
                        continue;
                    }

                    foreach (var slabData in effectIconsProvider.EffectIcons)
                    {
                        // Summable number entries are merged by Key. The first entry seen is
                        // stored, and later ones add their Count to it, so two components each
                        // giving 2 for the same key show a single entry of 4.
                        if (slabData is IconNumberSlabData numberData && numberData.ShouldSum)
                        {
                            if (!summableDatas.ContainsKey(numberData.Key))
                            {
                                summableDatas[numberData.Key] = numberData;
                            }
                            else
                            {
                                summableDatas[numberData.Key].AddCount(numberData.Count);
                            }
                        }
                        else
                        {
                            isDatasContainer.Add(slabData);
                        }
                    }
                }
            }

            // Merged summable entries are added after all other entries, so they are listed last.
            foreach (var data in summableDatas.Values)
            {
                isDatasContainer.Add(data);
            }

            benefitsList.Initialize(isDatasContainer);
            benefitsList.ResetDisplay();


            UpdateFreeBuildings();
        }

        private void UpdateFreeBuildings()
        {
            if (SystemsManager.Instance == null)
            {
                return;
            }
            var amount = SystemsManager.Instance?.GlobalStorageSystem?.GetFreeBuildingsAmount(construction) ?? 0;
            // A count of zero or less shows the costs; any positive count hides them and shows the
            // free-builds text instead.
            costsListObj.SetActive(amount <= 0);
            freeTextObj.SetActive(amount > 0);

            freeText.text = TextUtils.GetText("hud.construction.free-builds", amount);
        }
    }
}
