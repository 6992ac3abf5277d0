/*
 * Moves one citizen along a list of grid cells as a displayed entity. The constructor places it at
 * the centre of the first cell, drops that cell and aims at a point in the next one. Each Simulate
 * call steps it toward that target by deltaTime * Speed and fires onPositionChanged. When it
 * reaches the target exactly, it moves on to the next cell. Simulate returns false once the path
 * is used up, which tells the caller the walk is over.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class CitizenDisplayInstance : IDisplayedEntity, IPositionChangeAndProvider, IPositionChangeDispatcher
    {
        public IEntityDisplayDefinition Display 
        { 
            get; 
            protected set;
        }

        public event Action onPositionChanged;
        
        public HashSet<string> Tags { get; protected set; }

        public WorldPosition CenterPosition
        {
            get;
            protected set;
        }

        public Vector3 EulerAngles
        {
            get;
            protected set;
        }

        public WorldPosition NextPos { get; protected set; }

        public string GameObjectName
        {
            get
            {
                return "Citizen";
            }
        }

        public float Speed { get; protected set; }

        public Vector3 PrefabPosition
        {
            get
            {
                // The height comes from the displayed map's floor height at the citizen's current
                // grid cell, so it follows the terrain while the movement itself stays flat.
                return CenterPosition.ToVector3(
                        SystemsManager.Instance.MapManager.DisplayedMap.FloorHeightManager.GetHeight(CenterPosition.ToGridPosition()));
            }
        }

        public List<GridPosition> Path { get; protected set; }

        public CitizenDisplayInstance(List<GridPosition> path, CitizenDisplayDef displayDef, float speed)
        {
            Display = displayDef;
            Speed = speed;
            Tags = new HashSet<string>();
            // The path must hold at least one cell, or this throws. The list is kept and shortened
            // in place, so the caller's list is consumed as the citizen walks.
            CenterPosition = path[0].ToWorldCenter();

            Path = path;
            // With a one-cell path this leaves NextPos null, so the first Simulate returns false
            // without moving.
            AdvancePath();
        }
        
        public bool Simulate(float deltaTime, float unscaledTime)
        {
            if (NextPos == null)
                return false;

            // Movement is computed at height 0. MoveTowards never overshoots: with 0.05 left and a
            // step of 0.1, it lands exactly on NextPos.
            var newPosV = Vector3.MoveTowards(CenterPosition.ToVector3(0), NextPos.ToVector3(0), deltaTime * Speed);

            CenterPosition = WorldPosition.FromVector3(newPosV);
            if (onPositionChanged != null)
                onPositionChanged();

            // Exact equality works because MoveTowards snaps onto the target on the last step.
            if (MapUtils.ExactPositionsEqual(this.CenterPosition, this.NextPos))
            {
                AdvancePath();
            }

            return NextPos != null;
        }

        protected void AdvancePath()
        {
            Path.RemoveAt(0);
            if (this.Path.Count == 0)
            {
                this.NextPos = null;
                return;
            }

            // The target is a point from the next cell's ToWorldRandom(0.15f), not its centre. The
            // facing is recomputed from the current position toward that point.
            NextPos = this.Path[0].ToWorldRandom(0.15f);
            EulerAngles = MapUtils.GetEulerBetweenPositions(CenterPosition, NextPos);
        }
    }
}
