using System;

namespace RalsaNo.State {
/// <summary>
/// Saved id counter of an ObjectIdsManager: the last id handed out, 0 while none was.
/// </summary>
[Serializable]
public class ObjectIdsManagerState {
	public uint lastId;

	public ObjectIdsManagerState() {
		lastId = 0;
	}
}
}
