/*
 * Describes a level: its Id, saved VoxelGrid, end conditions, and separate Wiggle settings for
 * objects, characters and blocks, each defaulting to Wiggle(0, 0).
 */
using BrivoRo.Animo.Learning;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Data
{
    public class LevelData
    {
        public string Id { get; set; }

        public VoxelGrid SavedGrid { get; set; }

        public EndCondition EndConditions { get; set; } = new EndCondition();
        
        public Wiggle ObjectWiggle { get; set; } = new Wiggle(0, 0);
        
        public Wiggle CharacterWiggle { get; set; } = new Wiggle(0, 0);

        public Wiggle BlockWiggle { get; set; } = new Wiggle(0, 0);
    }
}
