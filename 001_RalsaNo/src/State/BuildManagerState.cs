using System;
using System.Collections.Generic;

namespace RalsaNo.State {
/// <summary>
/// Map object type ids: builtObjects gets an entry for every building built (so an id repeats),
/// seenObjects holds each type the player has already seen once.
/// </summary>
[Serializable]
public class BuildManagerState {
	public List<int> builtObjects;
	public HashSet<int> seenObjects;

	public BuildManagerState() {
		builtObjects = new List<int>();
		seenObjects = new HashSet<int>();
	}
}
}
