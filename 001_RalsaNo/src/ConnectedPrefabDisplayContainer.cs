/*
 * Wraps a connected display definition and one map object so the connected display managers can
 * place that object's prefab. The position is computed once in the constructor, including the
 * floor height. Prefab name, angles and grid position are asked of the definition on every read.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ConnectedPrefabDisplayContainer : IConnectedDisplayInstance
    {
        protected IConnectedObjectDisplayDefinition display;
        protected MapObject obj;

        public string PrefabName => display.GetPrefabName(obj);

        public ConnectedPrefabDisplayContainer(IConnectedObjectDisplayDefinition display, MapObject obj, float height)
        {
            this.display = display;
            // The vertical offset is applied once here. A later change in floor height does not
            // reach PrefabPosition.
            this.PrefabPosition = display.GetPrefabPosition(obj) + Vector3.up * height;
            this.obj = obj;
        }

        public string ObjectName => display.GetPrefabName(obj);
        public Vector3 PrefabPosition { get; protected set; }

        public Vector3 EulerAngles => display.GetEulerAngles(obj);

        public IPositionChangeDispatcher PositionChangeDispatcher => null;


        public GridPosition GridPosition => display.GetGridPosition(obj);


        public IConnectedObjectDisplayDefinition DisplayDefinition => display;

        public void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out Vector3 euler)
        {
            // Forwards the lookup to the definition, so the connected managers can choose a prefab
            // and rotation from the neighbour connections passed in.
            display.GetDisplayFromConnections(connections, out prefabName, out euler);
        }
        
        
    }
}
