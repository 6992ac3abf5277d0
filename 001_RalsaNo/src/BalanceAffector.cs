/*
 * Base for objects that report resource costs, production and assigned items. Each getter first
 * calls the overridable UpdateBalance hook, which does nothing here, and then returns the current
 * inventory.
 */
using Infrastructure;

namespace RalsaNo
{
	public abstract class BalanceAffector : IBalanceAffector
	{
		protected AccurateInventory balanceCosts;
		protected AccurateInventory balanceProduced;
		protected Inventory balanceAssigned;
		public BalanceAffector()
		{
			balanceCosts = new AccurateInventory();
			balanceProduced = new AccurateInventory();
			balanceAssigned = new Inventory();
		}

		public virtual AccurateInventory GetRequiredCosts()
		{
			UpdateBalance();
			return balanceCosts;
		}
		public virtual AccurateInventory GetProduced()
		{
			UpdateBalance();
			return balanceProduced;
		}
		public virtual Inventory GetAssigned()
		{
			UpdateBalance();
			return balanceAssigned;
		}
		protected virtual void UpdateBalance()
		{
		}

		/// <summary>
		/// Swaps in new empty inventories instead of clearing the old ones, so inventories handed
		/// out by earlier getter calls keep their contents.
		/// </summary>
		protected void ClearBalance()
		{
			balanceCosts = new AccurateInventory();
			balanceProduced = new AccurateInventory();
			balanceAssigned = new Inventory();
		}
	}
}
