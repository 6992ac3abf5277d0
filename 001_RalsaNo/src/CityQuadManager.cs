/*
 * Splits the map's tiles into quadrants around a city center, tracks which quadrants the city
 * owns, and prices expansion into neighbouring ones. Quadrant coordinates are signed, from
 * -quadHalfCount to +quadHalfCount, and arrays index them shifted by centerQuadIndex. For a new
 * State the constructor gives each tile inside a grid of equal rectangles to a quadrant, letting
 * Perlin noise move border tiles to a neighbour. It saves that assignment in State and rebuilds
 * the per-quadrant tile sets from it on every construction. AddCityQuadrant fills a quadrant with
 * city tiles, marks it owned and bumps the counters that select config tiers.
 */
namespace RalsaNo;

using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

public class CityQuadManager
{
	/// <summary>
	/// Persisted state; GenerateState leaves tileToQuad and ownedQuads null until the constructor
	/// fills them for a new city.
	/// </summary>
	[Serializable]
	public class State
	{
		public GridPosition center;
		public GridPosition quadSize;
		public GridPosition quadHalfCount;
		public GridPosition[,] tileToQuad;
		public bool[,] ownedQuads;
		public int expandedAmount;
		public int purchasedQuadCount;
	}

	/// <summary>
	/// The rectangle of one quad before noise is applied, with inclusive corners and the quad's
	/// signed coordinates.
	/// </summary>
	protected class OrigQuad
	{
		public GridPosition botLeft;
		public GridPosition topRight;
		public GridPosition coords;
	}

	protected class PerlinContainer
	{
		public float[,] map;
	}

	protected State state;
	protected WorldPosition centerWorld;
	/// <summary>
	/// Not serialized; rebuilt in the constructor from state.tileToQuad.
	/// </summary>
	protected HashSet<GridPosition>[,] quadToTiles;
	protected OrigQuad[,] origQuads;
	protected GridPosition quadCount;
	protected GridPosition centerQuadIndex;
	protected GridPosition centerMin;
	protected GridPosition centerMax;
	protected RangeDefintions<ConfigEntity> expansionCosts;

	public static State GenerateState(GridPosition center, GridPosition quadSize, GridPosition quadHalfCount)
	{
		return new State()
		{
			center = center,
			quadSize = quadSize,
			quadHalfCount = quadHalfCount,
		};
	}

	public CityQuadManager(State state, MapInstance map)
	{
		this.state = state;

		// Example: quadHalfCount (2,2) gives 5x5 quads and centerQuadIndex (2,2), so quad (-2,1)
		// is stored at index (0,3).
		quadCount = new GridPosition(state.quadHalfCount.x * 2 + 1, state.quadHalfCount.y * 2 + 1);
		centerQuadIndex = state.quadHalfCount;
		quadToTiles = new HashSet<GridPosition>[quadCount.x, quadCount.y];
		origQuads = new OrigQuad[quadCount.x, quadCount.y];
		// Integer halving puts the center tile in the middle of the center quad: center (50,50)
		// and quadSize (10,10) give centerMin (45,45) and centerMax (54,54).
		centerMin = new GridPosition(state.center.x - state.quadSize.x / 2, state.center.y - state.quadSize.y / 2);
		centerMax = centerMin + state.quadSize - GridPosition.One;
		centerWorld = centerMin.ToWorldPosition() + state.quadSize.ToWorldPosition() / 2;

		for (var x = -state.quadHalfCount.x; x <= state.quadHalfCount.x; x++)
		{
			for (var y = -state.quadHalfCount.y; y <= state.quadHalfCount.y; y++)
			{
				var coords = new GridPosition(x, y);
				quadToTiles[x + centerQuadIndex.x, y + centerQuadIndex.y] = new HashSet<GridPosition>();
				// Rectangles tile outward from the center quad without gaps; with the numbers
				// above, quad (1,0) spans (55,45) to (64,54).
				var botLeft = new GridPosition(centerMin.x + x * state.quadSize.x, centerMin.y + y * state.quadSize.y);
				var topRight = botLeft + state.quadSize - GridPosition.One;
				origQuads[x + centerQuadIndex.x, y + centerQuadIndex.y] = new OrigQuad()
				{
					botLeft = botLeft,
					topRight = topRight,
					coords = coords,
				};
			}
		}

		// The partition runs only for a state without a saved tileToQuad; a loaded state reuses
		// its saved assignment and owned flags.
		if (state.tileToQuad == null)
		{
			GenerateQuadTiles(map.Size);
			state.ownedQuads = new bool[state.tileToQuad.SizeX(), state.tileToQuad.SizeY()];
		}

		for (var x = 0; x < map.Size.x; x++)
		{
			for (var y = 0; y < map.Size.y; y++)
			{
				var quadCoords = state.tileToQuad[x, y];
				// Tiles outside every original rectangle are never assigned and stay null.
				if (quadCoords == null)
					continue;
				quadToTiles[quadCoords.x + centerQuadIndex.x, quadCoords.y + centerQuadIndex.y].Add(new GridPosition(x, y));
			}
		}

		// A tier table keyed by a count. GetPossibleExpansionQuads looks it up by expandedAmount
		// and GetExpansionCosts by purchasedQuadCount.
		expansionCosts = new RangeDefintions<ConfigEntity>(GameConfig.Config.GetChild("city.expansion-costs.tiers", false));
	}

