using System;
using System.Globalization;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// A point (or direction) on the ground plane of the map, in world units: x is the world x
    /// axis and y is the world z axis; one grid tile is one unit wide. Immutable; compares by
    /// exact value, and it is saved inside game states.
    /// </summary>
    [Serializable]
    public class WorldPosition : IEquatable<WorldPosition>
    {
        public readonly float x;
        public readonly float y;

        public static readonly WorldPosition Zero = new WorldPosition(0f, 0f);

        /// <summary>
        /// The unit direction along +y (world +z, Unity's forward).
        /// </summary>
        public static readonly WorldPosition Up = new WorldPosition(0f, 1f);

        public WorldPosition(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static WorldPosition FromVector2(Vector2 vector)
        {
            return new WorldPosition(vector.x, vector.y);
        }

        /// <summary>
        /// Drops the height: Vector3 (x, height, z) becomes (x, z).
        /// </summary>
        public static WorldPosition FromVector3(Vector3 vector)
        {
            return new WorldPosition(vector.x, vector.z);
        }

        /// <summary>
        /// The tile that contains this point.
        /// </summary>
        public GridPosition ToGridPosition()
        {
            return new GridPosition((int)Math.Floor(x), (int)Math.Floor(y));
        }

        public Vector2 ToVector2()
        {
            return new Vector2(x, y);
        }

        /// <summary>
        /// The world point at the given height: (x, height, y).
        /// </summary>
        public Vector3 ToVector3(float height = 0f)
        {
            return new Vector3(x, height, y);
        }

        public float GetDistanceSquared(WorldPosition other)
        {
            float dx = x - other.x;
            float dy = y - other.y;
            return dx * dx + dy * dy;
        }

        public float GetMagnitudeSquared()
        {
            return x * x + y * y;
        }

        public bool IsZero()
        {
            return x == 0f && y == 0f;
        }

        public bool Equals(WorldPosition other)
        {
            return !ReferenceEquals(other, null) && x == other.x && y == other.y;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WorldPosition);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() * 397 ^ y.GetHashCode();
        }

        /// <summary>
        /// "x, y" with invariant formatting, the form a config position is written in (the
        /// camera's debug dump pastes it into a script config).
        /// </summary>
        public override string ToString()
        {
            return x.ToString(CultureInfo.InvariantCulture) + ", " + y.ToString(CultureInfo.InvariantCulture);
        }

        public static explicit operator string(WorldPosition pos)
        {
            return pos.ToString();
        }

        public static bool operator ==(WorldPosition a, WorldPosition b)
        {
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        public static bool operator !=(WorldPosition a, WorldPosition b)
        {
            return !(a == b);
        }

        public static WorldPosition operator +(WorldPosition a, WorldPosition b)
        {
            return new WorldPosition(a.x + b.x, a.y + b.y);
        }

        public static WorldPosition operator -(WorldPosition a, WorldPosition b)
        {
            return new WorldPosition(a.x - b.x, a.y - b.y);
        }

        public static WorldPosition operator *(WorldPosition a, float multiplier)
        {
            return new WorldPosition(a.x * multiplier, a.y * multiplier);
        }

        public static WorldPosition operator /(WorldPosition a, float divisor)
        {
            return new WorldPosition(a.x / divisor, a.y / divisor);
        }
    }
}
