/*
 * Sets the hardware cursor from a texture in Textures/Cursors, using a hotspot read from the
 * config key display.cursors.hotspots.<name>. The hotspot defaults to (15,15) and is cached per
 * cursor name after the first lookup.
 */
using Infrastructure;
using UnityEngine;
using System.Collections.Generic;

namespace RalsaNo
{
	public class CursorManager
	{
		public void SetCursor(string cursor)
		{
			var hotspot = GetHotspotForCursor(cursor);
			SetCursor(cursor, hotspot);
		}

		private void SetCursor(string name, Vector2 hotspot)
		{
			Cursor.SetCursor(ResourceLoader<Texture2D>.GetResource("Textures/Cursors", name), hotspot, CursorMode.Auto);
		}

		protected Dictionary<string, Vector2> hotSpots = new Dictionary<string, Vector2>();

		private Vector2 GetHotspotForCursor(string cursor)
		{
			if(!hotSpots.ContainsKey(cursor))
			{
				// The config stores a Vector3 and the cast drops z.
				hotSpots[cursor] = (Vector2) GameConfig.Config.GetValueOrDefault<Vector3>("display.cursors.hotspots." + cursor, new Vector2(15, 15));
			}
			return hotSpots[cursor];
		}
	}
}