	public IEnumerable<GridPosition> GetTilesInQuad(int quadX, int quadY)
	{
		// Returns null, not an empty sequence, for coordinates outside the grid.
		if (quadX < -state.quadHalfCount.x || quadX > state.quadHalfCount.x || quadY < -state.quadHalfCount.y || quadY > state.quadHalfCount.y)
			return null;
		return quadToTiles[quadX + centerQuadIndex.x, quadY + centerQuadIndex.y];
	}

	/// <summary>
	/// Collects quads inside the square of half-width distance around the source that are on the
	/// grid and whose Manhattan offset is at most steps. The source itself is included. With
	/// distance 1 and steps 1, that is the source and its four orthogonal neighbours, without
	/// diagonals.
	/// </summary>
	public IEnumerable<GridPosition> GetQuadsWithDistance(int sourceQuadX, int sourceQuadY, int distance, int steps)
	{
		List<GridPosition> quadCoords = new List<GridPosition>();
		for (int x = -distance; x <= distance; x++)
		{
			for (int y = -distance; y <= distance; y++)
			{
				var newQuadX = sourceQuadX + x;
				var newQuadY = sourceQuadY + y;
				if (Mathf.Abs(newQuadX) <= state.quadHalfCount.x && Mathf.Abs(newQuadY) <= state.quadHalfCount.y && Mathf.Abs(x) + Mathf.Abs(y) <= steps)
					quadCoords.Add(new GridPosition(newQuadX, newQuadY));
			}
		}
		return quadCoords;
	}

	public WorldPosition GetQuadCenter(int quadX, int quadY)
	{
		return centerWorld + new WorldPosition(quadX * state.quadSize.x, quadY * state.quadSize.y);
	}

	public void AddCityQuadrant(MapInstance map, GridPosition quad, bool expanded, bool purchased)
	{
		// An owned quad is left untouched, so its counters are not bumped twice.
		if (state.ownedQuads[quad.x + centerQuadIndex.x, quad.y + centerQuadIndex.y])
			return;

		var cityTileType = TypesManager.GetByKeyWithNull<MapObjectType>("citytile");
		foreach (var tile in GetTilesInQuad(quad.x, quad.y))
		{
			// A tile that already holds a city tile is skipped, along with its other objects.
			if (!map.ObjectsManager.GetObjectsInTile(tile).Where(x => x.Type == cityTileType).IsEmpty())
				continue;

			// Objects to destroy are gathered first and removed afterwards, so the tile's object
			// sequence is not changed while it is being enumerated.
			var removeObjects = new HashSet<MapObject>();
			foreach (MapObject obj in map.ObjectsManager.GetObjectsInTile(tile))
			{
				if (!obj.Type.TypeComponents.GetComponentsOfType<MapObjectComponentDestroyOnBuild>().IsEmpty())
				{
					removeObjects.Add(obj);
				}
			}
			foreach (var obj in removeObjects)
			{
				map.ObjectsManager.RemoveObject(obj);
			}

			var randomRotation = RandomGenerator.StaticInt(0, 4);
			map.AddMapObject(cityTileType.CreateObjectState(tile.ToWorldCenter(), randomRotation));

			// Fires once for each tile placed, not once per quad.
			PubsubManager.Instance.DispatchBalanceDirty();
		}

		SetOwnedQuad(quad.x, quad.y, true);
		// expandedAmount counts every quad added, while purchasedQuadCount counts only purchased
		// ones.
		++state.expandedAmount;
		if (purchased)
			++state.purchasedQuadCount;
	}

