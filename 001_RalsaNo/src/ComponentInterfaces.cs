/*
 * Declares the contracts that map entity components, inventories, connected display pieces and UI
 * slabs implement, so that systems can work through interfaces instead of concrete classes.
 * Component contracts are layered: IMapEntityComponent gives the owning entity, its id and a
 * reference state, and IMapObjectComponent and IUnitComponent add the object or unit side.
 * Connection display works in two steps: an IConnectionManager reports the connected directions at
 * each grid position and raises events when they change or are removed, and display definitions
 * turn a ConnectionDirections value into a prefab name and Euler rotation. Inventory contracts
 * split reading counts (IDemandInventory, IReadOnlyInventory) from moving items
 * (InputItemsArrived, SendFromOutput, TrySendItem).
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// Shape categories for a piece judged by its set of connections; NoConnections covers a piece
    /// with no linked neighbours.
    /// </summary>
    public enum ConnectedTypeEnum
    {
        Straight,
        T,
        L,
        Plus,
        OneWay,
        NoConnections
    }

    public interface IConnectedDisplayInstance : IDisplayInstance
    {
        GridPosition GridPosition { get; }
        IConnectedObjectDisplayDefinition DisplayDefinition { get; }
        /// <summary>
        /// Both results come back through out parameters, so one call yields the prefab to spawn
        /// and the rotation to place it with.
        /// </summary>
        void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out Vector3 euler);
    }

    public interface IConnectedObjectDisplayDefinition : IEntityDisplayDefinition
    {
        GridPosition GetGridPosition(MapObject obj);

        void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out Vector3 euler);
    }

    public interface IConnectionDisplayDefinition : IMapObjectComponent
    {
        Vector3 PrefabPosition { get; }

        void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out Vector3 euler);

        GridPosition GridPosition { get; }
    }

    public interface IConnectionManager
    {
        IEnumerable<GridPosition> GetAllConnectedPositions();

        ConnectionDirections GetConnectedDirections(GridPosition comp);

        /// <summary>
        /// Subscribers get the position and its new direction set; removals arrive separately
        /// through onConnectionRemoved with only the position.
        /// </summary>
        event Action<GridPosition, ConnectionDirections> onConnectionChanged;

        event Action<GridPosition> onConnectionRemoved;        
    }

    public interface IConstructionInfo : IGameComponent
    {
        MapObjectComponentState GetInfoState();
    }

    /// <summary>
    /// The out modifier makes the container covariant, so a container of a derived item type can be
    /// used where a base type is expected; both events pass a string alongside the item.
    /// </summary>
    public interface IContainer<out T> : IEnumerable<T>
    {
        event Action<string, T> onItemAdded;
        event Action<string, T> onItemRemoved;
    };

    public interface IMapEntityComponent : IGameComponent
    {
        MapEntityComponent ThisMapEntity { get; }

        uint EntityId { get; }
        MapEntity MapEntity { get; }

        /// <summary>
        /// Returns a reference state that identifies this component in saved data.
        /// </summary>
        MapEntityComponentRefState GetEntityRef();
    }

    public interface IMapObjectComponent : IMapEntityComponent
    {
        MapObjectComponent ThisMapObject { get; }

        MapObject MapObject { get; }

        MapObjectComponentRefState GetObjectRef();
    }

    public interface IUnitComponent : IMapEntityComponent
    {
        UnitComponent ThisUnit { get; }

        Unit Unit { get; }

        /// <summary>
        /// Units hand back the same MapObjectComponentRefState type that object components use.
        /// </summary>
        MapObjectComponentRefState GetObjectRef();
    }

    public interface IMapEntity : IGameEntity
    {
        MapEntity ThisMapEntity { get; }
    }

    public interface IDemandInventory
    {
        int GetItemCount(ItemType itemType);

        /// <summary>
        /// Compares against a whole read-only inventory rather than a single item type.
        /// </summary>
        bool HasInventory(IReadOnlyInventory other);
    }

    public interface IInputInventory : IMapObjectComponent
    {
        IDemandInventory InputDemand { get; }

        IReadOnlyInventory InputInventory { get; }

        int InputPriority { get; }

        void InputItemsArrived(ItemType item, int amount);

        /// <summary>
        /// Grid positions at which items may be delivered into this component.
        /// </summary>
        IEnumerable<GridPosition> GetInputPositions();
    }

    public interface IInteractableComponent
    {
        string ActionText { get; }

        string PerformingText { get; }

        float PerformTime { get; }

        void PerformAction(MapEntity mapEntity, PlayerCharacter player);

        bool HasInteractionAvailable();
    }

    public interface IItemReceivingElement
    {
        int TryRecieveItem(ItemType item, int amount);
    }

    public interface IOutputInventory : IMapObjectComponent
    {
        IReadOnlyInventory OutputInventory { get; }

        int OutputPriority { get; }

        bool IsStorage { get; }

        /// <returns>Amount actually sent.</returns>
        int SendFromOutput(ItemType item, int amount);

        /// <summary>
        /// Grid positions from which items leave this component.
        /// </summary>
        IEnumerable<GridPosition> GetOutputPositions();
    }

    public interface IRequiresUpdate
    {
        void DoUpdate();
    }

    /// <summary>
    /// Also an ISelectedWidget, so a storage supplies its own UI widget and sort value;
    /// IsPossibleItem and IsAllowItem are separate checks, and only the allow flag can be changed
    /// through SetAllowItem.
    /// </summary>
    public interface IStorageComponent : IMapObjectComponent, ISelectedWidget
    {
        IReadOnlyInventory TotalInventory { get; }

        string Key { get; }

        bool IsPossibleItem(ItemType item);

        bool IsAllowItem(ItemType item);

        void SetAllowItem(ItemType item, bool allow);

        int TrySendItem(ItemType item, int amount);
    }

    public interface ITotalInventory : IMapEntityComponent
    {
        IReadOnlyInventory TotalInventory { get; }
    }

    public interface IReadOnlyItemInstance : ITextSlabContent, IIdentifiable, IIconTextSlabData, IHasIcon, IUpdating, IHasItemType, IHasLevelIcon
    {
        int Amount { get; }
    }

    public interface IReadOnlyInventory : IContainer<IReadOnlyItemInstance>, IEnumerable<IReadOnlyItemInstance>, IDemandInventory
    {
        IEnumerable<IReadOnlyItemInstance> Items { get; }

        /// <summary>
        /// Returns an Inventory rather than a read-only view.
        /// </summary>
        Inventory MakeCopy();

        bool IsEmpty { get; }

        /// <summary>
        /// Reports changes per item type with an int amount, unlike the container events, which
        /// report a string and an item instance.
        /// </summary>
        event Action<ItemType, int> onItemCountChanged;
    }

    public interface ISelectedWidget
    {
        float OrderValue { get; }

        UiWidgetBase CreateWidget();
    }

    /// <summary>
    /// The in modifier makes slabs contravariant in T; Initialize takes extra properties as a
    /// params object array.
    /// </summary>
    public interface ISlab<in T> where T : IIdentifiable
    {
        bool Enabled { get; set; }
        void Refresh();
        void Initialize(T obj, UnityActions actions, params object[] properties);
        bool DisableAllTooltips { get; set; }
    }

    public interface IUnitDisplayInstance : IDisplayInstance
    {
        bool IsOnFloor { get; }
        WorldPosition WorldPosition { get; }
    }

    public interface IScriptPlayAction
    {
        void PerformAction(SystemsManager systemsManager);
    }

    public interface ITwoWindowsContent
    {
        void Open();

        void Close();
    }
}
