/*
 * Base panel that keeps the SystemsManager given to Initialize for subclasses, and shows or hides
 * its GameObject through Open and Close.
 */
using UnityEngine;

namespace RalsaNo
{
	public class BottomRightPanelBase : MonoBehaviour
	{
		protected SystemsManager systemsManager;
		
		public virtual void Initialize(SystemsManager systemsManager)
		{
			this.systemsManager = systemsManager;
		}

		public virtual void Close()
		{
			gameObject.SetActive(false);
		}

		public virtual void Open()
		{
			gameObject.SetActive(true);
		}
	}
}
