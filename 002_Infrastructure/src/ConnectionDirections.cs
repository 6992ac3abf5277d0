using System;

namespace Infrastructure
{
    /// <summary>
    /// The set of directions in which a tile connects to its neighbours (walls, city edges,
    /// rails), as a bit mask over the direction indexes of MapSearcher: 0-3 the sides up, right,
    /// down, left, and 4-7 the diagonals.
    /// A value type: copies are independent, and default is "no connections". Add and Remove
    /// change this value and return it, so `dict[pos] = dict.GetOrDefault(pos).Add(dir)` works.
    /// </summary>
    [Serializable]
    public struct ConnectionDirections
    {
        /// <summary>
        /// Shape indexes of connected display pieces (the "Shape{index}" part of their prefab
        /// names), chosen from the connections by MapObjectComponentEdgeDisplay.
        /// </summary>
        public const int ShapeIndexOneSide = 0;
        public const int ShapeIndexTwoOpposites = 1;
        public const int ShapeIndexL = 2;
        public const int ShapeIndexT = 3;
        public const int ShapeIndexAllSides = 4;
        public const int ShapeIndexDiagonals = 5;

        private byte mask;

        public ConnectionDirections Add(int direction)
        {
            mask |= (byte)(1 << direction);
            return this;
        }

        public ConnectionDirections Remove(int direction)
        {
            mask &= (byte)~(1 << direction);
            return this;
        }

        /// <summary>
        /// Removes every direction that is on in directions.
        /// </summary>
        public ConnectionDirections Remove(ConnectionDirections directions)
        {
            mask &= (byte)~directions.mask;
            return this;
        }

        public bool IsOn(int direction)
        {
            return (mask & (1 << direction)) != 0;
        }

        public bool this[int direction] => IsOn(direction);

        public int ConnectionsCount
        {
            get
            {
                int count = 0;
                for (int bits = mask; bits != 0; bits >>= 1)
                {
                    count += bits & 1;
                }
                return count;
            }
        }
    }
}
