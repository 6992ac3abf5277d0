/*
 * Holds fractional item amounts keyed by item type and offers in-place arithmetic on them. Add,
 * Sub and Mul change this instance and return it so calls can be chained, while MakeCopy gives a
 * separate dictionary to work on.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
	public class AccurateInventory
	{
		public Dictionary<ItemType, float> values = new Dictionary<ItemType, float>();

		public static AccurateInventory FromInventory(IReadOnlyInventory inv)
		{
			var acc = new AccurateInventory();
			foreach(var item in inv.Items)
				acc.values[item.ItemType] = item.Amount;
			return acc;
		}
		
		public static AccurateInventory FromDict(Dictionary<string, float> dict)
		{
			var acc = new AccurateInventory();
			foreach(var p in dict)
				acc.Add(TypesManager.GetByKeyWithNull<ItemType>(p.Key), p.Value);
			return acc;
		}

		public AccurateInventory MakeCopy()
		{
			return new AccurateInventory
			{
				values = new Dictionary<ItemType, float>(values)
			};
		}
		
		public AccurateInventory Add(AccurateInventory other)
		{
			PerformOp(other.values, (x, y) => x + y);
			return this;
		}

		public void Add(ItemType item, float amount)
		{
			values[item] = amount + values.GetOrAdd(item, 0);
		}

		public AccurateInventory Sub(AccurateInventory other)
		{
			PerformOp(other.values, (x, y) => x - y);
			return this;
		}
		
		public AccurateInventory Mul(float multiplier)
		{
			// Every key is paired with the multiplier and multiplied, e.g. {wood:2} times 3 gives
			// {wood:6}; a multiplier of 0 empties the inventory because every product becomes 0
			// and is removed.
			PerformOp(values.ToDictionary(x => x.Key, x => multiplier), (x, y) => x * y);
			return this;
		}

		public void Clear()
		{
			values.Clear();
		}

		/// <summary>
		/// Applies op to each key of other, with a missing own entry read as 0, and removes entries
		/// that land exactly on 0; e.g. {wood:5} minus {wood:5, stone:2} leaves only stone:-2.
		/// Add(item, amount) and FromInventory store values without this zero removal.
		/// </summary>
		protected void PerformOp(Dictionary<ItemType, float> other, System.Func<float, float, float> op)
		{
			foreach(var p in other)
			{
				values.GetOrAdd(p.Key, 0);
				values[p.Key] = op(values[p.Key], p.Value);
				if(values[p.Key] == 0)
					values.Remove(p.Key);
			}
		}
	}
}
