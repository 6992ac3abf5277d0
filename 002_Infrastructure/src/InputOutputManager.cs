using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// Access points between buildings and rails. An output slot lets carts leave a building onto
    /// the rail tile at its position, loaded with one item type (or any item when the type is
    /// null), keeping at least MinItems in the building; an input slot lets carts on the rail tile
    /// at its position unload into the building. Each slot is put into the transport graph as an
    /// OutputGraphNode or InputGraphNode. Slots are saved as SlotState in the transport state and
    /// rebuilt once the map objects are cached.
    /// </summary>
    public class InputOutputManager
    {
        [Serializable]
        public class SlotState
        {
            public uint objectId;
            public GridPosition position;
            /// <summary>
            /// -1 for a slot that takes any item.
            /// </summary>
            public int itemTypeId;
            public bool isOutput;
            public int minItems;
        }

        protected MapInstance map;
        protected NewTransportGraphManager graphManager;
        protected List<SlotState> states;

        protected Dictionary<InputOutputSlot, SlotState> slotStates = new Dictionary<InputOutputSlot, SlotState>();
        protected Dictionary<InputOutputSlot, IInputOutputGraphNode> slotNodes = new Dictionary<InputOutputSlot, IInputOutputGraphNode>();
        protected Dictionary<IInputOutputGraphNode, InputOutputSlot> nodeSlots = new Dictionary<IInputOutputGraphNode, InputOutputSlot>();
        protected Dictionary<MapObject, List<InputOutputSlot>> objSlots = new Dictionary<MapObject, List<InputOutputSlot>>();

        public IEnumerable<InputOutputSlot> AllSlots => slotStates.Keys;

        /// <summary>
        /// Raised when a slot is added or rebuilt from the save.
        /// </summary>
        public event Action<InputOutputSlot> onSlotCached;
        public event Action<InputOutputSlot> onSlotRemoved;

        public InputOutputManager(List<SlotState> states, MapInstance map, NewTransportGraphManager graphManager)
        {
            this.states = states;
            this.map = map;
            this.graphManager = graphManager;

            map.ObjectsManager.onObjectRemoved += ObjectRemoved;
        }

        /// <summary>
        /// Rebuilds the saved slots; slots whose building is gone, or no longer has an inventory
        /// for them, are dropped.
        /// </summary>
        public void CacheSlots()
        {
            foreach (var slotState in states.ToArray())
            {
                var obj = map.ObjectsManager.GetObjectById(slotState.objectId);
                if (obj == null || CacheSlot(obj, slotState) == null)
                {
                    states.Remove(slotState);
                }
            }
        }

        /// <summary>
        /// Adds an input slot taking any item.
        /// </summary>
        public InputOutputSlot AddSlot(MapObject obj, GridPosition position)
        {
            return AddSlot(obj, position, null, false, 0);
        }

        /// <summary>
        /// Adds a slot at the rail tile position; a slot of the same direction already there for
        /// this building is replaced, which is how an output's item is changed. Returns null, and
        /// adds nothing, when the building has no output (or input) inventory.
        /// </summary>
        public InputOutputSlot AddSlot(MapObject obj, GridPosition position, ItemType itemType, bool isOutput, int minItems)
        {
            foreach (var existing in GetObjSlots(obj).Where(x => x.position == position && x.IsOutput == isOutput).ToArray())
            {
                RemoveSlot(existing);
            }

            var slotState = new SlotState
            {
                objectId = obj.EntityId,
                position = position,
                itemTypeId = itemType?.Id ?? -1,
                isOutput = isOutput,
                minItems = minItems,
            };
            var slot = CacheSlot(obj, slotState);
            if (slot != null)
            {
                states.Add(slotState);
            }

            return slot;
        }

        public IEnumerable<InputOutputSlot> GetObjSlots(MapObject obj)
        {
            return objSlots.GetOrDefault(obj) ?? Enumerable.Empty<InputOutputSlot>();
        }

        /// <summary>
        /// Removes every slot whose rail tile is pos.
        /// </summary>
        public void RemoveSlotsAtGrid(GridPosition pos)
        {
            foreach (var slot in slotStates.Keys.Where(x => x.position == pos).ToArray())
            {
                RemoveSlot(slot);
            }
        }

        /// <summary>
        /// The slot a graph node was made for, or null for rail pieces.
        /// </summary>
        public InputOutputSlot GetNodeSlot(IConveyorMoveNode node)
        {
            return node is IInputOutputGraphNode ioNode ? nodeSlots.GetOrDefault(ioNode) : null;
        }

        protected InputOutputSlot CacheSlot(MapObject obj, SlotState slotState)
        {
            IInputOutputGraphNode node;
            if (slotState.isOutput)
            {
                var output = obj.GetComponentsOfType<IOutputInventory>().OrderByDescending(x => x.OutputPriority).FirstOrDefault();
                if (output == null)
                {
                    return null;
                }
                node = new OutputGraphNode { position = slotState.position, output = output };
            }
            else
            {
                var input = obj.GetComponentsOfType<IInputInventory>().OrderByDescending(x => x.InputPriority).FirstOrDefault();
                if (input == null)
                {
                    return null;
                }
                node = new InputGraphNode { position = slotState.position, input = input };
            }

            var itemType = slotState.itemTypeId < 0 ? null : TypesManager.Instance.GetById<ItemType>(slotState.itemTypeId);
            var slot = new InputOutputSlot(obj, slotState.position, itemType, slotState.isOutput, slotState.minItems);

            slotStates[slot] = slotState;
            slotNodes[slot] = node;
            nodeSlots[node] = slot;
            objSlots.GetOrAddNew(obj).Add(slot);
            graphManager.AddInputOutput(node);

            onSlotCached?.Invoke(slot);
            return slot;
        }

        protected void RemoveSlot(InputOutputSlot slot)
        {
            var node = slotNodes[slot];
            graphManager.RemoveInputOutput(node);

            states.Remove(slotStates[slot]);
            slotStates.Remove(slot);
            slotNodes.Remove(slot);
            nodeSlots.Remove(node);
            var list = objSlots[slot.MapObject];
            list.Remove(slot);
            if (list.Count == 0)
            {
                objSlots.Remove(slot.MapObject);
            }

            onSlotRemoved?.Invoke(slot);
        }

        protected void ObjectRemoved(MapObject obj)
        {
            foreach (var slot in GetObjSlots(obj).ToArray())
            {
                RemoveSlot(slot);
            }
        }
    }
}
