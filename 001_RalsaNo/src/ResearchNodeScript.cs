/*
 * Draws one research tree cell: the research slab (hidden when the cell is empty), a horizontal
 * connector, and one stretched connector image per connection index, colored by whether that
 * connection is active. Initialize builds everything. RefreshNode later only recolors, reusing the
 * images created for the first node.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class ResearchNodeScript : MonoBehaviour
    {
        [SerializeField]
        private GameObject connectorsArea = default;
        [SerializeField]
        private Color activeConnectionColor = Color.white;
        [SerializeField]
        private Color inactiveConnectionColor = Color.white;
        [SerializeField]
        private ResearchSlabScript researchSlab = default;
        [SerializeField]
        private Image horizontalConnection = default;
        [SerializeField]
        private Sprite[] connectorSprites = default;
        protected ResearchGraphNode node;
        protected Image[] images;
        public void Initialize(ResearchGraphNode node, UnityActions actions)
        {
            this.node = node;
            horizontalConnection.gameObject.SetActive(node.dataNode.isHorizontalConnection);
            horizontalConnection.color = (node.dataNode.isHorizontalActive) ? activeConnectionColor : inactiveConnectionColor;

            if (node.dataNode.research == null)
            {
                researchSlab.gameObject.SetActive(false);
            }
            else
            {
                researchSlab.Initialize(node.dataNode.research, actions, null);
            }
            SetConnectors();
        }

        public void RefreshNode(ResearchGraphNode newNode)
        {
            node = newNode;
            // The new node's connection indices must match the old ones, because images holds
            // entries only for the indices set up in SetConnectors. Slab and connector visibility
            // stay as Initialize left them.
            foreach (var index in node.connections.Connections)
            {
                SetConnectorColor(images[index], index);
            }
            horizontalConnection.color = (node.dataNode.isHorizontalActive) ? activeConnectionColor : inactiveConnectionColor;
        }

        protected void SetConnectors()
        {
            connectorsArea.transform.DestroyChildren();
            // images is indexed by connection index, so every index in Connections must be below
            // connectorSprites.Length.
            images = new Image[connectorSprites.Length];
            foreach (var index in node.connections.Connections)
            {
                SetConnector(index);
            }
        }

        protected void SetConnector(int index)
        {
            var sprite = connectorSprites[index];
            var newObj = new GameObject("Connector", typeof(RectTransform));
            newObj.transform.SetParent(connectorsArea.transform);
            var newRect = (RectTransform)newObj.transform;
            // Anchors at 0 and 1 with zero offsets stretch each connector over the whole area, so
            // the connector sprites overlay one another.
            newRect.anchorMin = Vector2.zero;
            newRect.anchorMax = Vector2.one;
            newRect.offsetMin = Vector2.zero;
            newRect.offsetMax = Vector2.zero;
            var image = newObj.AddComponent<Image>();
            images[index] = image;
            image.sprite = sprite;
            SetConnectorColor(image, index);
        }

        protected void SetConnectorColor(Image image, int index)
        {
            var active = node.connections.IsConnectionActive(index);
            image.color = active ? activeConnectionColor : inactiveConnectionColor;
            // Active connectors move to the last sibling so they draw above inactive ones where
            // they overlap.
            if (active)
            {
                image.transform.SetAsLastSibling();
            }
        }
    }
}
