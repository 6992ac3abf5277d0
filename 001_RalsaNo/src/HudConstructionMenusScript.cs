/*
 * Runs the construction menus: a row of category buttons, the build options of the open category
 * and a build info box, with one HudSpecificBuildCategoryManager per construction category that
 * shares the options panel and the info box. Opening picks the last closed category, or else the
 * first category key. CloseAll records the open manager so the next Open returns to it. Simulate
 * closes the menus when build mode goes from active to inactive. Hotkeys open a build directly,
 * either copying the construction under the mouse or choosing rails. HasUnseen combines the unseen
 * state of every category.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class HudConstructionMenusScript : MonoBehaviour
    {
        /// <summary>
        /// Open is judged from the category row's active state in the hierarchy.
        /// </summary>
        public bool IsOpen => buildCategoriesButtons.gameObject.activeInHierarchy;
        public bool HasUnseen { get; protected set; }
        [SerializeField] protected ButtonsPanelScript buildCategoriesButtons;
        [SerializeField] protected ButtonsPanelScript buildOptionsButtons;
        [SerializeField] protected HudBuildInfoScript buildInfo;

        protected SystemsManager systemsManager;
        protected HudSpecificBuildCategoryManager currentCategoryManager;
        protected HudSpecificBuildCategoryManager lastCategoryManager;
        protected Dictionary<ConstructionCategoryType, HudButtonData> categoryButtons;
        protected Dictionary<ConstructionCategoryType, HudSpecificBuildCategoryManager> categoryManagers;
        /// <summary>
        /// Build mode state from the previous Simulate, used to detect when build mode ends.
        /// </summary>
        protected bool wasBuildModeOpen;


        public void Initialize(SystemsManager systemsManager)
        {
            this.systemsManager = systemsManager;
            categoryButtons = new Dictionary<ConstructionCategoryType, HudButtonData>();
            categoryManagers = new Dictionary<ConstructionCategoryType, HudSpecificBuildCategoryManager>();

            // Each category gets a button and a manager under the same key.
            foreach (var category in Infrastructure.TypesManager.Instance.GetAllEntities<ConstructionCategoryType>())
            {
                categoryButtons.Add(category, GetBuildCategoryButtonData(category));
                categoryManagers.Add(category, CreateCategoryManager(category));
            }

            // Must precede the panel initialization so the category buttons start with their
            // unseen markers set.
            UpdateSeenButtons();

            buildCategoriesButtons.Initialize(categoryButtons.Values);
            CloseAll();
            buildOptionsButtons.Close();
            buildInfo.Close();

            systemsManager.InputManager.RegisterKeyPressed(KeyId.CopyBuilding, OpenCopyBuild, false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.BuildRails, OpenBuildRails, false);
        }


        public void Open()
        {
            // Returns without opening while the city is in the air; callers detect this through
            // IsOpen.
            if (TakeoffManager.IsCityInAir)
            {
                return;
            }

            buildCategoriesButtons.Open();

            if (lastCategoryManager != null)
            {
                OpenCategory(lastCategoryManager.Category);
            }
            else
            {
                OpenCategory(categoryManagers.Keys.First());
            }
        }


        public void OpenCategory(ConstructionCategoryType category)
        {
            var cm = categoryManagers[category];

            if (currentCategoryManager != null)
            {
                currentCategoryManager.Close();
                currentCategoryManager = null;
            }

            // Reset so that Simulate does not read a stale active state and close the menus that
            // were just opened.
            wasBuildModeOpen = false;

            currentCategoryManager = cm;
            cm.Open();
            MarkSelected(category);
        }


        public void Refresh()
        {
            UpdateSeenButtons();
            currentCategoryManager?.Refresh();
        }


        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Null-safe so that a missing system or BuildManager counts as build mode inactive.
            var isOpen = systemsManager?.BuildManager?.IsBuildModeActivew == true;

            if (!isOpen && wasBuildModeOpen)
            {
                CloseAll();
            }

            wasBuildModeOpen = isOpen;
        }


        public void OpenSpecificBuild(ConstructionType construction)
        {
            CloseAll();
            Open();

            // Open may have refused because the city is in the air; in that case nothing more
            // happens.
            if (!IsOpen)
            {
                return;
            }

            var category = construction.Category;

            // Runs the category button's click action, which calls OpenCategory and marks the
            // category selected, before the specific build opens.
            categoryButtons[category].onClick();

            categoryManagers[category].OpenSpecificBuild(construction);
        }


        protected void OpenCopyBuild()
        {
            var pos = InputManager.Instance.GetMapMousePosition().ToGridPosition();
            // Every object on the tile under the mouse except "citytile" is checked; if several
            // have an available construction, OpenSpecificBuild runs for each and the last one is
            // what stays open.
            foreach (var mo in SystemsManager.Instance.MapManager.CityMap.ObjectsManager.GetObjectsInTile(pos))
            {
                if (mo.Type.Key == "citytile")
                {
                    continue;
                }

                var construction = mo.Type.GetConstruction();

                if (construction != null && systemsManager.BuildManager.IsConstructionAvailable(construction))
                {
                    OpenSpecificBuild(construction);
                }
            }
        }


        protected void OpenBuildRails()
        {
            var construction = TypesManager.GetByKeyWithNull<ConstructionType>(ConfigConstants.ObjectRails);
            OpenSpecificBuild(construction);
        }


        protected HudSpecificBuildCategoryManager CreateCategoryManager(ConstructionCategoryType category)
        {
            var manager = new HudSpecificBuildCategoryManager();

            manager.Initialize(category, buildOptionsButtons, buildInfo, systemsManager);

            return manager;
        }

        protected HudButtonData GetBuildCategoryButtonData(ConstructionCategoryType category)
        {
            return new HudButtonData
            {
                sprite = category.Icon,
                hoverText = category.Hover,
                onClick = () => { OpenCategory(category); }
            };
        }

        protected void MarkSelected(ConstructionCategoryType category)
        {
            buildCategoriesButtons.MarkSelected(categoryButtons[category]);
        }


        /// <summary>
        /// HasUnseen is an OR across all category managers, and each category button gets the
        /// marker when its own manager has unseen entries.
        /// </summary>
        protected void UpdateSeenButtons()
        {
            HasUnseen = false;

            foreach (var kvp in categoryButtons)
            {
                var manager = categoryManagers[kvp.Key];
                manager.UpdateUnseen();
                HasUnseen |= manager.HasUnseen;
                kvp.Value.onTopSprite = manager.HasUnseen
                    ? ResourceLoader<Sprite>.GetResource("Sprites/Buttons", "new_construction_category")
                    : null;
            }

            buildCategoriesButtons.Refresh();
        }


        public void CloseAll()
        {
            currentCategoryManager?.Close();
            buildCategoriesButtons.Close();
            // Keeps the previous category when none was open, so closing twice does not forget it.
            lastCategoryManager = currentCategoryManager ?? lastCategoryManager;
            currentCategoryManager = null;
        }
    }
}
