/*
 * Selection panel for a resource map object. It shows the resource with its remaining amount, a
 * remaining/max progress bar, and one button per construction that can be built on the resource.
 * Create instantiates and initializes the prefab; if no build option passes the availability
 * check, it destroys the new object and returns null. Once initialized, the widget refreshes the
 * count and the bar on each timePassed event. Clicking a button builds that construction at the
 * resource's position and rotation, then opens the new object's panel.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;


namespace RalsaNo
{
    public class UiWidgetResourceScript : UiWidgetBase
    {
        [SerializeField]
        protected WidgetProgressBar progressBar;

        [SerializeField]
        protected IconTextSlabScript item;

        [SerializeField]
        protected ButtonsPanelScript buildOptionsButtons;

        protected MapObjectComponentResource resource;

        protected IconTextSlabData resSlabData;

        protected Dictionary<ConstructionType, HudButtonData> buttonDatas;

        protected bool hasConstructionOptions;

        public static UiWidgetResourceScript Create(
            MapObjectComponentResource resource)
        {
            UiWidgetResourceScript newObj =
                Instantiate(
                    ResourceLoader<UiWidgetResourceScript>.GetResource(
                        "Prefabs/UiWidgets", "SelectedWidgetResource", false));
            newObj.Initialize(resource);

            if (!newObj.hasConstructionOptions)
            {
                Destroy(newObj.gameObject);
                return null;
            }

            return newObj;
        }

        public void Initialize(MapObjectComponentResource resource)
        {
            // Unregistering first means reinitializing for another resource does not leave a
            // second timePassed subscription.
            Unregister();

            this.resource = resource;
            this.resSlabData = GameUtils.CreateIconTextSlabDataFromItem(resource.Resource,
                resource.Remaining.ToString()
            );
            this.item.Initialize(resSlabData);
            this.item.Refresh();

            buttonDatas = new Dictionary<ConstructionType, HudButtonData>();
            // Button data is built for every build option, but only available options are shown.
            // Dictionary.Add throws if GetBuildOptions yields the same construction twice.
            foreach (ConstructionType construction in resource.GetBuildOptions())
                buttonDatas.Add(construction, GetConstructionButtonData(construction));

            var buttons = new List<HudButtonData>();
            hasConstructionOptions = false;
            // hasConstructionOptions ends true only if at least one construction passes the
            // filter.
            foreach (var (construction, data) in buttonDatas.Where(x =>
                         ShouldShowConstruction(x.Key)))
            {
                buttons.Add(data);
                hasConstructionOptions = true;
            }

            this.buildOptionsButtons.Initialize(buttons);
            this.buildOptionsButtons.gameObject.SetActive(true);

            ProgressChanged();

            Register();
        }

        protected override void Register()
        {
            // Subscription is skipped when the systems manager or the pubsub manager is missing,
            // so the display then changes only on Initialize.
            if (SystemsManager.Instance != null && SystemsManager.Instance.PubsubManager != null)
                SystemsManager.Instance.PubsubManager.timePassed += TimePassed;
        }

        protected override void Unregister()
        {
            if (SystemsManager.Instance != null && SystemsManager.Instance.PubsubManager != null)
                SystemsManager.Instance.PubsubManager.timePassed -= TimePassed;
        }

        protected void TimePassed(float deltaTime, float unscaledTime)
        {
            ProgressChanged();
        }

        protected void ProgressChanged()
        {
            resSlabData.SetText(resource.Remaining.ToString());

            // The float casts keep the ratio fractional; 30 remaining of 120 gives 0.25.
            progressBar.Value = (float)resource.Remaining / (float)resource.Max;
            item.Refresh();
        }

        protected HudButtonData GetConstructionButtonData(ConstructionType construction)
        {
            var hoverData = new List<DisplayBuilderWidgetData>();
            // The hover list is built once per Initialize, and the getter returns that same list
            // on every hover.
            hoverData.AddTitle(construction.Name);
            hoverData.AddText(construction.Description);
            hoverData.AddCostsAndCreateCostsContainer(construction.Costs, GameUtils.SharedInventory);

            return new HudButtonData()
            {
                sprite = construction.Icon,
                complexHoverGetter = () => hoverData,
                onClick = () => ConstructionSelected(construction),
            };
        }

        protected void ConstructionSelected(ConstructionType construction)
        {
            // Builds on the resource object's own map, at its center position and rotation. A null
            // result opens no panel.
            var b = SystemsManager.Instance.BuildManager.BuildObject(construction,
                resource.MapObject.MapInstance, resource.MapObject.CenterPosition,
                resource.MapObject.Rotation);
            if (b != null)
                SystemsManager.Instance.SelectionManager.OpenObjectGui(b);
        }

        protected bool ShouldShowConstruction(ConstructionType construction)
        {
            return SystemsManager.Instance.BuildManager.IsConstructionAvailable(construction);
        }
    }
}
