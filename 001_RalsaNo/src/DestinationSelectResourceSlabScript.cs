/*
 * Shows one resource on the destination card: an icon-text slab built from the resource item, and
 * a discrete bar tinted with the given color and filled from amount.
 */
using UnityEngine;
using Infrastructure;
namespace RalsaNo
{
    public class DestinationSelectResourceSlabScript : MonoBehaviour
    {
        [SerializeField] protected WidgetDiscreteProgressBar progressBar = null;
        [SerializeField] protected IconTextSlabScript resourceImage = null;

        public void Initialize(ItemType resource, int amount,Color color) {
            resourceImage.Initialize(GameUtils.CreateIconTextSlabDataFromItem(resource, null), null);
            progressBar.SetColor(color);
            progressBar.Initialize(5, amount);
        }
    }
}
