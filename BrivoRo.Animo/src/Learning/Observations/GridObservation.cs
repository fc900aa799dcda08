/*
 * Turns a 2D vision mask into one RelativeCellObservation per enabled cell. In each mask value,
 * bit 1 enables a cell and bit 2 marks the agent's own cell, and the constructor throws unless
 * exactly one agent cell is found. Each enabled cell's offset is taken relative to the agent. A
 * static cache supplies text labels for offsets from -10 to 10 on X and Z.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Observations.Primitives;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Learning.Observations
{
    public class GridObservation : CompositeObservation
    {
        public override Observation[] InnerObservations { get; }
        /// <summary>
        /// A 5 by 5 view where every cell is enabled and the centre, value 3, is both enabled and
        /// the agent.
        /// </summary>
        public static readonly int[,] DefaultVisionMask =
        {
            {1, 1, 1, 1, 1},
            {1, 1, 1, 1, 1},
            {1, 1, 3, 1, 1},
            {1, 1, 1, 1, 1},
            {1, 1, 1, 1, 1}
        };

        public RelativeCellObservation[] RelativeCellObservations { get; set; }

        public GridObservation(Observation parent, string name, List<AffinityData> affinitySlots, int[,] visionMask = null)
          : base(parent, name)
        {
            int count = 0;
            Vector3Int agentOffset = Vector3Int.Zero;
            bool foundAgent = false;

            if (visionMask == null)
                visionMask = DefaultVisionMask;

            //Find out how many cells are enabled, and where the agent is
            for (int i = 0; i < visionMask.GetLength(0); i++)
            {
                for (int j = 0; j < visionMask.GetLength(1); j++)
                {
                    int value = visionMask[i, j];
                    // Only bit 1 counts toward the array size, so a cell valued 2 marks the agent
                    // without being observed.
                    if ((value & 1) != 0)
                        count++;
                    if ((value & 2) != 0)
                    {
                        if (foundAgent)
                            throw new Exception("Found Duplicate Agent in Vision Mask");
                        foundAgent = true;
                        // Row i and column j become (-j, 0, i), so that adding (j', 0, -i') later
                        // gives any cell's offset from the agent.
                        agentOffset = new Vector3Int(-j, 0, i);
                    }
                }
            }

            if (!foundAgent)
                throw new Exception("Missing Agent from vision mask");

            var index = 0;
            var relativeCellObservations = new RelativeCellObservation[count];
            for (int i = 0; i < visionMask.GetLength(0); i++)
            {
                for (int j = 0; j < visionMask.GetLength(1); j++)
                {
                    int value = visionMask[i, j];
                    if ((value & 1) == 0)
                        continue;
                    // Example with the default mask: the agent is at row 2, column 2, so row 0,
                    // column 4 gives (4 - 2, 0, 2 - 0) = (2, 0, 2). Rows above the agent give
                    // positive Z, and columns to its right give positive X.
                    var offset = new Vector3Int(j, 0, -i) + agentOffset;
                    string id = GetCellLabel(offset);
                    relativeCellObservations[index] = new RelativeCellObservation(this, id, offset, affinitySlots);
                    index++;
                }
            }
            RelativeCellObservations = relativeCellObservations;
            InnerObservations = relativeCellObservations;
        }
        
        public const int cacheSize = 21;
        public static readonly string[,] LabelCache;
        public static readonly Vector3Int LabelOffset; //The offset for each cell in the cache

        static GridObservation()
        {
            var cache = new string[cacheSize, cacheSize];
            int height = cache.GetLength(0);
            int width = cache.GetLength(1);

            // With cacheSize 21 this is (-10, 0, -10), so the cache covers X and Z from -10 to 10,
            // and cache[0, 0] holds "(-10, -10)".
            LabelOffset = new Vector3Int(-(width / 2), 0, -(height / 2));
            for (var z = 0; z < height; z++)
            for (var x = 0; x < width; x++)
            {
                var v = LabelOffset + new Vector3Int(x, 0, z);
                cache[z, x] = $"({v.X}, {v.Z})";
            }

            LabelCache = cache;
        }
        /// <summary>
        /// Get the cell's relative grid label
        /// </summary>
        public string GetCellLabel(Vector3Int coordinate)
        {
            // Example: (2, 0, 2) minus (-10, 0, -10) is (12, 0, 12), which reads "(2, 2)" from the
            // cache. Coordinates outside the cache get the same format built on the spot, and Y
            // never affects the label.
            Vector3Int offset = coordinate - LabelOffset;
            if (offset.X >= 0 && offset.X < cacheSize
                && offset.Z >= 0 && offset.Z < cacheSize)
                return LabelCache[offset.Z, offset.X];
            return $"({coordinate.X}, {coordinate.Z})";
        }
    }
}
