/*
 * Pairs a grid cell's connection data with its research data; the constructor creates both, so
 * neither starts null.
 */
using Infrastructure;

namespace RalsaNo
{
    public class ResearchGraphNode
    {
        public ResearchGraphConnectionsNode connections;
        public ResearchGraphDataNode dataNode;


        public ResearchGraphNode()
        {
            connections = new ResearchGraphConnectionsNode();
            dataNode = new ResearchGraphDataNode();
        }
    }
}
