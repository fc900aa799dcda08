using System;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Obstacle;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Objects.TreeSprout;
using BrivoRo.Animo.Objects.TreeWithFruits;
using BrivoRo.Animo.Objects.WiltedFlower;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using static BrivoRo.Animo.Constants.TypeIds;

namespace BrivoRo.Animo.HeuristicAI
{
    /// <summary>
    /// Scripted action choice for characters: each call returns one action for the current step,
    /// and only crystal choppers keep state between calls.
    /// </summary>
    public static class HeuristicBehaviourExtensions
    {
        /// <summary>
        /// Chance per step of skipping the straight walk even when the front cell is open. With
        /// four open cells, Forward still wins 0.75 + 0.25 / 4 = 0.8125 of the time, because the
        /// random pick includes it.
        /// </summary>
        public static readonly float RandomRotationFrequency = 0.25f;
        /// <summary>
        /// Radius passed to FindClosestAt when looking for tools, targets and fallback characters.
        /// </summary>
        public static readonly int MaxSightDistance = 20;
        /// <summary>
        /// Radius within which a crystal chopper notices another character and locks on.
        /// </summary>
        public static readonly int CrystalChopperSightDistance = 2;
        
        /// <summary>
        /// Steps a lock on one character lasts before it is dropped and the chopper scans again.
        /// </summary>
        public static readonly int CrystalChopperTriggerDuration = 5;
        /// <summary>
        /// Wait steps spent facing the target before Use is returned.
        /// </summary>
        public static readonly int CrystalChopperStepsBeforeAttack = 2;
        /// <summary>
        /// Keys are held weakly, so a character's state goes away with the character and needs no
        /// explicit removal.
        /// </summary>
        public static readonly ConditionalWeakTable<CharacterObject, CrystalChopperState> CrystalChopperStates = 
                new ConditionalWeakTable<CharacterObject, CrystalChopperState>();
        /// <summary>
        /// All fields are null while not locked on; Triggerer being set marks the lock.
        /// </summary>
        public class CrystalChopperState
        {
            public int? StepsSinceTriggeredByAnimo;
            public int? StepsBeforeAttack;
            public CharacterObject Triggerer;
        }

