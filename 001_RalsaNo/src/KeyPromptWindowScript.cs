using System;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	public class KeyPromptWindowScript : WindowPanelBaseScript
	{
		[SerializeField] private TextMeshProUGUI text;

		protected Action onKeyPressed;

		/// <summary>
		/// Shared by every instance: set before the base open runs and cleared only after the base
		/// close finishes.
		/// </summary>
		public static bool IsOpenStatic { get; private set; }

		private void LateUpdate()
		{
			if (Input.anyKeyDown)
			{
				// The callback runs before Close, so it sees the prompt still open; Initialize
				// must have set it, or this call throws.
				onKeyPressed();
				Close();
			}
		}

		public void Initialize(string title, string text, Action onKeyPressed)
		{
			Initialize(title);
			this.text.text = text;
			this.onKeyPressed = onKeyPressed;
		}

		public override void Open()
		{
			IsOpenStatic = true;
			base.Open();
		}

		public override void Close()
		{
			base.Close();
			IsOpenStatic = false;
		}
	}
}
