/*
 * Message popup window with a display builder; its Initialize does nothing.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class PopupMessageWindowScript : WindowPanelBaseScript
	{
		[SerializeField]
		protected DisplayBuilderScript displayBuilder;

		public void Initialize(string title, string messages)
		{

		}
	}
}
