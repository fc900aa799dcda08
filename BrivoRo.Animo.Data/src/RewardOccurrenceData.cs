/*
 * One reward firing: its step, its episode number counted since the last checkpoint, and the
 * reward function's index.
 */
namespace BrivoRo.Animo.Data
{
    public struct RewardOccurrenceData
    {
        public int Step { get; set; }
        
        public int Episode { get; set; }

        public int RewardIndex { get; set; }
    }
}
