using System;
using System.Collections.Generic;

namespace RalsaNo.State {
/// <summary>
/// Saved type ids: for every config section (a type class's TypeConfigKey) the id given to each
/// key. Ids are unique across all sections and never reused, so ids kept in saves keep pointing
/// at the same type even when the data gains or loses entries.
/// </summary>
[Serializable]
public class TypeIdsManagerState {
	public Dictionary<string, Dictionary<string, int>> idsPerSection;
	public int lastId;

	public TypeIdsManagerState() {
		idsPerSection = new Dictionary<string, Dictionary<string, int>>();
		lastId = 0;
	}
}
}
