/*
 * Holds a label whose text DebugTools sets for map debug overlays.
 */
using TMPro;
using UnityEngine;

namespace RalsaNo {
	public class DebugWorldTextScript : MonoBehaviour {
		[SerializeField]
		protected TextMeshProUGUI text;

		public void SetText(string txt) {
			text.text = txt;
		}
	}
}
