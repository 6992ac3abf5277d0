/*
 * Defines scripted actions that a script event can trigger. Each is built from a ConfigEntity and
 * run through PerformAction against the SystemsManager. Liftoff starts the takeoff animation on
 * the displayed map's flight display. SetCamera builds its CameraMoveData once at construction and
 * hands it to the camera script on each run. SpawnUnit expands its configured spawn points into
 * individual units, each with a random delay and position offset, and releases them frame by frame
 * from a coroutine on CoroutineRunner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class ScriptActionLiftoff : IScriptPlayAction
	{
		public ScriptActionLiftoff(ConfigEntity config)
		{
		}

		public void PerformAction(SystemsManager systemsManager)
		{
			systemsManager.MapManager.DisplayedMapScript.FlightDisplay.AnimateTakeoff();
		}
	}

	public class ScriptActionSetCamera : IScriptPlayAction
	{
		public CameraMoveData moveData;

		public ScriptActionSetCamera(ConfigEntity config)
		{
			moveData = new CameraMoveData(config);
		}

		public void PerformAction(SystemsManager systemsManager)
		{
			systemsManager.CameraScript.StartMoveAction(moveData);
		}

		public override string ToString()
		{
			return "ScriptActionSetCamera\n" + moveData.ToString();
		}
	}

	public class ScriptActionSpawnUnit : IScriptPlayAction
	{
		public Dictionary<string /* UnitType key */, Vector3[] /* x,y pos, z count */> spawns;
		public bool isRaid;
		public float timeSpread;
		public float distanceSpread;

		public ScriptActionSpawnUnit(ConfigEntity config)
		{
			var spawnConfig = config.GetChild("spawns");

			spawns = new Dictionary<string, Vector3[]>();
			foreach (string key in spawnConfig.ChildNames)
			{
				// Each child of "spawns" is a list of entries, and each entry is parsed into one
				// Vector3.
				spawns[key] = spawnConfig.GetValue<List<object>>(key).Select(x => ConfigUtils.ParseConfigValue<Vector3>(x)).ToArray();
			}

			// Defaults: units spawn as raiders, with no time spread and within a radius of 1.
			isRaid = config.GetValueOrDefault<bool>("raid", true);
			timeSpread = config.GetValueOrDefault<float>("time-spread", 0f);
			distanceSpread = config.GetValueOrDefault<float>("distance-spread", 1f);
		}

		public void PerformAction(SystemsManager systemsManager)
		{
			// Returns immediately; the spawning runs in later frames.
			CoroutineRunner.Instance.StartCoroutine(SpreadCoroutine());
		}

		protected IEnumerator SpreadCoroutine()
		{
			// Each entry pairs a spawn delay with the unit type and exact position.
			var spawnByTime = new List<KeyValuePair<float, KeyValuePair<UnitType, WorldPosition>>>();
			MapInstance map = SystemsManager.Instance.MapManager.CityMap;
			foreach (var kvp in spawns)
			{
				UnitType unitType = TypesManager.GetByKeyWithNull<UnitType>(kvp.Key);
				foreach (var location in kvp.Value)
				{
					// The z component rounds to a count of at least one: z = 2.6 spawns 3 units,
					// and z = 0 still spawns 1.
					int spawnCount = Mathf.Max(1, Mathf.RoundToInt(location.z));
					GridPosition startGridPos = WorldPosition.FromVector2(location).ToGridPosition();

					for (int i = 0; i < spawnCount; i++)
					{
						// insideUnitCircle gives a point within radius 1, so every unit lands
						// within distanceSpread of its configured point.
						Vector2 diff = UnityEngine.Random.insideUnitCircle * distanceSpread;
						WorldPosition spawnPos = WorldPosition.FromVector2((Vector2)location + diff);

						spawnByTime.Add(new KeyValuePair<float, KeyValuePair<UnitType, WorldPosition>>(RandomGenerator.StaticRandomValue() * timeSpread, new KeyValuePair<UnitType, WorldPosition>(unitType, spawnPos)));
					}
				}
			}

			// Sorting ascending by delay lets the loop below look only at the head of the list.
			spawnByTime.Sort((x, y) => x.Key.CompareTo(y.Key));
			float time = 0f;
			bool playedAudio = false;

			while (spawnByTime.Count > 0)
			{
				// Releases every spawn whose delay has elapsed. Time advances by
				// simulationFrameTime per yielded frame, so with timeSpread 0 all units appear in
				// the first pass, before any yield.
				while (spawnByTime.Count > 0 && spawnByTime[0].Key <= time)
				{
					var spawn = spawnByTime[0];
					DoSpawn(map, spawn.Value);
					spawnByTime.RemoveAt(0);

					// Only the first unit spawned by this action plays its appear sound.
					if (!playedAudio)
					{
						AudioManager.PlayClipAtCamera(spawn.Value.Key.AppearSound);
						playedAudio = true;
					}
				}

				yield return null;
				time += SystemsManager.Instance.TimeManager.simulationFrameTime;
			}
		}

		protected void DoSpawn(MapInstance map, KeyValuePair<UnitType, WorldPosition> spawn)
		{
			var spawnPos = spawn.Value;
			var unitType = spawn.Key;

			State.UnitState unitState = unitType.CreateUnitState(spawnPos);
			Unit unit = map.UnitsManager.AddObject(unitState);

			// If AddObject returns null, that unit gets neither raid AI nor an appear effect.
			if (unit == null)
				return;
			if (isRaid)
			{
				// The AI components are copied to an array before removal, so none are removed
				// while the component query is still being enumerated. Raid AI then replaces them.
				unit.GetComponentsOfType<UnitComponentAiBase>().ToArray().Iterate(x =>
				{
					unit.RemoveComponent(x.ThisComponent);
				});
				unit.AddComponent(new State.UnitComponentRaidAiState(1));
			}

			// An empty AppearPrefab skips the lookup. The effect is placed at the unit's centre,
			// at the floor height of its grid cell.
			GameObject appearPrefab = string.IsNullOrEmpty(unitType.AppearPrefab) ? null : ResourceLoader<GameObject>.GetResource("Prefabs/Other", unitType.AppearPrefab);
			if (appearPrefab != null)
			{
				UnityEngine.Object.Instantiate(appearPrefab, unit.CenterPosition.ToVector3(unit.MapInstance.FloorHeightManager.GetHeight(unit.CenterPosition.ToGridPosition())), Quaternion.identity);
			}
		}
	}
}
