using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Works out the tiles a map object covers from its centre, its unrotated size and its
    /// rotation. Odd rotations (quarter turns of 90 and 270 degrees) swap width and height.
    /// The footprint is the rectangle botLeft..topRight, both corners inclusive.
    /// </summary>
    public class MapObjectPositionCalc
    {
        /// <summary>
        /// Centre of the footprint in world units. With snapping it is moved onto the grid: a tile
        /// centre along an odd side, a tile corner along an even side.
        /// </summary>
        public WorldPosition center { get; protected set; }
        public GridPosition botLeft { get; protected set; }
        /// <summary>
        /// The last tile of the footprint (inclusive).
        /// </summary>
        public GridPosition topRight { get; protected set; }
        /// <summary>
        /// Every covered tile, row by row from botLeft.
        /// </summary>
        public List<GridPosition> gridPositions { get; protected set; }

        /// <summary>
        /// Without snapping the given position is kept as the centre (an object's saved position
        /// is already on the grid); the tiles are those the footprint around it covers.
        /// </summary>
        public MapObjectPositionCalc(WorldPosition position, GridPosition size, int rotation, bool snap = true)
        {
            int width = rotation % 2 == 1 ? size.y : size.x;
            int height = rotation % 2 == 1 ? size.x : size.y;

            // The nearest tile corner to where the bottom-left corner would be.
            botLeft = new GridPosition(
                Mathf.FloorToInt(position.x - width / 2f + 0.5f),
                Mathf.FloorToInt(position.y - height / 2f + 0.5f));
            topRight = new GridPosition(botLeft.x + width - 1, botLeft.y + height - 1);
            center = snap ? new WorldPosition(botLeft.x + width / 2f, botLeft.y + height / 2f) : position;

            gridPositions = new List<GridPosition>(width * height);
            for (int y = botLeft.y; y <= topRight.y; y++)
            {
                for (int x = botLeft.x; x <= topRight.x; x++)
                {
                    gridPositions.Add(new GridPosition(x, y));
                }
            }
        }

        /// <summary>
        /// The footprint tile nearest to (x, y): the point clamped into the footprint.
        /// </summary>
        public GridPosition GetClosestPosition(int x, int y)
        {
            return new GridPosition(Mathf.Clamp(x, botLeft.x, topRight.x), Mathf.Clamp(y, botLeft.y, topRight.y));
        }

        public GridPosition GetClosestPosition(GridPosition pos)
        {
            return GetClosestPosition(pos.x, pos.y);
        }

        /// <summary>
        /// The point of the footprint's world rectangle (from botLeft's corner to the far corner of
        /// topRight) nearest to pos; pos itself when it lies inside.
        /// </summary>
        public WorldPosition GetClosestWorldPosition(WorldPosition pos)
        {
            return new WorldPosition(
                Mathf.Clamp(pos.x, botLeft.x, topRight.x + 1),
                Mathf.Clamp(pos.y, botLeft.y, topRight.y + 1));
        }
    }
}
