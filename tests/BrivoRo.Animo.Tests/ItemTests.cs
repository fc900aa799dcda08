/*
 * Exercises one item at a time on a flat grid. A character holding the item, or standing before
 * it, takes a single action through grid.Step, and the test checks positions, destroyed flags,
 * held items and the events that step returned. Steps with two actions check characters acting in
 * the same step, and SimulationRunner drives items that act by themselves, such as fire. Unless
 * placed elsewhere the holder stands at (3,3) facing +Z, so (3,4) is the cell ahead, as the flute
 * test's positions show.
 */
using System.Linq;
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
    /// Each item does what its code says when a character uses it or when it acts by itself.
    /// </summary>
    public class ItemTests
    {
        [Fact]
        public void AxeSlashesItemsAndLeavesWhatCannotBeDestroyed()
        {
            var grid = World.Flat();
            // The target at (3,4) is the cell ahead of the holder; the obstacle survives the swing
            // and the step reports only Used.
            var user = grid.Holding(new AxeItem());
            var obstacle = grid.Place(new ObstacleItem(), 3, 4);

            var events = grid.Step(user, Use);
            Assert.False(obstacle.IsDestroyed);
            Assert.True(events.Has(EventIds.Used, user, TypeIds.Obstacle));

            // With the obstacle gone, an apple on the same cell is destroyed instead.
            grid.Remove(obstacle);
            var apple = grid.Place(new AppleItem(), 3, 4);
            events = grid.Step(user, Use);
            Assert.True(events.Has(EventIds.DestroyedObject, user, TypeIds.Apple));
        }

        [Fact]
        public void BatSmacksWhatStandsAheadOneCellAway()
        {
            var grid = World.Flat();
            var user = grid.Holding(new BatItem());
            var tree = grid.Place(new TreeItem(), 3, 4);

            var events = grid.Step(user, Use);
            // The bat knocks the tree one cell further along the swing, from (3,4) to (3,5).
            Assert.Equal(new Vector3Int(3, 0, 5), tree.Position);
            Assert.True(events.Has(EventIds.HitWithBat, user, TypeIds.Tree));
            Assert.True(events.Has(EventIds.MovedObject, user, TypeIds.Tree));

            // The cell ahead is now empty, so the swing reports only Used, and the tree two cells
            // away stays put.
            events = grid.Step(user, Use);
            Assert.True(events.Has(EventIds.Used, user));
            Assert.Equal(new Vector3Int(3, 0, 5), tree.Position);

            var victim = grid.Place(new Character(2), 3, 4);
            grid.Step(user, Use);
            Assert.Equal(BatItem.StunDuration, victim.StunDuration);
        }

        [Fact]
        public void ShovelDigsAndBlockMakerRaisesTheCellAhead()
        {
            var grid = World.Flat();
            // The extra block lifts (3,4) to height 1, and digging it brings the floor and the
            // apple on it down to 0.
            grid.AddBlockAt(new Vector3Int(3, 0, 4));
            var digger = grid.Holding(new ShovelItem());
            var apple = grid.Place(new AppleItem(), 3, 4);

            var events = grid.Step(digger, Use);
            Assert.Equal(0, grid.GetFloorOrZeroHeightPosition(new Vector3Int(3, 0, 4)).Y);
            Assert.Equal(0, apple.Position.Y);
            Assert.True(events.Has(EventIds.DestroyedBlock, digger));
            // A second dig removes the floor itself; a third has no block left and reports no
            // DestroyedBlock.
            grid.Step(digger, Use);
            Assert.False(grid.HasFloorAt(new Vector3Int(3, 0, 4)));
            Assert.False(grid.Step(digger, Use).Has(EventIds.DestroyedBlock, digger));

            var builder = grid.Holding(new BlockMakerItem(), 1, 3);
            var seed = grid.Place(new FlowerSeedItem(), 1, 4);
            events = grid.Step(builder, Use);
            Assert.Equal(1, grid.GetFloorOrZeroHeightPosition(new Vector3Int(1, 0, 4)).Y);
            Assert.Equal(1, seed.Position.Y);
            Assert.True(events.Has(EventIds.CreatedBlock, builder));
            // Each further use raises the cell ahead by one, lifting the seed to 2 and then 3; the
            // use after that reports FailMakeBlock.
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
            var player = grid.Holding(new FluteItem());

            Assert.True(grid.Step(player, Use).Has(EventIds.Used, player, TypeIds.None));
            // The player stays at (3,3) through the three steps after starting to play, and only
            // the fourth Forward moves it.
            for (var i = 0; i < 3; i++)
                grid.Step(player, Forward);
            Assert.Equal(new Vector3Int(3, 0, 3), player.Position);
            grid.Step(player, Forward);
            Assert.Equal(new Vector3Int(3, 0, 4), player.Position);

            var batter = grid.Holding(new BatItem(), 2, 4);
            // The batter at (2,4) turns to face +X toward the player at (3,4), and hits it in the
            // step after the player starts playing again.
            grid.Step(batter, TurnRight);
            grid.Step(player, Use);
            grid.Step(batter, Use);
            Assert.True(player.IsStunned);
            // Once the stun wears off, within StunDuration + 1 steps, a new Use again reports Used
            // with no target.
            grid.RunUntil(() => !player.IsStunned, BatItem.StunDuration + 1);
            Assert.True(grid.Step(player, Use).Has(EventIds.Used, player, TypeIds.None));
        }

        [Fact]
        public void CrystalGoesToTheFirstCharacterOnItsTileAndFakeAgentReportsItsUse()
        {
            var grid = World.Flat();
            var character = grid.Place(new Character(1), 3, 3);
            var crystal = grid.Place(new CrystalItem(), 3, 4);
            var fake = grid.Place(new FakeAgentItem(), 3, 6);

            // Waiting beside the crystal does not collect it; stepping onto its cell does.
            grid.Step(character, Wait);
            Assert.False(crystal.IsDestroyed);
            var events = grid.Step(character, Forward);
            Assert.True(crystal.IsDestroyed);
            Assert.True(events.Has(EventIds.Collected, character, TypeIds.Crystal));

            // After this step the character is at (3,5) with the fake agent at (3,6) ahead, and
            // the Used event names the fake agent as its source.
            grid.Step(character, Forward);
            events = grid.Step(character, Use);
            Assert.Contains(events, e => e.Is(EventIds.Used) && e.Causer == character && e.Source == fake);
        }

        [Fact]
        public void ThrownBallLandsAndAKickedOneMovesOn()
        {
            var grid = World.Flat(9);
            var thrower = grid.Holding(new BallItem(), 3, 1);
            var ball = (BallItem)thrower.HeldItem;

            // Thrown from (3,1), the ball leaves the hand and comes down three cells ahead at
            // (3,4).
            var events = grid.Step(thrower, Use);
            Assert.Null(thrower.HeldItem);
            Assert.Equal(new Vector3Int(3, 0, 4), ball.Position);
            Assert.Equal(BallItem.BallResult.Land, ball.Result);
            Assert.True(events.Has(EventIds.Threw, thrower));
            Assert.True(events.Has(EventIds.Landed, thrower));

            grid.Step(thrower, Forward);
            grid.Step(thrower, Forward);
            // From (3,3), an empty-handed Use on the ball ahead kicks it two cells on to (3,6).
            events = grid.Step(thrower, Use);
            Assert.Equal(new Vector3Int(3, 0, 6), ball.Position);
            Assert.True(events.Has(EventIds.Kicked, thrower));
        }

        [Fact]
        public void BallBouncesOffWhatItHitsAndFliesOnOverLightItems()
        {
            var grid = World.Flat(16);
            var thrower = grid.Holding(new BallItem(), 3, 1);
            var ball = (BallItem)thrower.HeldItem;
            grid.Place(new TreeItem(), 3, 3);

            var events = grid.Step(thrower, Use);
            // The tree at (3,3) stops the flight, so the ball drops back at (3,2), the cell before
            // it.
            Assert.Equal(BallItem.BallResult.BounceLand, ball.Result);
            Assert.True(events.Has(EventIds.Threw, thrower));
            Assert.True(events.Has(EventIds.HitWithProjectile, thrower, TypeIds.Tree));
            Assert.Equal(new Vector3Int(3, 0, 2), ball.Position);

            // The thrower steps onto the ball's cell, picks it up and turns to face +X along z =
            // 2.
            grid.Step(thrower, Forward);
            grid.Step(thrower, Grab);
            grid.Step(thrower, TurnRight);
            grid.Place(new AppleItem(), 6, 2);
            grid.Place(new AppleItem(), 10, 2);
            // The apples lie where the ball comes down, at (6,2) and then (10,2); each sends it
            // on, one bounce per step, while it is off the grid and a BounceResolution tracks it,
            // until it lands at (14,2) and the resolution is gone.
            events = grid.Step(thrower, Use);
            Assert.Equal(BallItem.BallResult.BounceFirst, ball.Result);
            Assert.True(events.Has(EventIds.BouncedOn, thrower, TypeIds.Apple));
            Assert.False(ball.IsOnGrid);
            Assert.NotNull(ball.BounceResolution);

            events = grid.Step(thrower, Wait);
            Assert.Equal(BallItem.BallResult.BounceRepeat, ball.Result);
            Assert.True(events.Has(EventIds.BouncedOn, thrower, TypeIds.Apple));
            Assert.False(ball.IsOnGrid);

            grid.Step(thrower, Wait);
            Assert.Equal(BallItem.BallResult.Land, ball.Result);
            Assert.Equal(new Vector3Int(14, 0, 2), ball.Position);
            Assert.Empty(grid.Objects.OfType<BounceResolution>());
        }

        [Fact]
        public void BallWithNoCellToLandOnHangsThenComesDown()
        {
            var grid = World.Flat(8);
            var thrower = grid.Holding(new BallItem(), 1, 5);
            var ball = (BallItem)thrower.HeldItem;
            // Facing +X from (1,5), the ball meets three apples in a row with a tree behind them,
            // bounces again in the next step, then comes down on the grid with BounceLand and no
            // resolution left.
            grid.Step(thrower, TurnRight);
            for (var x = 3; x <= 5; x++)
                grid.Place(new AppleItem(), x, 5);
            grid.Place(new TreeItem(), 6, 5);

            grid.Step(thrower, Use);
            grid.Step(thrower, Wait);
            Assert.Equal(BallItem.BallResult.BounceRepeat, ball.Result);
            grid.Step(thrower, Wait);
            Assert.Equal(BallItem.BallResult.BounceLand, ball.Result);
            Assert.True(ball.IsOnGrid);
            Assert.Empty(grid.Objects.OfType<BounceResolution>());
        }

        [Fact]
        public void GunsPlaceFireAndSplashWater()
        {
            var grid = World.Flat();
            var firer = grid.Holding(new FireGunItem(), 1, 1);
            // The fire gun places fire on the cell ahead, (1,2).
            var events = grid.Step(firer, Use);
            var fire = grid.GetObjectAt<FireItem>(new Vector3Int(1, 0, 2));
            Assert.NotNull(fire);
            Assert.True(events.Has(EventIds.Created, firer, TypeIds.Fire));

            var splasher = grid.Holding(new WaterGunItem(), 1, 3);
            // Turning around, the splasher at (1,3) faces -Z toward the fire at (1,2).
            grid.Step(splasher, TurnAround);
            events = grid.Step(splasher, Use);
            Assert.True(fire.IsDestroyed);
            Assert.True(events.Has(EventIds.SprayedWaterOn, splasher, TypeIds.Fire));
            Assert.True(events.Has(EventIds.DestroyedObject, splasher, TypeIds.Fire));
        }

        [Fact]
        public void SnowballsComeFromTheHeapAndStunWhomTheyHit()
        {
            var grid = World.Flat();
            var thrower = grid.Place(new Character(1), 3, 1);
            grid.Place(new SnowballHeapItem(), 3, 2);
            var target = grid.Place(new Character(2), 5, 1);

            // An empty-handed Use on the heap ahead at (3,2) hands the thrower a small snowball.
            var events = grid.Step(thrower, Use);
            var snowball = Assert.IsType<SmallSnowballItem>(thrower.HeldItem);
            Assert.True(events.Has(EventIds.PickedUp, thrower, TypeIds.SmallSnowball));
            grid.Step(thrower, TurnRight);

            // Both characters act in one step; the target, two cells along +X, waits and is hit.
            events = grid.Step((thrower, Use), (target, Wait));
            Assert.True(snowball.IsDestroyed);
            Assert.Equal(SmallSnowballItem.Results.Hit, snowball.Result);
            Assert.True(target.IsStunned);
            Assert.True(events.Has(EventIds.HitWithProjectile, thrower, TypeIds.Character));
            Assert.True(events.Has(EventIds.Threw, thrower));

            // Turning left faces the heap again for a second snowball, and another left turn
            // points at open ground, where that snowball lands without hitting anything.
            grid.Step(thrower, TurnLeft);
            grid.Step(thrower, Use);
            var second = (SmallSnowballItem)thrower.HeldItem;
            grid.Step(thrower, TurnLeft);
            grid.Step(thrower, Use);
            Assert.Null(thrower.HeldItem);
            Assert.Equal(SmallSnowballItem.Results.Land, second.Result);
        }

        [Fact]
        public void PushedLargeSnowballRollsAwayOrMakesASnowPal()
        {
            var grid = World.Flat(9);
            var pusher = grid.Place(new Character(1), 3, 1);
            var ball = grid.Place(new LargeSnowballItem(), 3, 2);
            var other = grid.Place(new LargeSnowballItem(), 3, 4);

            // The push moves the large snowball one cell, from (3,2) to (3,3).
            var events = grid.Step(pusher, Use);
            Assert.Equal(new Vector3Int(3, 0, 3), ball.Position);
            Assert.True(events.Has(EventIds.MovedObject, pusher, TypeIds.LargeSnowball));

            grid.Step(pusher, Forward);
            // The second push drives it into the other large snowball at (3,4); both are destroyed
            // and a snow pal takes that cell.
            events = grid.Step(pusher, Use);
            Assert.True(ball.IsDestroyed);
            Assert.True(other.IsDestroyed);
            Assert.NotNull(grid.GetObjectAt<SnowPalItem>(new Vector3Int(3, 0, 4)));
            Assert.True(events.Has(EventIds.Created, pusher, TypeIds.SnowPal));

            var stuck = grid.Place(new LargeSnowballItem(), 6, 2);
            grid.Place(new ObstacleItem(), 6, 3);
            var blocked = grid.Place(new Character(2), 6, 1);
            // With an obstacle behind it at (6,3), the push fails and the snowball stays at (6,2).
            events = grid.Step(blocked, Use);
            Assert.True(events.Has(EventIds.PushFailed, blocked, TypeIds.LargeSnowball));
            Assert.Equal(new Vector3Int(6, 0, 2), stuck.Position);
        }

        [Fact]
        public void ApplesPlantSproutsThatWaterGrowsIntoTreesThatDropApples()
        {
            var grid = World.Flat();
            var gardener = grid.Holding(new AppleItem());

            // The apple is planted as a sprout on the cell ahead, which empties the gardener's
            // hands.
            var events = grid.Step(gardener, Use);
            var sprout = grid.GetObjectAt<SproutItem>(new Vector3Int(3, 0, 4));
            Assert.NotNull(sprout);
            Assert.Null(gardener.HeldItem);
            Assert.True(events.Has(EventIds.Planted, gardener));

            grid.Place(new WaterGunItem(), 3, 3);
            // The water gun lies on the gardener's own cell, so Grab takes it; one spray grows the
            // sprout into a tree and a second spray turns that into an apple tree.
            grid.Step(gardener, Grab);
            events = grid.Step(gardener, Use);
            Assert.True(sprout.IsDestroyed);
            Assert.True(events.Has(EventIds.MadeGrow, gardener, TypeIds.Sprout));
            Assert.NotNull(grid.GetObjectAt<TreeItem>(new Vector3Int(3, 0, 4)));
            grid.Step(gardener, Use);
            var appleTree = grid.GetObjectAt<AppleTreeItem>(new Vector3Int(3, 0, 4));
            Assert.NotNull(appleTree);

            grid.Step(gardener, Grab);
            // After another Grab, a Use at the apple tree creates one or two apples and leaves the
            // tree standing.
            events = grid.Step(gardener, Use);
            Assert.InRange(grid.GetObjects(TypeIds.Apple), 1, 2);
            Assert.True(events.Has(EventIds.Created, gardener, TypeIds.Apple));
            Assert.False(appleTree.IsDestroyed);
        }

        [Fact]
        public void FlowersAreGiftedTurnedIntoSeedsOrWiltAndSeedsGrowInWater()
        {
            var grid = World.Flat();
            var giver = grid.Holding(new FlowerItem());
            var flower = giver.HeldItem;
            var walker = grid.Place(new Character(3), 3, 4);
            // With the walker leaving (3,4) in the same step, the flower counts as used this turn
            // but stays with the giver.
            grid.Step((giver, Use), (walker, Forward));
            Assert.Same(flower, giver.ItemUsedThisTurn);
            Assert.Same(flower, giver.HeldItem);
            var taker = grid.Place(new Character(2), 3, 4);

            var events = grid.Step(giver, Use);
            Assert.Same(flower, taker.HeldItem);
            Assert.True(events.Has(EventIds.Used, giver, TypeIds.Character));

            grid.Step(taker, TurnRight);
            // Facing +X from (3,4), the taker turns the flower into a seed at (4,4) and is left
            // holding a wilted flower, whose use then fails.
            events = grid.Step(taker, Use);
            var seed = grid.GetObjectAt<FlowerSeedItem>(new Vector3Int(4, 0, 4));
            Assert.NotNull(seed);
            Assert.False(grid.Contains(flower));
            Assert.IsType<WiltedFlowerItem>(taker.HeldItem);
            Assert.True(events.Has(EventIds.Created, taker, TypeIds.FlowerSeed));
            Assert.True(grid.Step(taker, Use).Has(EventIds.UseFailed, taker));

            grid.Step(taker, Grab);
            grid.Step(taker, Forward);
            grid.Step(taker, Grab);
            Assert.Same(seed, taker.HeldItem);
            events = grid.Step(taker, Use);
            var planted = grid.GetObjectAt<PlantedFlowerSeedItem>(new Vector3Int(5, 0, 4));
            Assert.NotNull(planted);
            Assert.True(events.Has(EventIds.Planted, taker));
            // On dry ground the planted seed does not grow; water of height 1 on its cell makes it
            // a flower in the next step.
            grid.Step(taker, Wait);
            Assert.False(planted.IsDestroyed);

            grid.SetWaterHeight(new Vector3Int(5, 0, 4), 1);
            grid.Step(taker, Wait);
            Assert.True(planted.IsDestroyed);
            var grown = grid.GetObjectAt<FlowerItem>(new Vector3Int(5, 0, 4));
            Assert.NotNull(grown);

            // After WiltDelay steps the grown flower is replaced by a wilted one on the same cell.
            for (var i = 0; i < FlowerItem.WiltDelay; i++)
                grid.Step(taker, Wait);
            Assert.False(grid.Contains(grown));
            Assert.NotNull(grid.GetObjectAt<WiltedFlowerItem>(new Vector3Int(5, 0, 4)));
        }

        [Fact]
        public void FireBurnsOutSpreadsFromATorchAndDestroysWhatBurnsUp()
        {
            var grid = World.Flat();
            var lonely = grid.Place(new FireItem(), 0, 0);
            var torch = grid.Place(new TorchItem(), 3, 3);
            var torchFire = grid.Place(new FireItem(), 3, 3);
            var tree = grid.Place(new TreeItem(), 3, 4);
            var apple = grid.Place(new AppleItem(), 6, 6);
            grid.Place(new FireItem(), 6, 6);
            var runner = new BrivoRo.Animo.Simulation.SimulationRunner(grid);

            // Within 10 steps a lone fire and a fire on an apple both end, the apple with it,
            // while the torch's fire has not yet reached the tree.
            for (var i = 0; i < 10; i++)
                runner.Simulate();
            Assert.True(lonely.IsDestroyed);
            Assert.True(apple.IsDestroyed);
            Assert.Null(grid.GetObjectAt<FireItem>(new Vector3Int(3, 0, 4)));

            // Counting the first 10, this loop brings the total to SpreadInterval + 1 steps, and
            // by then the torch's fire has spread to the tree at (3,4).
            for (var i = 10; i <= FireItem.SpreadInterval; i++)
                runner.Simulate();
            Assert.NotNull(grid.GetObjectAt<FireItem>(new Vector3Int(3, 0, 4)));
            // Ten steps later the tree has burned up along with its fire, while the torch stays
            // lit and keeps its own fire.
            for (var i = 0; i < 10; i++)
                runner.Simulate();
            Assert.True(tree.IsDestroyed);
            Assert.Null(grid.GetObjectAt<FireItem>(new Vector3Int(3, 0, 4)));
            Assert.True(torch.IsLit);
            Assert.False(torch.IsDestroyed);
            Assert.False(torchFire.IsDestroyed);
        }

        [Fact]
        public void BrushesPaintTheCellAheadAndWaterWashesPaintOff()
        {
            var grid = World.Flat();
            var painter = grid.Holding(new PaintBrushRedItem());

            var events = grid.Step(painter, Use);
            var red = grid.GetObjectAt<PaintRedItem>(new Vector3Int(3, 0, 4));
            Assert.NotNull(red);
            Assert.True(events.Has(EventIds.Created, painter, TypeIds.PaintRed));
            // A second red stroke on the cell that is already red reports PaintFailed.
            Assert.True(grid.Step(painter, Use).Has(EventIds.PaintFailed, painter));

            grid.Place(new PaintBrushBlueItem(), 3, 3);
            grid.Step(painter, Grab);
            // Blue paint replaces the red, leaving exactly one PaintItem on the cell.
            events = grid.Step(painter, Use);
            Assert.True(red.IsDestroyed);
            var blue = grid.GetObjectAt<PaintBlueItem>(new Vector3Int(3, 0, 4));
            Assert.NotNull(blue);
            Assert.Equal(1, grid.GetObjectsAt<PaintItem>(new Vector3Int(3, 0, 4), null));

            var splasher = grid.Holding(new WaterGunItem(), 3, 5);
            grid.Step(splasher, TurnAround);
            events = grid.Step(splasher, Use);
            Assert.True(blue.IsDestroyed);
            Assert.True(events.Has(EventIds.DestroyedObject, splasher, TypeIds.PaintBlue));
        }

        [Fact]
        public void BatSwingOnABallsPathPushesTheBall()
        {
            var grid = World.Flat(9);
            var thrower = grid.Holding(new BallItem(), 1, 1);
            var ball = (BallItem)thrower.HeldItem;
            var batter = grid.Holding(new BatItem(), 0, 2);
            grid.Step(batter, TurnRight);

            // The batter at (0,2) faces +X and swings at (1,2) in the same step the ball is thrown
            // across that cell. The ball is pushed and stays off the grid until it lands at (4,2)
            // a step later.
            var events = grid.Step((thrower, Use), (batter, Use));
            Assert.Equal(BallItem.BallResult.Pushed, ball.Result);
            Assert.False(ball.IsOnGrid);
            Assert.True(events.Has(EventIds.Used, batter));

            grid.Step(thrower, Wait);
            Assert.True(ball.IsOnGrid);
            Assert.Equal(new Vector3Int(4, 0, 2), ball.Position);
        }

        [Fact]
        public void BallThroughFireSetsFireWhereItHitsSomethingBurnable()
        {
            var grid = World.Flat(9);
            var thrower = grid.Holding(new BallItem(), 3, 1);
            var ball = (BallItem)thrower.HeldItem;
            grid.Place(new FireItem(), 3, 2);
            grid.Place(new AppleItem(), 3, 4);

            var events = grid.Step(thrower, Use);
            // Passing over the fire at (3,2) sets the ball alight, and it starts a fire on the
            // apple where it comes down at (3,4).
            Assert.True(ball.IsCarryingFire);
            Assert.NotNull(grid.GetObjectAt<FireItem>(new Vector3Int(3, 0, 4)));
            Assert.True(events.Has(EventIds.Created, thrower, TypeIds.Fire));
        }
    }
}
