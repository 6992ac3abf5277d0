using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNo;
using RalsaNo.State;

namespace Infrastructure
{
    /// <summary>
    /// Runs the carts on the rails of the transport graph. Time is cut into ticks of
    /// "config.transport.tick-time" seconds, shortened by the global "cart-speed" stat; in each
    /// tick every cart moves at most one graph node, as decided by NewConveyorMoveSystem. An
    /// output access point puts a new cart on its rail tile, loaded with up to
    /// "config.transport.cart-capacity" of its item taken from the building; a cart reaching an
    /// input access point whose building wants its item unloads there and disappears. Carts
    /// without a place to unload keep travelling the rails. The carts and access points are saved
    /// in State.
    /// </summary>
    public class NewTransportSystem
    {
        [Serializable]
        public class State
        {
            public List<NewTransportCart.TransportCartState> carts;
            public List<InputOutputManager.SlotState> slots;
            public float timeSinceTick;
            public uint nextCartId;

            public State()
            {
                carts = new List<NewTransportCart.TransportCartState>();
                slots = new List<InputOutputManager.SlotState>();
                timeSinceTick = 0f;
                // Cart ids begin at 1.
                nextCartId = 1;
            }
        }

        protected State state;
        protected MapInstance map;
        protected NewTransportGraphManager graphManager;
        protected NewConveyorMoveSystem<IConveyorMoveNode> moveSystem;
        protected List<NewTransportCart> carts = new List<NewTransportCart>();
        /// <summary>
        /// The cart on each rail node: the node a cart stands on, or the node it is moving to.
        /// </summary>
        protected Dictionary<IConveyorMoveNode, NewTransportCart> nodeCarts = new Dictionary<IConveyorMoveNode, NewTransportCart>();
        protected float baseTickTime;
        protected int cartCapacity;

        public IEntityDisplayDefinition CartDisplayDef { get; protected set; }
        public IEnumerable<NewTransportCart> Carts => carts;
        public InputOutputManager InputOutputManager { get; protected set; }

        public event Action<IDisplayedEntity> onCartAdded;
        public event Action<IDisplayedEntity> onCartRemoved;

        public NewTransportSystem(State state, MapInstance map, NewTransportGraphManager graphManager)
        {
            this.state = state;
            this.map = map;
            this.graphManager = graphManager;

            baseTickTime = GameConfig.Config.GetValue<float>("config.transport.tick-time");
            cartCapacity = GameConfig.Config.GetValue<int>("config.transport.cart-capacity");
            CartDisplayDef = new TransportCartPrefabDisplay(GameConfig.Config.GetChild("display.transport-cart"));

            InputOutputManager = new InputOutputManager(state.slots, map, graphManager);
            graphManager.onNodeRemoved += NodeRemoved;

            moveSystem = new NewConveyorMoveSystem<IConveyorMoveNode>(new NewConveyorMoveSystem<IConveyorMoveNode>.InitData
            {
                getAllNodes = () => graphManager.AllNodes,
                // Unloading into a building goes before travelling on.
                getPriorityExits = node => GetExits(node).Where(x => x is InputGraphNode),
                getNormalExits = node => GetExits(node).Where(x => !(x is InputGraphNode)),
                getSources = node => graphManager.GetSources(node) ?? Enumerable.Empty<IConveyorMoveNode>(),
                wantsToMove = WantsToMove,
                moveCart = MoveCart,
                // Outputs count as holding a cart: nothing enters them, they only send.
                isNodeWithCart = node => node is OutputGraphNode || nodeCarts.ContainsKey(node),
                getCart = node => nodeCarts.GetOrDefault(node),
                moveSavedCart = PlaceCart,
            });
        }

        /// <summary>
        /// Rebuilds the saved carts and access points; called once the map objects are cached,
        /// since both refer to them. Carts whose rail is gone are dropped.
        /// </summary>
        public void CacheCarts()
        {
            foreach (var cartState in state.carts.ToArray())
            {
                var cart = new NewTransportCart(cartState, map);
                if (cart.NextGraphNode == null)
                {
                    state.carts.Remove(cartState);
                    continue;
                }

                carts.Add(cart);
                nodeCarts[cart.NextGraphNode] = cart;
            }

            InputOutputManager.CacheSlots();
        }

        public void Simulate(float deltaTime)
        {
            if (SystemsManager.Instance?.pauseTransport == true)
            {
                return;
            }

            float tickTime = GetTickTime();
            state.timeSinceTick += deltaTime;
            if (state.timeSinceTick >= tickTime)
            {
                state.timeSinceTick -= tickTime;
                Tick();
            }

            foreach (var cart in carts)
            {
                cart.Simulate(deltaTime, tickTime);
            }
        }

        /// <summary>
        /// Takes a cart off the rails and gives its load to the player.
        /// </summary>
        public void PickCart(NewTransportCart cart)
        {
            foreach (var item in cart.Contents.Items.ToArray())
            {
                GameUtils.GivePlayerItems(item.ItemType, item.Amount);
            }

            RemoveCart(cart);
        }

