using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Text button used as a tab; the selected tab shows its selection marker.
    /// </summary>
    public class TabButtonSlabScript : TextButtonSlabScript
    {
        [SerializeField]
        protected GameObject selectedMarker = default;

        public void SetSelected(bool selected)
        {
            if (selectedMarker != null)
            {
                selectedMarker.SetActive(selected);
            }
        }
    }
}
