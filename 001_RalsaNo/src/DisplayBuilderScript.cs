/*
 * Rebuilds a container of hover widgets from a list of descriptions. Each prefab is loaded by name
 * from Prefabs/UI/HoverWidgets, instantiated under the container and given its init data.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class DisplayBuilderScript : MonoBehaviour
    {
        [SerializeField] private Transform widgetsContainer;

        public void Initialize(IEnumerable<DisplayBuilderWidgetData> hoverWidgets)
        {
            // Clearing first means each call replaces the earlier widgets instead of adding to
            // them.
            widgetsContainer.DestroyChildren();
            foreach (var widgetData in hoverWidgets)
            {
                InstantiateWidget(widgetData);
            }
        }

        protected void InstantiateWidget(DisplayBuilderWidgetData widgetData)
        {
            var widgetRes = ResourceLoader<DisplayBuilderWidgetBase>.GetResource("Prefabs/UI/HoverWidgets", widgetData.widgetPrefabName);
            var widgetInstance = Utils.InstantiateChild<DisplayBuilderWidgetBase>(widgetRes, widgetsContainer);
            widgetInstance.Initialize(widgetData.initData);
        }
    }
}
