/*
 * A grid item that a character pushes horizontally away from themselves, either sliding it along
 * or merging it with another large snowball. GetUseIntentGrid builds the push intent and stores in
 * it the destination, the item's own cell and any large snowball already at the destination.
 * StartUsing reads these values back. The push fails if the floor at the destination is higher
 * than the item or placement is refused. Otherwise a snowball already at the destination is merged
 * with this one into a SnowPalItem, and if there is none the item is moved. HandleConflictUse
 * sends the other characters in the conflict to be recalculated, then pushes anyway.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.NPCs;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
    public class LargeSnowballItem : Item
    {
        /// <summary>
        /// Set to Position on Reset, and reported as the origin when the item moves.
        /// </summary>
        public Vector3Int OldPosition;
        public Vector3Int TargetPosition;
        /// <summary>
        /// Set only when StartUsing rejects a push, and cleared on Reset.
        /// </summary>
        public bool DidPushFail;
        public override void Reset()
        {
            base.Reset();
            OldPosition = Position;
            TargetPosition = Position;
            DidPushFail = false;
        }
        public override CharacterIntent GetUseIntentGrid(Character user)
        {
            // The vertical offset is dropped, so the push is horizontal; for example, user (2,0,5)
            // and item (3,1,5) give direction (1,0,0) and target (4,1,5).
            Vector3Int direction = (Position - user.Position).WithY(0);
            Vector3Int targetPosition = Position + direction;
            LargeSnowballItem existingObj = Grid.GetObjectAt<LargeSnowballItem>(targetPosition);

            int priority = Constants.IntentPriority.High + Info.BasePriority;
            var intent = Intent.GetCharacterIntent(user, priority, targetPosition);
            intent.Positions.Add(Position);
            // Null when the destination holds no large snowball; StartUsing uses this to choose
            // between merging and moving.
            intent.ExecutionInfo = existingObj;
            intent.GridItemUseTarget = Position;
            return intent;
        }
        public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            base.StartUsing(user, intent, toRecalculate, out willContinueUsing);
            LargeSnowballItem existingObj = (LargeSnowballItem) intent.ExecutionInfo;

            // The destination is read as the first position of the intent.
            Vector3Int targetPosition = intent.Positions[0];
            // Snapped to floor height, so a push may go level or downward but never up.
            Vector3Int heightPosition = Grid.GetFloorOrZeroHeightPosition(targetPosition);
            if (heightPosition.Y > Position.Y || !Grid.CanPlace(TypeId, heightPosition, existingObj))
            {
                DidPushFail = true;
                user.PushFailed(this);
            }
            else
            {
                TargetPosition = heightPosition;

                user.UsedItem(this, TargetPosition);

                var moved = false;
                if (existingObj != null)
                {
                    // Grid and Transform are captured first because Destroy removes both snowballs
                    // before the pal is placed where the other one stood.
                    var oldGrid = Grid;
                    var oldTransform = existingObj.Transform;
                    Destroy();
                    existingObj.Destroy();
                    var pal = new SnowPalItem();
                    var placementResult = oldGrid.PlaceOn(pal, oldTransform);
                    if (placementResult != PlacementResults.NotPlaced)
                    {
                        user.CreatedObject(pal);
                        user.UsedItem(this, existingObj);
                        moved = true;
                    }

                    // Placement may report the new pal as destroyed; that is reported apart from
                    // the creation.
                    if (placementResult == PlacementResults.Destroyed)
                    {
                        user.DestroyedObject(pal, oldTransform.Position);
                    }
                }
                else
                {
                    var relocationResults = Grid.TryMoveObject(this, TargetPosition, true);
                    if (relocationResults != PlacementResults.NotPlaced)
                    {
                        moved = true;
                    }
                }

                if (moved)
                {
                    user.MovedObject(this, OldPosition);
                }

                // This is true after a merge, since Destroy was called, and it can also be true
                // after a move.
                if (IsDestroyed)
                {
                    user.DestroyedObject(this, TargetPosition);
                }
            }
        }
        public override void HandleConflictUse(Character user, CharacterIntent intent, IEnumerable<Intent> conflicts, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            foreach (var conflict in conflicts)
            {
                // The pushing character is skipped, so only its rivals are recalculated.
                if (conflict.Source == user) continue;
                toRecalculate.Add(conflict.Source);
            }

            StartUsing(user, intent, toRecalculate, out willContinueUsing);
        }
    }
}
