/*
 * Checks that a map object built from a list of component states rebuilds the same components
 * after the state goes through BinaryFormatter, and that a component can find its owner again. A
 * shared builder makes the state. The first test then changes it through the live object, removing
 * one component and adding another, before saving. The loaded object is compared with that live
 * object, so changes made through the object have to reach the state it was built from. Ids of
 * components added after loading continue from the saved counter.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Infrastructure;
using RalsaNo.State;
using Xunit;

namespace RalsaNo.Tests
{
    /// <summary>
    /// Entities and their components: built from component states as a type hands them out
    /// (config path, key, sub-components), saved with BinaryFormatter and rebuilt.
    /// </summary>
    public class EntitiesTests
    {
        /// <summary>
        /// Object id given to the state; it comes back in entity refs and in the defend AI's task
        /// reference.
        /// </summary>
        private const uint ObjectId = 7;

        /// <summary>
        /// A building with a construction yard (which carries a construction-info sub-component)
        /// and a defend AI, as its type would create them from its "components" config.
        /// </summary>
        private static MapObjectState BuildingState()
        {
            // The direction state inside the info sub-component carries next grid (3, 4), which
            // the save test reads back through IConstructionInfo after loading.
            var info = new ConstructionInfoComponentState(new MapObjComponentConstructionDirectionState(new GridPosition(3, 4)));
            var components = new List<GameComponentState>
            {
                new MapObjectComponentConstructionYardState(new InstanceComponentData
                {
                    configPath = "mapobjects.yard.components.yard",
                    key = "yard",
                    subComponents = new List<GameComponentState> { info },
                }),
                new MapEntityComponentDefendAiState(new InstanceComponentData { configPath = "mapobjects.yard.components.defend", key = "defend" }),
            };
            return new MapObjectState(ObjectId, 0, new WorldPosition(10.5f, 10.5f), 0, components, true);
        }

        private static T SaveAndLoad<T>(T state)
        {
            // Assigns the cache only when it is still null, so one instance is made and then kept
            // for every later call and test.
            StringCacher.instance ??= new StringCacher();
            var formatter = new BinaryFormatter();
            using var stream = new MemoryStream();
            formatter.Serialize(stream, state);
            // Rewinds to the start so Deserialize reads what Serialize just wrote; otherwise the
            // stream is left at its end.
            stream.Position = 0;
            return (T)formatter.Deserialize(stream);
        }

        [Fact]
        public void ComponentsKeepTheirStatesThroughSaveAndLoad()
        {
            var state = BuildingState();
            var building = new MapObject(state, null);
            state.components.OfType<MapEntityComponentDefendAiState>().Single().currentTask =
                new MapEntityComponentRefState(5, ObjectId, MapEntityClassEnum.MapObject);
            // The removal and the later add are made through the live object only, yet the saved
            // state must show both, because the loaded copy is compared with this object.
            building.RemoveComponent(building.GetComponentOfType<MapEntityComponentDefendAi>());
            var direction = building.AddComponent(new MapObjComponentConstructionDirectionState(new GridPosition(8, 9)));

            var loadedState = SaveAndLoad(state);
            var loaded = new MapObject(loadedState, null);

            // Compares ids and runtime types in order, so the removed defend AI must be gone and
            // the added direction must come back with its original id.
            Assert.Equal(building.GetComponents().Select(x => (x.EntityId, x.GetType())), loaded.GetComponents().Select(x => (x.EntityId, x.GetType())));
            var yard = loaded.GetComponentOfType<MapObjectComponentConstructionYard>();
            Assert.Equal("yard", yard.Key);
            Assert.Equal("mapobjects.yard.components.yard", loadedState.components.OfType<MapObjectComponentConstructionYardState>().Single().configPath);
            // The construction info is a sub-component of the yard, so it is looked up through the
            // yard rather than through the map object.
            var info = yard.GetComponentsOfType<IConstructionInfo>().Single();
            Assert.Equal(new GridPosition(3, 4), ((MapObjComponentConstructionDirectionState)info.GetInfoState()).nextGrid);
            Assert.Equal(new GridPosition(8, 9), loaded.GetComponentById<MapObjectComponentConstructionDirection>(direction.EntityId).NextGrid);
            Assert.Null(loaded.GetComponentOfType<MapEntityComponentDefendAi>());

            // Ids go on from the saved counter, so a removed component's id is not given again.
            var added = loaded.AddComponent(new MapObjectComponentConstructionYardState(new InstanceComponentData()));
            Assert.Equal(4u, added.EntityId);
        }

        [Fact]
        public void ComponentReachesItsEntityAndMapObject()
        {
            var building = new MapObject(BuildingState(), null);
            var yard = building.GetComponentOfType<MapObjectComponentConstructionYard>();

            // The yard resolves as map object, as entity and as its own typed self, and
            // ThisComponent is read through the interface cast.
            Assert.Same(building, yard.MapObject);
            Assert.Same(building, yard.MapEntity);
            Assert.Same(yard, yard.ThisMapObject);
            Assert.Same(yard, ((IGameComponent)yard).ThisComponent);

            // The reference holds the object id, the entity class and the component id, which is
            // enough to find the same component instance from the building again.
            var reference = yard.GetEntityRef();
            Assert.Equal(ObjectId, reference.objectId);
            Assert.Equal(MapEntityClassEnum.MapObject, reference.entityType);
            Assert.Same(yard, building.GetComponentById<MapObjectComponentConstructionYard>(reference.componentId));
        }
    }
}
