/*
 * Estimates the remaining cost with the same diagonal-weighted grid distance that the jump point
 * search charges per step.
 */
using Infrastructure;

namespace RalsaNo
{
    public class DistanceHeuristic : IHeuristicCalculator
    {
        public int GetHeuristic(GridPosition source, GridPosition dest){
            return MapUtils.GetDistanceMultiplied(source, dest, DijkstraPathCalculator.DiagonalCost);
        }
	}
}
