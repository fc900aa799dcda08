/*
 * Snapshot of one agent's training results at a timestamp: reward functions, raw occurrences,
 * per-episode data and occurrence counts. RewardFunctions and OccurrencesByIndex share the same
 * indices. The mean methods divide totals by the episode count and return 0 when there are no
 * episodes.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Data
{
    public class CheckpointData
    {
        public CheckpointId Id => new CheckpointId(AgentId, Timestamp);

        public int AgentId { get; private set; }
        
        public long Timestamp { get; private set; }
        
        public string TrainingSessionId { get; private set; }

        /// <summary>
        /// 0 while Episodes is unset.
        /// </summary>
        public int EpisodeCount => Episodes?.Length ?? 0;

        /// <summary>
        /// Set from the average of episode totals. GetMeanReward recomputes a mean from the counts
        /// instead.
        /// </summary>
        public float MeanReward { get; set;}

        public List<NewReward> RewardFunctions { get; set; }

        public RewardOccurrenceData[] RewardOccurrences { get; set; }

        public EpisodeData[] Episodes { get; set; }

        public int[] OccurrencesByIndex { get; set; }

        public CheckpointData(int agentId, long timestamp, string trainingSessionId)
        {
            Timestamp = timestamp;
            
            TrainingSessionId = trainingSessionId;

            AgentId = agentId;
        }

        public enum MeanTypes
        {
            All, Positive, Negative
        }
        
        /// <summary>
        /// Positive keeps only scales above 0 and Negative only scales below 0, so zero-scale
        /// rewards count only under All. Example: scales 2 and -1 with counts 3 and 4 over 2
        /// episodes give All (6-4)/2 = 1, Positive 3 and Negative -2.
        /// </summary>
        public float GetMeanReward(MeanTypes meanType = MeanTypes.All)
        {
            if (EpisodeCount == 0)
                return 0f;
            
            var totalMeanReward = 0f;

            for (var i = 0; i < RewardFunctions.Count; i ++)
            {
                var rewardFunction = RewardFunctions[i];

                if (meanType == MeanTypes.Positive && rewardFunction.Scale <= 0)
                    continue;

                if (meanType == MeanTypes.Negative && rewardFunction.Scale >= 0)
                    continue;

                totalMeanReward += OccurrencesByIndex[i] * rewardFunction.Scale;
            }

            totalMeanReward /= EpisodeCount;

            return totalMeanReward;
        }

        public float MeanRewardByIndex(int i)
        {
            var occurrences = MeanOccurrencesByIndex(i);

            return occurrences * RewardFunctions[i].Scale;
        }

        /// <summary>
        /// Example: 5 occurrences over 2 episodes gives 2.5.
        /// </summary>
        public float MeanOccurrencesByIndex(int i)
        {
            return EpisodeCount == 0 ? 
                0 : 
                OccurrencesByIndex[i] / (float) EpisodeCount;
        }
    }
}
