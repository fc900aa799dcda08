/*
 * Tests for VoxelGrid's wiggle operations, which randomly shift floors, characters and items, and
 * for its EndConditions. ShakenWorld builds a 9 by 9 grid with one extra block in every column,
 * one water column and three objects. Floors records the floor height of each column so that two
 * snapshots can be compared. The wiggle tests check the limits on each change, and that a zero
 * chance changes nothing. The end-condition tests cover the step limit, the need for dry
 * characters, and required items, including Validate adjusting its settings to the grid.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using Xunit;
using static BrivoRo.Animo.Objects.CharacterActions;

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// Wiggles shake the world within their rules; end conditions end a run.
    /// </summary>
    public class WiggleAndEndTests
    {
        private static VoxelGrid ShakenWorld(out Character character, out FireItem fire, out AxeItem axe)
        {
            // Every column gets one block on top of the flat world, so each floor starts at the
            // same height.
            var grid = World.Flat(9);
            for (var x = 0; x < 9; x++)
            for (var z = 0; z < 9; z++)
                grid.AddBlockAt(new Vector3Int(x, 0, z));
            // Water height 3 at (4, 0, 5) makes deep water directly ahead of the character at (4,
            // 4).
            grid.SetWaterHeight(new Vector3Int(4, 0, 5), 3);
            character = grid.Place(new Character(1), 4, 4);
            fire = grid.Place(new FireItem(), 2, 2);
            axe = grid.Place(new AxeItem(), 6, 6);
            return grid;
        }

        private static int[,] Floors(VoxelGrid grid)
        {
            // Columns where TryGetFloorOrZeroHeight fails hold -1, so they can still be compared
            // between snapshots.
            var floors = new int[grid.Width, grid.Depth];
            for (var x = 0; x < grid.Width; x++)
            for (var z = 0; z < grid.Depth; z++)
                floors[x, z] = grid.TryGetFloorOrZeroHeight(new Vector3Int(x, 0, z), out var floor) ? floor.Y : -1;
            return floors;
        }

        [Fact]
        public void FullWiggleMovesEachFloorCharacterAndMediumItemByAtMostOne()
        {
            var grid = ShakenWorld(out var character, out var fire, out var axe);
            var floorsBefore = Floors(grid);
            // A chance of 1 means every wiggle is applied; the checks below find each change to be
            // at most 1.
            var wiggle = new Wiggle(1f, 1);
            var characterBefore = character.Position;
            var fireBefore = fire.Position;

            grid.WiggleCharacters(wiggle);
            grid.WiggleItems(wiggle);
            grid.WiggleBlocks(wiggle);

            var floorsAfter = Floors(grid);
            var changed = 0;
            for (var x = 0; x < grid.Width; x++)
            for (var z = 0; z < grid.Depth; z++)
            {
                // Each floor may move up or down by at most one, and at least one floor must have
                // changed.
                Assert.InRange(floorsAfter[x, z] - floorsBefore[x, z], -1, 1);
                if (floorsAfter[x, z] != floorsBefore[x, z]) changed++;
            }
            Assert.True(changed > 0);
            Assert.InRange(Math.Abs(character.Position.X - characterBefore.X), 0, 1);
            Assert.InRange(Math.Abs(character.Position.Z - characterBefore.Z), 0, 1);
            // The character moves at most one cell on x and on z but never ends up in the water
            // column at (4, 5).
            Assert.NotEqual(new Vector3Int(4, 0, 5), character.Position.WithY(0));
            Assert.False(fire.IsDestroyed);
            Assert.InRange(Math.Abs(fire.Position.X - fireBefore.X), 0, 1);
            Assert.InRange(Math.Abs(fire.Position.Z - fireBefore.Z), 0, 1);
            // The fire moves within one cell without being destroyed, while the axe stays in its
            // column.
            Assert.Equal(new Vector3Int(6, 0, 6), axe.Position.WithY(0));
        }

        [Fact]
        public void ZeroChanceWiggleLeavesTheWorldAsItWas()
        {
            var grid = ShakenWorld(out var character, out var fire, out _);
            var json = grid.ToJson();
            // With a chance of 0, twenty rounds of all three wiggles must leave the serialized
            // grid unchanged.
            var wiggle = new Wiggle(0f, 1);

            for (var i = 0; i < 20; i++)
            {
                grid.WiggleBlocks(wiggle);
                grid.WiggleCharacters(wiggle);
                grid.WiggleItems(wiggle);
            }

            Assert.Equal(json, grid.ToJson());
        }

        [Fact]
        public void WiggledFloorsStayBelowMaxHeightWithWhatStandsOnThem()
        {
            var grid = World.Flat(6);
            for (var x = 0; x < 6; x++)
            for (var z = 0; z < 6; z++)
                while (grid.AddBlockAt(new Vector3Int(x, 0, z))) { }
            var character = grid.Place(new Character(1), 2, 2);

            // Thirty full-chance wiggles on full columns must keep every floor below MaxHeight and
            // the character inside the grid.
            for (var i = 0; i < 30; i++)
                grid.WiggleBlocks(new Wiggle(1f, 1));

            foreach (var floor in Floors(grid))
                Assert.True(floor < grid.MaxHeight);
            Assert.True(grid.IsInRange(character.Position));
        }

        [Fact]
        public void EndConditionsEndAtTheStepLimitAndWithoutRequiredItemsOrDryCharacters()
        {
            var grid = World.Flat();
            var end = grid.EndConditions;
            // Without a step limit, reaching step 100 alone does not end the run.
            Assert.False(end.IsMet(grid, 100));

            end.StepLimit = 5;
            Assert.False(end.IsMet(grid, 4));
            // The run counts as ended when the step count reaches the limit, so 4 does not end it
            // and 5 does.
            Assert.True(end.IsMet(grid, 5));
            end.StepLimit = 0;
            // Validate clears a limit of 0 to null, which leaves no step limit.
            end.Validate(grid);
            Assert.Null(end.StepLimit);

            end.NeedsCharacters = true;
            // With NeedsCharacters set, an empty grid ends the run, and one character on dry
            // ground keeps it going.
            Assert.True(end.IsMet(grid, 0));
            var character = grid.Place(new Character(1), 1, 1);
            Assert.False(end.IsMet(grid, 0));
            // Water height 2 on the character's cell ends the run again.
            grid.SetWaterHeight(new Vector3Int(1, 0, 1), 2);
            Assert.True(end.IsMet(grid, 0));
            end.NeedsCharacters = false;

            end.RequiredItems.Add(TypeIds.Apple);
            end.RequiredItems.Add(TypeIds.Tree);
            // Neither the apple nor the tree is on the grid, so the run counts as ended.
            Assert.True(end.IsMet(grid, 0));
            grid.Place(new TreeItem(), 3, 4);
            // Validate drops the apple because the grid holds none, but keeps the tree because one
            // was placed. From then on the placed tree keeps the run going.
            end.Validate(grid);
            Assert.Equal(new HashSet<TypeIds> { TypeIds.Tree }, end.RequiredItems);
            Assert.False(end.IsMet(grid, 0));
        }

        [Fact]
        public void RunEndsWhenTheLastRequiredItemIsChoppedInAStep()
        {
            var grid = World.Flat();
            // The axe lies under the character and the tree stands on the next cell forward.
            var character = grid.Place(new Character(1), 3, 3);
            grid.Place(new AxeItem(), 3, 3);
            grid.Place(new TreeItem(), 3, 4);
            grid.EndConditions.RequiredItems.Add(TypeIds.Tree);
            grid.EndConditions.Validate(grid);

            grid.Step(character, Grab);
            Assert.False(grid.EndConditions.IsMet(grid, 1));
            // Using the held axe on the tree removes the last required item, so the run ends at
            // step 2.
            grid.Step(character, Use);
            Assert.True(grid.EndConditions.IsMet(grid, 2));
        }
    }
}