	public GridPosition GetTileQuadrant(int x, int y)
	{
		return state.tileToQuad[x, y];
	}

	public void SetOwnedQuad(int quadX, int quadY, bool owned)
	{
		state.ownedQuads[quadX + centerQuadIndex.x, quadY + centerQuadIndex.y] = owned;
	}

	public bool IsOwnedQuad(int quadX, int quadY)
	{
		return state.ownedQuads[quadX + centerQuadIndex.x, quadY + centerQuadIndex.y];
	}

	public HashSet<GridPosition> GetPossibleExpansionQuads()
	{
		var expansionQuads = new HashSet<GridPosition>();
		// The tier for the current expansion count can cap how far from the center candidates may
		// lie. With no max-distance key the cap is 999, so the grid bounds decide.
		var expansionVal = expansionCosts.GetValue(state.expandedAmount).GetValueOrDefault("max-distance", 999);

		int maxX = Mathf.Min(state.quadHalfCount.x, expansionVal);
		int maxY = Mathf.Min(state.quadHalfCount.y, expansionVal);
		for (int x = -maxX; x <= maxX; x++)
		{
			for (int y = -maxY; y <= maxY; y++)
			{
				// A candidate is an unowned quad with an owned orthogonal neighbour. The neighbour
				// query also returns the quad itself, but that quad is unowned and never matches.
				// Example: with only (0,0) owned and a cap of 1, the result is (1,0), (-1,0),
				// (0,1) and (0,-1).
				if (!state.ownedQuads[x + centerQuadIndex.x, y + centerQuadIndex.y])
				{
					foreach (var expansion in GetQuadsWithDistance(x, y, 1, 1))
					{
						if (state.ownedQuads[expansion.x + centerQuadIndex.x, expansion.y + centerQuadIndex.y])
						{
							expansionQuads.Add(new GridPosition(x, y));
							break;
						}
					}
				}
			}
		}

		return expansionQuads;
	}

	public Inventory GetExpansionCosts(GridPosition quad)
	{
		GetDistanceFromCenter(quad, out var distance, out var steps);

		var costsConfig = expansionCosts.GetValue(state.purchasedQuadCount);
		var costs = GameUtils.ParseInventory(costsConfig, ConfigConstants.PropertyCosts);

		var count = state.purchasedQuadCount;
		// The exponent is the number of purchases past the tier's count-start. With count-start 3,
		// growth-val 1.5 and 5 purchases, the tier's base costs are multiplied by 1.5^2 = 2.25.
		count -= costsConfig.GetValueOrDefault("count-start", 0);

		var multiplier = Mathf.Pow(costsConfig.GetValue<float>("growth-val"), count);
		costs.Multiply(multiplier);

		return costs;
	}

	/// <summary>
	/// Returns the union of the tiles of every current expansion candidate.
	/// </summary>
	public IEnumerable<GridPosition> GetExpansionTilesToKeepFree()
	{
		var tiles = new HashSet<GridPosition>();
		var quads = GetPossibleExpansionQuads();
		foreach (var quad in quads)
		{
			foreach (var tile in GetTilesInQuad(quad.x, quad.y))
				tiles.Add(tile);
		}

		return tiles;
	}

	//expensive so we only do it once on first map load
	protected void GenerateQuadTiles(GridPosition mapSize)
	{
		state.tileToQuad = new GridPosition[mapSize.x, mapSize.y];

		// One noise map for each parity of the quad coordinates, picked by |x|%2 and |y|%2. Quads
		// that touch, diagonally included, differ in at least one parity and so read different
		// maps.
		var perlinMaps = new PerlinContainer[2, 2];
		for (var x = 0; x < 2; x++)
		{
			for (var y = 0; y < 2; y++)
			{
				perlinMaps[x, y] = new PerlinContainer
				{
					map = PerlinGenerator.GeneratePerlinMap(mapSize.x, mapSize.y, (int)NumericConstants.QuadRandomPerlinFreq, null),
				};

				perlinMaps[x, y].map = PerlinGenerator.NormalizeMap(mapSize.x, mapSize.y, perlinMaps[x, y].map);
			}
		}

		// Visits only tiles inside an original rectangle, each once.
		for (int x = 0; x < quadCount.x; x++)
		{
			for (int y = 0; y < quadCount.y; y++)
			{
				var quad = origQuads[x, y];
				for (int x2 = quad.botLeft.x; x2 <= quad.topRight.x; x2++)
				{
					for (int y2 = quad.botLeft.y; y2 <= quad.topRight.y; y2++)
					{
						CalcAndDesignateTile(x2, y2, quad, perlinMaps);
					}
				}
			}
		}
	}

