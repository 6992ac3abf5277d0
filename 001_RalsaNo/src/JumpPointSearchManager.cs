/*
 * Keeps one JumpPointPathCalculator per entity filter, built from that filter's blocker map on
 * first request and reused afterwards. All searches for a filter therefore share one calculator
 * and its reused cost arrays. Each calculator uses the default heuristic.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class JumpPointSearchManager
    {
        protected Dictionary<EntityFilterType, JumpPointPathCalculator> calculators;
        protected MapInstance map;
        protected BlockedTilesManager blockedTilesManager;

        public JumpPointSearchManager(MapInstance map, BlockedTilesManager blockedTilesManager)
        {
            this.calculators = new Dictionary<EntityFilterType, JumpPointPathCalculator>();
            this.map = map;
            this.blockedTilesManager = blockedTilesManager;
        }

        public JumpPointPathCalculator GetOrCreateCalculator(EntityFilterType filter)
        {
            if (!this.calculators.ContainsKey(filter))
            {
                this.calculators[filter] = new JumpPointPathCalculator(map, blockedTilesManager.GetOrCreateBlockerMap(filter));
            }

            return this.calculators[filter];
        }
    }
}
