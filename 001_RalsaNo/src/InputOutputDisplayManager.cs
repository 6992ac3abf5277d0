/*
 * Shows a marker prefab for every input and output slot of the map's transport system and keeps
 * the markers in step with the slot events. Initialize stores the collaborators, subscribes to
 * slot-cached and slot-removed events, then replays the slots that already exist. Each marker is
 * built by PrefabDisplayManager and kept in a dictionary keyed by slot, so removal can find it.
 * OnDestroy unsubscribes from both events, which requires Initialize to have set map.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class InputOutputDisplayManager : MonoBehaviour
    {

        protected MapInstance map;
        protected FloorHeightManager heightManager;
        protected PrefabDisplayManager prefabDisplayer;

        protected Dictionary<InputOutputSlot, IDisplayInstance> displayedObjects =
            new Dictionary<InputOutputSlot, IDisplayInstance>();

        protected string inputMarkerPrefab;
        protected string outputMarkerPrefab;

        void OnDestroy()
        {
            map.TransportSystem.InputOutputManager.onSlotCached -= SlotAdded;
            map.TransportSystem.InputOutputManager.onSlotRemoved -= SlotRemoved;
        }

        public static InputOutputDisplayManager Create(Transform parent, MapInstance map,
            PrefabDisplayManager prefabDisplayer)
        {
            GameObject displayManager = new GameObject("InputOutputDisplayManager");
            InputOutputDisplayManager displayer = displayManager.AddComponent<InputOutputDisplayManager>();
            displayer.transform.SetParent(parent);
            displayer.Initialize(map, map.FloorHeightManager, prefabDisplayer);
            return displayer;
        }


        public void Initialize(MapInstance map, FloorHeightManager heightManager, PrefabDisplayManager prefabDisplayer)
        {
            this.map = map;
            this.heightManager = heightManager;
            this.prefabDisplayer = prefabDisplayer;
            inputMarkerPrefab = "Markers/InputSlotPrefab";
            outputMarkerPrefab = "Markers/OutputSlotPrefab";
            // The handlers are attached before the replay below, so slots cached from here on also
            // get markers.
            map.TransportSystem.InputOutputManager.onSlotCached += SlotAdded;
            map.TransportSystem.InputOutputManager.onSlotRemoved += SlotRemoved;
            foreach (var slot in map.TransportSystem.InputOutputManager.AllSlots)
            {
                SlotAdded(slot);
            }
        }

        protected void SlotAdded(InputOutputSlot slot)
        {
            // The marker is stored under its slot so that SlotRemoved can hand the same instance
            // back to the prefab display manager.
            displayedObjects[slot] = CreateSlotDisplay(slot);
        }

        protected void SlotRemoved(InputOutputSlot slot)
        {
            // A slot with no marker is ignored, so a remove event for an unknown slot does
            // nothing.
            if (displayedObjects.ContainsKey(slot))
            {
                prefabDisplayer.RemoveDisplay(displayedObjects[slot]);
                displayedObjects.Remove(slot);
            }
        }

        protected IDisplayInstance CreateSlotDisplay(InputOutputSlot slot)
        {
            float height = map.FloorHeightManager.GetHeight(slot.position);
            WorldPosition center = slot.position.ToWorldCenter();
            GridPosition markerDestNeighbor = GetDestinationNeighbor(slot);
            // The vector from the slot's tile center to the neighbour's center gives the facing.
            // LookRotation turns it into euler angles, so the marker points from the slot toward
            // its map object.
            WorldPosition direction = markerDestNeighbor.ToWorldCenter() - center;
            Vector3 pos = center.ToVector3(height);
            Vector3 rot = Quaternion.LookRotation(direction.ToVector3()).eulerAngles;
            // The object name joins kind, slot position and neighbour, for example "Input-" +
            // position + "-" + neighbour, so markers can be told apart by name.
            PrefabDisplayContainer display = new PrefabDisplayContainer(
                slot.IsOutput ? outputMarkerPrefab : inputMarkerPrefab, pos, rot,
                (slot.IsOutput ? "Output" : "Input") + "-" + slot.position + "-" + markerDestNeighbor);


            // Parenting to this manager's transform keeps all markers grouped under it.
            prefabDisplayer.AddDisplay(display, transform);
            return display;
        }

        protected GridPosition GetDestinationNeighbor(InputOutputSlot slot)
        {
            // Picks the map object's position closest to the slot, which is the tile the marker
            // turns toward.
            return slot.MapObject.GetClosestPosition(slot.position);
        }
    }
}