	/// <summary>
	/// Lists the quads that may claim a tile. A tile on an edge of its rectangle competes with the
	/// quad across that edge, and a corner tile also with the diagonal quad, unless the neighbour
	/// would lie off the grid. An interior tile has only its own quad.
	/// </summary>
	protected void CalcAndDesignateTile(int x, int y, OrigQuad quad, PerlinContainer[,] perlinMaps)
	{
		var competingQuads = new List<OrigQuad>();
		var realCoordX = quad.coords.x + centerQuadIndex.x;
		var realCoordY = quad.coords.y + centerQuadIndex.y;
		bool left = (x == quad.botLeft.x) && realCoordX > 0;
		bool right = (x == quad.topRight.x) && realCoordX < (quadCount.x - 1);
		bool top = (y == quad.topRight.y) && realCoordY < (quadCount.y - 1);
		bool bot = (y == quad.botLeft.y) && realCoordY > 0;

		// List order sets priority: the row above first, then the right neighbour, the own quad,
		// the left neighbour and the row below.
		if (top)
		{
			if (right)
				competingQuads.Add(origQuads[realCoordX + 1, realCoordY + 1]);

			competingQuads.Add(origQuads[realCoordX, realCoordY + 1]);

			if (left)
				competingQuads.Add(origQuads[realCoordX - 1, realCoordY + 1]);
		}

		if (right)
			competingQuads.Add(origQuads[realCoordX + 1, realCoordY]);

		competingQuads.Add(quad);

		if (left)
			competingQuads.Add(origQuads[realCoordX - 1, realCoordY]);

		if (bot)
		{
			if (right)
				competingQuads.Add(origQuads[realCoordX + 1, realCoordY - 1]);
			
			competingQuads.Add(origQuads[realCoordX, realCoordY - 1]);
			
			if (left)
				competingQuads.Add(origQuads[realCoordX - 1, realCoordY - 1]);
		}

		CalcAndDesignateTile(x, y, quad, competingQuads, perlinMaps);
	}

	/// <summary>
	/// Walks the candidates in order and gives the tile to the first whose noise value plus a bias
	/// reaches 0.5. The own quad adds QuadRandomMaxBias and the others subtract it; if none reaches
	/// 0.5, the last candidate takes the tile. For a right-edge tile the list is [right neighbour,
	/// own], so the neighbour wins only if its value minus the bias is at least 0.5. An interior
	/// tile always stays in its own quad.
	/// </summary>
	protected void CalcAndDesignateTile(int x, int y, OrigQuad origQuad, List<OrigQuad> competingQuads, PerlinContainer[,] perlinMaps)
	{
		OrigQuad lastQuad = null;
		foreach (OrigQuad quadCandidate in competingQuads)
		{
			var perlinMap = perlinMaps[Mathf.Abs(quadCandidate.coords.x) % 2, Mathf.Abs(quadCandidate.coords.y) % 2];
			if (perlinMap.map[x, y] + (quadCandidate.coords == origQuad.coords ? NumericConstants.QuadRandomMaxBias : -NumericConstants.QuadRandomMaxBias) >= 0.5f)
			{
				DesignateTileToQuad(x, y, quadCandidate);
				return;
			}
			lastQuad = quadCandidate;
		}

		DesignateTileToQuad(x, y, lastQuad);
	}

	protected void DesignateTileToQuad(int x, int y, OrigQuad quadToDesignate)
	{
		// Stores signed quad coordinates, not array indices.
		state.tileToQuad[x, y] = quadToDesignate.coords;
	}

	/// <summary>
	/// distance is the Chebyshev distance and steps the Manhattan distance of the quad from the
	/// center, so (-2,1) gives 2 and 3.
	/// </summary>
	protected void GetDistanceFromCenter(GridPosition quad, out int distance, out int steps)
	{
		var quadX = Mathf.Abs(quad.x);
		var quadY = Mathf.Abs(quad.y);

		distance = Mathf.Max(quadX, quadY);
		steps = quadX + quadY;
	}
}
