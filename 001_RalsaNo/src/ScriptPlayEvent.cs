/*
 * Builds one timed script entry. Its time is either relative to the previous event's time or
 * absolute, and its action is created from the class named in config, with the config passed to
 * that class's constructor.
 */
using Infrastructure;

namespace RalsaNo
{
	public class ScriptPlayEvent
	{
		public float time;
		public IScriptPlayAction action;

		public ScriptPlayEvent(ConfigEntity config, float lastTime)
		{
			if (config.HasPath(ConfigConstants.PropertyTimeDelta))
			{
				// Example: previous time 5 with a delta of 2 gives 7.
				this.time = lastTime + config.GetValue<float>(ConfigConstants.PropertyTimeDelta);
			}
			else
			{
				this.time = config.GetValue<float>(ConfigConstants.PropertyTime);
			}

			string scriptActionClass = config.GetValue<string>(InfraConfigConstants.PropertyClass);
			action = Utils.InstantiateByClass<IScriptPlayAction>(scriptActionClass, typeof(IScriptPlayAction), new object[] { config });
		}
	}
}
