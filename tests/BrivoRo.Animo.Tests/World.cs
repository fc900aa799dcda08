using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Simulation;
using BrivoRo.Animo.Simulation.Events;

// The library's pools, searches and random source are shared statics that are not meant for
// concurrent use, so the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// Builds small flat worlds and runs steps for the tests.
    /// </summary>
    internal static class World
    {
        /// <summary>
        /// A size x 4 x size world with a floor at height 0 everywhere.
        /// </summary>
        public static VoxelGrid Flat(int size = 7)
        {
            var grid = new VoxelGrid(new Vector3Int(size, 4, size));
            for (var x = 0; x < size; x++)
            for (var z = 0; z < size; z++)
                grid.AddBlockAt(new Vector3Int(x, 0, z));
            return grid;
        }

        public static T Place<T>(this VoxelGrid grid, T gridObject, int x, int z, Vector3Int? direction = null) where T : GridObject
        {
            var position = grid.GetFloorOrZeroHeightPosition(new Vector3Int(x, 0, z));
            var result = grid.PlaceOn(gridObject, new GridTransform(position, direction ?? Vector3Int.Forward));
            Xunit.Assert.NotEqual(PlacementResults.NotPlaced, result);
            return gridObject;
        }

        /// <summary>
        /// Runs one step with the given actions (every other character waits) and returns the
        /// events it reported.
        /// </summary>
        public static List<SimulationEvent> Step(this VoxelGrid grid, params (Character character, CharacterActions action)[] actions)
        {
            foreach (var (character, action) in actions)
                character.NextAction = action;
            new SimulationRunner(grid).Simulate();
            return grid.PendingEvents.ToList();
        }

        public static List<SimulationEvent> Step(this VoxelGrid grid, Character character, CharacterActions action)
            => grid.Step((character, action));

        /// <summary>
        /// A character at (x, z) facing +Z that has picked up the given item.
        /// </summary>
        public static Character Holding(this VoxelGrid grid, Item item, int x = 3, int z = 3, int? id = null)
        {
            var character = grid.Place(new Character(id ?? grid.Characters.Count + 1), x, z);
            grid.Place(item, x, z);
            grid.Step(character, CharacterActions.Grab);
            Xunit.Assert.Same(item, character.HeldItem);
            return character;
        }

        /// <summary>
        /// Runs steps until the goal holds, failing after maxSteps.
        /// </summary>
        public static void RunUntil(this VoxelGrid grid, Func<bool> goal, int maxSteps = 40)
        {
            var runner = new SimulationRunner(grid);
            for (var i = 0; i < maxSteps && !goal(); i++)
                runner.Simulate();
            Xunit.Assert.True(goal());
        }

        public static bool Has(this List<SimulationEvent> events, EventIds id, Character causer, TypeIds? target = null)
            => events.Any(e => e.EventId == id && e.Causer == causer && (target == null || e.TargetTypeId == target));
    }
}
