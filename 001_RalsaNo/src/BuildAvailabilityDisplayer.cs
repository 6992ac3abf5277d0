/*
 * Draws a square overlay of 121 by 121 tiles around a center tile, tinting each tile by whether a
 * construction type's build limits allow building there. CreateOrUpdateDisplay fills a bool grid
 * through BuildManager.CanBuildInTile. It then builds or refreshes one mesh whose vertices follow
 * floor height and whose UVs pick one half of the material's texture per tile. The highlight
 * object and mesh are static, so every instance shares one overlay; RemoveDisplay destroys it and
 * the next update rebuilds it. SetDirty forces the next update to recompute even when the center
 * is unchanged.
 */
using Infrastructure;
using RalsaNo;
using UnityEngine;
using System.Linq;

namespace RalsaNo
{
	public class BuildAvailabilityDisplayer {
		/// <summary>
		/// Tiles on each side of the center: 60 gives gridSize 2*60+1 = 121, which GetTris, GetUvs
		/// and GetVerices hard-code, so all four must change together.
		/// </summary>
		const int margin = 60;
		MapInstance map;
		BuildManager buildManager;
		ConstructionType constructionType;
		static GameObject highlight = null;
		static Mesh mesh = null;
		GridPosition lastCenter = null;
		bool dirty;

		public BuildAvailabilityDisplayer(BuildManager buildManager, ConstructionType construction, MapInstance map) {
			this.buildManager = buildManager;
			this.constructionType = construction;
			this.map = map;
		}

		public void CreateOrUpdateDisplay(GridPosition centerPos, bool force = false) {
			// Skips all work when the center is the same and SetDirty was not called since; force
			// bypasses both checks.
			if (!force && !dirty && centerPos == lastCenter) {
				return;
			}
			dirty = false;
			lastCenter = centerPos;

			Utils.StartProfiler("Build Highlights");

			var buildLimitsComponents = constructionType.TypeComponents.GetComponentsOfType<IBuildLimitsComponent>().ToArray();

			int gridSize = margin * 2 + 1;
			bool[,] grid = new bool[gridSize, gridSize];
			// Grid index (0,0) maps to tile (center.x-60, center.y-60); e.g. center (100,40) gives
			// minPos (40,-20), so local rows y=0..19 fall off the map and stay false.
			GridPosition minPos = new GridPosition(centerPos.x - margin, centerPos.y - margin);
			for (int x = 0; x < gridSize; x++)
			{
				for (int y = 0; y < gridSize; y++)
				{
					var gridPos = new GridPosition(minPos.x + x, minPos.y + y);
					if(gridPos.IsInBounds(map.Size)) {
						grid[x, y] = buildManager.CanBuildInTile(buildLimitsComponents, map, gridPos);
					}
					else {
						grid[x, y] = false;
					}
				}
			}

			// Triangle indices never change, so they are set once on creation; later updates only
			// replace vertices and UVs.
			if (highlight == null)
			{
				var buildHighlightMat = ResourceLoader<Material>.GetResource("Materials", "BuildHighlightMat");
				mesh = new Mesh();
				mesh.vertices = GetVerices(centerPos);
				mesh.triangles = GetTris();
				mesh.uv = GetUvs(grid);
				highlight = CreateMesh(mesh, buildHighlightMat);
			}
			else
			{
				mesh.vertices = GetVerices(centerPos);
				mesh.uv = GetUvs(grid);
			}

			// The object sits at the world position of minPos, since the vertex coordinates start
			// at local (0,0).
			highlight.transform.position = (centerPos - new GridPosition(margin, margin)).ToWorldPosition().ToVector3(NumericConstants.TempGridHighlightHeight);

			Utils.EndProfiler("Build Highlights");
		}

		public void RemoveDisplay()
		{
			if(highlight != null)
			{
				// Clearing lastCenter makes the next CreateOrUpdateDisplay rebuild even at the
				// same center.
				GameObject.Destroy(highlight);
				highlight = null;
				mesh = null;
				lastCenter = null;
			}
		}

		public void SetDirty()
		{
			dirty = true;
		}

		GameObject CreateMesh(Mesh mesh, Material mat)
		{
			return GameUtils.CreateObjectFromMesh(mesh, "Build Highlight", mat, Vector3.up * 0.05f, 0);
		}

		int[] GetTris()
		{
			// Each tile owns four consecutive vertices, and triangles (0,1,2) and (2,3,0) cover
			// its quad, so tile n uses vertices 4n..4n+3.
			var gridSize = 121;
			int[] tris = new int[gridSize * gridSize * 6];
			int offset = 0;
			int index = 0;

			for (int x = 0; x < gridSize; x++)
			{
				for (int y = 0; y < gridSize; y++)
				{
					tris[index++] = offset;
					tris[index++] = offset + 1;
					tris[index++] = offset + 2;
					tris[index++] = offset + 2;
					tris[index++] = offset + 3;
					tris[index++] = offset;
					offset += 4;
				}
			}

			return tris;
		}

		Vector2[] GetUvs(bool[,] grid)
		{
			var gridSize = 121;
			Vector2[] uv = new Vector2[gridSize * gridSize * 4];
			int index = 0;
			for (int x = 0; x < gridSize; x++)
			{
				for (int y = 0; y < gridSize; y++)
				{
					// Allowed tiles sample u from 0 to 0.5 and blocked tiles u from 0.5 to 1, so
					// the texture's left and right halves show the two states.
					var status = new Vector2(grid[x, y] ? 0f : 0.5f, 0);
					uv[index++] = status;
					uv[index++] = new Vector2(status.x, 1);
					uv[index++] = new Vector2(status.x + 0.5f, 1);
					uv[index++] = new Vector2(status.x + 0.5f, 0);
				}
			}

			return uv;
		}

		Vector3[] GetVerices(GridPosition center) {
			var gridSize = 121;
			Vector3[] vertices = new Vector3[gridSize * gridSize * 4];
			var minPos = new GridPosition(center.x - margin, center.y - margin);
			var w = map.Size.x;
			var h = map.Size.y;
			int index = 0;
			for (int x = 0; x < gridSize; x++)
			{
				for (int y = 0; y < gridSize; y++)
				{
					// Tiles outside the map keep height 0.
					float height = 0f;
					// x and y are local indices, offset by minPos before they are compared against the map size.
					if (minPos.x + x >= 0 && minPos.y + y >= 0 && minPos.x + x < w && minPos.y + y < h)
					{
						var gridPos = new GridPosition(minPos.x + x, minPos.y + y);
						height = map.FloorHeightManager.GetHeight(gridPos);
					}
					// Corner order here matches the UV order in GetUvs and the indices in GetTris.
					vertices[index++] = new Vector3(x, height, y);
					vertices[index++] = new Vector3(x, height, y + 1);
					vertices[index++] = new Vector3(x + 1, height, y + 1);
					vertices[index++] = new Vector3(x + 1, height, y);
				}
			}
			return vertices;
		}
	}
}
