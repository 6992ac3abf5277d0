/*
 * Runs the bottom-left HUD bar: a row of global buttons (build, demolish toolbar, usable storage,
 * crafting, journal, skills), the construction menus and the demolish submenu. Initialize must run
 * once before Simulate; it builds the button data, hands it to the panels, registers hotkeys and
 * subscribes to construction changes. Each toggle first calls CloseAll, so at most one of these
 * menus is opened by this bar at a time. The panel windows are opened through the PanelManager.
 * The "build" button shows a marker sprite while the construction menus report unseen entries, and
 * OnConstructionChanged keeps that marker current.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class HudBottomLeftScript : MonoBehaviour
    {
        /// <summary>
        /// Set by the latest Awake; a second instance logs an exception but still replaces the
        /// first.
        /// </summary>
        public static HudBottomLeftScript Instance { get; protected set; }
        public HudConstructionMenusScript ConstructionHud => constructionHud;
        public HudToolsSubmenu DemolishSubmenu => demolishSubmenu;

        [SerializeField] protected ButtonsPanelScript globalHudButtons;
        [SerializeField] protected HudConstructionMenusScript constructionHud;
        [SerializeField] protected ButtonsPanelScript subMenuButtons;
        protected SystemsManager systemsManager;
        protected HudToolsSubmenu demolishSubmenu;
        /// <summary>
        /// Button data by id, filled by CreateGlobalButtonData; IsGlobalSelected and the demolish
        /// callbacks look entries up here, so an unknown id throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, HudButtonData> buttonDatas;


        protected void Awake()
        {
            if (Instance != null)
            {
                Debug.LogException(new LoggedException("Double HUD bottom left script"));
            }

            Instance = this;
        }


        /// <summary>
        /// Initialize may never have run, so the null-conditional keeps the unsubscribe from
        /// throwing when systemsManager is still null.
        /// </summary>
        protected void OnDestroy()
        {
            if (systemsManager?.PubsubManager != null)
            {
                systemsManager.PubsubManager.onConstructionTypeChanged -= OnConstructionChanged;
            }
        }


        public void Initialize(SystemsManager systemsManager)
        {
            this.systemsManager = systemsManager;

            var globalButtonsData = new List<HudButtonData>();
            buttonDatas = new Dictionary<string, HudButtonData>();

            globalButtonsData.Add(CreateGlobalButtonData("build", ToggleBuild));

            // Must run before the next statement, because HasUnseen is only computed while the
            // construction HUD initializes.
            constructionHud.Initialize(systemsManager);

            buttonDatas["build"].onTopSprite = constructionHud.HasUnseen
                ? ResourceLoader<Sprite>.GetResource("Sprites/Buttons", "new_construction")
                : null;

            globalButtonsData.Add(CreateGlobalButtonData("demolishtoolbar", ToggleDemolishToolbar));

            globalButtonsData.Add(CreateGlobalButtonData("usable-storage", ToggleConstructionInventory));
            globalButtonsData.Add(CreateGlobalButtonData("crafting", ToggleCrafting));
            globalButtonsData.Add(CreateGlobalButtonData("journal", ToggleJournal));

            globalButtonsData.Add(CreateGlobalButtonData("skills", ToggleSkills));

            globalHudButtons.Initialize(globalButtonsData);

            // Created after the global panel because its open and close callbacks mark buttons in
            // that panel; CloseAll and Simulate need it non-null.
            demolishSubmenu = new HudToolsSubmenu(systemsManager, subMenuButtons, OnDemolishSubmenuOpened,
                OnDemolishSubmenuClosed);

            // Research and Gamepedia have no button here and can only be opened by these keys.
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Build, Utils.GetActionIfNotControl(ToggleBuild), false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Research, Utils.GetActionIfNotControl(ToggleResearch),
                false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Journal, Utils.GetActionIfNotControl(ToggleJournal),
                false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Crafting, Utils.GetActionIfNotControl(ToggleCrafting),
                false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.UsableStorage,
                Utils.GetActionIfNotControl(ToggleConstructionInventory), false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Skills, Utils.GetActionIfNotControl(ToggleSkills), false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Gamepedia, Utils.GetActionIfNotControl(ToggleGamepedia),
                false);


            systemsManager.PubsubManager.onConstructionTypeChanged += OnConstructionChanged;

            // Leaves the HUD in its base state: submenus closed and only the global row shown.
            CloseAll();
        }


        public void Simulate(float deltaTime, float unscaledTime)
        {
            constructionHud.Simulate(deltaTime, unscaledTime);
            demolishSubmenu.Simulate(deltaTime, unscaledTime);

            // If something else closed the construction menus, for example CloseAll after build
            // mode ended, the "build" button would stay selected; calling ToggleBuild takes its
            // selected branch and runs CloseAll.
            if (IsGlobalSelected("build") && !constructionHud.IsOpen)
            {
                ToggleBuild();
            }
        }


        /// <summary>
        /// Registers the data under id and also derives the sprite name ("main_button_" + id) and
        /// the hover text key from id. For example, "crafting" gives sprite main_button_crafting.
        /// </summary>
        protected HudButtonData CreateGlobalButtonData(string id, System.Action action)
        {
            var buttonData = new HudButtonData
            {
                onClick = action,
                sprite = Utils.GetSprite("Sprites/Buttons", "main_button_" + id),
                hoverText = TextUtils.GetTextFromKeyAndId("hud.buttons.{0}", id)
            };

            buttonData.onClick = action;

            // A repeated id overwrites the earlier entry, but the earlier data stays in the list
            // passed to the panel.
            buttonDatas[id] = buttonData;

            return buttonData;
        }


        public void CloseAll()
        {
            constructionHud.CloseAll();
            demolishSubmenu.CloseAll();

            subMenuButtons.Close();
            globalHudButtons.Close();
            // Close then Open resets the global row while keeping it visible.
            globalHudButtons.Open();
        }


        protected void ToggleBuild()
        {
            // Selection decides the direction: not selected opens the construction menus and marks
            // the button; selected closes everything.
            if (!IsGlobalSelected("build"))
            {
                CloseAll();
                constructionHud.Open();
                globalHudButtons.MarkSelected(buttonDatas["build"]);
            }
            else
            {
                CloseAll();
            }
        }


        protected void ToggleDemolishToolbar()
        {
            CloseAll();

            // Checked after CloseAll, so the submenu only opens if it is still inactive at that
            // point.
            if (!demolishSubmenu.IsActive)
            {
                demolishSubmenu.OpenToolsSubmenu();
            }
        }


        protected void ToggleResearch()
        {
            CloseAll();

            SystemsManager.Instance.PanelManager.ToggleResearchWindow();
        }


        protected void ToggleCrafting()
        {
            CloseAll();

            SystemsManager.Instance.PanelManager.ToggleCraftingWindow();
        }


        protected void ToggleConstructionInventory()
        {
            CloseAll();

            SystemsManager.Instance.PanelManager.ToggleConstructionInventory();
        }


        protected void ToggleJournal()
        {
            CloseAll();

            SystemsManager.Instance.PanelManager.ToggleJournalWindow();
        }


        protected void ToggleSkills()
        {
            CloseAll();

            SystemsManager.Instance.PanelManager.ToggleSkillsWindow();
        }


        protected void ToggleGamepedia()
        {
            CloseAll();

            SystemsManager.Instance.PanelManager.ToggleGamepediaWindow();
        }


        protected void OnConstructionChanged()
        {
            // The menus are refreshed first so HasUnseen is recomputed before the marker sprite is
            // chosen from it.
            constructionHud.Refresh();

            buttonDatas["build"].onTopSprite = constructionHud.HasUnseen
                ? ResourceLoader<Sprite>.GetResource("Sprites/Buttons", "new_construction")
                : null;
            // Without this redraw the new marker would not reach the button on screen.
            globalHudButtons.Refresh();
        }


        protected bool IsGlobalSelected(string id)
        {
            // Compares by reference, so it only matches the exact HudButtonData object registered
            // under id.
            return globalHudButtons.CurrentSelected == buttonDatas[id];
        }


        protected void OnDemolishSubmenuOpened()
        {
            globalHudButtons.MarkSelected(buttonDatas["demolishtoolbar"]);
        }


        protected void OnDemolishSubmenuClosed()
        {
            // Clears the selection only while the demolish button still holds it, so a selection
            // made meanwhile by another button is kept.
            if (globalHudButtons.CurrentSelected == buttonDatas["demolishtoolbar"])
            {
                globalHudButtons.MarkSelected(null);
            }
        }
    }
}
