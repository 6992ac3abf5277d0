/*
 * Grid drag mode that paints one terrain type over every tile of the dragged rectangle in a single
 * SetTerrains call. CycleTerrain steps through all terrain types and shows a message naming the
 * new choice.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class TerrainSetInputMode : GridDragInputMode {
		TerrainType terrainType;

		public TerrainSetInputMode(InputManager inputManager, TerrainType terrainType) : base(inputManager) {
			this.terrainType = terrainType;
			if (terrainType == null) {
				CycleTerrain();
			}
		}

		public void CycleTerrain() {
			List<TerrainType> terrainList = new List<TerrainType>(TypesManager.Instance.GetAllEntities<TerrainType>());
			int terrainIndex = (terrainType == null ? -1 : terrainList.FindIndex(x => x == terrainType));
			// Wraps around: with 3 types, index 2 goes to 0, and a null or unlisted current type
			// (-1) starts at 0.
			terrainIndex = (terrainIndex + 1) % terrainList.Count;
			terrainType = terrainList[terrainIndex];
			SystemsManager.Instance.MessageSystem.ShowMessage("Setting to terrain: " + terrainType.Name, Color.blue, 0);
		}

		protected override void PerformAction(GridPosition startPos, GridPosition endPos) {
			Dictionary<GridPosition, TerrainType> terrainsToSet = new Dictionary<GridPosition, TerrainType>();
			MapUtils.IterateSquareGrid(map, startPos, endPos, (x, y) => {
				terrainsToSet[new GridPosition(x, y)] = terrainType;
			});
			map.SetTerrains(terrainsToSet);
		}
	}
}
