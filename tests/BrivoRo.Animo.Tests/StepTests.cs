/*
 * Tests that drive characters through VoxelGrid.Step one action at a time, or several characters
 * together in a single step, and check both the resulting world state and the events each step
 * reports. Each test builds its own World.Flat grid, so no state carries between tests. The checks
 * cover movement with its blocking cases (grid edge, climbs too high, deep water, contested
 * cells), turning, picking up, swapping and dropping items, using a held axe on another character,
 * and the events that record failure.
 */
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
    /// Characters act through SimulationRunner.Simulate and report what they did.
    /// </summary>
    public class StepTests
    {
        [Fact]
        public void CharacterWalksTurnsGrabsSwapsDropsAndFailsWithNothingToDo()
        {
            // The character starts at x 1, z 1 facing forward, which moves it toward larger z. The
            // axe lies straight ahead and the bat lies one cell to the right of the axe.
            var grid = World.Flat();
            var character = grid.Place(new Character(1), 1, 1);
            var axe = grid.Place(new AxeItem(), 1, 2);
            var bat = grid.Place(new BatItem(), 2, 2);

            // Moving from (1, 0, 1) to (1, 0, 2) puts the character on the axe's cell, so the step
            // reports the move and also which item type it stepped onto.
            var events = grid.Step(character, Forward);
            Assert.Equal(new Vector3Int(1, 0, 2), character.Position);
            Assert.True(events.Has(EventIds.MovedSelf, character));
            Assert.True(events.Has(EventIds.SteppedOnto, character, TypeIds.Axe));

            // Grab takes the item from the character's own cell, so the axe leaves the grid and
            // records the character as its holder.
            events = grid.Step(character, Grab);
            Assert.Same(axe, character.HeldItem);
            Assert.Same(character, axe.Holder);
            Assert.False(axe.IsOnGrid);
            Assert.True(events.Has(EventIds.PickedUp, character, TypeIds.Axe));

            // Turning changes only the direction, so the step reports that the character stayed on
            // the same block.
            events = grid.Step(character, TurnRight);
            Assert.Equal(Vector3Int.Right, character.Direction);
            Assert.True(events.Has(EventIds.TurnedSelf, character));
            Assert.True(events.Has(EventIds.StayedOnSameBlock, character));

            // This step lands on the bat at (2, 0, 2), so the Grab that follows swaps items: the
            // axe is put down where the character stands and the bat is taken.
            grid.Step(character, Forward);
            events = grid.Step(character, Grab);
            Assert.Same(bat, character.HeldItem);
            Assert.Equal(new Vector3Int(2, 0, 2), axe.Position);
            Assert.True(events.Has(EventIds.Dropped, character, TypeIds.Axe));
            Assert.True(events.Has(EventIds.PickedUp, character, TypeIds.Bat));

            // Right, turned around, faces left; one right turn from there faces forward again, so
            // Forward reaches the empty cell (2, 0, 3).
            grid.Step(character, TurnAround);
            grid.Step(character, TurnRight);
            grid.Step(character, Forward);
            // There is nothing here to pick up, so Grab with the bat in hand only drops it on this
            // cell.
            events = grid.Step(character, Grab);
            Assert.Null(character.HeldItem);
            Assert.Equal(new Vector3Int(2, 0, 3), bat.Position);
            Assert.True(events.Has(EventIds.Dropped, character, TypeIds.Bat));

            // The character moves to (2, 0, 4) with empty hands on an empty cell, so Grab and Use
            // both fail and Wait only passes the turn.
            grid.Step(character, Forward);
            Assert.True(grid.Step(character, Grab).Has(EventIds.PickupFailed, character));
            Assert.True(grid.Step(character, Use).Has(EventIds.UseFailed, character));
            Assert.True(grid.Step(character, Wait).Has(EventIds.TurnPassed, character));
        }

        [Fact]
        public void CharacterClimbsOneBlockButNotTwoAndDropsAnyHeight()
        {
            // The cell ahead gets one extra block and the cell after it gets three, so their
            // floors stand one and three above the starting floor.
            var grid = World.Flat();
            var character = grid.Place(new Character(1), 1, 1);
            grid.AddBlockAt(new Vector3Int(1, 0, 2));
            grid.AddBlockAt(new Vector3Int(1, 0, 3));
            grid.AddBlockAt(new Vector3Int(1, 0, 3));
            grid.AddBlockAt(new Vector3Int(1, 0, 3));

            // A rise of one block is climbed, which lifts the character to y 1.
            grid.Step(character, Forward);
            Assert.Equal(new Vector3Int(1, 1, 2), character.Position);

            // The next floor is two above the character's y of 1, so the move is refused and
            // reported as MovedSelfFail.
            var events = grid.Step(character, Forward);
            Assert.Equal(new Vector3Int(1, 1, 2), character.Position);
            Assert.True(events.Has(EventIds.MovedSelfFail, character));

            // Turning around and moving brings the character from y 1 back down to y 0 at its
            // start cell.
            grid.Step(character, TurnAround);
            grid.Step(character, Forward);
            Assert.Equal(new Vector3Int(1, 0, 1), character.Position);
        }

        [Fact]
        public void CharacterInDeepWaterCannotAct()
        {
            var grid = World.Flat();
            // Water height 2 makes the cell ahead deep water, and the character still enters it.
            grid.SetWaterHeight(new Vector3Int(1, 0, 2), 2);
            var character = grid.Place(new Character(1), 1, 1);

            var events = grid.Step(character, Forward);
            Assert.Equal(new Vector3Int(1, 0, 2), character.Position);
            Assert.True(events.Has(EventIds.FellInDeepWater, character));
            Assert.True(events.Has(EventIds.SteppedOnto, character));
            Assert.Equal(CharacterStates.InDeepWater, character.State);

            // In the InDeepWater state, a Forward action leaves the character where it is.
            grid.Step(character, Forward);
            Assert.Equal(new Vector3Int(1, 0, 2), character.Position);
        }

        [Fact]
        public void SlashedCharacterIsStunnedAndCannotAct()
        {
            var grid = World.Flat();
            // Character 1 faces forward with character 2 directly ahead at (1, 0, 2). Character 2
            // faces right, so its later Forward would take it to x 2 if it could act.
            var attacker = grid.Place(new Character(1), 1, 1);
            var victim = grid.Place(new Character(2), 1, 2, Vector3Int.Right);
            // The axe is placed on character 1's own cell so that Grab can take it without a move.
            grid.Place(new AxeItem(), 1, 1);
            grid.Step(attacker, Grab);

            // Both characters act in one step. Using the axe on the character ahead sets a stun of
            // 10 steps and reports the change from both sides.
            var events = grid.Step((attacker, Use), (victim, Wait));
            Assert.Equal(10, victim.StunDuration);
            Assert.Equal(CharacterStates.Stunned, victim.State);
            Assert.True(events.Has(EventIds.Used, attacker, TypeIds.Character));
            Assert.True(events.Has(EventIds.CausedStateChange, attacker, TypeIds.Character));
            Assert.True(events.Has(EventIds.StateChanged, victim));

            // Stunned, character 2 does not move, and its stun falls from 10 to 9 during this one
            // step.
            grid.Step(victim, Forward);
            Assert.Equal(new Vector3Int(1, 0, 2), victim.Position);
            Assert.Equal(9, victim.StunDuration);
        }

        [Fact]
        public void TwoCharactersMovingIntoOneCellOnlyOneArrives()
        {
            var grid = World.Flat();
            // The two characters face each other across (2, 0, 2): one moves toward larger z and
            // the other toward smaller z.
            var first = grid.Place(new Character(1), 2, 1);
            var second = grid.Place(new Character(2), 2, 3, Vector3Int.Back);

            grid.Step((first, Forward), (second, Forward));

            var arrived = grid.GetObjectAt<Character>(new Vector3Int(2, 0, 2));
            Assert.NotNull(arrived);
            // The test accepts either character as the winner and checks only that the other one
            // did not also end up at z 2.
            var other = arrived == first ? second : first;
            Assert.NotEqual(2, other.Position.Z);
        }

        [Fact]
        public void CharacterThatDidNotMoveReportsNoMovedSelf()
        {
            var grid = World.Flat();
            // At z 0, facing back points outside the grid, so Forward leaves the character in
            // place.
            var atEdge = grid.Place(new Character(1), 5, 0, Vector3Int.Back);
            var events = grid.Step(atEdge, Forward);
            Assert.Equal(new Vector3Int(5, 0, 0), atEdge.Position);
            Assert.False(events.Has(EventIds.MovedSelf, atEdge));
            Assert.True(events.Has(EventIds.StayedOnSameBlock, atEdge));

            // Three characters converge on (2, 0, 2) from three sides in one step, while the
            // character at the edge stays where it was.
            var first = grid.Place(new Character(2), 2, 1);
            var second = grid.Place(new Character(3), 2, 3, Vector3Int.Back);
            var third = grid.Place(new Character(4), 1, 2, Vector3Int.Right);
            events = grid.Step((first, Forward), (second, Forward), (third, Forward));
            // For each of the three, MovedSelf must be reported exactly when that character is the
            // one now standing on the contested cell.
            foreach (var character in new[] { first, second, third })
                Assert.Equal(character.Position == new Vector3Int(2, 0, 2), events.Has(EventIds.MovedSelf, character));
        }
    }
}
