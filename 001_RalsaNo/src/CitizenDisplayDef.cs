/*
 * Describes how a citizen is displayed. Every citizen uses the same prefab path, sits on the floor
 * and needs no script. Its position, rotation and object name come from the entity itself.
 */
using Infrastructure;
using UnityEngine;


namespace RalsaNo
{
    public class CitizenDisplayDef : IEntityDisplayDefinition
    {
        public string PlaceholderPrefabName
        {
            get
            {
                return null;
            }
        }

        public Vector3 RelativePrefabPosition
        {
            get
            {
                return Vector3.zero;
            }
        }

        public virtual bool IsNeedsScript
        {
            get
            {
                return false;
            }
        }

        public bool IsOnFloor
        {
            get
            {
                return true;
            }
        }

        public string GetPrefabName(IDisplayedEntity obj)
        {
            return "Citizens/CitizenPrefab";
        }

        public Vector3 GetPrefabPosition(IDisplayedEntity obj)
        {
            // Works only for CitizenDisplayInstance entities. For any other IDisplayedEntity the
            // `as` cast yields null and reading PrefabPosition throws.
            return (obj as CitizenDisplayInstance).PrefabPosition;
        }

        public Vector3 GetEulerAngles(IDisplayedEntity obj)
        {
            return obj.EulerAngles;
        }

        public string GetObjectName(IDisplayedEntity obj)
        {
            return obj.GameObjectName;
        }

        /// <summary>
        /// Returns itself, so this definition is always the active one unless a subclass overrides
        /// this method (it is virtual, like IsNeedsScript).
        /// </summary>
        public virtual IEntityDisplayDefinition GetActiveDisplay(IDisplayedEntity obj)
        {
            return this;
        }
    }
}
