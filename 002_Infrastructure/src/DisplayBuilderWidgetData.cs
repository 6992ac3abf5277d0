namespace Infrastructure
{
    /// <summary>
    /// One widget of a display built by DisplayBuilderScript (hover tooltips and similar): the
    /// widget prefab to create, found under Prefabs/UI/HoverWidgets, and the data handed to its
    /// DisplayBuilderWidgetBase.Initialize.
    /// </summary>
    public class DisplayBuilderWidgetData
    {
        public string widgetPrefabName;
        public object initData;
    }
}
