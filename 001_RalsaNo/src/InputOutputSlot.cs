using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// An access point of a building on a rail tile (see InputOutputManager). An output slot sends
    /// out ItemType (any item when null) while keeping MinItems in the building; an input slot
    /// takes items in.
    /// </summary>
    public class InputOutputSlot
    {
        public readonly GridPosition position;

        public MapObject MapObject { get; }
        public ItemType ItemType { get; }
        public bool IsOutput { get; }
        public int MinItems { get; }

        public InputOutputSlot(MapObject mapObject, GridPosition position, ItemType itemType, bool isOutput, int minItems)
        {
            this.MapObject = mapObject;
            this.position = position;
            this.ItemType = itemType;
            this.IsOutput = isOutput;
            this.MinItems = minItems;
        }
    }
}
