/*
 * Contracts for giving loot to a map entity with a drop chance, plus loot difficulty.
 */
namespace RalsaNo
{
    public interface ILootGiver
    {
        void GiveLoot(MapEntity mapEntity);

        float DropChance { get; }

        object DropChanceEntity { get; }
    }

    public interface ILootSetGenParams
    {
        int LootDifficulty { get; }
    }
}
