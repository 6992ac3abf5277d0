/*
 * Graph node for an input inventory at one grid tile: SrcDstPosition is that tile itself, while
 * NodePosition asks the inventory's map object for its closest position to that tile.
 */
using Infrastructure;

namespace RalsaNo
{
    public class InputGraphNode : IInputOutputGraphNode, IConveyorMoveNode
    {
        public GridPosition position;
        public IInputInventory input;

        public GridPosition SrcDstPosition => this.position;
        public MapObject MapObject => this.input.MapObject;
        public GridPosition NodePosition => this.MapObject.GetClosestPosition(this.position);

        public override string ToString()
        {
            return "InputPos " + this.position;
        }
    }
}
