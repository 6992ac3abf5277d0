/*
 * Holds script events in a queue ordered by time and fires them as game time passes. The config
 * constructor builds events in document order, passing each event's time as the base for the next
 * one's delta, and then sorts them. Simulate dequeues each event whose time, offset by startTime,
 * has passed, then logs it and performs its action.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class ScriptPlayManager
	{
		protected SystemsManager systemsManager;
		protected TimeManager timeManager;
		protected Queue<ScriptPlayEvent> events;
		protected float startTime;

		public ScriptPlayManager(ConfigEntity scriptConfig, SystemsManager systemsManager, float startTime)
		{
			this.systemsManager = systemsManager;
			this.timeManager = systemsManager.TimeManager;
			this.startTime = startTime;

			List<ScriptPlayEvent> eventList = new List<ScriptPlayEvent>();
			float lastTime = 0f;
			foreach (var childConfig in scriptConfig.GetChildEntities())
			{
				ScriptPlayEvent newEvent = new ScriptPlayEvent(childConfig, lastTime);
				eventList.Add(newEvent);
				// Example: an absolute time of 10 followed by a delta of 3 gives 13, even if an
				// earlier event had a larger time.
				lastTime = newEvent.time;
			}

			// OrderBy is a stable sort, so events with equal times keep their config order.
			this.events = new Queue<ScriptPlayEvent>(eventList.OrderBy(x => x.time));
		}

		public ScriptPlayManager(IEnumerable<ScriptPlayEvent> events, SystemsManager systemsManager, float startTime)
		{
			this.systemsManager = systemsManager;
			this.timeManager = systemsManager.TimeManager;
			this.startTime = startTime;

			this.events = new Queue<ScriptPlayEvent>(events.OrderBy(x => x.time));
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			// The comparison is strict: an event due exactly at GameTime waits for a later call.
			// Several overdue events can fire in a single call.
			while (events.Count > 0 && (events.Peek().time + startTime) < timeManager.GameTime)
			{
				var evt = events.Dequeue();
				Debug.LogFormat("Time: {0}\nAction: {1}", evt.time, evt.action.GetType());
				Debug.LogFormat(evt.action.ToString());
				evt.action.PerformAction(systemsManager);
			}
		}
	}
}
