/*
 * Reads include and exclude tag sets from the "entityfilters" config section and tests objects
 * against them. LoadFromConfig must run before CheckFilter, which reads both sets.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class EntityFilterType : TypeBase
	{
		public HashSet<string> IncludeTagsList { get; protected set; }
		public HashSet<string> ExcludeTagsList { get; protected set; }

		protected override string TypeConfigKey => "entityfilters";

		public EntityFilterType()
		{
		}

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			IncludeTagsList = ConfigUtils.ParseSet(configEntity, "includetags");
			ExcludeTagsList = ConfigUtils.ParseSet(configEntity, "excludetags");
		}

		public bool CheckFilter(IHasTags obj)
		{
			// An empty set places no restriction. For example, include {tree} with exclude {burnt}
			// rejects an object tagged both tree and burnt, and accepts one tagged only tree.
			return (IncludeTagsList.Count == 0 || obj.HasAnyTag(IncludeTagsList)) && (ExcludeTagsList.Count == 0 || !obj.HasAnyTag(ExcludeTagsList));
		}

	}
}
