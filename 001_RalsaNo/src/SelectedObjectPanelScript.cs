using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RalsaNo
{
    /// <summary>
    /// A widget panel that can appear after selecting a map object
    /// </summary>
    public class SelectedObjectPanelScript : WindowPanelBaseScript, ITwoWindowsContent
    {
        /// <summary>
        /// The serialized references are set in the inspector and are never checked for null.
        /// </summary>
        [SerializeField] protected TextMeshProUGUI objNameLabel = default;
        [SerializeField] protected LayoutGroup widgetsContainer = default;
        [SerializeField] protected WidgetIconToggleScript disableWidget = default;
        [SerializeField] protected Button moveButton = default;

        [SerializeField] protected GameObject weightObj;
        [SerializeField] protected TextMeshProUGUI weightText;

        [SerializeField] protected IconTextAutoListScript warningList;

        [SerializeField] protected TextMeshProUGUI levelText;
        [SerializeField] protected GameObject levelLine;
        [SerializeField] protected HoverFromKey infoHover;
        [SerializeField] protected Button upgradeButton;

        protected HoverFromDelegate upgradeButtonHover;
        protected List<IItemReceivingElement> itemReceivers = new List<IItemReceivingElement>();
        protected MapObject selectedObj;
        /// <summary>
        /// This holds the squared distance so it can be compared with GetDistanceSquared without
        /// taking a root.
        /// </summary>
        protected float maxDistanceFromPlayerSqr;
        /// <summary>
        /// This is set to true once the warning listeners are added, so they are added only on
        /// the first Initialize.
        /// </summary>
        protected bool wasFirstInitialize;

        #region Instance

        /// <summary>
        /// The instance of the selected object panel - only one can exist at a time
        /// </summary>
        public static SelectedObjectPanelScript Instance
        {
            get; protected set;
        }

        #endregion

        /// <summary>
        /// The selected object
        /// </summary>
        public MapObject SelectedObject
        {
            get { return selectedObj; }
        }

        /// <summary>
        /// Whether the object has widgets
        /// </summary>
        public bool HasWidgets
        {
            get; protected set;
        }


        #region MonoBehaviour methods

        /// <summary>
        /// Awake, do initialization
        /// </summary>
        protected override void Awake()
        {
            // Only the most recently woken panel is kept; base Awake is not called.
            Instance = this;
        }

        /// <summary>
        /// Update
        /// </summary>
        protected void Update()
        {
            // Check if the selected object is further than the max distance and close the panel if it is
            if (PlayerCharacter.Instance?.PlayerUnit != null && SelectedObject.GetDistanceSquared(PlayerCharacter.Instance.PlayerUnit) > maxDistanceFromPlayerSqr)
            {
                // Update dereferences SelectedObject with no null check, so it needs Initialize to
                // have run first.
                SystemsManager.Instance.PanelManager.ClosePanel();
            }

            // Check move button
            if (Input.GetKeyDown(KeyCode.M) && selectedObj.Type.CanMove)
            {
                MoveObjectClicked();
            }
        }

        #endregion

        /// <summary>
        /// Initialize the panel
        /// </summary>
        /// <param name="obj">An instance of MapObject for the object that is selected</param>
        public void Initialize(MapObject obj)
        {
            // Close this panel if a new widget panel is opened
            Initialize("");
            // The empty-string base Initialize runs before selectedObj is set, so any base logic
            // still sees the previous object.
            selectedObj = obj;


            // Set basic values
            objNameLabel.text = obj.Name;

            // The listeners are added on the current object's map warning manager; picking an
            // object on another map would not move them.
            if (!wasFirstInitialize)
            {
                // Set a listener for warnings
                obj.MapInstance.WarningManager.onWarningAdded += OnWarningAdded;
                obj.MapInstance.WarningManager.onWarningRemoved += OnWarningRemoved;
                wasFirstInitialize = true;
            }

            // Set info hover
            infoHover.SetTexts(selectedObj.Name, selectedObj.Type.Description);
            infoHover.gameObject.SetActive(!string.IsNullOrEmpty(selectedObj.Type.Description));

            // Set the warnings
            itemReceivers = new List<IItemReceivingElement>();
            // The list is hidden first, because OnWarningAdded does nothing while the list is
            // active and would leave the previous object's warnings showing.
            warningList.gameObject.SetActive(false);
            // A warning that is already present is shown through the same path as a new one, by
            // passing null warning data.
            if (obj.MapInstance.WarningManager.GetObjectWarnings(obj) != null)
            {
                OnWarningAdded(obj, null);
            }

            // Create the gui elements
            widgetsContainer.transform.DestroyChildren();

            // Create widgets
            HasWidgets = false;
            // Widgets from the object and from its type are merged and then sorted together by
            // OrderValue, so both kinds interleave.
            List<ISelectedWidget> widgetToShow = new List<ISelectedWidget>(obj.GetComponentsOfType<ISelectedWidget>());
            widgetToShow.AddRange(obj.Type.TypeComponents.GetComponentsOfType<ISelectedWidget>());
            foreach (ISelectedWidget widget in widgetToShow.OrderBy(x => x.OrderValue))
            {
                // Instantiate widget
                UiWidgetBase widgetElement = widget.CreateWidget();
                // A widget may choose not to create an element; it then counts neither as a
                // receiver nor toward HasWidgets.
                if (widgetElement == null)
                {
                    continue;
                }

                // Move it to the proper parent
                widgetElement.transform.SetParent(widgetsContainer.transform);

                // Need to reset scale, for some reason it changes with widgetsContainer
                widgetElement.transform.localScale = Vector3.one;

                // Check if the widget is an IItemReceivingElement
                if (widget is IItemReceivingElement itemReceiver)
                {
                    itemReceivers.Add(itemReceiver);
                }

                HasWidgets = true;
            }

            // Show disable button
            MapObjectComponentUpkeep upkeep = obj.GetComponentsOfType<MapObjectComponentUpkeep>().FirstOrDefault();
            // The toggle passes the enabled state, which is the opposite of IsPlayerDeactivated;
            // ToggleEnabled inverts it back.
            disableWidget.gameObject.SetActive(upkeep != null && upkeep.CanPlayerDeactivate);
            if (upkeep != null)
            {
                // Note: the widget is opposite of the state because we make a positive button
                disableWidget.Initialize(null, null, !upkeep.IsPlayerDeactivated, ToggleEnabled);
            }

            // Set the max distance to close the window
            maxDistanceFromPlayerSqr = GameConfig.Config.GetValue<float>("config.close-building-window-distance");
            // The configured distance is squared once so Update can compare it each frame without
            // a square root.
            maxDistanceFromPlayerSqr *= maxDistanceFromPlayerSqr;

            // Weight
            float weight = obj.GetWeight();
            weightObj.SetActive(weight > 0);
            // The format keeps at most two decimals, for example 2.5 shows as "2.5"; the text is
            // set even when the weight row is hidden.
            weightText.text = weight.ToString("0.##");

            // Upgrade
            MapObjTypeComponentUpgradable upgrade = obj.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentUpgradable>();
            levelLine.gameObject.SetActive(upgrade != null && upgrade.Upgrades.Count > 0);
            if (upgradeButtonHover == null)
            {
                // The hover component is added only once and then reused, so reopening the panel
                // does not stack components.
                upgradeButtonHover = upgradeButton.gameObject.AddComponent<HoverFromDelegate>();
            }
            if (levelLine.activeSelf)
            {
                // The next upgrade is the first one in list order that is not yet owned, so
                // upgrades are assumed to be bought in order.
                BuildingUpgradeType nextUpgrade = upgrade.Upgrades.FirstOrDefault(x => !obj.MapInstance.UpgradesManager.IsUpgradeOwned(x, obj));
                upgradeButton.gameObject.SetActive(nextUpgrade != null);
                upgradeButtonHover.Initialize(() => GetUpgradeHover(nextUpgrade));
                // The lambdas capture nextUpgrade before it is replaced by the last upgrade below,
                // so clicking a fully upgraded building still has the null it was given.
                upgradeButton.SetOnClick(() => DoUpgrade(nextUpgrade));

                // The level is the number after the last '-' in the key, minus one while an
                // upgrade is pending, or exactly that number when all are owned. For example, a
                // next key ending "-3" shows level 2, and a last key ending "-3" shows level 3. A
                // key with no number throws FormatException.
                int levelIdx = -1;
                if (nextUpgrade == null)
                {
                    nextUpgrade = upgrade.Upgrades.Last();
                    levelIdx++;
                }
                levelIdx += int.Parse(nextUpgrade.Key.Substring(nextUpgrade.Key.LastIndexOf("-") + 1));
                levelText.text = TextUtils.GetText("widgets.upgrades.level", levelIdx);
            }
        }

        /// <summary>
        /// Close panel
        /// </summary>
        public override void Close()
        {
            // A fresh list is made instead of clearing, so a caller still holding the old list
            // keeps its contents.
            itemReceivers = new List<IItemReceivingElement>();
            base.Close();
        }

        /// <summary>
        /// Get the list of widgets that implement IItemReceivingElement
        /// </summary>
        /// <returns>The list of widgets that implements IItemReceivingElement</returns>
        public List<IItemReceivingElement> GetItemReceivers()
        {
            return itemReceivers;
        }

        /// <summary>
        /// toggle enabled disabled
        /// </summary>
        /// <param name="val"></param>
        protected void ToggleEnabled(bool val)
        {
            selectedObj.GetComponentsOfType<MapObjectComponentUpkeep>().FirstOrDefault()?.SetPlayerDisabled(!val);
            // Turning upkeep on or off changes the economy, so the balance is marked for
            // recalculation.
            PubsubManager.Instance.DispatchBalanceDirty();
        }

        /// <summary>
        /// Calls a move of the object and closes the window
        /// </summary>
        protected void MoveObjectClicked()
        {
            SystemsManager.Instance.BuildManager.EnterMoveMode(selectedObj);
            SystemsManager.Instance.PanelManager.ToggleInventoryTwoPanel(this);
        }

        /// <summary>
        /// Get upgrade hover
        /// </summary>
        /// <param name="upgrade">The upgrade to show the hover for</param>
        /// <returns>The widget list for the hover</returns>
        protected List<DisplayBuilderWidgetData> GetUpgradeHover(BuildingUpgradeType upgrade)
        {
            List<DisplayBuilderWidgetData> widgets = new List<DisplayBuilderWidgetData>();
            widgets.AddTitle(upgrade.Name);
            widgets.AddText(upgrade.Description);
            widgets.AddCostsAndCreateCostsContainer(upgrade.Costs, GameUtils.SharedInventory);
            return widgets;
        }

        /// <summary>
        /// Do an upgrade
        /// </summary>
        /// <param name="upgrade">The upgrade to do</param>
        protected void DoUpgrade(BuildingUpgradeType upgrade)
        {
            if (selectedObj.MapInstance.UpgradesManager.PurchaseUpgrade(upgrade, selectedObj))
            {
                // After a purchase the panel is rebuilt so the level, next upgrade and widgets
                // reflect the new state, and the hover for the old upgrade is closed.
                Initialize(selectedObj);
                Reopen();
                PanelManagerScript.CloseHover();
                PubsubManager.Instance.DispatchBalanceDirty();
            }
        }

        /// <summary>
        /// Listener for warnings
        /// </summary>
        /// <param name="obj">The affected map object</param>
        /// <param name="warningData">the warning data (null OK)</param>
        protected void OnWarningAdded(MapObject obj, MapObjectWarningData warningData)
        {
            // If we already have a warning set - not sure what will happen here - ignore for now
            if (warningList.gameObject.activeSelf)
            {
                return;
            }

            // Events for other map objects are ignored, because the listener is on the map-wide
            // warning manager.
            if (obj == selectedObj)
            {
                IContainer<IIconTextSlabData> warning = obj.MapInstance.WarningManager.GetObjectWarnings(obj);
                warningList.Initialize(warning);
                warningList.ResetDisplay();
                warningList.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Listener for warnings
        /// </summary>
        /// <param name="obj">The affected map object</param>
        /// <param name="warningData">the warning data (null OK)</param>
        protected void OnWarningRemoved(MapObject obj, MapObjectWarningData warningData)
        {
            // This hides the whole list even if the selected object still has other warnings.
            if (obj == selectedObj && warningList.gameObject.activeSelf)
            {
                warningList.gameObject.SetActive(false);
            }
        }
    }
}
