/*
 * Estimates cost between two grid positions as MapUtils distance scaled by
 * DijkstraPathCalculator.DiagonalCost.
 */
using Infrastructure;

namespace RalsaNo
{
    public class DefaultHeuristicCalculator : IHeuristicCalculator
    {
        public int GetHeuristic(GridPosition source, GridPosition dest)
        {
            return MapUtils.GetDistanceMultiplied(source, dest, DijkstraPathCalculator.DiagonalCost);
        }
    }
}
