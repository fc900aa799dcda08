/*
 * Covers the creatures that act on their own each step: the dog's states, forced moves, petting
 * and fetching; the salamander's eating, spitting, feeding, stunning and silencing; and the snow
 * pal's aiming, throwing, fleeing, wandering and breaking. Each test places the creature on a flat
 * grid, steps it, sometimes alongside a character's action, and uses RunUntil to wait for a state
 * or position. Decision overrides set the next choices directly so their effect can be checked
 * exactly.
 */
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Objects.NPCs;
using BrivoRo.Animo.Simulation.Events;
using Xunit;
using static BrivoRo.Animo.Objects.CharacterActions;

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// The dog, the salamander and the snow pal act by themselves each step.
    /// </summary>
    public class NpcTests
    {
        [Fact]
        public void DogStaysThenWandersAndFollowsOverriddenDecisions()
        {
            var grid = World.Flat();
            var dog = grid.Place(new DogItem(), 3, 3);
            // One step takes a fresh dog to MoveRandomly, and it later settles into Stay.
            grid.Step();
            Assert.Equal(DogItem.States.MoveRandomly, dog.State);
            grid.RunUntil(() => dog.State == DogItem.States.Stay);

            grid = World.Flat();
            dog = grid.Place(new DogItem(), 3, 3);
            dog.IsDecisionOverriden = true;
            // Both overridden decisions run in one step: a right turn, then a move one cell along
            // the new facing, and LatestDecisions records them in that order.
            dog.DecisionOverride = new[] { DogItem.Decision.TurnRight, DogItem.Decision.MoveForward };
            var before = dog.Transform;
            grid.Step();
            Assert.Equal(before.Right, dog.Direction);
            Assert.Equal(before.Position + before.Right, dog.Position);
            Assert.Equal(new[] { DogItem.Decision.TurnRight, DogItem.Decision.MoveForward }, dog.LatestDecisions);
        }

        [Fact]
        public void DogRunsToAForcedTargetAroundAWallOrWaitsWithoutAPath()
        {
            var grid = World.Flat();
            var dog = grid.Place(new DogItem(), 1, 1);
            // The wall at x = 3 covers z 0 to 5, so the dog reaches (5,1) by going round the
            // wall's open end; once it is there, the next step sets Stay.
            for (var z = 0; z < 6; z++)
                grid.Place(new ObstacleItem(), 3, z);
            var target = new Vector3Int(5, 0, 1);

            dog.ForceMove(target, true);
            grid.RunUntil(() => dog.Position == target);
            grid.Step();
            Assert.Equal(DogItem.States.Stay, dog.State);

            // An obstacle at (3,6) closes that way, so after the forced move back to (1,1) and two
            // steps, the dog is still at (5,1) and in ForceMove.
            grid.Place(new ObstacleItem(), 3, 6);
            dog.ForceMove(new Vector3Int(1, 0, 1), false);
            grid.Step();
            grid.Step();
            Assert.Equal(target, dog.Position);
            Assert.Equal(DogItem.States.ForceMove, dog.State);
        }

        [Fact]
        public void PettedDogFacesItsPetterThenRunsAway()
        {
            var grid = World.Flat(9);
            var petter = grid.Place(new Character(1), 4, 3);
            var dog = grid.Place(new DogItem(), 4, 4);
            dog.ForceMove(dog.Position, false);

            // The petter at (4,3) faces +Z toward the dog at (4,4); the dog turns Back to face it,
            // and the petter's ItemInUse is the dog until the dog starts moving away.
            var events = grid.Step(petter, Use);
            Assert.Equal(DogItem.States.MoveWhenPet, dog.State);
            Assert.Equal(DogItem.PetStates.BeingPet, dog.PetState);
            Assert.Equal(Vector3Int.Back, dog.Direction);
            Assert.True(events.Has(EventIds.Used, petter, TypeIds.None));
            Assert.Same(dog, petter.ItemInUse);

            grid.RunUntil(() => dog.PetState == DogItem.PetStates.MovingAfterPet);
            Assert.Null(petter.ItemInUse);
            grid.RunUntil(() => dog.PetState == DogItem.PetStates.Wait);
            Assert.True(Vector3Int.Distance(dog.Position, new Vector3Int(4, 0, 4)) > 3);
        }

        [Fact]
        public void DogFetchesAThrownBallAndBringsItBack()
        {
            var grid = World.Flat(9);
            var thrower = grid.Holding(new BallItem(), 4, 1);
            var ball = (BallItem)thrower.HeldItem;
            var dog = grid.Place(new DogItem(), 7, 7);
            dog.ForceMove(dog.Position, false);
            grid.Step();

            // Thrown from (4,1), the ball lands and the dog goes into Fetch. It becomes the ball's
            // holder, then drops it back on the grid within one cell of the thrower, measured by
            // ManhattanDistance on floor coordinates.
            grid.Step(thrower, Use);
            grid.RunUntil(() => dog.State == DogItem.States.Fetch);
            grid.RunUntil(() => dog.HeldItem == ball);
            Assert.Same(dog, ball.Holder);
            grid.RunUntil(() => dog.HeldItem == null);
            Assert.True(ball.IsOnGrid);
            Assert.True(Vector2Int.ManhattanDistance(ball.Position.XZ(), thrower.Position.XZ()) <= 1);
        }

        [Fact]
        public void SalamanderEatsFlowersIsFedStunnedAndSilenced()
        {
            var grid = World.Flat();
            var salamander = grid.Place(new SalamanderItem(), 3, 3);
            var flower = grid.Place(new FlowerItem(), 3, 4);
            // The flower next to the salamander, at (3,4), is eaten in the first step.
            grid.Step();
            Assert.True(flower.IsDestroyed);

            salamander.IsDecisionOverriden = true;
            salamander.DecisionOverride = SalamanderItem.Decision.Spit;
            grid.Step();
            var fire = grid.GetObjectAt<FireItem>(salamander.Position);
            Assert.NotNull(fire);

            var feeder = grid.Holding(new AppleItem(), 3, 2);
            var apple = feeder.HeldItem;
            // The feeder at (3,2) stands before the salamander at (3,3). Feeding destroys the
            // apple with exactly one DestroyedObject event, and the spit fire is gone one step
            // later.
            var events = grid.Step(feeder, Use);
            Assert.True(salamander.HasBeenFed);
            Assert.True(apple.IsDestroyed);
            Assert.Same(apple, feeder.ItemUsedThisTurn);
            Assert.Single(events, e => e.Is(EventIds.DestroyedObject) && e.Causer == feeder);
            Assert.True(events.Has(EventIds.Fed, feeder, TypeIds.Salamander));
            Assert.Null(feeder.HeldItem);
            grid.Step();
            Assert.True(fire.IsDestroyed);

            grid.Place(new AxeItem(), 3, 2);
            grid.Step(feeder, Grab);
            // The axe, picked up from the feeder's own cell, leaves the salamander's RemainingStun
            // at 90, and a fire then placed on the salamander's cell survives a step.
            events = grid.Step(feeder, Use);
            Assert.Equal(90, salamander.RemainingStun);
            Assert.True(events.Has(EventIds.StunnedOther, feeder, TypeIds.Salamander));
            var seedFire = grid.Place(new FireItem(), 3, 3);
            grid.Step();
            Assert.False(seedFire.IsDestroyed);

            var splasher = grid.Holding(new WaterGunItem(), 4, 3, 2);
            // Turning left, the splasher at (4,3) faces -X toward the salamander, and the water
            // silences it.
            grid.Step(splasher, TurnLeft);
            events = grid.Step(splasher, Use);
            Assert.True(salamander.RemainingSilence > 0);
            Assert.True(events.Has(EventIds.Silenced, splasher, TypeIds.Salamander));
        }

        [Fact]
        public void SalamanderWandersAndFailsToWalkIntoWalls()
        {
            var grid = World.Flat();
            var salamander = grid.Place(new SalamanderItem(), 3, 3);
            var start = salamander.Position;
            grid.RunUntil(() => salamander.Position != start);

            var boxed = grid.Place(new SalamanderItem(), 0, 6);
            // Obstacles at (1,6) and (0,5) block two of the salamander's neighbours at (0,6); the
            // test waits until a walk fails and the salamander has not moved.
            grid.Place(new ObstacleItem(), 1, 6);
            grid.Place(new ObstacleItem(), 0, 5);
            grid.RunUntil(() => boxed.DidWalkFail);
            Assert.Equal(new Vector3Int(0, 0, 6), boxed.Position);
        }

        [Fact]
        public void SnowPalAimsThrowsAtACharacterAndFlees()
        {
            var grid = World.Flat(9);
            var pal = grid.Place(new SnowPalItem(), 4, 1);
            var target = grid.Place(new Character(1), 1, 1);

            // With the character three cells along -X, the snow pal goes from Aim to Throw facing
            // Left, and the target must be stunned within 5 steps.
            grid.Step();
            Assert.Equal(SnowPalItem.States.Aim, pal.State);
            grid.RunUntil(() => pal.State == SnowPalItem.States.Throw);
            Assert.Equal(Vector3Int.Left, pal.Direction);
            grid.RunUntil(() => target.IsStunned, 5);
            Assert.Equal(SnowPalItem.Decision.ThrowSnowball, pal.LatestDecision);

            grid.Step();
            Assert.Equal(SnowPalItem.States.Flee, pal.State);
            // In Flee, a character placed next to the pal at (5,1) makes it move until it is more
            // than one cell away by ManhattanDistance.
            var near = grid.Place(new Character(2), 5, 1);
            var before = pal.Position;
            grid.RunUntil(() => pal.Position != before, 5);
            Assert.True(Vector2Int.ManhattanDistance(pal.Position.XZ(), near.Position.XZ()) > 1);
        }

        [Fact]
        public void SnowPalWandersToForcedTargetsAndBreaksWhenHurtEnough()
        {
            var grid = World.Flat(9);
            var pal = grid.Place(new SnowPalItem(), 4, 4);
            grid.Step();
            Assert.Equal(SnowPalItem.States.Wander, pal.State);

            pal.ForceMove(new Vector3Int(4, 0, 7));
            grid.RunUntil(() => pal.Position == new Vector3Int(4, 0, 7));
            grid.Step();
            Assert.Equal(SnowPalItem.States.Idle, pal.State);

            var batter = grid.Holding(new BatItem(), 2, 7);
            // State is set to Asleep directly; the batter steps to (3,7) facing +X, and one swing
            // at (4,7) hurts and destroys the pal.
            pal.State = SnowPalItem.States.Asleep;
            grid.Step(batter, TurnRight);
            grid.Step(batter, Forward);
            var events = grid.Step(batter, Use);
            Assert.True(pal.IsDestroyed);
            Assert.True(events.Has(EventIds.Hurt, batter, TypeIds.SnowPal));
            Assert.True(events.Has(EventIds.DestroyedObject, batter, TypeIds.SnowPal));
        }
    }
}
