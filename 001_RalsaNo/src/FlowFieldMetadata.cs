/*
 * Identifies a flow field by entity filter id and ordered target list so it can serve as a
 * dictionary key. It gives value equality and a hash cached at construction. Filter is looked up
 * from TypesManager on first access and then kept.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class FlowFieldMetadata
    {
        public IEnumerable<GridPosition> Targets => state.sortedTargets;
        public EntityFilterType Filter => _filter ?? (_filter = TypesManager.GetByIdWithNull<EntityFilterType>(state.entityFilterId));

        protected FlowFieldMetadataState state;
        protected EntityFilterType _filter;
        protected readonly int hashCode;

        public FlowFieldMetadata(FlowFieldMetadataState state)
        {
            this.state = state;
            // The hash is computed once, so the state's filter id and targets must not change
            // while this object is used as a key.
            hashCode = state.entityFilterId ^ GetHashCode(state.sortedTargets);
        }

        public bool Equals(FlowFieldMetadata other)
        {
            if (other == null)
                return false;
            // Targets are compared element by element in order, so the same cells in another order
            // are unequal; RaidAiSystem sorts them first for this reason.
            if(state.entityFilterId != other.state.entityFilterId || state.sortedTargets.Count != other.state.sortedTargets.Count)
                return false;
            for (int i = 0; i < state.sortedTargets.Count; i++)
            {
                if (state.sortedTargets[i] != other.state.sortedTargets[i])
                    return false;
            }

            return true;
        }

        public override bool Equals(object other)
        {
            if (other is FlowFieldMetadata otherMetadata)
                return Equals(otherMetadata);
            return false;
        }
        
        public override int GetHashCode()
        {
            return hashCode;
        }
        
        protected int GetHashCode(List<GridPosition> targets)
        {
            var hashcode = 0;
            foreach (var target in targets)
            {
                // XOR makes the hash order independent, and a position appearing twice cancels
                // itself out.
                hashcode ^= target.GetHashCode();
            }

            return hashcode;
        }
    }
}
