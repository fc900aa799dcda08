/*
 * Tests for VoxelGrid's terrain and object bookkeeping. They cover the default island layout, how
 * block count and water height decide the ground material, the overlap table behind placement and
 * moves, water destroying items as they are placed, object queries and removal, and resizing
 * around the centre. Each test builds its own grid, and the results of PlaceOn and TryMoveObject
 * show whether an object was placed, refused or destroyed.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using Xunit;

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// The world, its blocks and water, placement under the overlap rules, queries, resize.
    /// </summary>
    public class WorldTests
    {
        [Fact]
        public void DefaultGridHasAGroundIslandInWater()
        {
            // The centre column has ground with its floor at y 1, the corner column is deep water,
            // and x 10 lies outside the 10-wide grid, so its material is Unknown.
            var grid = VoxelGrid.CreateDefaultGrid(new Vector3Int(10, 4, 10));

            Assert.Equal(new Vector3Int(10, 4, 10), grid.Size);
            Assert.Equal(GroundMaterials.Ground, grid.GetGroundMaterialAt(new Vector3Int(5, 0, 5)));
            Assert.Equal(new Vector3Int(5, 1, 5), grid.GetFloorOrZeroHeightPosition(new Vector3Int(5, 0, 5)));
            Assert.Equal(GroundMaterials.DeepWater, grid.GetGroundMaterialAt(new Vector3Int(0, 0, 0)));
            Assert.Equal(GroundMaterials.Unknown, grid.GetGroundMaterialAt(new Vector3Int(10, 0, 0)));
        }

        [Fact]
        public void BlocksAndWaterSetTheGroundAndCarryObjects()
        {
            // A newly built grid has no blocks, so every column starts as deep water.
            var grid = new VoxelGrid(new Vector3Int(3, 4, 3));
            var cell = new Vector3Int(1, 0, 1);
            Assert.Equal(GroundMaterials.DeepWater, grid.GetGroundMaterialAt(cell));

            Assert.True(grid.AddBlockAt(cell));
            Assert.Equal(GroundMaterials.Ground, grid.GetGroundMaterialAt(cell));
            var axe = grid.Place(new AxeItem(), 1, 1);

            // A second block lifts the axe standing in this column to y 1.
            Assert.True(grid.AddBlockAt(cell));
            Assert.Equal(1, axe.Position.Y);
            // Over this floor, water height 1 counts as shallow and height 2 as deep.
            grid.SetWaterHeight(cell, 1);
            Assert.Equal(GroundMaterials.ShallowWater, grid.GetGroundMaterialAt(cell));
            Assert.True(grid.HasWaterAt(new Vector3Int(1, 1, 1)));
            grid.SetWaterHeight(cell, 2);
            Assert.Equal(GroundMaterials.DeepWater, grid.GetGroundMaterialAt(cell));

            // Four blocks bring the floor to y 3. In a grid 4 tall, a fifth block is refused.
            Assert.True(grid.AddBlockAt(cell));
            Assert.True(grid.AddBlockAt(cell));
            Assert.False(grid.AddBlockAt(cell));
            Assert.Equal(3, grid.GetFloorOrZeroHeightPosition(cell).Y);

            Assert.True(grid.RemoveBlockAt(cell));
            // Removing a block and then setting the floor height to null leaves no floor, so there
            // is nothing more to remove.
            Assert.True(grid.SetFloorHeightAtPosition(cell, null));
            Assert.False(grid.HasFloorAt(cell));
            Assert.False(grid.RemoveBlockAt(cell));
            // x 3 lies outside the 3-wide grid, so no block can be added there.
            Assert.False(grid.AddBlockAt(new Vector3Int(3, 0, 0)));
        }

        [Fact]
        public void OverlapRulesDecideWhatSharesACell()
        {
            // Characters share a cell with an axe but not with another character or a tree.
            // Characters may also share a cell with NPCObstacle, which dogs may not.
            Assert.False(VoxelGrid.CanOverlap(TypeIds.Character, TypeIds.Character));
            Assert.True(VoxelGrid.CanOverlap(TypeIds.Character, TypeIds.Axe));
            Assert.False(VoxelGrid.CanOverlap(TypeIds.Character, TypeIds.Tree));
            Assert.True(VoxelGrid.CanOverlap(TypeIds.Tree, TypeIds.Fire));
            Assert.False(VoxelGrid.CanOverlap(TypeIds.Obstacle, TypeIds.Fire));
            Assert.False(VoxelGrid.CanOverlap(TypeIds.Dog, TypeIds.NPCObstacle));
            Assert.True(VoxelGrid.CanOverlap(TypeIds.Character, TypeIds.NPCObstacle));

            var grid = World.Flat(3);
            var character = grid.Place(new Character(1), 0, 0);
            // The character's cell refuses a second character and a tree but accepts an axe.
            Assert.Equal(PlacementResults.NotPlaced, grid.PlaceOn(new Character(2), new Vector3Int(0, 0, 0)));
            Assert.Equal(PlacementResults.NotPlaced, grid.PlaceOn(new TreeItem(), new Vector3Int(0, 0, 0)));
            Assert.Equal(PlacementResults.Placed, grid.PlaceOn(new AxeItem(), new Vector3Int(0, 0, 0)));
            Assert.False(grid.CanPlace(TypeIds.Character, new Vector3Int(-1, 0, 0)));

            var tree = grid.Place(new TreeItem(), 1, 0);
            // A refused move leaves the character where it was, and a move to the free cell
            // succeeds.
            Assert.Equal(PlacementResults.NotPlaced, grid.TryMoveObject(character, new Vector3Int(1, 0, 0)));
            Assert.Equal(new Vector3Int(0, 0, 0), character.Position);
            Assert.Equal(PlacementResults.Placed, grid.TryMoveObject(character, new Vector3Int(0, 0, 1)));
            Assert.Same(character, grid.GetObjectAt<Character>(new Vector3Int(0, 0, 1)));
            // The true argument together with the Tree type id finds the tree standing at that
            // cell.
            Assert.Same(tree, grid.GetObjectAt(new Vector3Int(1, 0, 0), true, TypeIds.Tree));
        }

        [Fact]
        public void WaterDestroysWhatTheCatalogueSays()
        {
            var grid = World.Flat(3);
            // Water height 1 makes the first cell shallow and height 2 makes the second cell deep.
            grid.SetWaterHeight(new Vector3Int(0, 0, 0), 1);
            grid.SetWaterHeight(new Vector3Int(1, 0, 0), 2);

            var fire = new FireItem();
            // Fire is destroyed on the shallow cell, but an axe is placed there unharmed. A tree
            // is destroyed on the deep cell.
            Assert.Equal(PlacementResults.Destroyed, grid.PlaceOn(fire, new Vector3Int(0, 0, 0)));
            Assert.True(fire.IsDestroyed);
            Assert.Equal(PlacementResults.Placed, grid.PlaceOn(new AxeItem(), new Vector3Int(0, 0, 0)));
            Assert.Equal(PlacementResults.Destroyed, grid.PlaceOn(new TreeItem(), new Vector3Int(1, 0, 0)));
        }

        [Fact]
        public void QueriesFindObjectsByPlaceTypeIdAndCharacter()
        {
            var grid = World.Flat(5);
            var near = grid.Place(new Character(1), 1, 1);
            var far = grid.Place(new Character(2), 4, 4);
            var axe = grid.Place(new AxeItem(), 1, 1);

            var found = new List<GridObject>();
            // Two objects share (1, 0, 1) and are all collected into found. Passing null as the
            // list still returns the count.
            Assert.Equal(2, grid.GetObjectsAt(new Vector3Int(1, 0, 1), found));
            Assert.Equal(1, grid.GetObjectsAt<Item>(new Vector3Int(1, 0, 1), null));
            Assert.Equal(2, grid.GetObjects<Character>());
            Assert.Equal(1, grid.GetObjects(TypeIds.Axe));
            Assert.Same(near, grid.FindClosestAt<Character>(new Vector3Int(0, 0, 0)));
            // With near left out, or with character id 2 asked for, the closest match to the
            // origin is far.
            Assert.Same(far, grid.FindClosestAt(new Vector3Int(0, 0, 0), TypeIds.Character, ignored: near));
            Assert.Same(far, grid.FindClosestAt(new Vector3Int(0, 0, 0), TypeIds.Character, characterId: 2));
            Assert.Same(axe, grid.GetObjectById(axe.InstanceId));
            Assert.Same(far, grid.GetCharacter(2));
            Assert.Null(grid.GetCharacter(3));

            // PlaceOff takes the axe off the grid, but the grid still contains it.
            grid.PlaceOff(axe);
            Assert.False(axe.IsOnGrid);
            Assert.True(grid.Contains(axe));
            // Remove takes the character out completely: it can no longer be found by id and it no
            // longer points to a grid.
            Assert.True(grid.Remove(far));
            Assert.Null(grid.GetCharacter(2));
            Assert.Null(far.Grid);
        }

        [Fact]
        public void ResizeKeepsTheCentreAndDestroysWhatFallsOut()
        {
            var grid = World.Flat(6);
            var edge = grid.Place(new AxeItem(), 0, 0);
            var centre = grid.Place(new Character(1), 3, 3);

            // Shrinking from 6 to 4 trims one cell from each side on x and z, so (3, 3) becomes
            // (2, 2). The axe at (0, 0) falls outside and is destroyed.
            grid.Resize(new Vector3Int(4, 4, 4));

            Assert.Equal(new Vector3Int(4, 4, 4), grid.Size);
            Assert.True(edge.IsDestroyed);
            Assert.Equal(new Vector3Int(2, 0, 2), centre.Position);
            Assert.Same(centre, grid.GetObjectAt<Character>(new Vector3Int(2, 0, 2)));
            // The new corner cell at (0, 0, 0) still has a floor.
            Assert.True(grid.HasFloorAt(new Vector3Int(0, 0, 0)));
        }
    }
}
