/*
 * Serializable gameplay counters, all starting at zero.
 */
using System;

namespace RalsaNo.State {

[Serializable]
public class GameStatistics {

	public int hitSignsDestroyed;
	public int skillsAssigned;
	public int buildingsUpgraded;

	public GameStatistics() {
	}
}
}
