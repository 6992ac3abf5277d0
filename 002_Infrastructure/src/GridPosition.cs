using System;
using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// A tile of the map grid. Tile (x, y) covers the world square from (x, y) to (x + 1, y + 1),
    /// so one tile is one world unit wide. Immutable; compares by value, so it works as a
    /// dictionary key, and it is saved inside game states.
    /// </summary>
    [Serializable]
    public class GridPosition : IEquatable<GridPosition>, IComparable<GridPosition>
    {
        public readonly int x;
        public readonly int y;

        /// <summary>
        /// "No position": returned by searches that find nothing, e.g. as the fallback of
        /// GetRandomElement on an empty list. Lies far outside any map.
        /// </summary>
        public static readonly GridPosition NA = new GridPosition(int.MinValue, int.MinValue);
        public static readonly GridPosition Zero = new GridPosition(0, 0);
        public static readonly GridPosition One = new GridPosition(1, 1);

        public GridPosition(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// The bottom-left corner of the tile.
        /// </summary>
        public WorldPosition ToWorldPosition()
        {
            return new WorldPosition(x, y);
        }

        public WorldPosition ToWorldCenter()
        {
            return new WorldPosition(x + 0.5f, y + 0.5f);
        }

        /// <summary>
        /// The top-right corner of the tile; for a map size this is the far corner of the map.
        /// </summary>
        public WorldPosition ToWorldTopRight()
        {
            return new WorldPosition(x + 1, y + 1);
        }

        /// <summary>
        /// The tile centre moved by a random amount of up to maxOffset along each axis.
        /// </summary>
        public WorldPosition ToWorldRandom(float maxOffset)
        {
            return new WorldPosition(
                x + 0.5f + RandomGenerator.StaticFloat(-maxOffset, maxOffset),
                y + 0.5f + RandomGenerator.StaticFloat(-maxOffset, maxOffset));
        }

        /// <summary>
        /// All tiles whose distance from this one is at most distance (measured between tile
        /// centres), this tile included only if includeSelf. Tiles outside the map are not
        /// filtered out.
        /// </summary>
        public List<GridPosition> GetNeighbors(float distance, bool includeSelf)
        {
            var result = new List<GridPosition>();
            int reach = (int)Math.Floor(distance);
            float maxSquared = distance * distance;
            for (int dx = -reach; dx <= reach; dx++)
            {
                for (int dy = -reach; dy <= reach; dy++)
                {
                    if (dx == 0 && dy == 0 && !includeSelf)
                    {
                        continue;
                    }
                    if (dx * dx + dy * dy <= maxSquared)
                    {
                        result.Add(new GridPosition(x + dx, y + dy));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Whether this tile lies on a map of the given size: 0 &lt;= x &lt; size.x and
        /// 0 &lt;= y &lt; size.y.
        /// </summary>
        public bool IsInBounds(GridPosition size)
        {
            return x >= 0 && y >= 0 && x < size.x && y < size.y;
        }

        /// <summary>
        /// A single number that orders positions by x, then by y; used to sort positions into a
        /// stable order.
        /// </summary>
        public long GetCompareValue()
        {
            return ((long)x << 32) + y;
        }

        public int CompareTo(GridPosition other)
        {
            if (other == null)
            {
                return 1;
            }
            int compareX = x.CompareTo(other.x);
            return compareX != 0 ? compareX : y.CompareTo(other.y);
        }

        public bool Equals(GridPosition other)
        {
            return !ReferenceEquals(other, null) && x == other.x && y == other.y;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GridPosition);
        }

        public override int GetHashCode()
        {
            return x * 73856093 ^ y * 19349663;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }

        public static explicit operator string(GridPosition pos)
        {
            return pos.ToString();
        }

        public static bool operator ==(GridPosition a, GridPosition b)
        {
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        public static bool operator !=(GridPosition a, GridPosition b)
        {
            return !(a == b);
        }

        public static GridPosition operator +(GridPosition a, GridPosition b)
        {
            return new GridPosition(a.x + b.x, a.y + b.y);
        }

        public static GridPosition operator -(GridPosition a, GridPosition b)
        {
            return new GridPosition(a.x - b.x, a.y - b.y);
        }

        public static GridPosition operator *(GridPosition a, int multiplier)
        {
            return new GridPosition(a.x * multiplier, a.y * multiplier);
        }
    }
}
