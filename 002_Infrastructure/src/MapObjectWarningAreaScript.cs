using System.Collections.Generic;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Marker above a map object showing one icon per active warning of that object, in a row
    /// centred over the object. It follows warnings added to or removed from the object's
    /// warning container.
    /// </summary>
    public class MapObjectWarningAreaScript : MonoBehaviour
    {
        [SerializeField]
        protected SpriteRenderer iconPrefab = default;
        /// <summary>
        /// Distance between the centres of neighbouring icons.
        /// </summary>
        [SerializeField]
        protected float iconSpacing = 1f;

        protected IContainer<MapObjectWarningData> warnings;
        protected List<SpriteRenderer> icons = new List<SpriteRenderer>();

        public void Initialzie(IContainer<MapObjectWarningData> warnings, MapObject mapObject)
        {
            RemoveListeners();
            this.warnings = warnings;
            warnings.onItemAdded += WarningsChanged;
            warnings.onItemRemoved += WarningsChanged;
            RefreshIcons();
        }

        protected void OnDestroy()
        {
            RemoveListeners();
        }

        protected void RemoveListeners()
        {
            if (warnings != null)
            {
                warnings.onItemAdded -= WarningsChanged;
                warnings.onItemRemoved -= WarningsChanged;
            }
        }

        protected void WarningsChanged(string key, MapObjectWarningData warning)
        {
            RefreshIcons();
        }

        protected void RefreshIcons()
        {
            foreach (var icon in icons)
            {
                Destroy(icon.gameObject);
            }
            icons.Clear();

            var shown = new List<MapObjectWarningData>(warnings);
            for (int i = 0; i < shown.Count; i++)
            {
                var icon = Utils.InstantiateChild(iconPrefab, transform);
                icon.name = "Warning " + shown[i].Key;
                icon.sprite = shown[i].Icon;
                icon.transform.localPosition = Vector3.right * ((i - (shown.Count - 1) / 2f) * iconSpacing);
                icons.Add(icon);
            }
        }
    }
}
