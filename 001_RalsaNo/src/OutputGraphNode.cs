using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// Graph node for an output inventory: carts leave the building onto the rail tile at
    /// position.
    /// </summary>
    public class OutputGraphNode : IInputOutputGraphNode, IConveyorMoveNode
    {
        public GridPosition position;
        public IOutputInventory output;

        public GridPosition SrcDstPosition => this.position;
        public MapObject MapObject => this.output.MapObject;
        /// <summary>
        /// The map object's tile nearest the output position, like InputGraphNode.
        /// </summary>
        public GridPosition NodePosition => this.MapObject.GetClosestPosition(this.position);

        public override string ToString()
        {
            return "OutputPos " + this.position;
        }
    }
}