        /// <summary>
        /// Throws for any enum value without a case. Chopping and ball smacking fall back to
        /// attacking characters when no target is found; watering does not.
        /// </summary>
        public static CharacterObject.Actions DecideAction(this HeuristicBehaviours autoBehaviour, 
                CharacterObject character)
        {
            switch (autoBehaviour)
            {
                case HeuristicBehaviours.StandStill:
                    return CharacterObject.Actions.Wait;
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

        private static bool CanWalk(CharacterObject character, Vec2Int targetCell) => 
                CharacterObject.CanWalkThrough(character.Grid, character.Transform.Cell, targetCell);
        
        /// <summary>
        /// Mostly walks straight. Otherwise it picks uniformly among the walkable turns and
        /// Forward, and returns Wait when none is walkable.
        /// </summary>
        public static CharacterObject.Actions MoveRandomly(CharacterObject character)
        {
            if (character.Grid.Random.NextDouble() >= RandomRotationFrequency &&
                    CanWalk(character, character.Transform.FrontCell))
                return CharacterObject.Actions.Forward;

            // The pooled list is released on dispose, so it must not be kept past this block.
            using (var potentialActions = PooledList<CharacterObject.Actions>.Acquire()) 
            {
                if(CanWalk(character, character.Transform.LeftCell))
                    potentialActions.List.Add(CharacterObject.Actions.TurnLeft);
                if(CanWalk(character, character.Transform.RightCell))
                    potentialActions.List.Add(CharacterObject.Actions.TurnRight);
                if(CanWalk(character, character.Transform.BackCell))
                    potentialActions.List.Add(CharacterObject.Actions.TurnAround);
                if(CanWalk(character, character.Transform.FrontCell))
                    potentialActions.List.Add(CharacterObject.Actions.Forward);

                return potentialActions.List.Pick() ?? CharacterObject.Actions.Wait;
            }
        }

        /// <summary>
        /// Two phases. Without the tool it walks to the nearest one and Grabs once on its cell.
        /// With the tool it walks to the nearest target and Uses it once the target is directly
        /// ahead. Returns Wait when nothing is within MaxSightDistance or no path exists.
        /// </summary>
        public static CharacterObject.Actions UseOnTargetWithTool(CharacterObject character, TypeIds tool, Predicate<GridObject> targetDiscriminant, bool targetAnimoOnMissingTarget)
        {
            VoxelGrid grid = character.Grid;
            Vec2Int cell = character.Cell;

            Vec2Int targetPos;
            // Holding any other object counts as not holding the tool.
            if (character.HeldObject?.TypeId != tool)
            {
                GridObject closestTool = grid.FindClosestAt(cell, tool, MaxSightDistance);
                if (closestTool == null)
                    return CharacterObject.Actions.Wait;
                
                targetPos = closestTool.Cell;

                if (targetPos == character.Cell)
                    return CharacterObject.Actions.Grab;
            }
            else
            {
                GridObject closestTarget = grid.FindClosestAt(cell, MaxSightDistance, targetDiscriminant);
                // Fallback target is another non-stunned character that does not share this cell.
                if (targetAnimoOnMissingTarget && closestTarget == null)
                    closestTarget = grid.FindClosestAt(cell, MaxSightDistance, (CharacterObject it) => !it.IsStunned && it != character && it.Cell != character.Cell);
                
                if (closestTarget == null)
                    return CharacterObject.Actions.Wait;

                targetPos = closestTarget.Cell;
                // A target on the own cell cannot be faced, so step off it first.
                if (targetPos == character.Cell)
                    return MoveRandomly(character);
                if (cell + character.Transform.Forward == targetPos)
                    return CharacterObject.Actions.Use;
            }

            // An adjacent target is faced by turning in place rather than by pathing. Relative z
            // is ahead and x is to the right.
            if (Vec2Int.ManhattanDistance(targetPos, cell) == 1)
            {
                var (x, z) = character.Transform.GetRelativePosition(targetPos).XZ;
                if (z < 0) 
                    return CharacterObject.Actions.TurnAround;

                if (x > 0)
                    return CharacterObject.Actions.TurnRight;
                if (x < 0)
                    return CharacterObject.Actions.TurnLeft;
            }

            // Weight 5 biases the search toward the goal over strictly shortest paths.
            var optional = AStar.GetNextStepTo(grid, cell, targetPos, heuristicWeight: 5);
            if (!optional.HasValue)
                return CharacterObject.Actions.Wait;

            var delta = character.Transform.GetRelativePosition(optional.Value.X0Z);
            var (dx, _, dz) = delta;
            // Movement is forward only, so a step to the side or behind first costs a turn. A step
            // onto the own cell gives Wait.
            return dz == 0 ? dx == 0 ? CharacterObject.Actions.Wait : dx > 0 ? CharacterObject.Actions.TurnRight : CharacterObject.Actions.TurnLeft : dz > 0 ? CharacterObject.Actions.Forward : CharacterObject.Actions.TurnAround;
        }

        public static CharacterObject.Actions WaterWiltedFlowers(CharacterObject character, bool targetAnimoOnMissingTarget)
        {
            return UseOnTargetWithTool(character, WaterGun, it => it is WiltedFlowerObject, targetAnimoOnMissingTarget);
        }

        public static CharacterObject.Actions ChopAllTrees(CharacterObject character, bool targetAnimoOnMissingTarget)
        {
            return UseOnTargetWithTool(character, Axe, 
                    it => it is TreeObject || it is TreeSproutObject || it is TreeWithFruitsObject, targetAnimoOnMissingTarget);
        }
        
        public static CharacterObject.Actions SmackAllBalls(CharacterObject character, bool targetAnimoOnMissingTarget)
        {
            return UseOnTargetWithTool(character, Bat, 
                    it => it is BallObject, targetAnimoOnMissingTarget);
        }

        
        /// <summary>
        /// Without anything in hand it fetches the axe and chops obstacles of variant 13 or 14. A
        /// nearby character that is neither stunned nor forced into heuristic behaviour triggers a
        /// lock-on attack.
        /// </summary>
        public static CharacterObject.Actions GetCrystalChopperAction(CharacterObject character)
        {
            var grid = character.Grid;
            
            var chopperState = CrystalChopperStates.GetOrCreateValue(character);
            if (character.HeldObject == null)
            {
                // not holding anything yet, so get the axe and chop crystals
                return UseOnTargetWithTool(character, Axe, it => it is ObstacleObject &&
                        (it.VariantId == 13 || it.VariantId == 14), false);
            }

            // The lock ends after CrystalChopperTriggerDuration steps or once the triggerer is
            // stunned. The chopper then rescans in the same step.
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

            var animo = grid.FindClosestAt<CharacterObject>(character.Cell, CrystalChopperSightDistance, it => it != null && !it.ForceHeuristicBehaviour && !it.IsStunned);
            if (animo == null)
            {
                return UseOnTargetWithTool(character, Axe, it => it is ObstacleObject &&
                        (it.VariantId == 13 || it.VariantId == 14), false);
            }
            
            // A fresh lock restarts the step count and clears any pending countdown.
            chopperState.Triggerer = animo;
            chopperState.StepsSinceTriggeredByAnimo = 0;
            chopperState.StepsBeforeAttack = null;
            
            return GetCrystalChopperTriggeredAction(character, chopperState);
        }
        /// <summary>
        /// Attack sequence with 2 as the delay: facing step returns Wait and sets 2, then Wait (1),
        /// Wait (0), then Use. If the target leaves the front cell, the countdown is cancelled and
        /// that step is a Wait.
        /// </summary>
        public static CharacterObject.Actions GetCrystalChopperTriggeredAction(CharacterObject character, CrystalChopperState chopperState)
        {
            var grid = character.Grid;
            
            var targetCell = chopperState.Triggerer.Cell;
            
            var frontForward = character.Cell + character.Transform.Forward;

            if (chopperState.StepsBeforeAttack != null)
            {
                if(chopperState.StepsBeforeAttack > 0)
                {
                    if(targetCell != frontForward)
                    {
                        chopperState.StepsBeforeAttack = null;
                        return CharacterObject.Actions.Wait;
                    }
                
                    chopperState.StepsBeforeAttack--;
                    return CharacterObject.Actions.Wait;
                }
                
                if (chopperState.StepsBeforeAttack == 0)
                {
                    chopperState.StepsBeforeAttack = null;
                    return CharacterObject.Actions.Use;
                }
            }

            // Only steps outside the countdown count toward the lock duration.
            chopperState.StepsSinceTriggeredByAnimo++;

            // if the target is adjacent, face it and start the attack countdown
            
            if (Vec2Int.ManhattanDistance(targetCell, character.Cell) == 1)
            {
                var actionForLookingAt = GetLookAtAction(character, targetCell);
                if (actionForLookingAt != CharacterObject.Actions.Wait)
                    return actionForLookingAt;

                // Already facing the target, so start the countdown; this step is still a Wait.
                chopperState.StepsBeforeAttack = CrystalChopperStepsBeforeAttack;
                return actionForLookingAt;
            }
            
            using (PooledList<Vec2Int>.Acquire(out var path))
            {
                // The full path is computed but only its first cell is used. An empty path gives
                // Wait.
                AStar.GetPathTo(grid, character.Cell, targetCell, path, heuristicWeight: 5);
                return GetActionForPath(character, path);
            }
        }

        private static CharacterObject.Actions GetLookAtAction(CharacterObject character, Vec2Int cell)
        {
            var relativeDir = character.Transform.GetRelativePosition(cell).XZ.ToUnitDirection();
                            
            var actionForLookingAt = DeltaToAction(relativeDir);
            if (actionForLookingAt == CharacterObject.Actions.Forward) // already facing the cell, so no turn is needed
                actionForLookingAt = CharacterObject.Actions.Wait;

            return actionForLookingAt;
        }

        private static CharacterObject.Actions GetActionForPath(CharacterObject character, System.Collections.Generic.List<Vec2Int> path)
        {
            return path.Count <= 0
                    ? CharacterObject.Actions.Wait
                    : DeltaToAction(character.Transform.GetRelativePosition(path[0]));
        }

        /// <summary>
        /// Behind wins over ahead, and ahead over the sides, so a diagonal ahead-right delta
        /// becomes Forward.
        /// </summary>
        private static CharacterObject.Actions DeltaToAction(Vec3Int delta)
        {
            var (dx, _, dz) = delta;
            return dz < 0 ? CharacterObject.Actions.TurnAround : dz > 0 ? CharacterObject.Actions.Forward : dx > 0 ? CharacterObject.Actions.TurnRight : dx < 0 ? CharacterObject.Actions.TurnLeft : CharacterObject.Actions.Wait;
        }
    }
}
