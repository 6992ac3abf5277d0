/*
 * Tracks the script of each displayed unit and drives those scripts every frame. Each Simulate
 * first copies the vision render texture into a texture with one pixel per map cell, which
 * IsUnitVisible reads. It then calls HideIfInFog and Simulate on every registered unit. The
 * manager also listens for unit selection and attaches a marker prefab to each selected unit's
 * object, destroying the previous markers first. Callers register units through UnitAdded and
 * UnitRemoved.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class UnitDisplayManager : MonoBehaviour
    {
        Dictionary<Unit, UnitScript> unitScripts = new Dictionary<Unit, UnitScript>();
        GameObject[] selectedMarkers;
        MapInstance map;
        PubsubManager pubsub;

        public RenderTexture visionRenderTexture;
        GameObject selectedUnitMarkerPrefab;

        public Texture2D visionTexture;
        public RenderTexture smallerRenderTex;

        Infrastructure.WorldPosition worldSize;

        void OnDestroy()
        {
            if (pubsub != null)
            {
                pubsub.unitsSelected -= UnitsSelected;
            }
        }

        public static UnitDisplayManager Create(Transform parent, MapInstance map, PubsubManager pubsub, RenderTexture visionRenderTexture)
        {
            var component = new GameObject("UnitDisplayManager").AddComponent<UnitDisplayManager>();
            component.transform.SetParent(parent);
            component.Initialize(component.transform, map, pubsub, visionRenderTexture);
            return component;
        }

        public void Initialize(Transform parent, MapInstance map, PubsubManager pubsub, RenderTexture visionRenderTexture)
        {
            this.map = map;
            this.pubsub = pubsub;
            this.visionRenderTexture = visionRenderTexture;
            // The map's top-right corner in world space is passed to the visibility check together
            // with a position, as the world extent.
            worldSize = map.Size.ToWorldTopRight();

            // One texel per grid cell: a 64 by 64 map gives a 64 by 64 texture.
            visionTexture = new Texture2D(map.Size.x, map.Size.y);
            smallerRenderTex = new RenderTexture(map.Size.x, map.Size.y, 24);

            selectedUnitMarkerPrefab = Infrastructure.ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "SelectedUnitMarkerPrefab");

            pubsub.unitsSelected += UnitsSelected;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            UpdateVisionTexture();
            foreach (var unitScript in unitScripts.Values) 
            {
                unitScript.HideIfInFog();
                unitScript.Simulate(deltaTime, unscaledTime);
            }
        }

        public bool IsUnitVisible(Infrastructure.WorldPosition pos)
        {
            return FogOfWarUtils.IsVisible(visionTexture, pos, worldSize);
        }

        public void UnitAdded(Unit unit, UnitScript unitScript)
        {
            unitScripts[unit] = unitScript;
        }

        public void UnitRemoved(Unit unit)
        {
            unitScripts.Remove(unit);
        }

        void UpdateVisionTexture()
        {
            // Blit scales the vision render texture down to the map-sized render texture. The
            // pixels are then read into visionTexture, so visibility can be checked on the CPU.
            Graphics.Blit(visionRenderTexture, smallerRenderTex);

            FogOfWarUtils.UpdateTextureFromRenderTexture(visionTexture, smallerRenderTex);
        }

        void UnitsSelected(Unit[] units)
        {
            if (selectedMarkers != null)
            {
                foreach (var marker in selectedMarkers)
                    Destroy(marker);

                selectedMarkers = null;
            }

            // A null selection only clears the old markers.
            if (units == null)
                return;

            selectedMarkers = new GameObject[units.Length];
            for (int i = 0; i < units.Length; i++)
            {
                var unit = units[i];

                var marker = Instantiate(selectedUnitMarkerPrefab);
                var markerT = marker.transform;

                // The scale is set before parenting. SetParent keeps the world transform by
                // default, so the marker keeps the prefab's scale whatever the unit's scale is.
                markerT.localScale = selectedUnitMarkerPrefab.transform.localScale;
                // Every selected unit must have been registered through UnitAdded, or the indexer
                // throws. Parenting makes the marker follow the unit.
                markerT.SetParent(unitScripts[unit].transform);
                markerT.localPosition = NumericConstants.TempSelectedUnitMarkerPosition;

                selectedMarkers[i] = marker;
            }
        }
    }
}
