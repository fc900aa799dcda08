/*
 * Per-episode step count, summed reward scale, and occurrence counts indexed like the checkpoint's
 * reward functions.
 */
using BrivoRo.Animo.Learning.Rewards;

namespace BrivoRo.Animo.Data
{
    public class EpisodeData
    {
        public int StepCount { get; set; }
        
        public float TotalReward { get; set; }

        public int[] OccurrencesByIndex { get; set; }
    }
}
