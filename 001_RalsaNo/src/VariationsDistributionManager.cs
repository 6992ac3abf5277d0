/*
 * Decides once per game which map cells are variant positions and keeps the set in saved State,
 * answering lookups from it afterwards. A null set means it was never computed, so construction
 * runs the generator; a loaded set is reused.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using GridPosition = Infrastructure.GridPosition;

namespace RalsaNo {
    public class VariationsDistributionManager {
        [Serializable]
        public class State {
            public HashSet<GridPosition> variantPositions;

            public State() {
            }
        }

        /// <summary>
        /// When set, computation yields an empty set, so no cell is a variant.
        /// </summary>
        public static bool skip = false;

        State state;
        MapInstance map;
        ConfigEntity distributionConfig;

        public VariationsDistributionManager(MapInstance map, State state, ConfigEntity distributionConfig) {
            this.map = map;
            this.state = state;
            this.distributionConfig = distributionConfig;

            if (this.state.variantPositions == null) {
                this.CalculateVariantPositions();
            }
        }

        public bool IsVariantPosition(GridPosition pos) {
            return this.state.variantPositions.Contains(pos);
        }

        protected void CalculateVariantPositions() {
            if (VariationsDistributionManager.skip) {
                this.state.variantPositions = new HashSet<GridPosition>();
                return;
            }
            var distributionData = new CenterDistributionGenerator.CenterDistributionData(this.distributionConfig);
            var generator = new CenterDistributionGenerator(this.map.Size, distributionData);
            var allPositions = new HashSet<GridPosition>();
            
            // Every cell of the map is a candidate; a 3 by 2 map gives six positions.
            for (int x = 0; x < map.Size.x; x++) {
                for (int y = 0; y < map.Size.y; y++) { 
                    allPositions.Add(new GridPosition(x, y));
                }
            }

            // The territorial set is a separate copy that also holds every cell, and the callback
            // passed to Generate does nothing.
            var territorialPositions = new HashSet<GridPosition>(allPositions);

            this.state.variantPositions = generator.Generate(allPositions, territorialPositions, (_) => { });
        }
    }
}
