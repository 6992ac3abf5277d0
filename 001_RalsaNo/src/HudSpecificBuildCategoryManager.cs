/*
 * Manages the build buttons of one construction category. It builds a button for each construction
 * option once and shows only those the build manager reports as available. Selecting a button
 * enters build mode and opens the build info panel. Open, Close and Refresh keep three things in
 * step: the current construction, the highlighted button and the build manager's build mode. A
 * marker is drawn over the button of any construction whose object has not been seen, and
 * HasUnseen reports whether any available construction carries one.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class HudSpecificBuildCategoryManager
    {
        #region properties

        public bool IsOpen { get; protected set; }
        public bool HasUnseen { get; protected set; }
        public ConstructionCategoryType Category { get { return category; } }

        #endregion


        #region members

        protected SystemsManager systemsManager;
        protected ButtonsPanelScript buildButtons;
        protected HudBuildInfoScript buildInfo;
        protected ConstructionCategoryType category;
        protected ConstructionType currentConstruction;
        /// <summary>
        /// Built once in Initialize and reused, so the same instance handed to the panel can later
        /// be marked as selected.
        /// </summary>
        protected Dictionary<ConstructionType, HudButtonData> buttonDatas;

        #endregion

        public void Initialize(ConstructionCategoryType category, ButtonsPanelScript buildOptions,
            HudBuildInfoScript buildInfo, SystemsManager systemsManager)
        {
            this.systemsManager = systemsManager;
            this.buildButtons = buildOptions;
            this.buildInfo = buildInfo;
            this.category = category;

            buttonDatas = new Dictionary<ConstructionType, HudButtonData>();
            foreach (var construction in category.GetAllOptions())
            {
                buttonDatas.Add(construction, GetConstructionButtonData(construction));
            }
        }

        /// <summary>
        /// Leftover open build info or build buttons are logged and closed first, so that only this
        /// category's build state is active.
        /// </summary>
        public void Open()
        {
            if (buildInfo.gameObject.activeInHierarchy)
            {
                Utils.LogException("Opening build but build already open");
                CloseCurrentBuildMode();
            }
            if (buildButtons.gameObject.activeInHierarchy)
            {
                Utils.LogException("Opening build category but one build already open");
                buildButtons.Close();
            }

            // Refresh runs before the default is chosen, so the visible buttons exist when that
            // default is marked.
            Refresh();

            var defaultConstruction = TypesManager.GetByKeyWithNull<ConstructionType>(category.DefaultConstructionKey);
            // The default construction is chosen only if its key resolves and the construction is
            // currently available.
            if (defaultConstruction != null && ShouldShowConstruction(defaultConstruction))
            {
                ConstructionSelected(defaultConstruction);
            }
            buildButtons.Open();
            IsOpen = true;
        }

        public void Close()
        {
            if (buildInfo.gameObject.activeInHierarchy)
            {
                CloseCurrentBuildMode();
            }
            buildButtons.Close();
            IsOpen = false;
            currentConstruction = null;
        }

        public void Refresh()
        {
            // A selection that is no longer available is dropped, which also closes its build
            // mode.
            if (currentConstruction != null && !ShouldShowConstruction(currentConstruction))
            {
                ConstructionSelected(null);
            }
            ShowCategoryBuildButtons();
            UpdateUnseen();
            if (currentConstruction != null)
            {
                MarkSelected(currentConstruction);
            }
        }

        /// <summary>
        /// Hidden constructions still get their marker set, but only visible ones can make
        /// HasUnseen true.
        /// </summary>
        public void UpdateUnseen()
        {
            HasUnseen = false;
            foreach (var kvp in buttonDatas)
            {
                var construction = kvp.Key;
                var unseenSprite = GetConstructionUnseenSprite(construction);
                kvp.Value.onTopSprite = unseenSprite;
                if (unseenSprite != null && ShouldShowConstruction(construction))
                {
                    HasUnseen = true;
                }
            }
            buildButtons.Refresh();
        }

        public void OpenSpecificBuild(ConstructionType construction)
        {
            ConstructionSelected(construction);
        }

        protected HudButtonData GetConstructionButtonData(ConstructionType construction)
        {
            return new HudButtonData()
            {
                sprite = construction.Icon,
                hoverText = construction.Name,
                onClick = () => { ConstructionSelected(construction); }
            };
        }

        protected void ShowCategoryBuildButtons()
        {
            var visibleButtons = new List<HudButtonData>();
            foreach (var kvp in buttonDatas.Where((x) => { return ShouldShowConstruction(x.Key); }))
            {
                visibleButtons.Add(kvp.Value);
            }
            // Each refresh re-initializes the panel with the visible buttons, in dictionary order.
            buildButtons.Initialize(visibleButtons);
            buildButtons.gameObject.SetActive(true);
        }

        protected bool ShouldShowConstruction(ConstructionType construction)
        {
            return systemsManager.BuildManager.IsConstructionAvailable(construction);
        }

        protected Sprite GetConstructionUnseenSprite(ConstructionType construction)
        {
            if (!systemsManager.BuildManager.IsObjectSeen(construction.ConstructedObject))
            {
                return ResourceLoader<Sprite>.GetResource("Sprites/Buttons", "new_construction");
            }
            return null;
        }

        /// <summary>
        /// Passing null only closes the current build mode and leaves no selection.
        /// </summary>
        protected void ConstructionSelected(ConstructionType construction)
        {
            if (buildInfo.gameObject.activeInHierarchy)
            {
                CloseCurrentBuildMode();
            }
            this.currentConstruction = construction;
            if (construction != null )
            {
                systemsManager.BuildManager.ActivateBuildMode(construction);
                buildInfo.Open(construction);
                MarkSelected(construction);
                // Marking the object seen here means the next UpdateUnseen clears this button's
                // marker.
                MarkObjectSeen(construction);
            }
        }

        protected void MarkObjectSeen(ConstructionType construction)
        {
            systemsManager.BuildManager.MarkObjectSeen(construction.ConstructedObject);
        }

        protected void MarkSelected(ConstructionType construction)
        {
            // The construction must be one of the category's options, since the dictionary indexer
            // throws for any other key.
            buildButtons.MarkSelected(buttonDatas[construction]);
        }

        protected void CloseCurrentBuildMode()
        {
            // The steps run in this order: close the info panel, clear the highlight, then leave
            // build mode in the build manager.
            buildInfo.Close();
            buildButtons.MarkSelected(null);
            systemsManager.BuildManager.CloseBuildMode();
        }
    }
}
