/*
 * Saved level: an id, its voxel grid, and separate Wiggle settings for items, characters and
 * blocks, each starting as Wiggle(0f, 0).
 */
using BrivoRo.Animo.Grid;

namespace BrivoRo.Animo.Data
{
    public class LevelData
    {
        public string Id { get; set; }

        public VoxelGrid SavedGrid { get; set; }

        public Wiggle ItemWiggle { get; set; } = new Wiggle(0f, 0);

        public Wiggle CharacterWiggle { get; set; } = new Wiggle(0f, 0);

        public Wiggle BlockWiggle { get; set; } = new Wiggle(0f, 0);
    }
}
