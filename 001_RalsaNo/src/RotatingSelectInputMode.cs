/*
 * Extends tile selection with a rotation. The rotation keys turn the highlighted preview in
 * quarter steps, and the select callback receives the chosen tile together with the current
 * rotation.
 */
using System;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class RotatingSelectInputMode : SelectTileInputMode
    {
        int rotation;

        public RotatingSelectInputMode(Action<GridPosition, int> rotatingOnSelect, bool singleSelect, string hintsText, string previewPrefabName) : base(null, singleSelect, hintsText, previewPrefabName)
        {
            // The base constructor gets a null callback, and onSelect is then replaced by a
            // wrapper that reads rotation when it runs, so a selection uses whatever rotation is
            // current at that moment.
            onSelect = x => rotatingOnSelect.Invoke(x, rotation);
        }

        protected override void Register()
        {
            inputManager.RegisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.RegisterKeyPressed(KeyId.RotateRight, RotateRight);
            base.Register();
        }

        protected override void Unregister()
        {
            inputManager.UnregisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.UnregisterKeyPressed(KeyId.RotateRight, RotateRight);
            base.Unregister();
        }

        protected override GameObject CreateHighlight(GridPosition pos)
        {
            var rt = base.CreateHighlight(pos);
            if (rt != null)
            {
                // Each highlight is turned to match the current rotation.
                rt.transform.localEulerAngles = MapUtils.RotationToEuler(rotation);
            }

            return rt;
        }

        protected virtual void RotateLeft()
        {
            Rotate(-1);
        }

        protected virtual void RotateRight()
        {
            Rotate(1);
        }

        protected virtual void Rotate(int direction)
        {
            // C# % keeps the sign, so rotating left from 0 gives -1, which is then raised to 3.
            rotation = (rotation + direction) % 4;
            if (rotation < 0)
                rotation += 4;
            // Redraws the preview at the cursor tile so the highlight shows the new angle.
            ShowSinglePreview(lastMousePosition.ToGridPosition());
        }
    }
}
