/*
 * Saves worlds to JSON, or copies them, and checks what comes back. The loaded objects must be new
 * objects of the same types that belong to the loaded grid, sit in their cells and point at each
 * other as before. BusyWorld supplies water, a raised block, a held axe and a ball in flight with
 * its BounceResolution. Further tests read back a level with its grid and wiggle settings. They
 * also feed in a malformed grid reference and check that it is logged to standard error and loaded
 * as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Objects.Resolutions;
using BrivoRo.Animo.Serialization;
using Newtonsoft.Json.Linq;
using Xunit;
using static BrivoRo.Animo.Objects.CharacterActions;

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// Worlds saved to JSON come back whole, with their references pointing at loaded objects.
    /// </summary>
    public class SaveLoadTests
    {
        /// <summary>
        /// A world with water, a raised block, two characters (one holding an axe), items on cells
        /// and a ball in flight.
        /// </summary>
        private static VoxelGrid BusyWorld()
        {
            var grid = World.Flat();
            grid.SetWaterHeight(new Vector3Int(5, 0, 5), 2);
            grid.AddBlockAt(new Vector3Int(4, 0, 4));
            var holder = grid.Place(new Character(1), 3, 1, Vector3Int.Right);
            grid.Place(new AxeItem(), 3, 1);
            var thrower = grid.Place(new Character(2), 1, 0);
            grid.Place(new BallItem(), 1, 0);
            grid.Place(new AppleItem(), 1, 3);
            grid.Place(new TreeItem(), 5, 1);
            // Both characters grab in one step; the thrower then uses the ball, which leaves
            // exactly one BounceResolution among the objects.
            grid.Step((holder, Grab), (thrower, Grab));
            grid.Step(thrower, Use);
            return grid;
        }

        [Fact]
        public void RoundTripKeepsObjectsAndTheirReferences()
        {
            var grid = BusyWorld();
            Assert.Single(grid.Objects.OfType<BounceResolution>());

            var loaded = VoxelGrid.FromJson(grid.ToJson());

            Assert.Equal(grid.Size, loaded.Size);
            Assert.Equal(GroundMaterials.DeepWater, loaded.GetGroundMaterialAt(new Vector3Int(5, 0, 5)));
            // The added block raises the floor there to height 1.
            Assert.Equal(1, loaded.GetFloorOrZeroHeightPosition(new Vector3Int(4, 0, 4)).Y);
            Assert.Equal(grid.Objects.Count, loaded.Objects.Count);
            foreach (var original in grid.Objects)
            {
                var copy = loaded.GetObjectById(original.InstanceId);
                Assert.NotSame(original, copy);
                Assert.Equal(original.GetType(), copy.GetType());
                Assert.Same(loaded, copy.Grid);
                Assert.Equal(original.TransformOnGrid, copy.TransformOnGrid);
                // Only objects still on the grid are looked up in their cell.
                if (copy.IsOnGrid)
                    Assert.Contains(copy, GetCell(loaded, copy));
            }

            var holder = loaded.GetCharacter(1);
            Assert.IsType<AxeItem>(holder.HeldItem);
            Assert.Same(holder, holder.HeldItem.Holder);
            var resolution = loaded.Objects.OfType<BounceResolution>().Single();
            // References across objects must land on the loaded instances: the resolution's
            // creator, the ball's link back to its resolution, and the ball registered by id.
            Assert.Same(loaded.GetCharacter(2), resolution.Creator);
            Assert.Same(resolution, resolution.Ball.BounceResolution);
            Assert.Same(loaded.GetObjectById(resolution.Ball.InstanceId), resolution.Ball);
        }

        private static List<GridObject> GetCell(VoxelGrid grid, GridObject gridObject)
        {
            var cell = new List<GridObject>();
            // A fresh list is passed in and returned holding the objects at that position.
            grid.GetObjectsAt(gridObject.Position, cell);
            return cell;
        }

        [Fact]
        public void CopyStepsLikeTheOriginalAndLeavesItAlone()
        {
            var grid = BusyWorld();
            var copy = grid.Copy();
            var ball = grid.Objects.OfType<BallItem>().Single();
            var copiedBall = (BallItem)copy.GetObjectById(ball.InstanceId);
            var before = ball.TransformOnGrid;

            // Stepping the copy moves its holder one cell along +X to (4, 1), while the original
            // holder and ball stay put.
            copy.Step(copy.GetCharacter(1), Forward);

            Assert.Equal(new Vector3Int(4, 0, 1), copy.GetCharacter(1).Position);
            Assert.Equal(new Vector3Int(3, 0, 1), grid.GetCharacter(1).Position);
            Assert.Equal(before, ball.TransformOnGrid);
            // The same step on the original brings its ball to the state the copy's ball already
            // reached.
            grid.Step(grid.GetCharacter(1), Forward);
            Assert.Equal(ball.TransformOnGrid, copiedBall.TransformOnGrid);
            Assert.Equal(ball.IsOnGrid, copiedBall.IsOnGrid);
        }

        [Fact]
        public void LevelReadsBackWithItsGridAndWiggles()
        {
            var level = new LevelData { Id = "level", SavedGrid = BusyWorld(), BlockWiggle = new Wiggle(0.5f, 1) };

            var loaded = Serializer.FromJson<LevelData>(Serializer.ToJson(level));

            Assert.Equal("level", loaded.Id);
            Assert.Equal(0.5f, loaded.BlockWiggle.Chance);
            Assert.Equal(1, loaded.BlockWiggle.Amount);
            Assert.Equal(level.SavedGrid.Objects.Count, loaded.SavedGrid.Objects.Count);
            Assert.Same(loaded.SavedGrid, loaded.SavedGrid.GetCharacter(1).Grid);
            // Loading the saved grid once more and writing it out must give the same JSON as the
            // world first saved.
            Assert.Equal(level.SavedGrid.ToJson(), AnimoSerializer.ToJson(AnimoSerializer.FromJson<VoxelGrid>(loaded.SavedGrid.ToJson())));
        }

        [Fact]
        public void MalformedGridReferenceIsLoggedAndReadAsNull()
        {
            var grid = World.Flat(3);
            var axe = grid.Place(new AxeItem(), 1, 1);
            var json = JObject.Parse(grid.ToJson());
            // Replacing the axe's Grid reference with a number makes that reference malformed.
            json["ObjectsById"][axe.InstanceId.ToString()]["Grid"] = 5;
            var error = new StringWriter();
            var standardError = Console.Error;
            // Standard error is captured so the logged message can be checked; the finally block
            // restores it even when an assertion fails.
            Console.SetError(error);
            try
            {
                var loaded = VoxelGrid.FromJson(json.ToString());
                Assert.Null(loaded.GetObjectById(axe.InstanceId).Grid);
                // The axe still loads into its cell despite its null Grid.
                Assert.Same(loaded.GetObjectById(axe.InstanceId), loaded.GetObjectAt<AxeItem>(new Vector3Int(1, 0, 1)));
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Contains("Reference expected to be a string or Null", error.ToString());
        }
    }
}
