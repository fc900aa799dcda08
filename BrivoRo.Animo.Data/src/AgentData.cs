/*
 * Holds an agent's selected checkpoint, reward list, point totals per item type and per character,
 * and affinity slots. AddAndSelectCheckpoint selects a checkpoint and turns each reward function's
 * mean occurrences per episode into points for the item or character it names as source or target.
 * Earlier points shrink to a twentieth each time. RecalculateAffinitySlots then reassigns the
 * slots to the highest-scoring characters and items. A checkpoint with no episodes is selected but
 * changes no points or slots.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Learning.Observations;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Data
{
    public class AgentData
    {
        public int Id { get; set; }

        public long SelectedCheckpointTimestamp { get; set; }

        /// <summary>
        /// Same agent and timestamp pair that CheckpointData.Id builds, so the two compare equal
        /// for the selected checkpoint.
        /// </summary>
        public CheckpointId SelectedCheckpointId
            => new CheckpointId(Id, SelectedCheckpointTimestamp);

        public List<NewReward> CurrentRewards { get; set; } = new List<NewReward>();
        
        public List<AffinityData> AffinitySlots { get; set; } = new List<AffinityData>();

        public Dictionary<TypeIds, int> ItemPoints { get; set; } = new Dictionary<TypeIds, int>();

        public Dictionary<int, int> CharacterPoints { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// Returns null for a negative index or one at or past the slot count.
        /// </summary>
        public AffinityData? GetAffinityData(int slotNum)
        {
            return slotNum < AffinitySlots.Count && slotNum >= 0 ? AffinitySlots[slotNum] : null;
        }

        public int[,] VisionMask { get; set; }

        /// <summary>
        /// Both candidate lists are sorted by points, highest first, and cut to the number of slots
        /// of their type. Slots are then handled in order. Each slot keeps its current character or
        /// item if it is still among the remaining candidates, otherwise it takes the highest
        /// remaining one. Assigned candidates are removed, so no two slots share one, and an
        /// earlier slot can take the one a later slot held. A slot with no candidates left keeps
        /// its old value.
        /// </summary>
        private void RecalculateAffinitySlots()
        {
            // The pooled list is released when the method exits, through using.
            using var availableCharacters = PooledList<KeyValuePair<int, int>>.Acquire();

            foreach (var kvp in CharacterPoints)
                availableCharacters.List.Add(kvp);

            // Descending order, so the highest point totals come first.
            availableCharacters.List.Sort((a, b) => b.Value.CompareTo(a.Value));

            using var availableItems = PooledList<KeyValuePair<TypeIds, int>>.Acquire();

            foreach (var kvp in ItemPoints)
                availableItems.List.Add(kvp);

            availableItems.List.Sort((a, b) => b.Value.CompareTo(a.Value));

            var numCurrItemsKept = 0;
            var numCurrCharactersKept = 0;

            // Slot counts per type cap how many candidates stay in the running.
            foreach (var data in AffinitySlots)
            {
                if (data.AffinityType == AffinityType.Character) numCurrCharactersKept++;
                if (data.AffinityType == AffinityType.Item) numCurrItemsKept++;
            }

            // Keeps one candidate per slot of that type, taken from the front of the sorted order.
            // Example: 5 items and 2 item slots keep the 2 with the most points.
            var numItemsNotToKeep = availableItems.List.Count - numCurrItemsKept;
            var numCharactersNotToKeep = availableCharacters.List.Count - numCurrCharactersKept;

            // Only trims when candidates outnumber slots. Example: 1 item and 2 item slots removes
            // nothing, and the second item slot keeps its old item.
            if (numItemsNotToKeep > 0)
                availableItems.List.RemoveRange(numCurrItemsKept, numItemsNotToKeep);

            if (numCharactersNotToKeep > 0)
                availableCharacters.List.RemoveRange(numCurrCharactersKept, numCharactersNotToKeep);

            for (var i = 0; i < AffinitySlots.Count; i++)
            {
                var currAffinityData = AffinitySlots[i];

                if (currAffinityData.AffinityType == AffinityType.Character)
                {
                    if (availableCharacters.List.Count == 0)
                        continue;

                    // Defaults to index 0, the highest-scoring remaining character, when the
                    // slot's current character is not among the candidates.
                    var characterIndex = 0;

                    for (var j = 0; j < availableCharacters.List.Count; j++)
                    {
                        var charId = availableCharacters.List[j].Key;

                        if (currAffinityData.CharacterId != charId)
                            continue;
                        
                        characterIndex = j;
                        break;
                    }

                    var chosenCharId = availableCharacters.List[characterIndex].Key;

                    availableCharacters.List.RemoveAt(characterIndex);

                    currAffinityData.CharacterId = chosenCharId;
                    
                    AffinitySlots[i] = currAffinityData;
                }

                if (currAffinityData.AffinityType == AffinityType.Item)
                {
                    if (availableItems.List.Count == 0)
                        continue;

                    // Same fallback as for characters: index 0 is the highest-scoring remaining
                    // item.
                    var itemIndex = 0;

                    for (var j = 0; j < availableItems.List.Count; j++)
                    {
                        var itemType = availableItems.List[j].Key;

                        if (currAffinityData.ItemType != itemType)
                            continue;
                        
                        itemIndex = j;
                        break;
                    }

                    var chosenItemType = availableItems.List[itemIndex].Key;

                    availableItems.List.RemoveAt(itemIndex);

                    currAffinityData.ItemType = chosenItemType;
                    
                    AffinitySlots[i] = currAffinityData;
                }
            }
        }

        public void AddAndSelectCheckpoint(CheckpointData cp)
        {
            // The selection is recorded even when the checkpoint has no episodes.
            SelectedCheckpointTimestamp = cp.Timestamp;
            
            // Returning here also avoids dividing by a zero episode count below.
            if (cp.EpisodeCount == 0)
                return;

            for (var i = 0; i < cp.RewardFunctions.Count; i++)
            {
                var rewardData = cp.RewardFunctions[i];

                // An item source counts only when the source type is Item. Target may be null, and
                // the ?. then yields null.
                var source = rewardData.Source.Type == RewardSources.Item ?
                    rewardData.Source.ItemSource :
                    (TypeIds?) null;

                var target = rewardData.Target?.Type == InteractionTargets.Items ?
                    rewardData.Target?.ItemTarget :
                    null;

                if (source != null)
                {
                    ItemPoints.TryGetValue(source.Value, out var points);

                    // New points are mean occurrences per episode times the absolute scale, so
                    // negative-scale rewards add points too. Example: 40 old points, 6 occurrences
                    // over 3 episodes, Scale -2 gives 40/20 + 2*2 = 6.
                    var newPoints = cp.OccurrencesByIndex[i] / (float) cp.EpisodeCount;

                    var scale = Math.Abs(rewardData.Scale);
                    
                    var updatedPoints = (points/ 20f) + (newPoints * scale);
                    
                    // Rounded up. Example: 10 old points, 1 occurrence over 4 episodes, Scale 1
                    // gives 0.5 + 0.25 = 0.75, stored as 1.
                    ItemPoints[source.Value] = (int) Math.Ceiling(updatedPoints);
                }
                
                // When source and target are the same item, points are added only once.
                if (target != null && target != source)
                {
                    ItemPoints.TryGetValue(target.Value, out var points);

                    var newPoints = cp.OccurrencesByIndex[i] / (float) cp.EpisodeCount;

                    var scale = Math.Abs(rewardData.Scale);
                    
                    var updatedPoints = (points/ 20f) + (newPoints * scale);
                    
                    ItemPoints[target.Value] = (int) Math.Ceiling(updatedPoints);
                }

                int? charSource = rewardData.Source.Type == RewardSources.Character ?
                    rewardData.Source.CharacterSource :
                    null;
                
                int? charTarget = rewardData.Target?.Type == InteractionTargets.Characters ?
                    rewardData.Target?.CharacterTarget :
                    null;
                
                if (charSource != null)
                {
                    CharacterPoints.TryGetValue(charSource.Value, out var points);

                    var newPoints = cp.OccurrencesByIndex[i] / (float) cp.EpisodeCount;

                    var scale = Math.Abs(rewardData.Scale);
                    
                    var updatedPoints = (points/ 20f) + (newPoints * scale);
                    
                    CharacterPoints[charSource.Value] = (int) Math.Ceiling(updatedPoints);
                }
                
                // Same as for items: a character that is both source and target is scored once.
                if (charTarget != null && charTarget != charSource)
                {
                    CharacterPoints.TryGetValue(charTarget.Value, out var points);

                    var newPoints = cp.OccurrencesByIndex[i] / (float) cp.EpisodeCount;

                    var scale = Math.Abs(rewardData.Scale);
                    
                    var updatedPoints = (points/ 20f) + (newPoints * scale);
                    
                    CharacterPoints[charTarget.Value] = (int) Math.Ceiling(updatedPoints);
                }
            }
            
            // Slots are recomputed once, after every reward function's points are applied.
            RecalculateAffinitySlots();
        }
    }
}
