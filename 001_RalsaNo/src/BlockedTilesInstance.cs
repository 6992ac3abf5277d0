/*
 * Holds one blocked-tile layer: an id, the EntityFilterType it is tied to, and a 2D flag grid of
 * blocked tiles.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class BlockedTilesInstance
    {
        public int id;
        public EntityFilterType filter;
        public bool[,] blockedTiles;

        public BlockedTilesInstance(int id, EntityFilterType filter, bool[,] blockedTiles)
        {
            this.id = id;
            this.filter = filter;
            this.blockedTiles = blockedTiles;
        }
    }
}
