/*
 * Bundles the entity and specifier strings passed to stat modifier lookups for production. A list
 * is stored as given, while any other sequence or loose strings are copied into a new list; no
 * constructor sets cachedValue.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
	public class ProductionModifierParams
	{
		public MapEntity entity;
		public List<string> specifiers;
		public CachedModifiableValue cachedValue;

		public ProductionModifierParams(MapEntity entity, List<string> specifiers)
		{
			this.entity = entity;
			this.specifiers = specifiers;
		}

		public ProductionModifierParams(MapEntity entity, IEnumerable<string> specifiers)
		{
			this.entity = entity;
			this.specifiers = specifiers.ToList();
		}

		public ProductionModifierParams(MapEntity entity, params string[] specifier)
		{
			this.entity = entity;
			this.specifiers = specifier.ToList();
		}
	}
}