        /// <summary>
        /// Seconds a cart takes from one node to the next.
        /// </summary>
        protected float GetTickTime()
        {
            return baseTickTime / StatModifiersManager.Instance.ApplyModifiers(1f, null, StatTextConstants.StatCartSpeed);
        }

        /// <summary>
        /// Carts that finished a move settle on their node, then every cart that can goes one node
        /// further.
        /// </summary>
        protected void Tick()
        {
            foreach (var cart in carts)
            {
                if (cart.IsMoving)
                {
                    cart.EndTick();
                }
            }

            moveSystem.PerformMovements();
        }

        protected IEnumerable<IConveyorMoveNode> GetExits(IConveyorMoveNode node)
        {
            return graphManager.GetDestinations(node) ?? Enumerable.Empty<IConveyorMoveNode>();
        }

        protected bool WantsToMove(IConveyorMoveNode src, IConveyorMoveNode dst)
        {
            if (src is OutputGraphNode output)
            {
                return dst is MapObjectComponentGraphNodeBase && FindLoad(output, out _, out _, out _);
            }

            var cart = nodeCarts.GetOrDefault(src);
            if (cart == null)
            {
                return false;
            }

            if (dst is InputGraphNode input)
            {
                return cart.Contents.Items.Any(x => FindInput(input, x.ItemType) != null);
            }

            return dst is MapObjectComponentGraphNodeBase;
        }

        protected void MoveCart(IConveyorMoveNode src, IConveyorMoveNode dst)
        {
            if (src is OutputGraphNode output)
            {
                SpawnCart(output, (MapObjectComponentGraphNodeBase)dst);
                return;
            }

            var cart = nodeCarts[src];
            nodeCarts.Remove(src);

            if (dst is InputGraphNode input)
            {
                foreach (var item in cart.Contents.Items.ToArray())
                {
                    (FindInput(input, item.ItemType) ?? input.input).InputItemsArrived(item.ItemType, item.Amount);
                }
                RemoveCart(cart);
                return;
            }

            PlaceCart(cart, dst);
        }

        protected void PlaceCart(NewTransportCart cart, IConveyorMoveNode dst)
        {
            cart.SetDestination((MapObjectComponentGraphNodeBase)dst);
            nodeCarts[dst] = cart;
        }

        /// <summary>
        /// The input of the node's building that takes the item: of those still wanting it, the one
        /// with the highest InputPriority; null when none wants it.
        /// </summary>
        protected IInputInventory FindInput(InputGraphNode node, ItemType item)
        {
            return node.MapObject.GetComponentsOfType<IInputInventory>().Where(x => x.InputDemand.GetItemCount(item) > 0).OrderByDescending(x => x.InputPriority).FirstOrDefault();
        }

        /// <summary>
        /// Finds what an output access point would load: its item (or, for an any-item slot, the
        /// first cartable item held) from the building's outputs in priority order, leaving the
        /// slot's MinItems behind.
        /// </summary>
        protected bool FindLoad(OutputGraphNode node, out IOutputInventory from, out ItemType item, out int amount)
        {
            var slot = InputOutputManager.GetNodeSlot(node);
            foreach (var output in slot.MapObject.GetComponentsOfType<IOutputInventory>().OrderByDescending(x => x.OutputPriority))
            {
                var candidates = slot.ItemType != null
                    ? new[] { slot.ItemType }
                    : output.OutputInventory.Items.Select(x => x.ItemType).Where(x => !x.IsGlobal && x.CanCart).ToArray();
                foreach (var candidate in candidates)
                {
                    int available = output.OutputInventory.GetItemCount(candidate) - slot.MinItems;
                    if (available > 0)
                    {
                        from = output;
                        item = candidate;
                        amount = Math.Min(available, cartCapacity);
                        return true;
                    }
                }
            }

            from = null;
            item = null;
            amount = 0;
            return false;
        }

        /// <summary>
        /// Loads a new cart at the building side of the access point and sends it to the rail.
        /// </summary>
        protected void SpawnCart(OutputGraphNode output, MapObjectComponentGraphNodeBase rail)
        {
            FindLoad(output, out var from, out var item, out var amount);
            var contents = new InventoryState();
            new Inventory(contents).AddItem(item, from.SendFromOutput(item, amount));

            var cartState = new NewTransportCart.TransportCartState(state.nextCartId++, contents, output.NodePosition.ToWorldCenter(), rail);
            state.carts.Add(cartState);
            var cart = new NewTransportCart(cartState, map);
            carts.Add(cart);
            nodeCarts[rail] = cart;

            onCartAdded?.Invoke(cart);
        }

        protected void RemoveCart(NewTransportCart cart)
        {
            carts.Remove(cart);
            state.carts.Remove(cart.State);
            if (cart.NextGraphNode != null && nodeCarts.GetOrDefault(cart.NextGraphNode) == cart)
            {
                nodeCarts.Remove(cart.NextGraphNode);
            }

            onCartRemoved?.Invoke(cart);
        }

        /// <summary>
        /// A cart on a removed rail is picked up, so its load goes back to the player.
        /// </summary>
        protected void NodeRemoved(IConveyorMoveNode node)
        {
            var cart = nodeCarts.GetOrDefault(node);
            if (cart != null)
            {
                PickCart(cart);
            }
        }
    }
}
