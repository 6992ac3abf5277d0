/*
 * Chooses and positions the prefab for a city edge piece. The state holds the shape index,
 * connection directions, prefab size and variant number. The constructor turns these into a Y
 * rotation, a resource name and an offset along the rotated right axis. The variant is picked at
 * random and stored back into the state on first use. GetIndexForConnections is the static step
 * that maps connections to a shape index.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectComponentEdgeDisplay : MapObjectComponent
    {
        public string PrefabName { get; protected set; }
        public Vector3 PrefabPosition { get; protected set; }
        public Vector3 EulerAngles { get; protected set; }

        public WorldPosition CenterPosition => MapEntity.CenterPosition;
        public string Name => "Edge " + (string)CenterPosition + " " + State.prefabSize + " | ";
        public float VisionRange => 0;

        public bool IsFloor => false;
        public bool IsOnFloor => false;

        private MapObjectComponentEdgeDisplayState State => (MapObjectComponentEdgeDisplayState)state;
        public ConnectionDirections Directions => State.directions;
        public int ShapeIndex => State.shapeIndex;
        public int PrefabSize => State.prefabSize;
        public HashSet<string> Tags => null;

        public event Action onPositionChanged;

        public MapObjectComponentEdgeDisplay(
            MapObjectComponentEdgeDisplayState state,
            MapObject obj) : base(state, obj)
        {
            EulerAngles = GetRotationForConnections(State.shapeIndex, Directions);
            PrefabName = GetPrefabName();
            // The offset is half of the cells beyond one. Prefab size 3 gives (3 - 1) * 0.5 = 1,
            // so with a 0 rotation PrefabPosition becomes (1, 0, 0); size 1 gives no shift.
            float offset = (State.prefabSize - 1) * 0.5f;
            Vector3 shiftDirection = Quaternion.Euler(EulerAngles) * Vector3.right;
            PrefabPosition = shiftDirection * offset;
        }

        protected void DispatchPositionChanged()
        {
            onPositionChanged?.Invoke();
        }

        public static int GetIndexForConnections(ConnectionDirections connections)
        {
            // Direct directions are removed from onlyDiagonalConnections and diagonal directions
            // from connections. The switch therefore counts only direct sides, and the diagonal
            // set is consulted only when no direct side is connected.
            ConnectionDirections onlyDiagonalConnections = connections;
            onlyDiagonalConnections.Remove(MapSearcher.directDirections);
            connections.Remove(MapSearcher.diagonalDirections);

            switch (connections.ConnectionsCount)
            {
                case 4:
                    return ConnectionDirections.ShapeIndexAllSides;
                case 1:
                    return ConnectionDirections.ShapeIndexOneSide;
                case 3:
                    return ConnectionDirections.ShapeIndexT;
                case 2:
                {
                    // Indices i and i + 2 both set (0 with 2, or 1 with 3) count as opposite
                    // sides; any other pair is an L.
                    for (int i = 0; i <= 1; i++)
                    {
                        if (connections[i] && connections[i + 2])
                        {
                            return ConnectionDirections.ShapeIndexTwoOpposites;
                        }
                    }
                    return ConnectionDirections.ShapeIndexL;
                }
                default:
                {
                    // Zero direct sides gives the diagonal shape if any diagonal remains. With no
                    // connection at all it logs and falls back to the all-sides shape.
                    if (onlyDiagonalConnections.ConnectionsCount > 0)
                    {
                        return ConnectionDirections.ShapeIndexDiagonals;
                    }
                    Debug.LogException(new LoggedException("0 connections trying to display"));
                    return ConnectionDirections.ShapeIndexAllSides;
                }
            }
        }

        protected Vector3 GetRotationForConnections(int prefabIndex, ConnectionDirections connections)
        {
            if (prefabIndex == ConnectionDirections.ShapeIndexTwoOpposites)
            {
                return new Vector3(0, connections[MapSearcher.Up] ? 0 : 90, 0);
            }
            if (prefabIndex == ConnectionDirections.ShapeIndexOneSide)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (connections[i])
                    {
                        return new Vector3(0,  i  * 90, 0);
                    }
                }
            }
            if (prefabIndex == ConnectionDirections.ShapeIndexT)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (!connections[i])
                    {
                        // The T faces away from its open side: if index 1 is the missing one, the
                        // angle is ((1 + 2) % 4) * 90 = 270.
                        return new Vector3(0,  ((i + 2) % 4) * 90, 0);
                    }
                }
            }
            if (prefabIndex == ConnectionDirections.ShapeIndexL)
            {
                // Up together with Left is checked first and always gets 270. Any other pair takes
                // the lowest connected index times 90, so indices 1 and 2 give 90.
                if (connections[MapSearcher.Up] && connections[MapSearcher.Left])
                {
                    return new Vector3(0, 270, 0);
                }
                for (int i = 0; i < 4; i++)
                {
                    if (connections[i])
                    {
                        return new Vector3(0,  i * 90, 0);
                    }
                }
            }
            
            return Vector3.zero;
        }

        protected string GetPrefabName()
        {
            string shapeString = "Shape" + (State.prefabSize == 1 ? State.shapeIndex.ToString() : State.shapeIndex + "Size" + State.prefabSize);
            string prefabNameBase = $"CityEdges/CityEdge{shapeString}Prefab";
            // A variant number of 0 means none has been chosen yet. The chosen value is written
            // into the state so the same variant is reused afterwards, and variant 1 maps to the
            // name without a suffix.
            if (State.prefabVariantNum == 0)
            {
                State.prefabVariantNum = GetVariantNum(prefabNameBase);
            }
            return prefabNameBase + (State.prefabVariantNum == 1 ? "" : State.prefabVariantNum.ToString());
        }

        protected byte GetVariantNum(string prefabName)
        {
            // Probes "Prefabs/MapObjects/" + name + 2, 3 and onward until a load returns null, so
            // checkNum ends at the first missing suffix. With suffixes 2 and 3 present it is 4,
            // which is passed to RandomGenerator.StaticInt with 1 as the lower bound.
            byte checkNum = 2;
            while (ResourceLoader<GameObject>.GetResource("Prefabs/MapObjects/" + prefabName + checkNum, true) != null)
            {
                checkNum++;
            }
            return (byte)RandomGenerator.StaticInt(1, checkNum);
        }
    }
}
