/*
 * A cart moves one graph node per tick and carries an inventory plus saved references to its
 * previous and next graph nodes. During a tick, SetDestination picks the next node. Simulate is
 * called repeatedly to slide the world position from the tick's start point toward that node's
 * tile center. EndTick snaps the cart onto that node and makes it the new start, after which
 * IsMoving is false until another destination is set. SetPosition keeps the yaw facing the
 * direction of travel while the cart moves.
 */
namespace RalsaNo {
  using System;
  using Infrastructure;
  using State;
  using UnityEngine;

  public class NewTransportCart : MapEntity {

    [Serializable]
    public class TransportCartState : MapEntityState {

      public InventoryState contents;

      /// <summary>
      /// The point where the current movement started; Simulate measures speed from it, and EndTick
      /// resets it.
      /// </summary>
      public WorldPosition moveStartWorldPosition;

      public MapObjectComponentRefState prevGraphNode;

      public MapObjectComponentRefState nextGraphNode;

      [NonSerialized] [Obsolete]
      public MapObjectComponentRefState sourceComponent;

      [NonSerialized, Obsolete]
      public GridPosition currentSourcePosition;

      [Obsolete]
      public GridPosition currentMovementDest;

      public TransportCartState(
        uint id, 
        InventoryState contents, 
        WorldPosition worldPosition, 
        MapObjectComponentGraphNodeBase nextGraphNode
      ) : base(id, worldPosition, new System.Collections.Generic.List<GameComponentState>()) {
        this.contents = contents;
        this.moveStartWorldPosition = worldPosition;
        this.nextGraphNode = nextGraphNode.GetObjectRef();
      }

    }

    protected Inventory contents;
    protected Vector3 eulerAngles;

    public MapObjectComponentGraphNodeBase PrevGraphNode {
      get;
      protected set;
    }

    public MapObjectComponentGraphNodeBase NextGraphNode {
      get;
      protected set;
    }

    public GridPosition PreviousGrid => PrevGraphNode?.NodePosition;

    public GridPosition NextGrid => NextGraphNode?.NodePosition;

    public Inventory Contents => contents;

    public bool IsMoving => PrevGraphNode != NextGraphNode;

    public override string Name => "";

    public override string PrefabName => "";

    public override Vector3 PrefabPosition => Vector3.zero;

    public override Vector3 EulerAngles => eulerAngles;

    public override IEntityDisplayDefinition Display => map.TransportSystem.CartDisplayDef;

    public new TransportCartState State => (TransportCartState) state;

    public NewTransportCart(
      TransportCartState state, 
      MapInstance map
    ) : base(state, map) {
      contents = new Inventory(state.contents);
      // States that lack node references are filled from the obsolete grid positions by looking up
      // a graph node in that tile. A missing next node is only logged, which leaves NextGraphNode
      // null.
      if (state.prevGraphNode == null) {
        state.prevGraphNode = GetGraphNodeInPos(state.currentSourcePosition)?.GetObjectRef();
      }

      if (state.nextGraphNode == null) {
        state.nextGraphNode = GetGraphNodeInPos(state.currentMovementDest)?.GetObjectRef();
        if (state.nextGraphNode == null) {
          Infrastructure.Utils.LogException(
            "Transport node loaded with no next graph node. Next pos: " + state.currentMovementDest
          );
        }
      }
      PrevGraphNode = state.prevGraphNode == null
        ? null
        : map.ObjectsManager
          .GetComponentFromRef<MapObjectComponentGraphNodeBase>(state.prevGraphNode);
      NextGraphNode = state.nextGraphNode == null
        ? null
        : map.ObjectsManager
          .GetComponentFromRef<MapObjectComponentGraphNodeBase>(state.nextGraphNode);
    }

    /// <summary>
    /// Returns the graph node component of the first object on the tile that has one, or null for a
    /// null position or when there is no match.
    /// </summary>
    private MapObjectComponentGraphNodeBase GetGraphNodeInPos(GridPosition pos) {
      if (pos == null) return null;
      foreach (var mapObject in map.ObjectsManager.GetObjectsInTile(pos)) {
        var graphNode = mapObject.GetComponentOfType<MapObjectComponentGraphNodeBase>();
        if (graphNode != null) return graphNode;
      }
      return null;
    }

    public void Simulate(float deltaTime, float tickTime) {
      if (IsMoving) {          
        var targetPosition = NextGrid.ToWorldCenter().ToVector2();
        var start = State.moveStartWorldPosition.ToVector2();
        var totalDistance = targetPosition - start;
        // The speed covers the whole start-to-target distance in one tickTime, and MoveTowards
        // stops at the target. Example: 2 units with a tickTime of 0.5 gives 4 per second, so a
        // deltaTime of 0.1 advances 0.4.
        var totalSpeed = totalDistance.magnitude / tickTime;
        var newPosition = Vector2.MoveTowards(
          State.worldPosition.ToVector2(), 
          targetPosition, 
          totalSpeed * deltaTime
        );
        SetPosition(WorldPosition.FromVector2(newPosition));
      }
    }

    public void EndTick() {
      State.prevGraphNode = State.nextGraphNode;
      PrevGraphNode = NextGraphNode;
      // PreviousGrid now names the node just reached, so the cart snaps to its tile center even if
      // Simulate stopped short of it.
      var newPos = PreviousGrid.ToWorldCenter();
      State.moveStartWorldPosition = newPos;
      SetPosition(newPos);
    }

    public void SetDestination(MapObjectComponentGraphNodeBase dest) {
      State.nextGraphNode = dest.GetObjectRef();
      NextGraphNode = dest;
    }

    public override void SetPosition(WorldPosition pos) {
      base.SetPosition(pos);
      if (IsMoving) {
        // The vector points from the target back to the start, so 180 degrees is added to face the
        // direction of travel; when the cart is not moving, the last rotation is kept.
        var vector = (State.moveStartWorldPosition.ToVector3(0) - NextGrid.ToWorldCenter().ToVector3(0));
        var angle = Vector3.SignedAngle(Vector3.forward, vector, Vector3.up);
        eulerAngles = new Vector3(0, angle + 180, 0);
      }
    }
  }
  
}
