/*
 * Builds the wall object shown for one connected cell, on top of the base connected-prefab object.
 * For each connection toward a greater neighbour position, it adds two sheet plates facing
 * opposite ways. It may add a pole: always for end pieces and corners, otherwise with a
 * one-in-three chance. It then adds a flat box collider. Most choices use UnityEngine.Random, so
 * rebuilt walls can look different.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class WallConnectedPrefabDisplayManager : ConnectedPrefabDisplayManager
    {
        public static WallConnectedPrefabDisplayManager Create(
            Transform parent, 
            string name, 
            MapEntityDisplayManager entityDisplayManager, 
            IConnectionManager connectionManager)
        {
            var obj = new GameObject(name);
            var component = obj.AddComponent<WallConnectedPrefabDisplayManager>();
            component.transform.SetParent(parent);
            component.Initialize(connectionManager, entityDisplayManager);
            return component;
        }

        protected override void Initialize(IConnectionManager connectionManager, MapEntityDisplayManager entityDisplayManager)
        {
            base.Initialize(connectionManager, entityDisplayManager);
        }

        protected override GameObject CreateDisplayedObject(IConnectedDisplayInstance origDisplay, ConnectionDirections to)
        {
            var obj = base.CreateDisplayedObject(origDisplay, to);

            var fromPos = origDisplay.GridPosition;

            // The extras are added only when the definition is a MapObjectWallDisplay. Any other
            // definition gets just the base object and the collider.
            var display = origDisplay.DisplayDefinition as MapObjectWallDisplay;
            if (display != null && display.ExtraSheetPrefabs.Length > 0)
            {
                // Direction indices 0 to 3 are turned into neighbour cells by
                // Utils.GetPositionFromDirectionIndex.
                for (int i = 0; i < 4; i++)
                {
                    if (to.IsOn(i))
                    {
                        var toPos = Utils.GetPositionFromDirectionIndex(fromPos, i);

                        // Of two connected cells, only the one whose position compares smaller
                        // adds plates for their shared edge, so the edge is not drawn twice.
                        if (toPos.CompareTo(fromPos) > 0)
                        {
                            // Two plates per edge, with the second facing the opposite way.
                            AddConnectionPlate(display, obj, fromPos.ToWorldCenter(), toPos.ToWorldCenter(), false);
                            AddConnectionPlate(display, obj, fromPos.ToWorldCenter(), toPos.ToWorldCenter(), true);
                        }
                    }
                }
            }

            // A corner has exactly two connections with exactly one of directions 0 and 2 on. For
            // example, 0 and 1 gives true, while 0 and 2 gives false because that is a straight
            // run.
            var cornerConnected = to.ConnectionsCount == 2 && to.IsOn(0) != to.IsOn(2);

            if (display != null && display.PolePrefabs.Length > 0)
            {
                //connections==1 || corner || randomly
                if (to.ConnectionsCount == 1 || cornerConnected || UnityEngine.Random.Range(0, 3) == 0)
                {
                    var randomLean = !cornerConnected && to.ConnectionsCount != 4;
                    // Three connections give 90, a corner whose display sets PoleRotateCorners
                    // gives 135, and anything else gives 0. AddPole then adds 0 or 180 at random.
                    var yRot = to.ConnectionsCount == 3 ? 90 : cornerConnected && display.PoleRotateCorners ? 135 : 0f;
                    // End pieces have their pole shifted to local z -0.5.
                    var moveToEdge = to.ConnectionsCount == 1;
                    AddPole(display, obj, yRot, randomLean, moveToEdge);
                }
            }
            var collider = obj.AddComponent<BoxCollider>();
            collider.size = new Vector3(1f, 0.1f, 1f);
            collider.center = Vector3.zero;
            return obj;
        }

        protected void AddConnectionPlate(
            MapObjectWallDisplay display, 
            GameObject obj, 
            WorldPosition fromPos,
            WorldPosition toPos, bool oppositeSide)
        {
            // Half the vector between the two cell centres, so the plate sits at the shared edge.
            // A neighbour one cell away gives an offset of 0.5.
            var distance = (toPos - fromPos) * 0.5f;

            // The integer Range excludes the max, so any index is valid. The caller has already
            // checked that the array is non-empty.
            var prefab = display.ExtraSheetPrefabs[UnityEngine.Random.Range(0, display.ExtraSheetPrefabs.Length)];
            var newObj = UnityEngine.Object.Instantiate(prefab, obj.transform);
            newObj.transform.localScale = prefab.transform.localScale;

            newObj.transform.position = obj.transform.position
                + distance.ToVector3(UnityEngine.Random.Range(
                        display.ExtraSheetHeightRange.x,
                        display.ExtraSheetHeightRange.y));
            // Forward points along the edge, flipped for the opposite side. The next line then
            // replaces the x and z angles with a random pick from ExtrasRotation, keeping the
            // resulting y.
            newObj.transform.forward = distance.ToVector3(0) * (oppositeSide ? -1 : 1);
            newObj.transform.localEulerAngles = new Vector3(display.ExtrasRotation[UnityEngine.Random.Range(0, display.ExtrasRotation.Length)].GetRandomFloat(), newObj.transform.localEulerAngles.y, 0);
        }

        protected void AddPole(
            MapObjectWallDisplay display,
            GameObject obj,
            float yRotation,
            bool randomLean,
            bool moveToEdge)
        {
            // Each pole name is loaded from the walls prefab folder on every call, and one of the
            // loaded prefabs is picked at random.
            var visualResources = display.PolePrefabs.Select(x => ResourceLoader<GameObject>.GetResource("Prefabs/MapObjects/Walls", x)).ToArray();
            var prefab = visualResources[UnityEngine.Random.Range(0, visualResources.Length)];
            var newObj = UnityEngine.Object.Instantiate(prefab, obj.transform);
            newObj.transform.localScale = prefab.transform.localScale;
            // Sinks the pole by 0 to 0.2, plus another 0.1 when it leans.
            newObj.transform.localPosition = new Vector3(0, UnityEngine.Random.Range(-0.2f, 0f) - (randomLean ? 0.1f : 0f), moveToEdge ? -0.5f : 0f);
            // A leaning pole tilts by up to 4 degrees either way about x. Range(0, 2) gives 0 or
            // 1, so the pole is turned by 180 degrees half the time.
            newObj.transform.localEulerAngles = new Vector3(randomLean ? UnityEngine.Random.Range(-4f, 4f) : 0f, yRotation + UnityEngine.Random.Range(0, 2) * 180, 0);
        }
    }
}
