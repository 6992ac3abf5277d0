/*
 * Hover widget that shows a list of icon-and-text entries. It accepts either a ready container or
 * costs plus the inventory the player has, and in the second case it builds a CostsContainer
 * itself.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class DisplayBuilderWidgetItemList : DisplayBuilderWidgetBase
    {
        [SerializeField] private IconTextAutoListScript items;

        public class CreateContainerInitData
        {
            public IContainer<IReadOnlyItemInstance> costs;
            public IReadOnlyInventory have;
        }

        public override void Initialize(object initData)
        {
            // Raw costs are wrapped in a CostsContainer component added to this widget's
            // GameObject, which then stands in as the init data.
            if (initData is CreateContainerInitData createContainerInitData)
            {
                var costContainer = gameObject.AddComponent<CostsContainer>();
                costContainer.Initialize(createContainerInitData.costs, createContainerInitData.have);
                initData = costContainer;
            }
            // Any other init data type is logged and the widget is hidden instead of being filled.
            if (!(initData is IContainer<IIconTextSlabData>))
            {
                Utils.LogException("{0} got wrong initializer of type {1}", GetType().Name, initData.GetType().Name);
                gameObject.SetActive(false);
                return;
            }
            items.Initialize((IContainer<IIconTextSlabData>)initData);
            items.ResetDisplay();
        }
    }
}
