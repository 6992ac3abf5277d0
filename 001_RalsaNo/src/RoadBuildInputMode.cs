/*
 * Specializes the multi-tile build mode for roads. Drag previews use a rail marker and face the
 * next tile of the path, and building hands the whole path to a RoadBuilder. A click without a
 * drag, or a drag that stays on one tile, builds nothing.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class RoadBuildInputMode : MultiTileBuildInputBase
    {
        RoadBuilder roadBuilder;

        protected override string ContextHintsText { get { return TextUtils.GetText("contexthints.roadbuild"); } }

        public RoadBuildInputMode(InputManager inputManager, BuildManager buildManager, ConstructionType construction, MapInstance map, MapScript mapDisplayScript,
            ConstructionComponentBuildMode component) : base(inputManager, buildManager, construction, map, mapDisplayScript, component)
        {
            roadBuilder = new RoadBuilder(map, buildManager);
            rotationAccordingToDragDirection = true;
        }

        protected override string GetDisplayPrefab(MapObjectPlaceholder placeholder)
        {
            return "Markers/RailPreviewPrefab";
        }

        protected override int BuildObjects(WorldPosition endPos)
        {
            // A null list means no drag was previewed; a one-tile list comes from a drag that
            // never left its start tile.
            if (buildGrids == null || buildGrids.Count == 1)
                return 0;

            int built = roadBuilder.BuildRails(buildGrids, constructionType);
            availabilityDisplay.SetDirty();
            return built;
        }
    }
}
