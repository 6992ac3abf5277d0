namespace Infrastructure
{
    /// <summary>
    /// A node of the transport graph that carts move along: rail pieces and the access points of
    /// buildings.
    /// </summary>
    public interface IConveyorMoveNode
    {
        /// <summary>
        /// The tile the node sits on in the graph.
        /// </summary>
        GridPosition NodePosition { get; }
    }
}
