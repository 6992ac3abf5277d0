/*
 * Holds shared tuning numbers for marker and effect heights, projectiles, unit steering, movement
 * thresholds, spawning, terrain and mesh generation, and UI. The const values are inlined into the
 * code that uses them at compile time, so changing one means rebuilding those callers. The
 * Vector2, Vector3 and GridPosition values are static readonly because C# cannot declare those
 * types const. The code gives no units beyond what the names suggest.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public static class NumericConstants
    {
        public const float TempTeslaRayDefaultWidth = 15f;
        public static readonly Vector3 TempDisableMarkerPosition = Vector3.zero;
        public static readonly Vector3 TempSelectedUnitMarkerPosition = new Vector3(0f, 3f, 0f);
        public const float TempRoadDirectionMarkerHeight = 0.06f;
        public const float TempGridHighlightHeight = 0.01f;
        public const float TempAudioHeight = 0f;
        public const float TempBulletSpeed = 15f;
        public const float TempTargetHeight = 0.6f;
        public const float TempInputOutputMarkerHeight = 0f;
        public const float TempExpandButtonHeight = 0.01f;
        public const int TempWeaponSlotCount = 2;
        public const int TempTravelMapOptionsCount = 6;
        public const float TempSteeringFlowFieldStrength = 6f;
        public const float TempSteeringSeparationStrength = 1.2f;
        public const float TempSteeringSeparationMaxStrength = 40f;
        public const float TempSteeringSpeedMultiplier = 1.75f;
        public const float TempSteeringNeighborDistance = 3f;
        public const float TempSteeringBlockerSeparationStrength = 2f;
        public const float TempSteeringBlockerSeparationMaxStrength = 100;
        public const float TempSteeringAcceleration = 10f;
        public const float WeaponAimingHeightOffset = 0.5f;
        public const float TempSteeringSeperationStartDistance = 1.5f;
        public const float TempSteeringSeperationMaxStrengthDistance = 0.3f;
        public const float TempMoveBlockDistance = 0.3f;
        public const float TempMoveArrivedDistance = 0.3f;
        public const int TempSpawnerSpawnRangeMin = 5;
        public const int TempSpawnerSpawnRangeMax = 12;
        public const float TempHarvesterCheckInterval = 1.17f;
        public static readonly GridPosition CityCenterQuad = GridPosition.Zero;
        
        public const int BlendTextureSize = 128;
        public const float BlendTextureNoiseFrequency = 1f;
        public static readonly Vector2 BlendTextureFalloutValues = new Vector2(1.1f, 1.5f);
        public const int TrendDisplayTicks = 3;
        
        /// <summary>
        /// 65000 stays below the 65,535 vertices that a Unity mesh with 16-bit indices can address.
        /// </summary>
        public const int MaxVerticesPerMesh = 65000;
        public const int MapGenHomeIslandNumber = 1;
        /// <summary>
        /// Slightly below zero, so the terrain surface sits just under y = 0.
        /// </summary>
        public const float YPositionTerrain = -0.0005f;
        public const float QuadRandomMaxBias = 0.1f;
        public const float QuadRandomPerlinFreq = 12f;
        public const float TempUnitRotationRate = 25f;
        public const int ExtremeThreatLevel = 999;
    }
}
