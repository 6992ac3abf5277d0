/*
 * Ships harvester output to importers by spawning transporter units that follow a flow field
 * toward the importers' input tiles, and unloads those units on arrival. Simulate drives
 * everything each frame, in this order: it applies harvester and transporter registrations and
 * rebuilds the importer targets and flow field when dirty. It then spawns transporters for one
 * harvester per check interval and checks arrivals. Importer adds and removes, enable changes on
 * importer objects and changes to this system's blocker map only set importersDirty; the rebuild
 * happens in the next Simulate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo {
	public class HarvesterTransportSystem {
		protected MapInstance map;
		protected HashSet<MapObjectComponentResourceHarvester> harvesters;
		protected HashSet<UnitComponentTransporter> transporters;

		protected HashSet<MapObjectComponentImporter> importers;
		protected HashSet<MapObject> importerObjs;
		protected HashSet<GridPosition> importerInputs;

		/// <summary>
		/// Harvester and transporter events are routed through these registers, which hold the
		/// Add/Remove handlers; Simulate calls CallHandlers on both each frame before the sets are
		/// used.
		/// </summary>
		protected DelayedAddRegister<MapObjectComponentResourceHarvester> harvestersRegister;
		protected DelayedAddRegister<UnitComponentTransporter> transporterRegister;

		protected float timeToCheck;
		/// <summary>
		/// Round-robin cursor: the harvester to serve on the next transport check, or null to start
		/// again from the first harvester in set order.
		/// </summary>
		protected MapObjectComponentResourceHarvester nextHarvester;
		protected bool importersDirty;
		protected EntityFilterType entityFilter;

		protected BlockedTilesInstance blockedTilesInstance;
		protected FlowFieldMetadata flowFieldMetadata;
		protected State.FlowFieldMetadataState flowFieldMetadataState;

		protected WarningComponentHolder<MapObjectComponentImporter> importerWarnings;
		protected string noAccessWarningMessage;

		public HarvesterTransportSystem(MapInstance map) {
			this.harvesters = new HashSet<MapObjectComponentResourceHarvester>();
			this.transporters = new HashSet<UnitComponentTransporter>();
			this.importers = new HashSet<MapObjectComponentImporter>();
			this.importerObjs = new HashSet<MapObject>();
			this.importerInputs = new HashSet<GridPosition>();

			this.importersDirty = true;
			importerWarnings = new WarningComponentHolder<MapObjectComponentImporter>();

			this.map = map;
			this.noAccessWarningMessage = TextUtils.GetText("objwarnings.importer-no-access");

			this.harvestersRegister = new DelayedAddRegister<MapObjectComponentResourceHarvester>(AddHarvester, RemoveHarvester);
			this.transporterRegister = new DelayedAddRegister<UnitComponentTransporter>(AddTransporter, RemoveTransporter);

			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentResourceHarvester>(this.harvestersRegister.ObjectAdded, this.harvestersRegister.ObjectRemoved);
			map.UnitsManager.RegisterComponentHandler<UnitComponentTransporter>(this.transporterRegister.ObjectAdded, this.transporterRegister.ObjectRemoved);

			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentImporter>(AddImporter, RemoveImporter);

			map.DisableSystem.onObjectEnabled += EnabledStatusChanged;
			map.DisableSystem.onObjectDisabled += EnabledStatusChanged;

			this.entityFilter = TypesManager.Instance.GetByKey<EntityFilterType>("block-transporter");

			// Only a change to the blocker map this system uses forces a rebuild. Before the first
			// Simulate, blockedTilesInstance is null and these events are ignored, but
			// importersDirty already starts true.
			PubsubManager.Instance.onBlockerMapChanged += blockMapId =>
			{
				if (blockedTilesInstance != null && blockedTilesInstance.id == blockMapId)
				{
					this.importersDirty = true;
				}
			};
		}

		public void Simulate(float deltaTime, float unscaledTime) {
			if(TakeoffManager.IsCityInAir) return;

			// The blocker map is fetched on the first frame and must exist before
			// CalculateImporterPositions indexes into it.
			if (blockedTilesInstance == null) {
				this.blockedTilesInstance = map.BlockedTilesManager.GetOrCreateBlockerMap(this.entityFilter);
			}

			this.harvestersRegister.CallHandlers();
			this.transporterRegister.CallHandlers();

			if (this.importersDirty) {
				this.CalculateImporterPositions();
				this.importersDirty = false;
			}

			// Spawning runs at most once per TempHarvesterCheckInterval, while arrival checks run
			// every frame.
			this.timeToCheck -= deltaTime;
			if (this.timeToCheck <= 0) {
				SimulateHarvesterTransport();
				this.timeToCheck = NumericConstants.TempHarvesterCheckInterval; // no mash pls
			}

			CheckTransportersArrival();
		}

		protected void AddHarvester(MapObjectComponentResourceHarvester obj) {
			this.harvesters.Add(obj);
		}

		protected void RemoveHarvester(MapObjectComponentResourceHarvester obj) {
			this.harvesters.Remove(obj);
			// Clearing the cursor makes the next transport check start from the first harvester
			// instead of looking for one that is gone.
			if (this.nextHarvester == obj) {
				this.nextHarvester = null;
			}
		}

		protected void AddTransporter(UnitComponentTransporter obj) {
			this.transporters.Add(obj);
		}

		protected void RemoveTransporter(UnitComponentTransporter obj) {
			this.transporters.Remove(obj);
		}

		protected void AddImporter(MapObjectComponentImporter obj) {
			this.importersDirty = true;
			this.importers.Add(obj);
			this.importerObjs.Add(obj.MapObject);
		}

		protected void RemoveImporter(MapObjectComponentImporter obj) {
			this.importersDirty = true;
			this.importers.Remove(obj);
			this.importerObjs.Remove(obj.MapObject);
		}

		protected void CalculateImporterPositions() {
			this.importerInputs.Clear();
			foreach (var importer in this.importers) {
				var enabled = map.DisableSystem.IsObjectEnabled(importer.MapObject);
				var anyPositionPassable = false;
				foreach (var position in importer.GetInputPositions()) {
					// A passable tile counts for reachability even when the importer is disabled,
					// so being off does not trigger the no-access warning, but only enabled
					// importers contribute target tiles.
					if (!this.blockedTilesInstance.blockedTiles[position.x, position.y]) {
						anyPositionPassable = true;
						if(enabled){
							this.importerInputs.Add(position);
						}
					}
				}

				if(!anyPositionPassable){
					importerWarnings.AddWarning(
						importer.MapObject, 
						importer, 
						new MapObjectWarningData("noaccess", "warningicon_warning", () => this.noAccessWarningMessage));
				} else {
					importerWarnings.RemoveWarning(importer.MapObject, importer);
				}
			}

			// Sorting gives the same set of tiles the same list order whatever the HashSet order,
			// so the Equals check below compares like with like.
			var newFlowFieldMetadataState = new State.FlowFieldMetadataState(entityFilter.Id, 
	        	new List<GridPosition>(this.importerInputs.OrderBy(x => x)));
    		var newFlowFieldMetadata = new FlowFieldMetadata(newFlowFieldMetadataState);

    		// The flow field is replaced only when the target set changed: the old one is removed
    		// from the manager, and the new one is requested through GetOrCreateFlowField when
    		// transporters spawn.
    		if(!newFlowFieldMetadata.Equals(flowFieldMetadata)){
    			if(flowFieldMetadata != null){
    				map.FlowFieldsManager.RemoveFlowField(flowFieldMetadata);
    			}

    			flowFieldMetadataState = newFlowFieldMetadataState;
    			flowFieldMetadata = newFlowFieldMetadata;
    		}


			// Every existing transporter drops its old move task and, if any target tile remains,
			// gets a fresh one bound to the current metadata state; with no targets it is left
			// with no move task.
			foreach (var transporter in this.transporters) {
				var unit = transporter.Unit;

				var moveTask = transporter.Unit.GetComponentOfType<UnitComponentFlowFieldMoveTask>();
				if(moveTask != null){
					unit.RemoveComponent(moveTask);
				}
				
				if(this.importerInputs.Count == 0){
					continue;
				}
				
				unit.AddComponent(new State.UnitComponentFlowFieldMoveTaskState(
					this.flowFieldMetadataState, -1
				));
			}
		}

		protected void CheckTransportersArrival() {
			foreach (var transporter in this.transporters) {
				// A transporter is delivered only when its tile is an importer input and some
				// importer's object has a squared distance below 1 to the transporter's center;
				// the whole inventory is handed over and the unit removed.
				var pos = transporter.MapEntity.CenterPosition.ToGridPosition();
				if (importerInputs.Contains(pos)) {
					foreach (var importer in importers) {
						if (importer.MapObject.GetDistanceSquared(transporter.MapEntity.CenterPosition) < 1) {
							importer.InputItemsArrived(transporter.TotalInventory);
							map.UnitsManager.RemoveObject(transporter.Unit);
							break;
						}
					}
				}
			}
		}

		protected void SimulateHarvesterTransport() {
			if(SystemsManager.Instance.pauseTransport) return;
			if (this.importerInputs.Count == 0) return;
			// One harvester is served per call: the loop finds nextHarvester (or takes the first
			// when it is null), processes it, stores the following harvester and returns. Example:
			// with H1, H2, H3 and a null cursor, calls serve H1, H2, then H3; after H3 the loop
			// ends with the cursor null, so H1 comes next.
			var foundCurrentHarvester = false;
			foreach (var harvester in this.harvesters) {
				if (foundCurrentHarvester) {
					nextHarvester = harvester;
					return;
				}

				if (harvester == nextHarvester || nextHarvester == null) {
					nextHarvester = null;
					foundCurrentHarvester = true;

					// The items are snapshotted so the loop does not enumerate the inventory that
					// SendFromOutput draws from.
					var harvesterItemsListCopy = harvester.OutputInventory.Items.ToArray();

					foreach (var item in harvesterItemsListCopy) {
						var amount = item.Amount;
						var itemType = item.ItemType;
						var max = amount;
						max = harvester.SendFromOutput(itemType, max);

						var transporterUnitType = TypesManager.Instance.GetByKey<UnitType>("unit-transporter");

						var flowField = map.FlowFieldsManager.GetOrCreateFlowField(flowFieldMetadata, out var flowFieldId);

						// Spawn on the output tile nearest an importer along the flow field; tiles
						// whose distance is 0 or less are left out.
						var corner = harvester.GetOutputPositions()
							.Where(x => flowField.GetDistance(x.x, x.y) > 0)
							.OrderBy(x => flowField.GetDistance(x.x, x.y))
							.FirstOrDefault();
						if (corner == null) { // fallback in case no output position reaches an importer
							Utils.LogException("Harvester has no valid output position - " + harvester.MapObject.DebugName);
							// Fallback spawn tile: the nearest orthogonal neighbor of the
							// harvester's center where no blocker carries a tag that blocks
							// transporters.
							corner = new MapSearcher(this.map.Size)
							.SetAllowDiagonal(false)
							.SetValidFunc((x, y) => CanSpawnUnit(new GridPosition(x, y), this.map, transporterUnitType))
							.GetClosestValidNeighbor(harvester.MapEntity.CenterPosition.ToGridPosition());
						}

						var unitState = transporterUnitType.CreateUnitState(corner.ToWorldCenter());

						unitState.AddComponentState(new State.UnitComponentFlowFieldMoveTaskState(
							this.flowFieldMetadataState, -1
						));

						var inventory = new State.InventoryState();
						var inventoryComp = new Inventory(inventory, null);
						inventoryComp.AddItem(itemType, max);
						unitState.AddComponentState(new State.UnitComponentTransporterState(inventory));

						var unit = this.map.UnitsManager.AddObject(unitState);

						if (unit != null) {
							unit.SetFacing(flowField.GetDirection(corner.x, corner.y), float.MaxValue);

							amount -= max;
							if (amount == 0) break;
						}
					}
				}
			}
		}

		protected bool CanSpawnUnit(GridPosition pos, MapInstance map, UnitType unitType) {
			// A tile is rejected if any blocker in it holds any of the unit type's BlockedByTags;
			// a tile with no blockers, or a type with no tags, is accepted.
			foreach (var blocker in map.GetPossibleBlockersInTile(pos)) {
				foreach (var tag in unitType.BlockedByTags) {
					if (blocker.HasTag(tag)) {
						return false;
					}
				}
			}
			return true;
		}

		protected void EnabledStatusChanged(MapObject obj) {
			// Enable changes matter only for importer objects, because CalculateImporterPositions
			// leaves out the inputs of disabled importers.
			if (this.importerObjs.Contains(obj)) {
				this.importersDirty = true;
			}
		}
	}
}
