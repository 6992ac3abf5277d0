using System.Collections.Generic;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Shows connected pieces (roads, walls): each piece gets the prefab and turn its display
    /// definition picks for the directions it connects to, and is rebuilt when its connections
    /// change. Changes are collected and applied in Simulate, once per piece per frame.
    /// </summary>
    public class ConnectedPrefabDisplayManager : MonoBehaviour
    {
        protected IConnectionManager connectionManager;
        protected MapEntityDisplayManager entityDisplayManager;

        protected Dictionary<GridPosition, IConnectedDisplayInstance> displays = new Dictionary<GridPosition, IConnectedDisplayInstance>();
        /// <summary>
        /// The secondary display currently shown for each piece.
        /// </summary>
        protected Dictionary<IConnectedDisplayInstance, IDisplayInstance> shown = new Dictionary<IConnectedDisplayInstance, IDisplayInstance>();
        protected HashSet<GridPosition> dirty = new HashSet<GridPosition>();

        public static ConnectedPrefabDisplayManager Create(Transform parent, string name,
            MapEntityDisplayManager entityDisplayManager, IConnectionManager connectionManager)
        {
            var obj = new GameObject(name);
            var component = obj.AddComponent<ConnectedPrefabDisplayManager>();
            component.transform.SetParent(parent);
            component.Initialize(connectionManager, entityDisplayManager);
            return component;
        }

        protected virtual void Initialize(IConnectionManager connectionManager, MapEntityDisplayManager entityDisplayManager)
        {
            this.connectionManager = connectionManager;
            this.entityDisplayManager = entityDisplayManager;
            connectionManager.onConnectionChanged += ConnectionChanged;
            connectionManager.onConnectionRemoved += ConnectionRemoved;
        }

        protected void OnDestroy()
        {
            if (connectionManager != null)
            {
                connectionManager.onConnectionChanged -= ConnectionChanged;
                connectionManager.onConnectionRemoved -= ConnectionRemoved;
            }
        }

        /// <summary>
        /// Shows the piece at once with its current connections.
        /// </summary>
        public void AddDisplay(IConnectedDisplayInstance display)
        {
            displays[display.GridPosition] = display;
            ShowDisplay(display);
        }

        public void RemoveDisplay(IConnectedDisplayInstance display)
        {
            HideDisplay(display);
            if (displays.GetOrDefault(display.GridPosition) == display)
            {
                displays.Remove(display.GridPosition);
            }
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            foreach (var pos in dirty)
            {
                var display = displays.GetOrDefault(pos);
                if (display != null)
                {
                    ShowDisplay(display);
                }
            }
            dirty.Clear();
        }

        /// <summary>
        /// Builds the object for the piece from the prefab its definition picks for the
        /// connections; subclasses add to the returned object.
        /// </summary>
        protected virtual GameObject CreateDisplayedObject(IConnectedDisplayInstance origDisplay, ConnectionDirections to)
        {
            origDisplay.GetDisplayFromConnections(to, out string prefabName, out Vector3 euler);
            var prefabDisplay = new PrefabDisplayContainer(prefabName, origDisplay.PrefabPosition, euler, origDisplay.ObjectName);
            shown[origDisplay] = prefabDisplay;
            return entityDisplayManager.AddSecondaryPrefabDisplay(origDisplay, prefabDisplay, transform);
        }

        protected void ShowDisplay(IConnectedDisplayInstance display)
        {
            HideDisplay(display);
            CreateDisplayedObject(display, connectionManager.GetConnectedDirections(display.GridPosition));
        }

        protected void HideDisplay(IConnectedDisplayInstance display)
        {
            var prefabDisplay = shown.GetOrDefault(display);
            if (prefabDisplay != null)
            {
                entityDisplayManager.RemovePrefabDisplay(display, prefabDisplay);
                shown.Remove(display);
            }
        }

        protected void ConnectionChanged(GridPosition pos, ConnectionDirections directions)
        {
            dirty.Add(pos);
        }

        protected void ConnectionRemoved(GridPosition pos)
        {
            dirty.Add(pos);
        }
    }
}
