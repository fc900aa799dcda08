using System.Linq;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Objects.NPCs;
using BrivoRo.Animo.Objects.Resolutions;
using BrivoRo.Animo.Simulation.Events;
using Xunit;
using static BrivoRo.Animo.Objects.CharacterActions;

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// J3: each item does what its code says when a character uses it or when it acts by itself.
    /// </summary>
    public class ItemTests
    {
        /// <summary>
        /// A character at (3, 3) facing +Z, holding the given item.
        /// </summary>
        private static Character Holding(VoxelGrid grid, Item item, int x = 3, int z = 3)
        {
            var character = grid.Place(new Character(grid.Characters.Count + 1), x, z);
            grid.Place(item, x, z);
            grid.Step(character, Grab);
            Assert.Same(item, character.HeldItem);
            return character;
        }

        [Fact]
        public void AxeSlashesItemsAndLeavesWhatCannotBeDestroyed()
        {
            var grid = World.Flat();
            var user = Holding(grid, new AxeItem());
            var obstacle = grid.Place(new ObstacleItem(), 3, 4);

            var events = grid.Step(user, Use);
            Assert.False(obstacle.IsDestroyed);
            Assert.True(events.Has(EventIds.Used, user, TypeIds.Obstacle));

            grid.Remove(obstacle);
            var apple = grid.Place(new AppleItem(), 3, 4);
            events = grid.Step(user, Use);
            Assert.True(events.Has(EventIds.DestroyedObject, user, TypeIds.Apple));
        }

        [Fact]
        public void BatSmacksWhatStandsAheadOneCellAway()
        {
            var grid = World.Flat();
            var user = Holding(grid, new BatItem());
            var tree = grid.Place(new TreeItem(), 3, 4);

            var events = grid.Step(user, Use);
            Assert.Equal(new Vector3Int(3, 0, 5), tree.Position);
            Assert.True(events.Has(EventIds.HitWithBat, user, TypeIds.Tree));
            Assert.True(events.Has(EventIds.MovedObject, user, TypeIds.Tree));

            events = grid.Step(user, Use);
            Assert.True(events.Has(EventIds.Used, user));
            Assert.Equal(new Vector3Int(3, 0, 5), tree.Position);
        }

        [Fact]
        public void ShovelDigsAndBlockMakerRaisesTheCellAhead()
        {
            var grid = World.Flat();
            grid.AddBlockAt(new Vector3Int(3, 0, 4));
            var digger = Holding(grid, new ShovelItem());
            var apple = grid.Place(new AppleItem(), 3, 4);

            var events = grid.Step(digger, Use);
            Assert.Equal(0, grid.GetFloorOrZeroHeightPosition(new Vector3Int(3, 0, 4)).Y);
            Assert.Equal(0, apple.Position.Y);
            Assert.True(events.Has(EventIds.DestroyedBlock, digger));
            grid.Step(digger, Use);
            Assert.False(grid.HasFloorAt(new Vector3Int(3, 0, 4)));
            Assert.False(grid.Step(digger, Use).Has(EventIds.DestroyedBlock, digger));

            var builder = Holding(grid, new BlockMakerItem(), 1, 3);
            var seed = grid.Place(new FlowerSeedItem(), 1, 4);
            events = grid.Step(builder, Use);
            Assert.Equal(1, grid.GetFloorOrZeroHeightPosition(new Vector3Int(1, 0, 4)).Y);
            Assert.Equal(1, seed.Position.Y);
            Assert.True(events.Has(EventIds.CreatedBlock, builder));
            grid.Step(builder, Use);
            Assert.Equal(2, seed.Position.Y);
            grid.Step(builder, Use);
            Assert.Equal(3, seed.Position.Y);
            Assert.True(grid.Step(builder, Use).Has(EventIds.FailMakeBlock, builder));
        }

        [Fact]
        public void FluteLocksItsPlayerWhileItPlays()
        {
            var grid = World.Flat();
            var player = Holding(grid, new FluteItem());

            Assert.True(grid.Step(player, Use).Has(EventIds.Used, player, TypeIds.None));
            for (var i = 0; i < 3; i++)
                grid.Step(player, Forward);
            Assert.Equal(new Vector3Int(3, 0, 3), player.Position);
            grid.Step(player, Forward);
            Assert.Equal(new Vector3Int(3, 0, 4), player.Position);
        }

        [Fact]
        public void CrystalGoesToTheFirstCharacterOnItsTileAndFakeAgentReportsItsUse()
        {
            var grid = World.Flat();
            var character = grid.Place(new Character(1), 3, 3);
            var crystal = grid.Place(new CrystalItem(), 3, 4);
            var fake = grid.Place(new FakeAgentItem(), 3, 6);

            grid.Step(character, Wait);
            Assert.False(crystal.IsDestroyed);
            var events = grid.Step(character, Forward);
            Assert.True(crystal.IsDestroyed);
            Assert.True(events.Has(EventIds.Collected, character, TypeIds.Crystal));

            grid.Step(character, Forward);
            events = grid.Step(character, Use);
            Assert.Contains(events, e => e.Is(EventIds.Used) && e.Causer == character && e.Source == fake);
        }
    }
}
