/*
 * Collects reward occurrences and episode lengths during training and turns them into a checkpoint
 * snapshot. AddReward stamps each occurrence with the current episode number and holds it in a
 * pending list. OnEpisodeEnded moves those occurrences into the past list and records the
 * episode's step count. OnCheckpointCreated builds a CheckpointData from ended episodes only, then
 * resets the counters and renumbers pending occurrences to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Learning.Rewards;

namespace BrivoRo.Animo.Data
{
    public class AgentCheckpointAccumulator
    {
        /// <summary>
        /// Count of episodes ended since the last checkpoint, which is also the episode number
        /// stamped on new occurrences.
        /// </summary>
        private int _episode;

        private readonly List<RewardOccurrenceData> _pastOccurrences = new List<RewardOccurrenceData>();
        
        /// <summary>
        /// Occurrences from the episode still running; they reach a checkpoint only after
        /// OnEpisodeEnded moves them.
        /// </summary>
        private readonly List<RewardOccurrenceData> _pendingOccurrences = new List<RewardOccurrenceData>();

        /// <summary>
        /// One step count per ended episode, so its index matches the Episode value on past
        /// occurrences.
        /// </summary>
        private readonly List<int> _episodeLengths = new List<int>();

        public void AddReward(int index, int stepCount)
        {
            _pendingOccurrences.Add(new RewardOccurrenceData {Episode = _episode, RewardIndex = index, Step = stepCount});
        }

        public void OnEpisodeEnded(int stepCount)
        {
            _pastOccurrences.AddRange(_pendingOccurrences);
            
            _pendingOccurrences.Clear();

            _episodeLengths.Add(stepCount);

            _episode ++;
        }

        public CheckpointData OnCheckpointCreated(long checkpointTimestamp, int agentId, string sessionId, List<NewReward> rewards)
        {
            // Built before the lists are cleared: occurrences are copied into an array and episode
            // lengths into new EpisodeData objects, so the clears below leave the checkpoint
            // intact.
            var checkpoint = CreateCheckpoint(agentId, checkpointTimestamp,  sessionId, rewards, _pastOccurrences, _episodeLengths);
            
            _pastOccurrences.Clear();

            var prevNumEpisodes = _episode;
            
            _episode = 0;

            _episodeLengths.Clear();

            for (var i = 0; i < _pendingOccurrences.Count; i ++)
            {
                var occurrenceData = _pendingOccurrences[i];

                // Pending occurrences were all stamped with the current _episode, so they become
                // episode 0. Example: after 3 ended episodes, an occurrence stamped 3 becomes 0,
                // matching the first episode after the reset.
                occurrenceData.Episode -= prevNumEpisodes;

                // RewardOccurrenceData is a struct, so the changed copy has to be written back
                // into the list.
                _pendingOccurrences[i] = occurrenceData;
            }

            return checkpoint;
        }

        /// <summary>
        /// Counts occurrences per reward index for the whole checkpoint and for each episode, and
        /// adds each occurrence's Scale to its episode's total. Any exception prints its stack
        /// trace and returns null instead of a checkpoint.
        /// </summary>
        private static CheckpointData CreateCheckpoint(int agentId, long timestamp, string trainingSessionId, List<NewReward> rewards, List<RewardOccurrenceData> occurrences, IReadOnlyList<int> episodeLengths)
        {
            try
            {
                var checkpoint = new CheckpointData(agentId, timestamp, trainingSessionId)
                {
                    RewardOccurrences = occurrences?.ToArray() ?? Array.Empty<RewardOccurrenceData>(),
                    RewardFunctions =  rewards ?? new List<NewReward>(),
                };
            
                checkpoint.OccurrencesByIndex = new int[checkpoint.RewardFunctions.Count];

                var episodeCount = episodeLengths?.Count ?? 0;
                
                checkpoint.Episodes = new EpisodeData[episodeCount];

                for (var i = 0; i < episodeCount; i ++)
                {
                    var episodeData = checkpoint.Episodes[i] = new EpisodeData();

                    episodeData.StepCount = episodeLengths[i];
                    
                    episodeData.OccurrencesByIndex = new int[checkpoint.RewardFunctions.Count];

                    for (var j = 0; j < checkpoint.RewardFunctions.Count; j ++)
                        episodeData.OccurrencesByIndex[j] = 0;
                }
                
                foreach (var reward in checkpoint.RewardOccurrences)
                {
                    var episodeData = checkpoint.Episodes[reward.Episode];
                    
                    episodeData.OccurrencesByIndex[reward.RewardIndex] ++;

                    checkpoint.OccurrencesByIndex[reward.RewardIndex] ++;

                    // Example: a reward with Scale 0.5 that occurs 3 times in an episode adds 1.5
                    // to that episode's total.
                    episodeData.TotalReward += checkpoint.RewardFunctions[reward.RewardIndex].Scale;
                }

                // Averages the per-episode totals. Example: totals 1.5 and 0.5 give 1.0. With no
                // episodes it returns 0 rather than calling Average on an empty array, which would
                // throw.
                checkpoint.MeanReward = 
                    checkpoint.Episodes.Length < 1 ? 0f : 
                    checkpoint.Episodes.Average(episode => episode.TotalReward);

                return checkpoint;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                return null;
            }
        }
    }
}
