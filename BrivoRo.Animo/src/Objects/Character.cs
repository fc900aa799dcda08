/*
 * Runs a grid agent that picks an action each simulation step, turns it into an intent, applies it
 * directly or against conflicting intents, and reports each outcome as a simulation event. Reset
 * must run first in a step: it ages the stun, fixes ActionTaken from NextAction or the heuristic,
 * clears the failure flags and snapshots the state, ground material and objects underfoot.
 * CalculateIntent builds the intent from ActionTaken, and ExecuteIntent or HandleConflict then
 * apply turns, moves, grabs and item uses. OnTransformUpdate compares each new cell with the Reset
 * snapshot to report stepping on and off. OnStepPerformed reports failures, state changes and the
 * end of the turn. An item whose use lasts across steps is kept in ItemInUse.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.HeuristicAI;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Simulation;
using BrivoRo.Animo.Simulation.Events;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects
{
    /// <summary>
    /// Each report method below passes this character as the actor to the matching SimulationEvent
    /// call.
    /// </summary>
    public class Character
        : GridObject, IAgent
    {
        /// <summary>
        /// IsTraversable applies the same one-cell climb limit with a literal +1.
        /// </summary>
        public const int MaxStepHeight = 1;
        /// <summary>
        /// Reset lowers StunDuration by one before intents are calculated, so a stun of 10 set
        /// during a step blocks actions in the next nine steps and ends at the tenth Reset.
        /// </summary>
        const int AttackStunDuration = 10;

        /// <summary>
        /// When true, Reset ignores NextAction and asks HeuristicBehaviour for the action every
        /// step.
        /// </summary>
        [JsonProperty]
        public bool ForceHeuristicBehaviour { get; set; } = false;
        [JsonProperty]
        public HeuristicBehaviours HeuristicBehaviour { get; set; } = HeuristicBehaviours.None;
        [JsonProperty]
        public int CharacterId { get; private set; }
        [JsonProperty]
        public int StunDuration { get; private set; } = 0;
        [JsonProperty]
        public int StepCount { get; private set; } = 0;

        [JsonProperty]
        [Reference]
        public Item HeldItem { get; private set; } = null;
        [JsonProperty]
        [Reference]
        public Item ItemInUse { get; private set; }
        /// <summary>
        /// Consumed by Reset and set back to Wait there, so an action must be set again before
        /// every step; null hands the choice to the heuristic.
        /// </summary>
        public CharacterActions? NextAction { get; set; } = CharacterActions.Wait;
        /// <summary>
        /// Fixed once per step in Reset and read by CalculateActionIntent.
        /// </summary>
        public CharacterActions ActionTaken { get; private set; }

        /// <summary>
        /// These flags are set while intents are built, reported in OnStepPerformed and cleared in
        /// the next Reset.
        /// </summary>
        public bool DidGrabFail = false;
        public bool DidDropFail = false;
        public bool DidUseFail = false;
        public bool DidWalkFail = false;

        /// <summary>
        /// OR-ed in OnTransformUpdate, so any position change during the step counts, even if a
        /// later one returns to the start cell.
        /// </summary>
        bool didMoveThisTurn = false;
        /// <summary>
        /// oldState, oldStoodOnObjects and oldStoodOnGroundMaterial are snapshots taken in Reset
        /// and compared against later in the step.
        /// </summary>
        CharacterStates oldState = CharacterStates.Ok;
        readonly List<GridObject> oldStoodOnObjects = new List<GridObject>();
        GroundMaterials oldStoodOnGroundMaterial = GroundMaterials.None;

        /// <summary>
        /// Deep water outranks a stun, so a stunned character in deep water reports InDeepWater.
        /// </summary>
        public CharacterStates State
        {
            get
            {
                if (IsInDeepWater)
                    return CharacterStates.InDeepWater;

                if (IsStunned)
                    return CharacterStates.Stunned;

                return CharacterStates.Ok;
            }
        }

        /// <summary>
        /// Both are cleared in Reset and set only when a use actually happens during the step.
        /// </summary>
        public Item ItemUsedThisTurn { get; private set; } = null;
        public Character CharacterUsedThisTurn { get; private set; } = null;

        public bool IsStunned => StunDuration > 0;
        /// <summary>
        /// The IsOnGrid check comes first so Grid is not queried for a character that is not
        /// placed.
        /// </summary>
        public bool IsInDeepWater => IsOnGrid && Grid.GetGroundMaterialAt(Position) == GroundMaterials.DeepWater;
        public bool IsInShallowWater => IsOnGrid && Grid.GetGroundMaterialAt(Position) == GroundMaterials.ShallowWater;

        public override bool CanBeOnGrid { get => true; }

        public Character()
            : base()
        { }

        public Character(int characterId)
            : this()
        {
            CharacterId = characterId;
        }

        public override void Reset()
        {
            base.Reset();

            // A held item must never be destroyed while still held; Destroy below destroys the
            // held item along with the character.
            if (HeldItem?.IsDestroyed == true)
                throw new Exception("Holding Destroyed item");

            DidGrabFail = false;
            DidDropFail = false;
            DidUseFail = false;
            DidWalkFail = false;

            ItemUsedThisTurn = null;
            CharacterUsedThisTurn = null;
            // Taken before the stun is decremented, so a stun that runs out in this Reset still
            // shows up as a state change at the end of the step, for example Stunned at 1 becomes
            // Ok.
            oldState = State;

            if (IsStunned)
                StunDuration--;

            // Only one source decides the action; NextAction is ignored when the heuristic is
            // forced.
            if (NextAction == null || ForceHeuristicBehaviour)
                ActionTaken = HeuristicBehaviour.DecideAction(this);
            else
                ActionTaken = NextAction.Value;
            NextAction = CharacterActions.Wait;

            didMoveThisTurn = false;

            // The objects are copied out so the snapshot stays valid after the pooled list is
            // disposed at the end of the using block.
            using (var pooledList = PooledList<Item>.Acquire())
            {
                Grid.GetObjectsAt(Position, pooledList.List, true);
                oldStoodOnObjects.Clear();
                oldStoodOnObjects.AddRange(pooledList.List);

                oldStoodOnGroundMaterial = Grid.GetGroundMaterialAt(Position);
            }
        }

        public override Intent CalculateIntent()
        {
            var intent = CalculateActionIntent();
            // An item in use goes on every step, also when the action is refused or a wait.
            if (intent == null && ItemInUse != null)
                intent = Intent.GetCharacterIntent(this, 0, Position);
            return intent;
        }

        private Intent CalculateActionIntent()
        {
            // A destroyed, stunned or deep-water character produces no action intent, whatever
            // ActionTaken says.
            if (IsDestroyed)
                return null;

            if (IsStunned)
                return null;

            if (IsInDeepWater)
                return null;

            // Forward passes a relative offset with no rotation, and the three turns pass a
            // relative rotation with no offset, so ValidateMove or ValidateTurn rejects the zero
            // part of each.
            switch (ActionTaken)
            {
                case CharacterActions.Use:
                    return GetUseIntent();
                case CharacterActions.Grab:
                    return GetGrabIntent();
                case CharacterActions.Forward:
                    return GetMoveIntent(Vector3Int.Forward, Vector3Int.Zero);
                case CharacterActions.TurnRight:
                    return GetMoveIntent(Vector3Int.Zero, Vector3Int.Right);
                case CharacterActions.TurnLeft:
                    return GetMoveIntent(Vector3Int.Zero, Vector3Int.Left);
                case CharacterActions.TurnAround:
                    return GetMoveIntent(Vector3Int.Zero, Vector3Int.Back);
                case CharacterActions.Wait:
                default:
                    return null;
            }
        }

        public void ReceiveDamage(int amount, GridObject source)
        {
            // Damage from fire is reported as every other character on the grid having hurt this
            // one; damage from a character credits that character alone. The amount is not used in
            // either case.
            if (source is FireItem)
            {
                using (var pooledList = PooledList<Character>.Acquire())
                {
                    Grid.GetObjects(pooledList.List);
                    foreach (var other in pooledList.List)
                    {
                        if (this == other)
                            continue;

                        other.Hurt(this);
                    }
                }
            }
            else if (source is Character c)
            {
                c.Hurt(this);
            }
        }

        public void Stun(Character source, int duration)
        {
            // Any item use is forcibly stopped before the stun is applied.
            if (ItemInUse != null)
                TryStopUsingItem(true);

            // The stun is credited to the source only when the character was not already stunned,
            // so repeated hits do not report again.
            if (source != null && !IsStunned)
            {
                source.CausedStateChange(this);
                source.StunnedOther(this);
            }

            // The remaining duration is only ever raised: with 7 left, Stun(…, 5) keeps 7, while
            // Stun(…, 10) sets 10.
            if (StunDuration > duration)
                return;

            StunDuration = duration;
        }

        public override void OnStepPerformed()
        {
            // Every step ends with an unforced attempt to stop the item in use; the item may
            // refuse and stay in use.
            if (ItemInUse != null)
                TryStopUsingItem(false);

            // Reported when no position change happened during the step, including a step spent
            // only turning.
            if (!didMoveThisTurn)
                StayedOnSameBlock();

            if (DidGrabFail)
                PickupFailed();
            if (DidDropFail)
                DropFailed();
            if (DidUseFail)
                UseFailed();
            if (DidWalkFail)
                MoveSelfFailed();
            // Compares the state captured at Reset with the state after the step's actions.
            if (oldState != State)
                StateChanged();

            TurnPassed();
        }

        public void DestroyedObject(GridObject gridObject, Vector3Int position)
        {
            SimulationEvent.ReportDestroyedObject(this, gridObject, position);
        }
        public void DestroyedBlock(Vector3Int blockPosition) => SimulationEvent.ReportDestroyedBlock(this, blockPosition);

        /// <summary>
        /// Without a position the creation is reported at Vector3Int.Zero.
        /// </summary>
        public void CreatedObject(GridObject gridObject) => SimulationEvent.ReportCreatedObject(this, gridObject, Vector3Int.Zero);
        public void CreatedObject(GridObject gridObject, Vector3Int position) => SimulationEvent.ReportCreatedObject(this, gridObject, position);
        public void CreatedBlock(Vector3Int blockPosition, GroundMaterials materialBeforeCreation) => SimulationEvent.ReportCreatedBlock(this, blockPosition, materialBeforeCreation);
        public void CreateBlockFailed() => SimulationEvent.ReportCreateBlockFailed(this);

        public void DigBlockFailed(Vector3Int position) => SimulationEvent.ReportDigBlockFailed(this, position);

        public void MovedObject(GridObject gridObject, Vector3Int oldPosition) => SimulationEvent.ReportMovedObject(this, gridObject, oldPosition);

        public void PickedUp(GridObject gridObject) => SimulationEvent.ReportPickedUp(this, gridObject);
        public void PickupFailed() => SimulationEvent.ReportPickupFailed(this);

        public void Dropped(GridObject gridObject) => SimulationEvent.ReportDropped(this, gridObject);
        public void DropFailed() => SimulationEvent.ReportDropFailed(this);

        public void StunnedOther(GridObject other) => SimulationEvent.ReportStunnedOther(this, other);

        public void Silenced(GridObject other) => SimulationEvent.ReportSilenced(this, other);

        public void Fed(GridObject other) => SimulationEvent.ReportFed(this, other);

        public void Collect(Item item) => SimulationEvent.ReportCollected(this, item);

        public void Ignited(Item item) => SimulationEvent.ReportIgnited(this, item);

        public void Planted(Item item, Vector3Int position) => SimulationEvent.ReportPlanted(this, item, position);

        public void Hurt(GridObject gridObject) => SimulationEvent.ReportHurt(this, gridObject);

        public void Ate(Item item) => SimulationEvent.ReportAte(this, item);

        public void Kicked(Item item) => SimulationEvent.ReportKicked(this, item);
        public void Threw(Item item) => SimulationEvent.ReportThrew(this, item);

        public void HitWithBat(GridObject item, Vector3Int hitPosition) => SimulationEvent.ReportHitWithBat(this, item, hitPosition);
        public void SprayedWaterOn(GridObject item) => SimulationEvent.ReportSprayedWaterOn(this, item);
        public void HitWithProjectile(Item source, GridObject target) => SimulationEvent.ReportHitWithProjectile(this, source, target);
        public void HitWithProjectile(Item source, Vector3Int blockPosition) => SimulationEvent.ReportHitWithProjectile(this, source, blockPosition);
        public void Landed(Item source, GridObject target) => SimulationEvent.ReportLanded(this, source, target);
        public void Landed(Item source, GroundMaterials target) => SimulationEvent.ReportLanded(this, source, target);
        public void BouncedOn(Item source, GridObject target) => SimulationEvent.ReportBouncedOn(this, source, target);

        public void MovedSelf(Vector3Int oldPosition) => SimulationEvent.ReportMovedSelf(this, oldPosition);
        public void MoveSelfFailed() => SimulationEvent.ReportMoveSelfFailed(this);

        public void TurnedSelf(Vector3Int oldDirection) => SimulationEvent.ReportTurnedSelf(this, oldDirection);

        public void StayedOnSameBlock() => SimulationEvent.ReportStayedOnSameBlock(this);
        public void SteppedOnto(GridObject obj) => SimulationEvent.ReportSteppedOnto(this, obj);
        public void SteppedOff(GridObject obj) => SimulationEvent.ReportSteppedOff(this, obj);
        public void SteppedOnto(GroundMaterials target) => SimulationEvent.ReportSteppedOnto(this, target);
        public void SteppedOff(GroundMaterials target) => SimulationEvent.ReportSteppedOff(this, target);
        public void FellInDeepWater() => SimulationEvent.ReportFellInDeepWater(this);

        public void TurnPassed() => SimulationEvent.ReportTurnPassed(this);

        /// <summary>
        /// A missing target position is reported as the default Vector3Int value.
        /// </summary>
        public void UsedItem(
            Item item,
            GridObject target = null,
            Vector3Int? targetPosition = null
        ) => SimulationEvent.ReportUsed(this, item, target, targetPosition.GetValueOrDefault());
        public void UsedItem(
            Item item,
            Vector3Int vectorData,
            bool didTargetBlock = false
        ) => SimulationEvent.ReportUsed(this, item, vectorData, didTargetBlock);

        /// <summary>
        /// Using a character directly is reported as a use with no item, aimed at the target's
        /// position.
        /// </summary>
        public void UsedCharacter(Character target)
            => SimulationEvent.ReportUsed(this, null, target, target.Position);

        public void UseFailed() => SimulationEvent.ReportUseFailed(this);

        public void PushFailed(Item item) => SimulationEvent.ReportPushFailed(this, item);
        public void HitWithSnowball(GridObject item) => SimulationEvent.ReportHitWithSnowball(this, item);

        public void StateChanged() => SimulationEvent.ReportStateChanged(this);
        public void CausedStateChange(Character other) => SimulationEvent.ReportCausedStateChange(this, other);

        public void MadeGrow(Item target) => SimulationEvent.ReportMadeGrow(this, target);

        public void Wilted(Item target) => SimulationEvent.ReportWilted(this, target);

        public void PaintFailed(Item target) => SimulationEvent.ReportPaintFailed(this, target);

        public bool IsTraversable(Vector3Int gridPosition)
        {
            if (!IsOnGrid)
                return false;

            // The current cell always counts as traversable while on the grid.
            if (gridPosition == Position)
                return true;

            // The squared XZ distance must be exactly 1, so only the four orthogonal neighbours
            // pass; a diagonal gives 2 and is rejected.
            var flatMagnitude = (gridPosition.XZ() - Position.XZ()).SqrMagnitude;
            if (flatMagnitude != 1)
                return false;

            if (!Grid.TryGetFloorOrZeroHeight(gridPosition, out Vector3Int floorPosition))
                return false;

            if (!Grid.CanPlace(this, gridPosition))
                return false;

            // The floor may be at most one cell higher than the character: at Y 3, a floor at Y 4
            // passes and one at Y 5 fails.
            if (floorPosition.Y > Position.Y + 1)
                return false;

            return true;
        }

        /// <summary>
        /// Applies held-item and grid uses before turning and moving, and re-validates the turn and
        /// move against the grid as it now is.
        /// </summary>
        public override void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
        {
            var characterIntent = (CharacterIntent)intent;
            if (IsStunned)
                return;

            if (characterIntent.HeldItemUseTarget != null)
            {
                // Passing the conflicts makes UseItem call HandleConflictUse instead of
                // StartUsing.
                UseItem(HeldItem, characterIntent, conflicts, toRecalculate);
            }

            if (characterIntent.GridItemUseTarget != null)
            {
                var character = Grid.GetObjectAt<Character>(characterIntent.GridItemUseTarget.Value);
                if (character != null)
                {
                    CharacterUsedThisTurn = character;
                    UsedCharacter(character);
                }

                var hitItem = Grid.GetObjectAt<Item>(characterIntent.GridItemUseTarget.Value, true, item => item.Info.IsUsableOnGrid);
                // The grid item is used with null conflicts, so it goes through StartUsing.
                if (hitItem != null)
                    UseItem(hitItem, characterIntent, null, toRecalculate);
            }

            // ValidateTurn runs again here because an item in use may now veto the turn.
            var adjustedRelativeRotation = ValidateTurn(characterIntent.RelativeDirectionTarget);
            if (adjustedRelativeRotation != null)
            {
                var absoluteRotationChange = Transform.GetAbsoluteDirection(adjustedRelativeRotation.Value);
                var oldDirection = Direction;
                TrySetDirection(absoluteRotationChange);
                TurnedSelf(oldDirection);
                ItemInUse?.OnTurnWhileUsing(absoluteRotationChange);
            }

            // ValidateMove resolves the target to its floor cell, which is written to
            // absoluteMove.
            var adjustedRelativeMove = ValidateMove(characterIntent.RelativeMoveTarget, out var absoluteMove);
            // The move is skipped when the floor lookup resolves back to the current cell, and
            // MovedSelf is reported only when the character was placed, so never for a non-move.
            if (adjustedRelativeMove != null && absoluteMove != Position)
            {
                var oldPosition = Position;
                if (TrySetPosition(absoluteMove) == PlacementResults.Placed)
                    MovedSelf(oldPosition);
            }
        }

        public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
            => ExecutionLogic((CharacterIntent)intent, toRecalculate);

        public override void Destroy()
        {
            base.Destroy();
            // Destroying the held item together with the character keeps the Reset check from
            // throwing on a later step.
            if (HeldItem != null)
                HeldItem.Destroy();
        }

        /// <summary>
        /// Targets are tried in a fixed order: the held item, then a character ahead, then a usable
        /// item ahead. Only when none is found does the use count as failed.
        /// </summary>
        private CharacterIntent GetUseIntent()
        {
            CharacterIntent intent = null;

            if (HeldItem != null)
            {
                // With an item in hand, its intent is returned even if null, and nothing ahead is
                // tried.
                intent = HeldItem.GetUseIntentHeld(this);

                if (intent != null && intent.HeldItemUseTarget == null)
                    AnimoLogger.LogError("Held Intent had no Target");

                return intent;
            }

            var hitCharacter = Grid.GetObjectAt<Character>(Position + Direction);
            if (hitCharacter != null)
            {
                intent = Intent.GetCharacterIntent(this, IntentPriority.UseItem, hitCharacter.Position);
                // Positions[0] is the cell passed to GetCharacterIntent, here the target
                // character's position.
                intent.GridItemUseTarget = intent.Positions[0];

                return intent;
            }

            var hitItem = Grid.GetObjectAt<Item>(Position + Direction, true, item => item.Info.IsUsableOnGrid);
            if (hitItem != null)
            {
                intent = hitItem.GetUseIntentGrid(this);
                // A null intent from the grid item is returned as is, without setting DidUseFail.
                if (intent != null && intent.GridItemUseTarget == null)
                    AnimoLogger.LogError("Grid Intent had no Target");

                return intent;
            }

            // Nothing happened.
            intent = Intent.GetCharacterIntent(this, IntentPriority.UseItem, Position);

            DidUseFail = true;
            return intent;
        }

        private CharacterIntent GetGrabIntent()
        {
            var intent = Intent.GetCharacterIntent(this, IntentPriority.GrabObject, Position + Direction);
            // Grabbing looks at the character's own cell, not the cell ahead that the intent
            // targets.
            var itemInHand = Grid.GetObjectAt<Item>(Position, true, item => item.Info.IsGrabbable);
            // With nothing underfoot and nothing held, the grab fails with no intent. With an item
            // held, nothing underfoot and the held item not placeable at its position, the drop
            // fails but an intent without WillGrab is still returned. Every other case grabs,
            // drops or swaps in DoGrabAction.
            if (itemInHand == null && HeldItem == null)
            {
                DidGrabFail = true;
                return null;
            }
            else if (HeldItem != null && itemInHand == null && !Grid.CanPlace(HeldItem.TypeId, HeldItem.Position))
            {
                DidDropFail = true;
            }
            else
                intent.WillGrab = true;

            return intent;
        }

        private CharacterIntent GetMoveIntent(Vector3Int positionOffset, Vector3Int relativeRotation)
        {
            var adjustedRelativeMove = ValidateMove(positionOffset, out var absoluteMove);
            var adjustedRelativeRotation = ValidateTurn(relativeRotation);

            // The walk fails only when both the move and the turn are rejected.
            if (adjustedRelativeMove == null && adjustedRelativeRotation == null)
            {
                DidWalkFail = true;
                return null;
            }

            // absoluteMove is the floor-resolved target, or the current position when the move was
            // rejected.
            var intent = Intent.GetCharacterIntent(this, IntentPriority.MoveObject, absoluteMove);
            intent.RelativeDirectionTarget = adjustedRelativeRotation;
            intent.RelativeMoveTarget = adjustedRelativeMove;
            return intent;
        }

        private Vector3Int? ValidateTurn(Vector3Int? relativeRotation)
        {
            if (relativeRotation == null)
                return null;

            var absoluteRotationChange = Transform.GetAbsoluteDirection(relativeRotation.Value);

            // A zero relative or absolute rotation counts as no turn.
            if (relativeRotation == Vector3Int.Zero || absoluteRotationChange == Vector3Int.Zero)
                return null;

            // An item in use can veto the turn; with no item in use the check is skipped.
            if (ItemInUse?.CanTurnWhileUsing(relativeRotation.Value, absoluteRotationChange) == false)
                return null;

            return relativeRotation;
        }

        private Vector3Int? ValidateMove(Vector3Int? moveOffset, out Vector3Int outTarget)
        {
            // outTarget defaults to the current position so callers always get a value, even for a
            // null offset.
            outTarget = Position;
            if (moveOffset == null)
                return null;

            var absoluteMove = Transform.GetAbsolutePosition(moveOffset.Value);
            var hasNoFloorAtMove = !Grid.TryGetFloorOrZeroHeight(absoluteMove, out outTarget);

            // A zero offset, or a floor lookup that lands back on the current cell, is not a move.
            if (moveOffset == Vector3Int.Zero || outTarget == Position)
                return null;

            if (ItemInUse?.CanMoveWhileUsing(moveOffset.Value, outTarget) == false)
                return null;

            // When the floor lookup fails, the move is accepted without the traversability check,
            // with outTarget as the lookup left it.
            if (hasNoFloorAtMove || IsTraversable(outTarget))
                return moveOffset;

            return null;
        }

        /// <summary>
        /// Steps run in order: continue the item in use, turn, move, grab, then held and grid uses.
        /// The move is converted after the turn, so it uses the new facing.
        /// </summary>
        private void ExecutionLogic(CharacterIntent intent, List<GridObject> toRecalculate)
        {
            if (IsStunned)
                return;

            ItemInUse?.ContinueUsing(toRecalculate);

            if (intent.RelativeDirectionTarget != null)
            {
                var absoluteRotationChange = Transform.GetAbsoluteDirection(intent.RelativeDirectionTarget.Value);
                var oldDirection = Direction;
                TrySetDirection(absoluteRotationChange);
                TurnedSelf(oldDirection);

                ItemInUse?.OnTurnWhileUsing(absoluteRotationChange);
            }

            if (intent.RelativeMoveTarget != null && intent.RelativeMoveTarget != Vector3Int.Zero)
            {
                var newPosition = Transform.GetAbsolutePosition(intent.RelativeMoveTarget.Value);
                // The floor is resolved again at execution time, so the character lands on the
                // floor under or above the offset cell.
                newPosition = Grid.GetFloorOrZeroHeightPosition(newPosition);
                var oldPosition = Position;
                if (TrySetPosition(newPosition) == PlacementResults.Placed)
                    MovedSelf(oldPosition);
            }

            // The grab runs after the move, so it acts on the cell the character now stands on.
            if (intent.WillGrab)
                DoGrabAction();

            if (intent.HeldItemUseTarget != null)
            {
                UseItem(HeldItem, intent, null, toRecalculate);
            }
            if (intent.GridItemUseTarget != null)
            {
                var character = Grid.GetObjectAt<Character>(intent.GridItemUseTarget.Value);
                if (character != null)
                {
                    CharacterUsedThisTurn = character;
                    UsedCharacter(character);
                }

                var hitItem = Grid.GetObjectAt<Item>(intent.GridItemUseTarget.Value, true, item => item.Info.IsUsableOnGrid);
                if (hitItem != null)
                    UseItem(hitItem, intent, null, toRecalculate);
            }
        }

        public override void OnTransformUpdate(GridTransform oldTransform, GridTransform newTransform)
        {
            base.OnTransformUpdate(oldTransform, newTransform);

            // The snapshots from Reset are not updated here, so several moves in one step are all
            // compared against the cell where the step began.
            didMoveThisTurn |= oldTransform.Position != newTransform.Position;

            using (var pooledList = PooledList<Item>.Acquire())
            {
                var newStoodOnGroundMaterial = Grid.GetGroundMaterialAt(Position);
                Grid.GetObjectsAt(Transform.Position, pooledList.List, true);
                // A change of ground material is reported as leaving the old material, then
                // entering the new one.
                if (oldStoodOnGroundMaterial != newStoodOnGroundMaterial)
                {
                    SteppedOff(oldStoodOnGroundMaterial);
                    SteppedOnto(newStoodOnGroundMaterial);
                }

                // Objects are compared by membership: one present both before and after gets
                // neither SteppedOff nor SteppedOnto.
                foreach (var oldStoodOnObject in oldStoodOnObjects)
                {
                    if (pooledList.List.Contains(oldStoodOnObject))
                        continue;

                    SteppedOff(oldStoodOnObject);
                }

                foreach (var newStoodOnObject in pooledList.List)
                {
                    if (oldStoodOnObjects.Contains(newStoodOnObject))
                        continue;

                    SteppedOnto(newStoodOnObject);
                }

                ItemInUse?.OnMoveWhileUsing(Transform.Position);

                // Unlike the stepping checks, the deep-water check compares the two transforms of
                // this update, not the Reset snapshot.
                var nowInDeepWater = Grid.GetGroundMaterialAt(newTransform.Position) == GroundMaterials.DeepWater;
                var wasInDeepWater = Grid.GetGroundMaterialAt(oldTransform.Position) == GroundMaterials.DeepWater;

                if (!wasInDeepWater && nowInDeepWater)
                    FellInDeepWater();
            }
        }

        /// <summary>
        /// Holding an item with one underfoot swaps them, holding only drops, and an empty hand
        /// picks up the item underfoot.
        /// </summary>
        private void DoGrabAction()
        {
            var blockItem = Grid.GetObjectAt<Item>(Position, true, item => item.Info.IsGrabbable);

            if (HeldItem != null)
            {
                // The item underfoot is lifted off the grid first so the held item can be released
                // into that cell.
                if (blockItem != null)
                    Grid.PlaceOff(blockItem);
                if (!ReleaseItem(false))
                {
                    // If the release is refused, the lifted item is put back and nothing is picked
                    // up.
                    if (blockItem != null)
                        Grid.PlaceOn(blockItem, Position);
                    return;
                }
            }

            if (blockItem != null)
            {
                GrabItem(blockItem);
            }
        }

        public bool ReleaseItem(bool placeOff)
        {
            if (HeldItem == null)
                return false;

            var heldItem = (IItem)HeldItem;
            // TryRelease decides; on refusal the item stays held and false is returned.
            var wasReleased = heldItem.TryRelease(placeOff);

            if (wasReleased)
            {
                // Dropped is reported before HeldItem is cleared, while the item is still in hand.
                Dropped(HeldItem);
                HeldItem = null;
            }

            return wasReleased;
        }

        /// <summary>
        /// Sets the Item in the character's hand to the one supplied.
        /// </summary>
        /// <returns>False if the supplied Item can not be held or the character's hand is not free. True if it was grabbed.</returns>
        public bool GrabItem(Item itemToHold)
        {
            if (HeldItem != null)
                return false;

            var heldItem = (IItem)itemToHold;
            // HeldItem is set only after TryHold succeeds and PickedUp has been reported.
            var wasGrabbed = heldItem.TryHold(this);
            if (wasGrabbed)
            {
                PickedUp(itemToHold);
                HeldItem = itemToHold;
            }

            return wasGrabbed;
        }

        private void UseItem(Item item, CharacterIntent intent, IEnumerable<Intent> conflicts, List<GridObject> toRecalculate)
        {
            // With null conflicts the item starts normally; otherwise it resolves its use against
            // the conflicting intents.
            if (conflicts == null)
                item.StartUsing(this, intent, toRecalculate, out _);
            else
                item.HandleConflictUse(this, intent, conflicts, toRecalculate, out _);

            if (item.WasUsed)
                ItemUsedThisTurn = item;

            // An item still being used is kept in ItemInUse, which drives ContinueUsing and the
            // fallback intent on later steps. An item that is not being used leaves ItemInUse
            // unchanged here.
            if (item.IsBeingUsed)
                ItemInUse = item;
        }

        private bool TryStopUsingItem(bool willForce)
        {
            if (ItemInUse == null)
                return false;

            // Unless forced, the item may refuse to stop, and ItemInUse is then kept.
            if (!ItemInUse.TryStopUsing(willForce))
                return false;

            ItemInUse = null;
            return true;
        }

        public override bool OnSlashed(GridObject source, Character causer)
        {
            // A slash always stuns for AttackStunDuration and is always reported as handled.
            Stun(causer, AttackStunDuration);

            return true;
        }

        public override bool OnSmack(GridObject source, Character causer)
        {
            // A smack on an already stunned character falls back to the base handling, so the bat
            // cannot extend the stun.
            if (IsStunned)
                return base.OnSmack(source, causer);

            Stun(causer, BatItem.StunDuration);

            return true;
        }
    }
}
