/*
 * Moves or turns a dog actor through up to two queued actions, and decides which of several dogs'
 * moves may run in one step. A first-step intent runs FirstAction. When that step walks, turns or
 * waits, it leases a second-step intent that runs SecondAction and adds it as a child; a jump or a
 * failure ends the sequence. Validation sets moveTargetCell, which conflict resolution uses to
 * cancel dogs that aim at the same cell and to order the rest so that a cell is left before
 * another dog enters it. StartPosition and EndPosition record where the dog was before and after
 * the step.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
    public class DogMoveIntent : Intent
    {
        /// <summary>
        /// Both steps carry both actions, and IntentIndex selects through EffectiveAction which one
        /// runs.
        /// </summary>
        public DogObject.Actions FirstAction;
        public DogObject.Actions SecondAction;
        /// <summary>
        /// 0 for the first step and 1 for the leased follow-up; OnExecute never creates a step past
        /// index 1.
        /// </summary>
        public int IntentIndex;

        /// <summary>
        /// Hides the base Source with the dog actor type, and the cast throws if the source is any
        /// other kind of object.
        /// </summary>
        public Actor Source => (Actor)base.Source;

        public override float Priority => IntentIndex == 0 ? 6.5f : 6;

        public DogObject.Actions EffectiveAction => IntentIndex == 0 ? FirstAction : SecondAction;

        /// <summary>
        /// OnValidate sets this to the front cell for MoveForward and to the dog's own cell
        /// otherwise. ResolveDogWalk bases all of its conflict checks on it.
        /// </summary>
        public Vec2Int moveTargetCell;
        public Vec3Int StartPosition { get; private set; }
        public Vec3Int EndPosition { get; private set; }
        /// <summary>
        /// Reads zero after OnCancel, because that sets both ends to the current position.
        /// </summary>
        public Vec3Int MoveDelta => EndPosition - StartPosition;

        /// <summary>
        /// Set only on a first step that leased a follow-up, and null otherwise.
        /// </summary>
        public DogMoveIntent nextMoveIntent;

        public DogMoveResults MoveResult { get; private set; }

        public enum DogMoveResults
        {
            Fail = 0,
            Walk = 1,
            JumpUp = 2,
            JumpDown = 3,
            Turn = 4,
            Waited = 5
        }

        #region Execution
        /// <summary>
        /// Resets the step state, so a reused instance starts as a first step that waits twice,
        /// with no follow-up and Fail as its result.
        /// </summary>
        protected override void OnRecycle()
        {
            base.OnRecycle();
            MoveResult = DogMoveResults.Fail;
            FirstAction = SecondAction = DogObject.Actions.Wait;
            nextMoveIntent = null;
            StartPosition = EndPosition = Vec3Int.Zero;
            IntentIndex = 0;
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            // Only the first step may be a wait, and only when a real second action follows; the
            // step being executed is never none.
            if (IntentIndex == 0 && (FirstAction is DogObject.Actions.None ||
                                     FirstAction is DogObject.Actions.Wait && SecondAction is DogObject.Actions.Wait or DogObject.Actions.None))
                throw new InvalidIntentException(this, nameof(FirstAction));
            if (IntentIndex == 1 && SecondAction is DogObject.Actions.Wait or DogObject.Actions.None)
                throw new InvalidIntentException(this, nameof(SecondAction));
            moveTargetCell = EffectiveAction == DogObject.Actions.MoveForward
                ? Source.Transform.FrontCell
                : Source.Cell;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            // The dog's own cell is always affected, even for a wait or a turn, and a forward move
            // also claims the front cell.
            outAffectedCells.Add(Source.Cell);
            if (EffectiveAction == DogObject.Actions.MoveForward)
            {
                outAffectedCells.Add(Source.Transform.FrontCell);
            }
        }

        
        protected override void OnCancel()
        {
            base.OnCancel();
            // Both ends are set to the current position, so MoveDelta reads zero for a cancelled
            // move.
            StartPosition = Source.Position;
            EndPosition = Source.Position;
        }
        
        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // Captured before acting, so that EndPosition compared with it gives the movement of
            // this step.
            StartPosition = Source.Position;

            switch (EffectiveAction)
            {
                case DogObject.Actions.Wait:
                    MoveResult = DogMoveResults.Waited;
                    break;
                case DogObject.Actions.MoveForward:
                    var frontSurface = Source.Transform.FrontCell.ToSurface(Grid).Y;
                    // A second-step forward move may not change height. When the front surface
                    // differs from the start Y, the step does nothing and MoveResult keeps its
                    // existing value.
                    if (IntentIndex == 1 && frontSurface != StartPosition.Y)
                    {
                        break;
                    }

                    OnExecuteMoveForward(outChildIntents);

                    break;
                case DogObject.Actions.TurnRight:
                    OnExecuteTurn(Directions.Right, outChildIntents);
                    break;
                case DogObject.Actions.TurnLeft:
                    OnExecuteTurn(Directions.Left, outChildIntents);
                    break;
                case DogObject.Actions.TurnAround:
                    OnExecuteTurn(Directions.Back, outChildIntents);
                    break;
                default:
                    // Any action without a case here, such as None, throws.
                    throw new ArgumentOutOfRangeException();
            }

            EndPosition = Source.Position;

            // A follow-up is leased only from the first step and only after Walk, Turn or Waited.
            // The child copies both actions and takes index 1, so it executes SecondAction at
            // priority 6.
            if (CanDoSecondAction(MoveResult) && IntentIndex == 0)
            {
                var moveIntent = LeaseFromPool<DogMoveIntent>(Grid, Source);
                moveIntent.FirstAction = FirstAction;
                moveIntent.SecondAction = SecondAction;
                moveIntent.IntentIndex = IntentIndex + 1;
                nextMoveIntent = moveIntent;
                outChildIntents.Add(moveIntent);
            }
        }

        private static bool CanDoSecondAction(DogMoveResults moveResult)
        {
            return moveResult is DogMoveResults.Walk or DogMoveResults.Turn or DogMoveResults.Waited;
        }

        private void OnExecuteMoveForward(List<Intent> outChildIntents)
        {
            // A blocked front cell fails without moving the dog.
            var canWalk = Source.CanWalkForward();

            if (!canWalk)
            {
                MoveResult = DogMoveResults.Fail;
                return;
            }
            
            var targetPosition = Source.Transform.FrontCell.ToSurface(Grid);
            // Second steps only walk on level ground. For example, a start at Y=2 with the front
            // surface at Y=3 fails here instead of jumping.
            if (IntentIndex == 1 && targetPosition.Y != StartPosition.Y)
            {
                MoveResult = DogMoveResults.Fail;
                return;
            }

            var success = Source.TryMove(targetPosition.XZ, outChildIntents);
            // The result comes from the height change after the move. A start at Y=2 that ends at
            // Y=1 gives JumpDown, an equal Y gives Walk, and a rise gives JumpUp.
            MoveResult = success
                ? (Source.Position.Y - StartPosition.Y) switch
                {
                    < 0 => DogMoveResults.JumpDown,
                    0 => DogMoveResults.Walk,
                    > 0 => DogMoveResults.JumpUp,
                }
                : DogMoveResults.Fail;
        }

        private void OnExecuteTurn(Directions relativeDirection, List<Intent> outChildIntents)
        {
            // The relative turn is converted to an absolute direction from the dog's current
            // facing before the dog rotates.
            var success = Source.TryRotate(
                Source.Direction.GetAbsoluteDirection(relativeDirection),
                outChildIntents);
            MoveResult = success ? DogMoveResults.Turn : DogMoveResults.Fail;
        }
        #endregion

        #region Conflict Resolution
        /// <summary>
        /// Shared across calls. Its CostDict holds only the current resolve's costs, because
        /// ResolveDogWalk clears it before costing.
        /// </summary>
        private static readonly DictionaryComparer<DogMoveIntent, int>
            CostComparer = new(new Dictionary<DogMoveIntent, int>());
        
        /// <summary>
        /// Resolves one step for all dogs in three passes: it cancels intents of other types,
        /// cancels every dog in a target-cell clash, then executes the moves in an order that
        /// vacates each target cell first. Any intent that is left neither cancelled nor completed
        /// at the end causes a throw.
        /// </summary>
        public static void ResolveDogWalk(List<Intent> originalIntents)
        {
            // The pooled collections are returned when the scope exits, through their using
            // declarations.
            using var _dogMoveIntentsPool = PooledSet<DogMoveIntent>.Acquire(out var dogMoveIntents);
            foreach (var intent in originalIntents)
            {
                if (intent is not DogMoveIntent dogMoveIntent)
                    intent.Cancel();
                else
                    dogMoveIntents.Add(dogMoveIntent);
            }

            using var _cellConflictIntentsPool = PooledSet<DogMoveIntent>.Acquire(out var cellConflictIntents);
            using var _targetCellDictPool = PooledDict<Vec2Int, DogMoveIntent>.Acquire(out var intentTargetCellDict);
            foreach (var dogMoveIntent in dogMoveIntents)
            {
                // Every dog that shares a target with another dog is cancelled, not only the later
                // one. For example, dog A waiting on cell X and dog B moving into X both target X,
                // so both are cancelled. The dictionary keeps the first holder, so a third
                // claimant also joins the set.
                if (intentTargetCellDict.TryGetValue(dogMoveIntent.moveTargetCell, out var conflictIntent))
                {
                    cellConflictIntents.Add(dogMoveIntent);
                    cellConflictIntents.Add(conflictIntent);
                    continue;
                }

                intentTargetCellDict[dogMoveIntent.moveTargetCell] = dogMoveIntent;
            }

            foreach (var cellIntent in cellConflictIntents)
                cellIntent.Cancel();
            dogMoveIntents.RemoveWhere(it => it.IntentState == Intents.Intent.States.Cancelled);

            using var _legalIntentDictPool = PooledDict<DogMoveIntent, DogMoveIntent>.Acquire(
                out var legalIntentDict);
            {
                // The dictionary is reused to map each remaining dog's current cell to its intent;
                // Add throws if two remaining dogs share a cell.
                intentTargetCellDict.Clear();
                foreach (var intent in dogMoveIntents)
                    intentTargetCellDict.Add(intent.Source.Cell, intent);

                // A target cell that no other remaining dog occupies has no dependency, so the move
                // runs at once; this includes turns and waits, whose target is their own cell.
                foreach (var intent in dogMoveIntents)
                {
                    if (!intentTargetCellDict.TryGetValue(intent.moveTargetCell, out var targetIntent) ||
                        targetIntent == intent)
                    {
                        intent.Execute();
                        continue;
                    }

                    // Records which remaining dog has to leave the target cell first.
                    legalIntentDict.Add(intent, targetIntent);
                }

                using var _legalDependencyPool = PooledSet<DogMoveIntent>.Acquire(out var visitedLegalSet);
                using var _legalLoopPool = PooledSet<DogMoveIntent>.Acquire(out var illegalLoopSet);

                CostComparer.CostDict.Clear();
                // A null cost means the chain reaches a cycle, such as two dogs swapping cells;
                // such moves are cancelled and never costed.
                foreach (var intentsToTarget in legalIntentDict.Keys)
                {
                    visitedLegalSet.Clear();
                    // Costs are memoized in CostDict, so dogs later in a chain reuse earlier
                    // results. visitedLegalSet is cleared for each starting intent, so a repeat
                    // visit means the walk has found a cycle.
                    var dependencyCost = DependencyCost(intentsToTarget, legalIntentDict,
                        CostComparer.CostDict, visitedLegalSet, illegalLoopSet);

                    if (dependencyCost is null)
                        intentsToTarget.Cancel();
                }
            }

            // Only intents with a non-null cost are in CostDict. The keys are copied into a pooled
            // list so that they can be sorted.
            using var executionIntentList = CostComparer.CostDict.Keys.GetPooledCopy();
            // The compared costs are chain lengths. For example, A moves into B's cell, B into C's
            // cell, and C into an empty cell: C runs at once, B costs 0 if C has completed, and A
            // costs 1.
            executionIntentList.List.Sort(CostComparer);
            foreach (var intent in executionIntentList.List)
            {
                intent.Execute();
            }

            // Completed or cancelled intents leave the set; anything still present is a dog move
            // that neither ran nor was refused.
            dogMoveIntents.RemoveWhere(it => it.IntentState is Intents.Intent.States.Cancelled or Intents.Intent.States.Completed);
            if (dogMoveIntents.Count > 0)
            {
                throw new Exception($"There should not be any remaining intents after conflict resolved");
            }
        }

        /// <summary>
        /// Returns how many pending dogs stand ahead of this one in its chain of target cells, or
        /// null when the chain returns to an intent already visited in this walk.
        /// </summary>
        private static int? DependencyCost(DogMoveIntent dogMoveIntent,
            Dictionary<DogMoveIntent, DogMoveIntent> keyDepDict,
            Dictionary<DogMoveIntent, int> depCostDict, HashSet<DogMoveIntent> visitedSet, HashSet<DogMoveIntent> loopSet)
        {
            // Returns the memoized cost from an earlier walk.
            if (depCostDict.TryGetValue(dogMoveIntent, out var depCost))
                return depCost;

            if (visitedSet.Contains(dogMoveIntent))
            {
                // A second visit closes a cycle, and loopSet collects the intents on it.
                loopSet.Add(dogMoveIntent);
                return null;
            }

            visitedSet.Add(dogMoveIntent);
            var dependency = keyDepDict[dogMoveIntent];
            int intentCost;
            // A dependency that has already completed or been cancelled no longer blocks, so this
            // move costs 0.
            if (dependency.IntentState is States.Cancelled or States.Completed)
                intentCost = 0;
            else
            {
                var intentNullableCost = DependencyCost(dependency, keyDepDict, depCostDict,
                    visitedSet, loopSet);
                if (intentNullableCost is null)
                {
                    // Every intent upstream of a cycle also gets null and stays uncosted.
                    loopSet.Add(dogMoveIntent);
                    return null;
                }
                
                intentCost = intentNullableCost.Value + 1;
            }

            // Only non-null costs are stored.
            depCostDict[dogMoveIntent] = intentCost;
            return intentCost;
        }
        #endregion
    }
}
