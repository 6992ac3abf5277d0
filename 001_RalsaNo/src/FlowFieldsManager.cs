/*
 * Caches flow fields by their metadata and hands out integer ids that index a list of fields.
 * Creation turns the metadata's filter into a blocker map and reuses the first null slot left by
 * RemoveFlowField, so live ids never shift and freed ids are recycled. Blocker map changes
 * published through PubsubManager are only recorded. Fields using that map are recalculated when
 * GetFlowField is next called for any of them.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class FlowFieldsManager
    {
        protected List<FlowField> flowFields;
        protected Dictionary<FlowFieldMetadata, int> metadataToId;
        protected MapInstance map;
        protected BlockedTilesManager blockedTilesManager;

        protected HashSet<int> changedBlockerMaps = new HashSet<int>();
        
        public FlowFieldsManager(MapInstance map, BlockedTilesManager blockedTilesManager)
        {
            flowFields = new List<FlowField>(10);
            metadataToId = new Dictionary<FlowFieldMetadata, int>();
            this.map = map;
            this.blockedTilesManager = blockedTilesManager;
            // Only the id is recorded, so several changes before the next GetFlowField collapse
            // into one recalculation.
            PubsubManager.Instance.onBlockerMapChanged += mapId =>
            {
                changedBlockerMaps.Add(mapId);
            };
        }

        public FlowField GetFlowField(int id)
        {
            // id must come from GetOrCreateFlowField and still be live.
            var flowField = flowFields[id];
            if (changedBlockerMaps.Contains(flowField.BlockedMapId))
            {
                foreach (var other in flowFields)
                {
                    // Null entries are slots freed by RemoveFlowField.
                    if (other != null && other.BlockedMapId == flowField.BlockedMapId)
                        other.Recalc();
                }
                // Every field sharing the blocker map has been recalculated, so the mark can go.
                changedBlockerMaps.Remove(flowField.BlockedMapId);
            }
            return flowField;
        }

        public FlowField GetOrCreateFlowField(FlowFieldMetadata metadata, out int id)
        {
            id = GetFlowFieldId(metadata);
            if (id < 0)
            {
                id = AddNewFlowField(metadata);
                Debug.Log($"Added new flow field. Count: {flowFields.Count}");
            }
            
            return flowFields[id];
        }

        public int GetFlowFieldId(FlowFieldMetadata metadata)
        {
            // -1 signals that no field exists for this metadata.
            return metadataToId.GetOrDefault(metadata, -1);
        }

        public void RemoveFlowField(FlowFieldMetadata metadata)
        {
            var id = GetFlowFieldId(metadata);
            if (id < 0)
                return;
            // The slot is nulled rather than removed so other ids keep their indices;
            // AddNewFlowField can fill it later.
            flowFields[id] = null;
            metadataToId.Remove(metadata);
        }

        protected int AddNewFlowField(FlowFieldMetadata metadata)
        {
            var blockedMap = blockedTilesManager.GetOrCreateBlockerMap(metadata.Filter);
            var flowField = new FlowField(map, blockedMap.id, metadata.Targets);
            // The first free slot is reused, e.g. slots [A, null, C] give the new field id 1;
            // otherwise it is appended.
            for (int i = 0; i < flowFields.Count; i++)
            {
                if (flowFields[i] == null)
                {
                    flowFields[i] = flowField;
                    metadataToId[metadata] = i;
                    return i;
                }
            }

            var id = flowFields.Count;
            flowFields.Add(flowField);
            metadataToId[metadata] = id;
            return id;
        }
    }
}
