/*
 * Runs real steps on flat worlds and checks which rewards the resulting events earn, through two
 * mechanisms. Reward functions, looked up by RewardIds, are tested against each event of a step
 * for a given character and an optional target type. NewReward rules combine an amount, a source,
 * an interaction of that source and a target. They are evaluated on a character after its steps,
 * checked for validity and round-tripped through JSON. Meadow builds a shared scene so the
 * movement and action tests can walk the same path.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Simulation.Events;
using Xunit;
using static BrivoRo.Animo.Objects.CharacterActions;

namespace BrivoRo.Animo.Tests
{
    /// <summary>
    /// Reward functions and reward rules read the events a step leaves behind.
    /// </summary>
    public class RewardTests
    {
        /// <summary>
        /// True when any event of the step satisfies the reward for this character, so an empty
        /// event list earns nothing. Target defaults to None for rewards that name no target type.
        /// </summary>
        private static bool Earns(RewardIds id, Character character, List<SimulationEvent> events, TypeIds target = TypeIds.None)
            => events.Any(e => Reward.GetReward(id).Evaluate(character, e, target));

        /// <summary>
        /// A walker two cells from a tree with an axe on its way, a stander beside it, and a step up.
        /// </summary>
        private static VoxelGrid Meadow(out Character walker, out Character other)
        {
            var grid = World.Flat();
            // Forward steps from here pass over the axe at (3, 2) and up onto the block at (3, 3),
            // with the tree at (3, 4) beyond.
            walker = grid.Place(new Character(1), 3, 1);
            // From (2, 2) facing +X, this character looks at (3, 2), where the walker stands after
            // its first step.
            other = grid.Place(new Character(2), 2, 2, Vector3Int.Right);
            grid.Place(new AxeItem(), 3, 2);
            grid.Place(new TreeItem(), 3, 4);
            grid.AddBlockAt(new Vector3Int(3, 0, 3));
            return grid;
        }

        [Fact]
        public void MovementRewardsFollowTheMover()
        {
            var grid = Meadow(out var walker, out var other);

            // The walker moves from (3, 1) onto the axe at (3, 2), closer to the tree and to the
            // other character. The other character did not move, so it earns StayedOnSameBlock but
            // not GotCloser.
            var events = grid.Step(walker, Forward);
            Assert.True(Earns(RewardIds.GotCloser, walker, events, TypeIds.Tree));
            Assert.True(Earns(RewardIds.SteppedOnto, walker, events, TypeIds.Axe));
            Assert.True(Earns(RewardIds.MoveCloserToOtherAgents, walker, events));
            Assert.False(Earns(RewardIds.GotFarther, walker, events, TypeIds.Tree));
            Assert.False(Earns(RewardIds.GotCloser, other, events, TypeIds.Tree));
            Assert.True(Earns(RewardIds.StayedOnSameBlock, other, events));

            // The walker goes up onto the block at (3, 3): higher, and now farther from the other
            // character at (2, 2).
            events = grid.Step(walker, Forward);
            Assert.False(Earns(RewardIds.MoveCloserToOtherAgents, walker, events));
            Assert.True(Earns(RewardIds.GotHigher, walker, events));
            Assert.False(Earns(RewardIds.GotLower, walker, events));
            // Turned around, the walker steps back down to (3, 2), lower and farther from the
            // tree.
            grid.Step(walker, TurnAround);
            events = grid.Step(walker, Forward);
            Assert.True(Earns(RewardIds.GotLower, walker, events));
            Assert.True(Earns(RewardIds.GotFarther, walker, events, TypeIds.Tree));

            // Water is put on the start cell (3, 1) just before the walker steps into it, which
            // also moves it away from the other character at (2, 2).
            grid.SetWaterHeight(new Vector3Int(3, 0, 1), 2);
            events = grid.Step(walker, Forward);
            Assert.True(Earns(RewardIds.FellInDeepWater, walker, events));
            Assert.True(Earns(RewardIds.GotFarther, walker, events, TypeIds.Character));
            Assert.False(Earns(RewardIds.GotCloser, walker, events, TypeIds.Character));
            Assert.False(Earns(RewardIds.FellInDeepWater, other, events));
        }

        [Fact]
        public void ActionRewardsFollowWhatTheAgentHoldsUsesAndDestroys()
        {
            var grid = Meadow(out var walker, out var other);
            grid.Step(walker, Forward);

            // The walker now stands on the axe; Grab earns Held for the axe, not for the bat, and
            // SpendingTime on the same events.
            var events = grid.Step(walker, Grab);
            Assert.True(Earns(RewardIds.Held, walker, events, TypeIds.Axe));
            Assert.False(Earns(RewardIds.Held, walker, events, TypeIds.Bat));
            Assert.True(Earns(RewardIds.SpendingTime, walker, events));

            // Turning left faces (2, 2); both characters act in one step, and the axe use stuns
            // the other character.
            grid.Step(walker, TurnLeft);
            events = grid.Step((walker, Use), (other, Wait));
            Assert.True(Earns(RewardIds.Used, walker, events, TypeIds.Axe));
            Assert.True(Earns(RewardIds.UseItemOnAgent, walker, events, TypeIds.Axe));
            Assert.False(Earns(RewardIds.UseItemOnAgent, other, events, TypeIds.Axe));
            Assert.True(Earns(RewardIds.StunnedOther, walker, events));
            // The stun is read from the stunned character's own next step.
            Assert.True(Earns(RewardIds.IsStunned, other, grid.Step(other, Forward)));

            // The walker faces +Z again, climbs onto the block, then uses the axe on the tree at
            // (3, 4).
            grid.Step(walker, TurnRight);
            grid.Step(walker, Forward);
            events = grid.Step(walker, Use);
            Assert.True(Earns(RewardIds.DestroyedObject, walker, events, TypeIds.Tree));
            Assert.False(Earns(RewardIds.DestroyedObject, walker, events, TypeIds.Apple));
        }

        [Fact]
        public void RewardsNameWhatWasPlantedIgnitedSprayedOrHit()
        {
            var grid = World.Flat();
            // Each character from Holding uses its item once; the target type argument checks that
            // the event names what was planted, ignited, sprayed or hit.
            var planter = grid.Holding(new AppleItem(), 1, 1);
            Assert.True(Earns(RewardIds.Planted, planter, grid.Step(planter, Use), TypeIds.Apple));
            var sower = grid.Holding(new FlowerSeedItem(), 3, 1);
            Assert.True(Earns(RewardIds.Planted, sower, grid.Step(sower, Use), TypeIds.FlowerSeed));

            var firer = grid.Holding(new FireGunItem(), 5, 1);
            grid.Place(new AppleItem(), 5, 2);
            Assert.True(Earns(RewardIds.Ignited, firer, grid.Step(firer, Use), TypeIds.Apple));
            var sprayer = grid.Holding(new WaterGunItem(), 5, 3);
            // Turned around from (5, 3), the sprayer faces (5, 2), the apple cell the firer just
            // ignited, and the event names Fire as its target.
            grid.Step(sprayer, TurnAround);
            Assert.True(Earns(RewardIds.SprayedWaterOn, sprayer, grid.Step(sprayer, Use), TypeIds.Fire));

            var thrower = grid.Holding(new SmallSnowballItem(), 1, 4);
            grid.Place(new Character(9), 1, 5);
            Assert.True(Earns(RewardIds.HitWithSnowball, thrower, grid.Step(thrower, Use), TypeIds.Character));

            var batter = grid.Holding(new BatItem(), 3, 4);
            grid.Place(new TreeItem(), 3, 5);
            Assert.True(Earns(RewardIds.HitWithBat, batter, grid.Step(batter, Use), TypeIds.Tree));
            var pitcher = grid.Holding(new BallItem(), 5, 4);
            // This tree stands two cells ahead of the pitcher, unlike the bat's adjacent target.
            grid.Place(new TreeItem(), 5, 6);
            Assert.True(Earns(RewardIds.HitWithBall, pitcher, grid.Step(pitcher, Use), TypeIds.Tree));
        }

        /// <summary>
        /// Builds a rule whose amount is Plus1 unless given; the target may be left null for
        /// interactions that need none.
        /// </summary>
        private static NewReward Rule(RewardSource source, Interaction interaction, RewardTarget? target = null, RewardAmounts amount = RewardAmounts.Plus1)
            => new NewReward { RewardAmount = amount, Source = source, Interaction = interaction, Target = target };

        [Fact]
        public void RulesOnItemInteractionsFireForTheCausingCharacter()
        {
            var grid = Meadow(out var walker, out var other);
            var chopTree = Rule(RewardSource.Item(TypeIds.Axe), TypeIds.Axe.GetInteraction(AxeInteractions.ChopTarget), RewardTarget.Item(TypeIds.Tree));
            var chopOther = Rule(RewardSource.Item(TypeIds.Axe), TypeIds.Axe.GetInteraction(AxeInteractions.ChopTarget), RewardTarget.Character(2));
            grid.Step(walker, Forward);
            grid.Step(walker, Grab);
            grid.Step(walker, Forward);

            // After stepping onto the axe, grabbing it and climbing the block, the walker chops
            // the tree ahead; only the tree-target rule holds, and only for the walker.
            grid.Step(walker, Use);
            Assert.True(chopTree.IsValid);
            Assert.True(chopTree.Evaluate(walker));
            Assert.False(chopTree.Evaluate(other));
            Assert.False(chopOther.Evaluate(walker));

            grid.Step(walker, TurnAround);
            grid.Step(walker, Forward);
            grid.Step(walker, TurnRight);
            // Back at (3, 2) and facing (2, 2), the walker chops the other character. chopTree is
            // now false even though the tree was chopped earlier, so that earlier chop no longer
            // counts.
            grid.Step((walker, Use), (other, Wait));
            Assert.True(chopOther.Evaluate(walker));
            Assert.False(chopTree.Evaluate(walker));
        }

        [Fact]
        public void PushOntoRuleEarnsOnItsOwnGround()
        {
            var grid = World.Flat();
            var pusher = grid.Place(new Character(1), 3, 1);
            grid.Place(new LargeSnowballItem(), 3, 2);
            var pushOnto = TypeIds.LargeSnowball.GetInteraction(LargeSnowballInteractions.PushOnto);
            var onGround = Rule(RewardSource.Item(TypeIds.LargeSnowball), pushOnto, RewardTarget.Ground(GroundMaterials.Ground));
            var intoWater = Rule(RewardSource.Item(TypeIds.LargeSnowball), pushOnto, RewardTarget.Ground(GroundMaterials.DeepWater));

            // The snowball at (3, 2) is pushed forward onto plain ground, so only the Ground
            // target rule holds.
            grid.Step(pusher, Use);
            Assert.True(onGround.Evaluate(pusher));
            Assert.False(intoWater.Evaluate(pusher));
        }

        [Fact]
        public void RulesOnMovementActionsAndStates()
        {
            var grid = Meadow(out var walker, out var other);
            var towardsTree = Rule(RewardSource.Intrinsic(IntrinsicCategories.Movement), ObjectInfos.IntrinsicInteractions[IntrinsicCategories.Movement].Get(MovementInteractions.MoveTowards), RewardTarget.Item(TypeIds.Tree));
            var onAxe = Rule(RewardSource.Intrinsic(IntrinsicCategories.Movement), ObjectInfos.IntrinsicInteractions[IntrinsicCategories.Movement].Get(MovementInteractions.StepOn), RewardTarget.Item(TypeIds.Axe));
            var pickup = Rule(RewardSource.Intrinsic(IntrinsicCategories.Actions), ObjectInfos.IntrinsicInteractions[IntrinsicCategories.Actions].Get(ActionInteractions.Pickup), RewardTarget.Item(TypeIds.Axe));
            var emptyHanded = Rule(RewardSource.Intrinsic(IntrinsicCategories.Actions), ObjectInfos.IntrinsicInteractions[IntrinsicCategories.Actions].Get(ActionInteractions.Hold), RewardTarget.Nothing());
            var becomeStunned = Rule(RewardSource.Intrinsic(IntrinsicCategories.State), ObjectInfos.IntrinsicInteractions[IntrinsicCategories.State].Get(StateInteractions.BecomeState), RewardTarget.State(CharacterStates.Stunned));

            grid.Step(walker, Forward);
            // One step forward earns the move-towards and step-on rules, and also Hold with a
            // Nothing target while the hands are empty.
            Assert.True(towardsTree.Evaluate(walker));
            Assert.True(onAxe.Evaluate(walker));
            Assert.True(emptyHanded.Evaluate(walker));
            Assert.False(onAxe.Evaluate(other));

            // After Grab, Pickup holds, the empty-handed rule fails, and the walker did not move
            // towards the tree in this step.
            grid.Step(walker, Grab);
            Assert.True(pickup.Evaluate(walker));
            Assert.False(emptyHanded.Evaluate(walker));
            Assert.False(towardsTree.Evaluate(walker));

            grid.Step(walker, TurnLeft);
            grid.Step((walker, Use), (other, Wait));
            // Unlike the IsStunned reward above, the state rule holds for the stunned character on
            // the very step it was stunned.
            Assert.True(becomeStunned.Evaluate(other));
            Assert.False(becomeStunned.Evaluate(walker));
        }

        [Fact]
        public void DestroyRulesEarnOnAnythingBlocksOrItemsAndHugOnTheSourceCharacter()
        {
            var grid = World.Flat();
            var actions = RewardSource.Intrinsic(IntrinsicCategories.Actions);
            var destroy = ObjectInfos.IntrinsicInteractions[IntrinsicCategories.Actions].Get(ActionInteractions.Destroy);
            var anything = Rule(actions, destroy, RewardTarget.Anything());
            var block = Rule(actions, destroy, RewardTarget.Block());
            var apple = Rule(actions, destroy, RewardTarget.Item(TypeIds.Apple));

            var digger = grid.Holding(new ShovelItem(), 1, 1);
            grid.AddBlockAt(new Vector3Int(1, 0, 2));
            // The shovel removes the block ahead: the Block target holds, but Anything does not.
            grid.Step(digger, Use);
            Assert.True(block.Evaluate(digger));
            Assert.False(anything.Evaluate(digger));

            var chopper = grid.Holding(new AxeItem(), 4, 1);
            grid.Place(new AppleItem(), 4, 2);
            // The axe destroys the apple: Anything and the apple target hold, but Block does not.
            grid.Step(chopper, Use);
            Assert.True(anything.Evaluate(chopper));
            Assert.True(apple.Evaluate(chopper));
            Assert.False(block.Evaluate(chopper));

            // The source is character 8 itself and there is no target; character 7 is placed
            // facing it, and its hug satisfies the rule for the hugger.
            var hug = Rule(RewardSource.Character(8), TypeIds.Character.GetInteraction(CharacterInteractions.Hug));
            var hugger = grid.Place(new Character(7), 1, 4);
            grid.Place(new Character(8), 1, 5);
            grid.Step(hugger, Use);
            Assert.True(hug.IsValid);
            Assert.True(hug.Evaluate(hugger));
        }

        [Fact]
        public void RuleValidityNeedsAmountSourceSupportedInteractionAndTarget()
        {
            var chop = TypeIds.Axe.GetInteraction(AxeInteractions.ChopTarget);
            var valid = Rule(RewardSource.Item(TypeIds.Axe), chop, RewardTarget.Item(TypeIds.Tree));
            Assert.True(valid.IsValid);

            // Amount None, a rule with only an interaction id and no source, and a missing target
            // each make a rule invalid.
            Assert.False(Rule(RewardSource.Item(TypeIds.Axe), chop, RewardTarget.Item(TypeIds.Tree), RewardAmounts.None).IsValid);
            Assert.False(new NewReward { RewardAmount = RewardAmounts.Plus1, InteractionId = chop.IntId }.IsValid);
            Assert.False(Rule(RewardSource.Item(TypeIds.Axe), chop).IsValid);

            // An Apple interaction under an Axe source resolves to no interaction id.
            var wrongFamily = Rule(RewardSource.Item(TypeIds.Axe), TypeIds.Apple.GetInteraction(AppleInteractions.PlantOn), RewardTarget.Item(TypeIds.Tree));
            Assert.Null(wrongFamily.InteractionId);
            Assert.False(wrongFamily.IsValid);
            var unknownId = valid;
            unknownId.InteractionId = 99;
            Assert.False(unknownId.IsValid);

            // Apple Destroy needs no target, so a rule without one is valid.
            var noTargetNeeded = Rule(RewardSource.Item(TypeIds.Apple), TypeIds.Apple.GetInteraction(AppleInteractions.Destroy));
            Assert.True(noTargetNeeded.IsValid);

            // Changing the source clears the interaction id and the target chosen for the old
            // source.
            var moved = valid;
            moved.Source = RewardSource.Item(TypeIds.Bat);
            Assert.Null(moved.InteractionId);
            Assert.Null(moved.Target);
        }

        [Fact]
        public void RuleSurvivesAJsonRoundTrip()
        {
            var rule = Rule(RewardSource.Item(TypeIds.Axe), TypeIds.Axe.GetInteraction(AxeInteractions.ChopTarget), RewardTarget.Item(TypeIds.Tree), RewardAmounts.Minus10);

            // After the round trip the rule compares equal, stays valid and resolves to the very
            // same interaction instance; ToString joins the amount, source, interaction and
            // targets with dashes.
            var loaded = Serializer.FromJson<NewReward>(Serializer.ToJson(rule));

            Assert.Equal(rule, loaded);
            Assert.True(loaded.IsValid);
            Assert.Same(rule.Interaction, loaded.Interaction);
            Assert.Equal("Minus10 - Item:Axe - ChopTarget - Items: Tree", loaded.ToString());
        }
    }
}
