/*
 * Defines the saved result of a training checkpoint and its identity. CheckpointId pairs an agent
 * id with a timestamp, with value equality and an order by agent, then time. CheckpointData keeps
 * per-reward occurrence counts next to the reward functions, matched by index, and turns them into
 * per-episode means.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BrivoRo.Animo.Learning;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Data
{
    public readonly struct CheckpointId : IEquatable<CheckpointId>, IComparable<CheckpointId>
    {
        public readonly int AgentId;
        public readonly long Timestamp;

        public CheckpointId(int agentId, long timestamp)
        {
            AgentId = agentId;
            Timestamp = timestamp;
        }

        public bool Equals(CheckpointId other)
        {
            return AgentId == other.AgentId && Timestamp == other.Timestamp;
        }

        public override bool Equals(object obj)
        {
            return obj is CheckpointId id && Equals(id);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets AgentId * 397 wrap on overflow instead of throwing in a checked
                // context.
                return (AgentId * 397 ) ^ Timestamp.GetHashCode();
            }
        }

        public static bool operator ==(CheckpointId left, CheckpointId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CheckpointId left, CheckpointId right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Agent 3 at timestamp 42 prints as 3_42.
        /// </summary>
        public override string ToString() => $"{AgentId}_{Timestamp}";

        public int CompareTo(CheckpointId other)
        {
            var agentComparison = AgentId.CompareTo(other.AgentId);
            // Sorts by AgentId first and uses Timestamp only to break ties, so one agent's
            // checkpoints sort by ascending timestamp.
            return agentComparison != 0 ? agentComparison : Timestamp.CompareTo(other.Timestamp);
        }
    }
    
    public class EpisodeData
    {
        public int StepCount { get; set; }
        public float TotalReward { get; set; }
        
        public int[] OccurrencesByIndex { get; set; }
    }
    
    public struct RewardOccurrenceData
    {
        public int Step { get; set; }
        public int Episode { get; set; }
        public int RewardIndex { get; set; }
    }

    public class CheckpointData
    {
        [JsonIgnore]
        public CheckpointId Id => new CheckpointId(AgentId, Timestamp);
        public int AgentId { get; private set; }

        public long Timestamp { get; private set; }

        public string TrainingSessionId { get; private set; }

        /// <summary>
        /// Stored as set; GetMeanReward works its value out afresh and never reads this.
        /// </summary>
        public float MeanReward { get; set; }
        public List<RewardFunction> RewardFunctions { get; set; } 
        public RewardOccurrenceData[] RewardOccurrences { get; set; }
        public EpisodeData[] Episodes  { get; set; }
        [JsonIgnore]
        public int EpisodeCount => Episodes?.Length ?? 0;

        public int[] OccurrencesByIndex { get; set; } 

        /// <summary>
        /// Code outside the class can set these three identifying values only through this
        /// constructor.
        /// </summary>
        public CheckpointData(int agentId, long timestamp, string trainingSessionId)
        {
            Timestamp = timestamp;
            TrainingSessionId = trainingSessionId;
            AgentId = agentId;
        }
    
        /// <summary>
        /// Example: scales 2 and -1 with occurrences 3 and 4 over 2 episodes give All (6 - 4) / 2 =
        /// 1, Positive 6 / 2 = 3 and Negative -4 / 2 = -2; a zero scale counts in neither filtered
        /// mean.
        /// </summary>
        public float GetMeanReward(MeanTypes meanType = MeanTypes.All)
        {
            if (EpisodeCount == 0)
                return 0;

            var total = 0f;
            for (int i = 0; i < RewardFunctions.Count; i++)
            {
                var reward = RewardFunctions[i];
                if (reward == null)
                    continue;
                
                if(meanType == MeanTypes.Positive && reward.Scale <= 0)
                    continue;
                
                if(meanType == MeanTypes.Negative && reward.Scale >= 0)
                    continue;
                
                // OccurrencesByIndex must hold at least RewardFunctions.Count entries, one count
                // per reward at the same index.
                total += OccurrencesByIndex[i] * reward.Scale;
            }
            
            total /= EpisodeCount;
            return total;
        }


        public float MeanRewardByIndex(int i)
        {
            var occur = MeanOccurrencesByIndex(i);
            // The product binds before ??, so a null from TryGetClass makes the lifted product
            // null and the result 0.
            return occur * RewardFunctions.TryGetClass(i)?.Scale ?? default;
        }
        
        public float MeanOccurrencesByIndex(int i)
        {
            if (EpisodeCount == 0)
                return 0;
            // A missing count is taken as zero; 6 occurrences over 4 episodes give 1.5.
            return (OccurrencesByIndex.TryGetStruct(i) ?? 0)/(float) EpisodeCount;
        }

        public enum MeanTypes
        {
            All,
            Positive,
            Negative
        }
    }
}
