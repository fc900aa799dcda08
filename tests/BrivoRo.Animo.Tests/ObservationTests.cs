/*
 * Checks that AgentObservations yields one value per observation, each within -1 to 1, and that
 * named values follow the world as real steps change it. Perceive fills a pooled buffer, asserts
 * the count and range, and keys each value by its source path, so tests can read entries such as
 * the occupancy of the cell ahead. The tests vary the vision mask, affinity slots, facing, held
 * item, water and stuns. Last, they check that bad masks and out-of-range writes are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Learning.Observations;
using BrivoRo.Animo.Learning.Observations.Primitives;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using Xunit;
using static BrivoRo.Animo.Objects.CharacterActions;

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// What an agent observes of a world after real steps.
    /// </summary>
    public class ObservationTests
    {
        /// <summary>
        /// The cell ahead of the agent and the agent's own cell.
        /// </summary>
        private static readonly int[,] AheadMask = { { 1 }, { 3 } };

        private static Dictionary<string, float> Perceive(AgentObservations observations, Character character)
        {
            // The dictionary is built before the buffer is disposed at the end of the method, so
            // nothing returned refers to the pooled buffer.
            using var buffer = ObservationBuffer.Acquire();
            observations.Perceive(character, buffer);
            Assert.Equal(observations.ObservationCount, buffer.Observations.Count);
            Assert.All(buffer.Observations, value => Assert.InRange(value, -1f, 1f));
            // Off the grid only the sum of absolute values is returned, which lets a test check
            // that every observation is zero.
            if (!character.IsOnGrid)
                return new Dictionary<string, float> { { "Sum", buffer.Observations.Sum(Math.Abs) } };
            // Each key drops the path up to and including its first dot; with no dot, IndexOf
            // gives -1 and the whole path is kept. ToDictionary throws on a repeated key, so this
            // also checks that the trimmed paths are distinct.
            return buffer.Sources.Select((source, i) => (source.GetPath(), buffer.Observations[i]))
                .ToDictionary(it => it.Item1.Substring(it.Item1.IndexOf('.') + 1), it => it.Item2);
        }

        [Fact]
        public void CountsFollowTheMaskAndTheSlots()
        {
            var grid = World.Flat();
            var character = grid.Place(new Character(1), 3, 3);
            var slots = new List<AffinityData> { new AffinityData(), new AffinityData() };

            var full = new AgentObservations("a", slots, GridObservation.DefaultVisionMask);
            // Read as 25 mask cells at 26 values each, two slots at 4 each and 16 more: 650 + 8 +
            // 16 = 674.
            Assert.Equal(25 * 26 + 2 * 4 + 3 + 13, full.ObservationCount);
            Perceive(full, character);

            var ahead = new AgentObservations("a", new List<AffinityData>(), AheadMask);
            // The two-entry mask gives two observed cells, keyed (0, 1) and (0, 0), with no slots:
            // 52 + 16 = 68.
            Assert.Equal(2 * 26 + 3 + 13, ahead.ObservationCount);
            Assert.Equal(ahead.ObservationCount, Perceive(ahead, character).Count);
        }

        [Fact]
        public void CellValuesFollowTheAgentsFacingAndState()
        {
            var grid = World.Flat();
            var character = grid.Place(new Character(1), 3, 3);
            grid.Place(new TreeItem(), 4, 3);
            grid.AddBlockAt(new Vector3Int(3, 0, 4));
            grid.Place(new AxeItem(), 3, 3);
            var observations = new AgentObservations("a", new List<AffinityData>(), AheadMask);

            var values = Perceive(observations, character);
            // The cell ahead is (3, 4), where the block sits, so it reads one above and
            // unoccupied; the agent's own cell holds both the agent and the axe.
            Assert.Equal(1f, values["Grid.(0, 1).IsOneAbove"]);
            Assert.Equal(0f, values["Grid.(0, 1).IsOccupied"]);
            Assert.Equal(1f, values["Grid.(0, 0).IsOccupied"]);
            Assert.Equal(1f, values["Grid.(0, 0).ItemAtCell.IsCharacter"]);
            Assert.Equal(1f, values["Grid.(0, 0).ItemAtCell.IsHoldable"]);

            // Turning right brings the tree at (4, 3) ahead, and Grab takes the axe from the
            // agent's own cell.
            grid.Step(character, TurnRight);
            grid.Step(character, Grab);
            values = Perceive(observations, character);
            Assert.Equal(1f, values["Grid.(0, 1).IsOccupied"]);
            Assert.Equal(1f, values["Grid.(0, 1).IsSameHeight"]);
            Assert.Equal(1f, values["Grid.(0, 1).ItemAtCell.TreeLike"]);
            Assert.Equal(1f, values["IsHoldingItem"]);
            Assert.Equal(1f, values["HeldItem.DoesDamage"]);
            Assert.Equal(0f, values["IsStunned"]);

            // The second agent faces the first from (2, 3); grabbing and using its own axe stuns
            // the first agent without that agent acting.
            var other = grid.Place(new Character(2), 2, 3, Vector3Int.Right);
            grid.Place(new AxeItem(), 2, 3);
            grid.Step(other, Grab);
            grid.Step(other, Use);
            values = Perceive(observations, character);
            Assert.Equal(1f, values["IsStunned"]);
        }

        [Fact]
        public void AffinitySlotsMarkWhatTheAgentIsDrawnTo()
        {
            var grid = World.Flat();
            var character = grid.Place(new Character(1), 3, 3, Vector3Int.Right);
            grid.Place(new TreeItem(), 4, 3);
            var friend = grid.Place(new Character(2), 3, 5);
            var slots = new List<AffinityData> { new AffinityData(), new AffinityData() };
            var observations = new AgentObservations("a", slots, AheadMask);

            var values = Perceive(observations, character);
            Assert.Equal(0f, values["Grid.(0, 1).ItemAtCell.HasAffinity"]);
            Assert.Equal(0f, values["Affinity.Affinity Slot 0.Distance"]);

            // The slots list is changed after construction and the values change with it, so the
            // observations read the list they were given.
            slots[0] = new AffinityData { AffinityType = AffinityType.Item, ItemType = TypeIds.Tree };
            slots[1] = new AffinityData { AffinityType = AffinityType.Character, CharacterId = friend.CharacterId };
            values = Perceive(observations, character);
            Assert.Equal(1f, values["Grid.(0, 1).ItemAtCell.HasAffinity"]);
            // The tree one cell along +X gives distance 0.1; the friend two cells along +Z gives
            // 0.2.
            Assert.Equal(1f, values["Affinity.Affinity Slot 0.Direction.X"]);
            Assert.Equal(0.1f, values["Affinity.Affinity Slot 0.Distance"], 4);
            Assert.Equal(1f, values["Affinity.Affinity Slot 1.Direction.Z"]);
            Assert.Equal(0.2f, values["Affinity.Affinity Slot 1.Distance"], 4);
        }

        [Fact]
        public void AgentInDeepWaterOrOffTheGrid()
        {
            var grid = World.Flat();
            grid.SetWaterHeight(new Vector3Int(3, 0, 4), 2);
            var character = grid.Place(new Character(1), 3, 3);
            var observations = new AgentObservations("a", new List<AffinityData>(), AheadMask);

            Assert.Equal(1f, Perceive(observations, character)["Grid.(0, 1).IsDeepWater"]);
            // Moving forward enters the deep-water cell that was ahead.
            grid.Step(character, Forward);
            var values = Perceive(observations, character);
            Assert.Equal(1f, values["IsInDeepWater"]);
            Assert.Equal(1f, values["Grid.(0, 0).IsTwoOrMoreBelow"]);

            // Once the agent is off the grid, every value reads zero.
            grid.PlaceOff(character);
            Assert.Equal(0f, Perceive(observations, character)["Sum"]);
        }

        [Fact]
        public void BadMasksAndValuesAreRefused()
        {
            // Assert.Throws needs the exact Exception type, not a subclass; ThrowsAny below
            // accepts any.
            Assert.Throws<Exception>(() => new GridObservation(null, "Grid", null, new[,] { { 1, 1 } }));
            Assert.Throws<Exception>(() => new GridObservation(null, "Grid", null, new[,] { { 3, 2 } }));

            using var buffer = ObservationBuffer.Acquire();
            var observation = new BoolObservation(null, c => true, "Flag");
            buffer.Write(observation, -1f);
            // -1 lies on the bound and is written; 1.5 throws, and the buffer keeps only the first
            // value.
            Assert.ThrowsAny<Exception>(() => buffer.Write(observation, 1.5f));
            Assert.Single(buffer.Observations);
        }
    }
}
