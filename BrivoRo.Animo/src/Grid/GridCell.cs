/*
 * Holds one grid column's water height, optional floor height and the objects in it, with the
 * object list serialized as references, and derives the column's ground material from the two
 * heights.
 */
using System.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Grid
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    internal class GridCell
    {
        [JsonProperty]
        public int WaterHeight { get; set; } = 0;

        [JsonProperty]
        public int? FloorHeight { get; set; }

        [JsonProperty, Reference]
        public List<GridObject> Objects { get; private set; } = new List<GridObject>();

        /// <summary>
        /// Compares water height with floor height. With floor 2, water 4 gives deep water, water 3
        /// gives shallow water, and water 2 or less gives ground. A column with no floor counts as
        /// deep water.
        /// </summary>
        public GroundMaterials GroundMaterial =>
            FloorHeight != null
                ? WaterHeight - FloorHeight > 1
                    ? GroundMaterials.DeepWater
                    : WaterHeight - FloorHeight == 1
                        ? GroundMaterials.ShallowWater
                        : GroundMaterials.Ground
                : GroundMaterials.DeepWater;

        /// <summary>
        /// Water fills Y from the floor up to WaterHeight - 1. With a null floor, the lifted
        /// comparison on the second check is false, so only the water bound applies.
        /// </summary>
        public bool HasWaterAt(int positionY)
        {
            if (positionY >= WaterHeight) return false;
            if (positionY < FloorHeight) return false;
            return true;
        }

        public override string ToString()
        {
            return $"Floor: {FloorHeight}, Water: {WaterHeight}";
        }
    }
}
