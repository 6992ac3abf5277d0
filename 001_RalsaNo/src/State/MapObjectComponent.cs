/*
 * Serializable state records for components attached to map objects and units, plus the inventory
 * records they share. Each concrete state overrides CreateComponent to build the matching live
 * component from itself and its owning entity. Map-object states require a MapObject and unit
 * states require a Unit. For any other entity, the method logs a LoggedException naming the
 * entity's type and returns null instead of throwing, so callers must handle a null result. Every
 * typed state inherits from TypedMapEntityComponentState, which saves its config path and key as
 * integer ids through StringCacher.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo.State {
[Serializable]
public class MapObjectComponentFloorState : MapObjectComponentState {
	public MapObjectComponentFloorState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		// A null obj also fails this is-check, and obj.GetType() then throws a
		// NullReferenceException before anything is logged; the same holds for every
		// CreateComponent below.
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			// The live component receives this state object itself, not a copy, together with the
			// cast owner.
			return new MapObjectComponentFloor(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentGlobalStorageState : MapObjectComponentState {
	public MapObjectComponentGlobalStorageState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentGlobalStorage(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentHidesTagsState : MapObjectComponentState {
	public MapObjectComponentHidesTagsState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentHidesTags(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentImporterState : MapObjectComponentState {
	public Dictionary<int,bool> allowedItems;
	public bool defaultAllow;

	/// <summary>
	/// A fresh importer has no per-item entries and defaultAllow set to true.
	/// </summary>
	public MapObjectComponentImporterState(InstanceComponentData data) : base(data) {
		defaultAllow = true;
		allowedItems = new Dictionary<int,bool>();
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentImporter(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentItemDistributorState : MapObjectComponentState {
	public MapObjectComponentItemDistributorState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentItemDistributor(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentItemReceiverState : MapObjectComponentState {
	public MapObjectComponentItemReceiverState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentItemReceiver(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentLauncherState : MapObjectComponentState {
	public MapObjectComponentLauncherState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentLauncher(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentNeedsPowerState : MapObjectComponentState {
	public MapObjectComponentNeedsPowerState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentNeedsPower(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentPowerDistState : MapObjectComponentState {
	public MapObjectComponentPowerDistState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentPowerDist(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentProductionState : MapObjectComponentState {
	public ProductionElement.State currentProductionState;
	public InventoryState outputInventory;
	public InventoryState inputInventory;
	public int selectedTypeId;

	/// <summary>
	/// A fresh production state gets its own empty input and output inventories, a new production
	/// element state and a selectedTypeId of -1.
	/// </summary>
	public MapObjectComponentProductionState(InstanceComponentData data) : base(data) {
		currentProductionState = new ProductionElement.State();
		outputInventory = new InventoryState();
		inputInventory = new InventoryState();
		selectedTypeId = -1;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentProduction(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentRailCrossingState : MapObjectComponentState {
	public MapObjectComponentRailCrossingState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentRailCrossing(this, (MapObject)obj);
		}
	}
}
/// <summary>
/// Refers to a component by two uint ids, component id and object id, rather than by an object
/// reference, so the link can be written to a save.
/// </summary>
[Serializable]
public class MapObjectComponentRefState {
	public uint componentId;
	public uint objectId;

	public MapObjectComponentRefState(uint componentId, uint objectId) {
		this.componentId = componentId;
		this.objectId = objectId;
	}
}
/// <summary>
/// Inherits the production fields, so a harvester starts with the same empty inventories and
/// selectedTypeId of -1; importerRef is not set by the constructor and stays null until assigned.
/// </summary>
[Serializable]
public class MapObjectComponentResourceHarvesterState : MapObjectComponentProductionState {
	public MapObjectComponentRefState importerRef;

	public MapObjectComponentResourceHarvesterState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentResourceHarvester(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentResourceState : MapObjectComponentState {
	public int count;
	public int startAmount;

	/// <summary>
	/// Both counters start at -1 rather than 0 in a freshly constructed state.
	/// </summary>
	public MapObjectComponentResourceState(InstanceComponentData data) : base(data) {
		count = -1;
		startAmount = -1;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentResource(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentRuinStoreState : MapObjectComponentState {
	public Dictionary<string,List<int>> entriesPerSet;
	public Dictionary<string,int> chargesPerSet;

	/// <summary>
	/// entriesPerSet starts null while chargesPerSet starts empty, so code reading a fresh state
	/// must null-check entriesPerSet but can look up chargesPerSet directly.
	/// </summary>
	public MapObjectComponentRuinStoreState(InstanceComponentData data) : base(data) {
		entriesPerSet = null;
		chargesPerSet = new Dictionary<string,int>();
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentRuinStore(this, (MapObject)obj);
		}
	}
}
/// <summary>
/// Adds nothing to the typed base and only groups the map object component states under one
/// abstract type.
/// </summary>
[Serializable]
public abstract class MapObjectComponentState : TypedMapEntityComponentState {
	protected MapObjectComponentState(InstanceComponentData data) : base(data) {}
}
[Serializable]
public class MapObjectComponentStorageState : MapObjectComponentState {
	public Dictionary<int,bool> allowedItems;
	public bool defaultAllow;
	public InventoryState inventory;

	/// <summary>
	/// Like the importer, a fresh storage starts with no per-item entries and defaultAllow set to
	/// true, and it also owns an empty inventory.
	/// </summary>
	public MapObjectComponentStorageState(InstanceComponentData data) : base(data) {
		defaultAllow = true;
		allowedItems = new Dictionary<int,bool>();
		inventory = new InventoryState();
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentStorage(this, (MapObject)obj);
		}
	}

	/// <summary>
	/// Runs after loading; saves written before this field existed yield a null inventory, which is
	/// replaced with an empty one.
	/// </summary>
	[OnDeserialized]
	void OnDeserializedMethod(StreamingContext context) {
		if (inventory == null) {
			// compatibility for older saved games
			this.inventory = new InventoryState();
		}
	}
}
[Serializable]
public class MapObjectComponentTransportState : MapObjectComponentState {
	public List<GridPosition> destinations;

	/// <summary>
	/// Destinations start null, not as an empty list.
	/// </summary>
	public MapObjectComponentTransportState(InstanceComponentData data) : base(data) {
		destinations = null;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentTransport(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentUnderConstructionState : MapObjectComponentState {
	public int constructionTypeId;
	public float progress;
	public bool started;
	public InventoryState inputInventory;

	/// <summary>
	/// The construction site is built from a subcomponent list and a construction type, not from
	/// config data. The InstanceComponentData it creates sets only subComponents, so configPath and
	/// key are left at that object's defaults. construction must be non-null because its Id is read
	/// here.
	/// </summary>
	public MapObjectComponentUnderConstructionState(List<GameComponentState> components, ConstructionType construction) : base(new InstanceComponentData(){ subComponents = components }) {
		this.constructionTypeId = construction.Id;
		this.progress = 0.0f;
		this.started = false;
		inputInventory = new InventoryState();
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentUnderConstruction(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentUpkeepState : MapObjectComponentState {
	public InventoryState inputInventory;
	public ProductionElement.State currentProductionState;
	public bool assignedMet;
	public bool isPlayerDeactivated;

	/// <summary>
	/// Upkeep starts not met and not deactivated by the player, with an empty input inventory.
	/// </summary>
	public MapObjectComponentUpkeepState(InstanceComponentData data) : base(data) {
		inputInventory = new InventoryState();
		currentProductionState = new ProductionElement.State();
		isPlayerDeactivated = false;
		assignedMet = false;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentUpkeep(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentWallState : MapObjectComponentState {
	public MapObjectComponentWallState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentWall(this, (MapObject)obj);
		}
	}
}
[Serializable]
public class MapObjectComponentWinShieldState : MapObjectComponentState {
	public float progress;

	/// <summary>
	/// Shield progress starts at 0.
	/// </summary>
	public MapObjectComponentWinShieldState(InstanceComponentData data) : base(data) {
		progress = 0.0f;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentWinShield(this, (MapObject)obj);
		}
	}
}
/// <summary>
/// Shared base for all typed map and unit component states. It receives the config path, key and
/// subcomponents from InstanceComponentData and passes only the subcomponents up to its own base.
/// </summary>
[Serializable]
public abstract class TypedMapEntityComponentState : MapEntityComponentState {
	/// <summary>
	/// configPath and key are not written directly; configId and keyId below carry them through
	/// serialization.
	/// </summary>
	[NonSerialized]
	public string configPath;
	[NonSerialized]
	public string key;

	int configId;
	int keyId;

	protected TypedMapEntityComponentState(InstanceComponentData data) : base(data.subComponents) {
		this.configPath = data.configPath;
		this.key = data.key;
	}

	/// <summary>
	/// Runs just before writing and converts both strings into ids from StringCacher.instance. That
	/// instance must exist at save time, and the same mapping must exist at load time for the
	/// strings to come back unchanged.
	/// </summary>
	[OnSerializing]
	void OnSerializingMethod(StreamingContext ctx) {
		configId = StringCacher.instance.GetIdForString(configPath);
		keyId = StringCacher.instance.GetIdForString(key);
	}

	/// <summary>
	/// Runs after reading and turns the stored ids back into strings through the same StringCacher
	/// instance.
	/// </summary>
	[OnDeserialized]
	void OnDeserializedMethod(StreamingContext context) {
		this.configPath = StringCacher.instance.GetStringFromId(configId);
		this.key = StringCacher.instance.GetStringFromId(keyId);
	}
}
/// <summary>
/// Base for the AI-driven unit states, holding references to the current attack task and move task
/// components.
/// </summary>
[Serializable]
public abstract class UnitComponentAiBaseState : UnitComponentState {
	public MapEntityComponentRefState attackTask;
	public MapEntityComponentRefState moveTask;

	protected UnitComponentAiBaseState(InstanceComponentData data) : base(data) {}
}
[Serializable]
public class UnitComponentChaseTaskState : UnitComponentState {
	public MapEntityComponentRefState targetRef;
	public float range;

	/// <summary>
	/// Built from a new, empty InstanceComponentData rather than config data. The same holds for
	/// the flow-field, move, player-move, raid and transporter task states below.
	/// </summary>
	public UnitComponentChaseTaskState(MapEntityComponentRefState targetRef, float range) : base(new InstanceComponentData()) {
		this.targetRef = targetRef;
		this.range = range;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is Unit)) {
			Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new UnitComponentChaseTask(this, (Unit)obj);
		}
	}
}
[Serializable]
public class UnitComponentDefensiveAiState : UnitComponentAiBaseState {
	public WorldPosition homePosition;

	public UnitComponentDefensiveAiState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is Unit)) {
			Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new UnitComponentDefensiveAi(this, (Unit)obj);
		}
	}
}
[Serializable]
public class UnitComponentFlowFieldMoveTaskState : UnitComponentState {
	public FlowFieldMetadataState flowFieldMetadata;
	public float maxSpeed;

	/// <summary>
	/// maxSpeed defaults to -1 when the caller passes none.
	/// </summary>
	public UnitComponentFlowFieldMoveTaskState(FlowFieldMetadataState flowFieldMetadata, float maxSpeed = -1) : base(new InstanceComponentData()) {
		this.flowFieldMetadata = flowFieldMetadata;
		this.maxSpeed = maxSpeed;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is Unit)) {
			Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new UnitComponentFlowFieldMoveTask(this, (Unit)obj);
		}
	}
}
[Serializable]
public class UnitComponentMoveTaskState : UnitComponentState {
	public WorldPosition dest;

	public UnitComponentMoveTaskState(WorldPosition dest) : base(new InstanceComponentData()) {
		this.dest = dest;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is Unit)) {
			Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new UnitComponentMoveTask(this, (Unit)obj);
		}
	}
}
/// <summary>
/// Holds the same three command fields as UnitComponentPlayerControlledState but builds a different
/// live component.
/// </summary>
[Serializable]
public class UnitComponentPlayerCharacterControllerState : UnitComponentAiBaseState {
	public WorldPosition commandMoveDest;
	public MapEntityComponentRefState commandAttackTarget;
	public bool moveAttack;

	public UnitComponentPlayerCharacterControllerState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is Unit)) {
			Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new UnitComponentPlayerCharacterController(this, (Unit)obj);
		}
	}
}
[Serializable]
public class UnitComponentPlayerControlledState : UnitComponentAiBaseState {
	public WorldPosition commandMoveDest;
	public MapEntityComponentRefState commandAttackTarget;
	public bool moveAttack;

	public UnitComponentPlayerControlledState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is Unit)) {
			Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new UnitComponentPlayerControlled(this, (Unit)obj);
		}
	}
}
[Serializable]
public class UnitComponentPlayerMoveTaskState : UnitComponentState {
	public UnitComponentPlayerMoveTaskState() : base(new InstanceComponentData()) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is Unit)) {
			Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new UnitComponentPlayerMoveTask(this, (Unit)obj);
		}
	}
}
[Serializable]
public class UnitComponentRaidAiState : UnitComponentAiBaseState {
	public uint groupId;

	/// <summary>
	/// Only the group id is stored; the attack and move task references from the AI base start
	/// unset.
	/// </summary>
	public UnitComponentRaidAiState(uint groupId) : base(new InstanceComponentData()) {
		this.groupId = groupId;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is Unit)) {
			Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new UnitComponentRaidAi(this, (Unit)obj);
		}
	}
}
[Serializable]
public abstract class UnitComponentState : TypedMapEntityComponentState {
	protected UnitComponentState(InstanceComponentData data) : base(data) {}
}
[Serializable]
public class UnitComponentTransporterState : UnitComponentState {
	public InventoryState storageInventory;
	/// <summary>
	/// Marked NonSerialized, so the importer reference is not saved and is null after loading.
	/// </summary>
	[NonSerialized]
	public MapObjectComponentRefState importerRef;

	/// <summary>
	/// The given inventory is stored by reference, so the state and the caller share one
	/// InventoryState.
	/// </summary>
	public UnitComponentTransporterState(InventoryState inventory) : base(new InstanceComponentData()) {
		this.storageInventory = inventory;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is Unit)) {
			Debug.LogException(new LoggedException("Creating UnitComponent without a unit but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new UnitComponentTransporter(this, (Unit)obj);
		}
	}
}

/// <summary>
/// Item records keyed by an int; the parameterless constructor always creates the dictionary.
/// </summary>
[Serializable]
public class InventoryState {
	public Dictionary<int,ItemInstanceState> items;
	public bool ignoreGlobals; // if set the inventory can not be emptied into the global inventory

	public InventoryState() {
		this.items = new Dictionary<int,ItemInstanceState>();
	}

	/// <summary>
	/// Chains to the parameterless constructor first, so items is never null whichever constructor
	/// is used.
	/// </summary>
	public InventoryState(bool ignoreGlobals) : this() {
		this.ignoreGlobals = ignoreGlobals;
	}
}

/// <summary>
/// A single stack of items: a type id and an amount, stored exactly as passed.
/// </summary>
[Serializable]
public class ItemInstanceState {
	public int typeId;
	public int amount;

	public ItemInstanceState(int typeId, int amount) {
		this.typeId = typeId;
		this.amount = amount;
	}
}
}
