/*
 * Base for grid objects that never occupy the grid, each with a fixed base priority and a saved
 * reference to the object that created it.
 */
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects
{
    public abstract class Resolution : GridObject
    {
        public abstract int BasePriority { get; }

        [JsonProperty]
        [Reference]
        public GridObject Creator { get; private set; }
        public override bool CanBeOnGrid => false;

        public Resolution(GridObject creator)
        {
            Creator = creator;
        }
    }
}
