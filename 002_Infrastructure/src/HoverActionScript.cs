using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Marker kept per perk by SkillsSlabScript for the hover areas of its perk buttons; the
    /// buttons themselves show the hover.
    /// </summary>
    public class HoverActionScript : MonoBehaviour
    {
    }
}
