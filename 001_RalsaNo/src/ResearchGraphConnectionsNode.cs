/*
 * Records which line segments pass through one cell of the research graph. Each segment kind is an
 * int constant. SetConnection adds the segment to the drawn set and, when active, also to the
 * highlighted set. Neither set is ever cleared, so once any link marks a segment active, it stays
 * active for this cell.
 */
using System.Collections.Generic;

namespace RalsaNo
{
    /// <summary>
    /// See ResearchGraphBuilder for more explanation
    /// </summary>
    public class ResearchGraphConnectionsNode
    {
        public const int TopToBottom = 0;
        public const int LeftToRight = 1;
        public const int LeftToTop = 2;
        public const int LeftToBot = 3;
        public const int TopToRight = 4;
        public const int BotToRight = 5;
        public const int AnythingToRight = 6;


        /// <summary>
        /// Using sets makes repeated SetConnection calls harmless: when several links cross the
        /// same cell with the same segment, they collapse into one entry.
        /// </summary>
        private HashSet<int> connections = new HashSet<int>();
        private HashSet<int> activeConnections = new HashSet<int>();

        public IEnumerable<int> Connections => connections;

        public ResearchGraphConnectionsNode()
        {
        }

        public void SetConnection(int connectionNum, bool active)
        {
            connections.Add(connectionNum);
            if (active)
            {
                activeConnections.Add(connectionNum);
            }
        }

        /// <summary>
        /// True if any SetConnection call for this segment passed active as true.
        /// </summary>
        public bool IsConnectionActive(int connectionNum)
        {
            return activeConnections.Contains(connectionNum);
        }
    }
}
