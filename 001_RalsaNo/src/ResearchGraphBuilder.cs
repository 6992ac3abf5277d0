using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// Generates a graph of research nodes, with visualisation of the lines to display them neatly visible
    /// preventing the lines from crossing each other, etc.
    /// </summary>
    public class ResearchGraphBuilder
    {
        private GridPosition size;
        public ResearchGraphNode[,] Nodes { get; protected set; }

        public ResearchGraphBuilder()
        {
            RecreateGraph();
        }

        /// <summary>
        /// Gathers information about all the researches in the game, and generates the visual graph, saved in this.Nodes.
        /// Should be called after any change to the AllResearches in ResearchManager.
        /// </summary>
        public void RecreateGraph()
        {
            CreateEmptyNodes();

            // Researches with no position are skipped and do not affect the layout.
            foreach (var research in TypesManager.Instance.GetAllEntities<ResearchType>())
            {
                if (research.Position == null)
                    continue;
                // Prerequisites are linked only for researches with a position; at most one
                // research per cell is kept.
                Nodes[research.Position.x, research.Position.y].dataNode.research = research;
                if (research.Prereqs.Count > 0)
                {
                    CreateIncomingConnection(research);
                }
            }
        }

        /// <summary>
        /// Creates empty nodes table, sized to fit the positions of all the researches
        /// </summary>
        private void CreateEmptyNodes()
        {
            // The size is the largest coordinate plus one; for example, positions (0,0) and (3,2)
            // give a 4x3 grid. No positions at all gives a 0x0 grid.
            int lastx = 0, lasty = 0;
            foreach (var column in TypesManager.Instance.GetAllEntities<ResearchType>())
            {
                if (column.Position == null)
                    continue;
                if(column.Position.x + 1 > lastx)
                    lastx = column.Position.x + 1;
                if (column.Position.y + 1 > lasty)
                    lasty = column.Position.y + 1;
            }

            size = new GridPosition(lastx, lasty);
            Nodes = new ResearchGraphNode[size.x, size.y];
            for (var x = 0; x < size.x; x++)
            {
                for (var y = 0; y < size.y; y++)
                {
                    Nodes[x, y] = new ResearchGraphNode();
                }
            }
        }

        /// <summary>
        /// Creates links for the research towards its parents
        /// </summary>
        /// <param name="research"></param>
        private void CreateIncomingConnection(ResearchType research)
        {
            foreach (var parent in research.Prereqs)
            {
                var parentPos = parent.Position;
                var researchPos = research.Position;

                // A prerequisite that is complete makes its whole path active.
                var highlight = ResearchManager.Instance.IsResearchComplete(parent);

                if (parentPos == null)
                {
                    Utils.LogException("Parent {0} of {1} doesn't have position", parent.Key, research.Key);
                    continue;
                }

                // A parent must be strictly to the left; otherwise the walk below would never end
                // in the right place.
                if (parentPos.x >= researchPos.x)
                {
                    Utils.LogException("Parent {0} of {1} doesn't have lower x ({2} vs {3})", parent.Key, research.Key, parentPos.x, researchPos.x);
                    continue;
                }

                //go from right to left - set horizontal connection on the way
                var x = researchPos.x - 1;
                var y = researchPos.y;

                // Cells strictly between the two columns get a horizontal line; x ends on the
                // column right next to the parent.
                for (; x > parentPos.x; x--)
                {
                    var set = Nodes[x, y];
                    set.dataNode.isHorizontalConnection = true;
                    // Uses OR, so any completed parent on a shared cell keeps that cell active.
                    set.dataNode.isHorizontalActive |= highlight;
                    set.connections.SetConnection(ResearchGraphConnectionsNode.LeftToRight, highlight);
                }

                //if on the same height as parent - done!
                if (y == parentPos.y)
                {
                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.LeftToRight, highlight);
                    continue;
                }

                //if parent is lower - just get up to it on current height
                if (y > parentPos.y)
                {
                    // Turns from the horizontal line up toward a parent with a smaller y, then
                    // goes straight, then turns left into the parent.
                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.TopToRight, highlight);
                    
                    y--;
                    for (; y > parentPos.y; y--)
                    {
                        Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.TopToBottom, highlight);
                    }

                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.LeftToBot, highlight);
                }
                else if (y < parentPos.y)
                {
                    // Same as the branch above, turned the other way for a parent with a larger y.
                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.BotToRight, highlight);
                    y++;
                    for (; y < parentPos.y; y++)
                    {
                        Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.TopToBottom, highlight);
                    }

                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.LeftToTop, highlight);
                }
            }
        }
    }
}
