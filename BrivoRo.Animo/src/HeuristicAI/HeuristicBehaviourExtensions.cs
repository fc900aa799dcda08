/*
 * Chooses one CharacterActions value per call for a character from its HeuristicBehaviours
 * setting. DecideAction dispatches to a random walker, to UseOnTargetWithTool, which fetches a
 * tool and then uses it on the nearest matching target for the watering, chopping and
 * ball-smacking behaviours, or to a crystal chopper that breaks off chopping to chase and strike a
 * nearby character. Moves come out as turns, Forward, Grab, Use or Wait relative to the
 * character's facing, with A* giving the next cell when the goal isn't adjacent. Crystal chopper
 * progress lives in a ConditionalWeakTable, so it carries between calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using static BrivoRo.Animo.Objects.TypeIds;

namespace BrivoRo.Animo.HeuristicAI
{
    public static class HeuristicBehaviourExtensions
    {
        /// <summary>
        /// Chance of ignoring an open forward cell: with 0.25, about three calls in four walk
        /// straight when they can, and the rest choose among all walkable moves, Forward included.
        /// </summary>
        public static readonly float RandomRotationFrequency = 0.25f;
        /// <summary>
        /// Inclusive reach of IsInSight for tools, targets and fallback characters in
        /// UseOnTargetWithTool.
        /// </summary>
        public static readonly int MaxSightDistance = 20;
        /// <summary>
        /// Reach within which a character triggers the crystal chopper.
        /// </summary>
        public static readonly int CrystalChopperSightDistance = 2;
        
        /// <summary>
        /// Triggered calls before the lock is dropped; the counter rises only on calls outside the
        /// attack countdown.
        /// </summary>
        public static readonly int CrystalChopperTriggerDuration = 5;
        /// <summary>
        /// Traced: the call that finds the target adjacent and faced sets 2 and Waits, the next two
        /// Wait while counting 2 to 1 to 0, and the fourth returns Use, as long as the target stays
        /// directly ahead.
        /// </summary>
        public static readonly int CrystalChopperStepsBeforeAttack = 2;
        /// <summary>
        /// State per chopper character; the weak table lets it carry between calls without keeping
        /// a character alive.
        /// </summary>
        public static readonly ConditionalWeakTable<Character, CrystalChopperState> CrystalChopperStates = 
                new ConditionalWeakTable<Character, CrystalChopperState>();
        public class CrystalChopperState
        {
            /// <summary>
            /// Null until a target is locked; both counters are cleared again when the lock ends.
            /// </summary>
            public int? StepsSinceTriggeredByAnimo;
            public int? StepsBeforeAttack;
            public Character Triggerer;
        }

        /// <summary>
        /// Flags passed on: chopping and ball-smacking fall back to hitting a character when no
        /// target is seen, watering does not; an unlisted behaviour throws.
        /// </summary>
        public static CharacterActions DecideAction(this HeuristicBehaviours autoBehaviour, 
                Character character)
        {
            switch (autoBehaviour)
            {
                case HeuristicBehaviours.StandStill:
                    return CharacterActions.Wait;
                case HeuristicBehaviours.MoveRandomly:
                    return MoveRandomly(character);
                case HeuristicBehaviours.ChopTreesWithAxe:
                    return ChopAllTrees(character, true);
                case HeuristicBehaviours.WaterAllFlowers:
                    return WaterWiltedFlowers(character, false);
                case HeuristicBehaviours.CrystalChopper:
                    return GetCrystalChopperAction(character);
                case HeuristicBehaviours.SmackBallsWithBat:
                    return SmackAllBalls(character, true);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Tests the cell that GetFloorOrZeroHeightPosition returns for that column, not the raw
        /// neighbour cell.
        /// </summary>
        private static bool CanWalk(Character character, Vector3Int targetCell) => 
                character.IsTraversable(character.Grid.GetFloorOrZeroHeightPosition(targetCell));

        private static bool IsInSight(Character character, GridObject gridObject, int distance) =>
                Vector3Int.Distance(character.Position, gridObject.Position) <= distance;
        
        public static CharacterActions MoveRandomly(Character character)
        {
            // The roll comes first, so CanWalk runs here only when the roll allows a forward step.
            if (character.Grid.Random.NextDouble() >= RandomRotationFrequency &&
                    CanWalk(character, character.Position + character.Transform.Forward))
                return CharacterActions.Forward;

            // The pooled list goes back to the pool when the using block ends, including on
            // return.
            using (var potentialActions = PooledList<CharacterActions>.Acquire()) 
            {
                if(CanWalk(character, character.Position + character.Transform.Left))
                    potentialActions.List.Add(CharacterActions.TurnLeft);
                if(CanWalk(character, character.Position + character.Transform.Right))
                    potentialActions.List.Add(CharacterActions.TurnRight);
                if(CanWalk(character, character.Position + character.Transform.Back))
                    potentialActions.List.Add(CharacterActions.TurnAround);
                if(CanWalk(character, character.Position + character.Transform.Forward))
                    potentialActions.List.Add(CharacterActions.Forward);

                return potentialActions.List.Pick() ?? CharacterActions.Wait;
            }
        }

        /// <summary>
        /// Two phases. Without the tool it walks to the nearest one and Grabs once on its cell.
        /// With the tool it walks to the nearest target and Uses it once the target is directly
        /// ahead. Returns Wait when nothing is within MaxSightDistance.
        /// </summary>
        public static CharacterActions UseOnTargetWithTool(Character character, TypeIds tool, Predicate<GridObject> targetDiscriminant, bool targetAnimoOnMissingTarget)
        {
            VoxelGrid grid = character.Grid;
            Vector3Int cell = character.Position;

            Vector3Int targetPos;
            // A null hand, or one holding any other type, means fetching the tool first.
            if (character.HeldItem?.TypeId != tool)
            {
                GridObject closestTool = grid.FindClosestAt<Item>(cell, it => it.TypeId == tool && IsInSight(character, it, MaxSightDistance));
                if (closestTool == null)
                    return CharacterActions.Wait;
                
                targetPos = closestTool.Position;

                // Heights are ignored: standing in the tool's column is enough to Grab.
                if (targetPos.XZ() == cell.XZ())
                    return CharacterActions.Grab;
            }
            else
            {
                GridObject closestTarget = grid.FindClosestAt<GridObject>(cell, it => targetDiscriminant(it) && IsInSight(character, it, MaxSightDistance));
                // Fallback target is the nearest other unstunned character in sight that does not
                // share this column.
                if (targetAnimoOnMissingTarget && closestTarget == null)
                    closestTarget = grid.FindClosestAt<Character>(cell, it => !it.IsStunned && it != character && it.Position.XZ() != cell.XZ() && IsInSight(character, it, MaxSightDistance));
                
                if (closestTarget == null)
                    return CharacterActions.Wait;

                targetPos = closestTarget.Position;
                // Use only reaches the cell ahead, so a character on the target's own column
                // wanders off it first.
                if (targetPos.XZ() == cell.XZ())
                    return MoveRandomly(character);
                if ((cell + character.Transform.Forward).XZ() == targetPos.XZ())
                    return CharacterActions.Use;
            }

            // Adjacent goals are turned towards rather than pathed to; a tool directly ahead has z
            // > 0 and x 0, so it falls through to the path step below.
            if (Vector2Int.ManhattanDistance(targetPos.XZ(), cell.XZ()) == 1)
            {
                var (x, z) = character.Transform.GetRelativePosition(targetPos).XZ();
                if (z < 0) 
                    return CharacterActions.TurnAround;

                if (x > 0)
                    return CharacterActions.TurnRight;
                if (x < 0)
                    return CharacterActions.TurnLeft;
            }

            // Follows the path where one exists; else the step that comes closest.
            var nextStep = AStar.GetNextStepTo(grid, cell, targetPos, TraversalTo(targetPos));

            var delta = character.Transform.GetRelativePosition(nextStep);
            var (dx, _, dz) = delta;
            // Maps the step as DeltaToAction does: the sign of dz first, so a step ahead and to
            // the side is Forward and one behind is TurnAround; only a purely sideways step turns,
            // e.g. (1, 0, 0) gives TurnRight, and no change gives Wait.
            return dz == 0 ? dx == 0 ? CharacterActions.Wait : dx > 0 ? CharacterActions.TurnRight : CharacterActions.TurnLeft : dz > 0 ? CharacterActions.Forward : CharacterActions.TurnAround;
        }

        public static CharacterActions WaterWiltedFlowers(Character character, bool targetAnimoOnMissingTarget)
        {
            return UseOnTargetWithTool(character, WaterGun, it => it is WiltedFlowerItem, targetAnimoOnMissingTarget);
        }

        public static CharacterActions ChopAllTrees(Character character, bool targetAnimoOnMissingTarget)
        {
            return UseOnTargetWithTool(character, Axe, 
                    it => it is TreeItem || it is SproutItem || it is AppleTreeItem, targetAnimoOnMissingTarget);
        }
        
        public static CharacterActions SmackAllBalls(Character character, bool targetAnimoOnMissingTarget)
        {
            return UseOnTargetWithTool(character, Bat, 
                    it => it is BallItem, targetAnimoOnMissingTarget);
        }

        
        public static CharacterActions GetCrystalChopperAction(Character character)
        {
            var grid = character.Grid;
            
            // Creates empty state on the first call for this character.
            var chopperState = CrystalChopperStates.GetOrCreateValue(character);
            // Only an empty hand keeps the chopper from triggering; holding any item, axe or not,
            // lets the lock logic below run.
            if (character.HeldItem == null)
            {
                // not holding anything yet, so get the axe and chop crystals
                return UseOnTargetWithTool(character, Axe, it => it is ObstacleItem &&
                        (it.VariantId == 13 || it.VariantId == 14), false);
            }

            if (chopperState.Triggerer != null)
            {
                // locked on to a target, stick with it
                if (chopperState.StepsSinceTriggeredByAnimo >= CrystalChopperTriggerDuration || chopperState.Triggerer?.IsStunned == true)
                {
                    chopperState.Triggerer = null;
                    chopperState.StepsSinceTriggeredByAnimo = null;
                    chopperState.StepsBeforeAttack = null;
                }
                else
                {
                    return GetCrystalChopperTriggeredAction(character, chopperState);
                }
            }

            // Triggers only on unstunned characters within 2 whose ForceHeuristicBehaviour is
            // false.
            var animo = grid.FindClosestAt<Character>(character.Position, it => it != null && !it.ForceHeuristicBehaviour && !it.IsStunned && IsInSight(character, it, CrystalChopperSightDistance));
            if (animo == null)
            {
                return UseOnTargetWithTool(character, Axe, it => it is ObstacleItem &&
                        (it.VariantId == 13 || it.VariantId == 14), false);
            }
            
            // A new lock restarts the duration count and drops any pending countdown.
            chopperState.Triggerer = animo;
            chopperState.StepsSinceTriggeredByAnimo = 0;
            chopperState.StepsBeforeAttack = null;
            
            return GetCrystalChopperTriggeredAction(character, chopperState);
        }
        public static CharacterActions GetCrystalChopperTriggeredAction(Character character, CrystalChopperState chopperState)
        {
            var grid = character.Grid;
            
            // Read afresh each call, so the chase follows the target as it moves.
            var targetCell = chopperState.Triggerer.Position;
            
            var frontForward = character.Position + character.Transform.Forward;

            if (chopperState.StepsBeforeAttack != null)
            {
                if(chopperState.StepsBeforeAttack > 0)
                {
                    // The target left the cell ahead, so the countdown is abandoned and this call
                    // Waits; the next call approaches again.
                    if(targetCell.XZ() != frontForward.XZ())
                    {
                        chopperState.StepsBeforeAttack = null;
                        return CharacterActions.Wait;
                    }
                
                    chopperState.StepsBeforeAttack--;
                    return CharacterActions.Wait;
                }
                
                if (chopperState.StepsBeforeAttack == 0)
                {
                    chopperState.StepsBeforeAttack = null;
                    return CharacterActions.Use;
                }
            }

            // Counts only calls that move or face, so the countdown's Waits and its Use don't use
            // up the lock.
            chopperState.StepsSinceTriggeredByAnimo++;

            // if the target is adjacent, face it and start the attack countdown
            
            if (Vector2Int.ManhattanDistance(targetCell.XZ(), character.Position.XZ()) == 1)
            {
                var actionForLookingAt = GetLookAtAction(character, targetCell);
                if (actionForLookingAt != CharacterActions.Wait)
                    return actionForLookingAt;

                // Already facing: arm the countdown and return the Wait from GetLookAtAction.
                chopperState.StepsBeforeAttack = CrystalChopperStepsBeforeAttack;
                return actionForLookingAt;
            }
            
            using (PooledList<Vector3Int>.Acquire(out var path))
            {
                // Entering the target's column is allowed through TraversalTo; an empty path leads
                // GetActionForPath to Wait.
                AStar.GetPathTo(grid, character.Position, targetCell, path, TraversalTo(targetCell));
                return GetActionForPath(character, path);
            }
        }

        /// <summary>
        /// AStar's standard rule, with the target's own column allowed, as a target occupies its cell.
        /// </summary>
        private static AStar.TraversalCheck TraversalTo(Vector3Int target)
            => (grid, from, to) => to.XZ() == target.XZ() || AStar.StandardTraversal(grid, from, to);

        private static CharacterActions GetLookAtAction(Character character, Vector3Int cell)
        {
            // Dropping Y means a target one step higher or lower still counts as ahead or beside.
            var relativeDir = character.Transform.GetRelativePosition(cell).WithY(0).ToUnitDirection();
                            
            var actionForLookingAt = DeltaToAction(relativeDir);
            if (actionForLookingAt == CharacterActions.Forward) // already facing the cell, so no turn is needed
                actionForLookingAt = CharacterActions.Wait;

            return actionForLookingAt;
        }

        private static CharacterActions GetActionForPath(Character character, List<Vector3Int> path)
        {
            // Steers towards path[0] only; later entries are not read.
            return path.Count <= 0
                    ? CharacterActions.Wait
                    : DeltaToAction(character.Transform.GetRelativePosition(path[0]));
        }

        /// <summary>
        /// Checks dz before dx, so (1, 0, -1) gives TurnAround and (-1, 0, 1) Forward; only dz 0
        /// leads to a turn left or right.
        /// </summary>
        private static CharacterActions DeltaToAction(Vector3Int delta)
        {
            var (dx, _, dz) = delta;
            return dz < 0 ? CharacterActions.TurnAround : dz > 0 ? CharacterActions.Forward : dx > 0 ? CharacterActions.TurnRight : dx < 0 ? CharacterActions.TurnLeft : CharacterActions.Wait;
        }
    }
}
