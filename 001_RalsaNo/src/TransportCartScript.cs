/*
 * Displays a cart, and on Initialize places a model of its first item's type as a child of the
 * contents placeholder, or of the cart when none is set. Nothing is added if the type has no cart
 * prefab path or the resource does not load.
 */
namespace RalsaNo;

using System.Linq;
using UnityEngine;
using Infrastructure;

public class TransportCartScript : MapEntityScript
{
	[SerializeField]
	protected Transform contentsPlaceholder;

	private NewTransportCart cart;

	public override void Initialize(IDisplayInstance displayInstance, IDisplayedEntity cart)
	{
		base.Initialize(displayInstance, cart);

		this.cart = cart as NewTransportCart;
		SetContents();
	}

	private void SetContents()
	{
		var path = cart.Contents.Items.First().ItemType.CartPrefab;
		if (string.IsNullOrEmpty(path))
			return;

		var contents = ResourceLoader<GameObject>.GetResource("Prefabs/CartItems", path);
		if (contents == null)
			return;

		var parentTransform = contentsPlaceholder ?? transform;
		// The model takes the cart's rotation.
		Instantiate(contents, parentTransform.position, transform.rotation, parentTransform);
	}
}
