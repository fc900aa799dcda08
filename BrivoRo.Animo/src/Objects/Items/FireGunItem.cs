/*
 * A held item that sets fire in front of the user. StartUsing drops the target tile to its floor
 * or zero height. It gives up if that floor is more than one level above the user or fire cannot
 * be placed there; otherwise it places a new FireItem and reports the fire, each item sharing its
 * cell and any character there. EndPosition records where the fire landed, and Reset clears it.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Items
{
    public class FireGunItem : Item
    {
        /// <summary>
        /// Position of the last fire placed; null until a placement succeeds.
        /// </summary>
        public Vector3Int? EndPosition;

        public override void Reset()
        {
            base.Reset();
            EndPosition = null;
        }

        public override CharacterIntent GetUseIntentHeld(Character user)
        {
            var target = user.Position + user.Direction;
            var priority = Constants.IntentPriority.Normal + Info.BasePriority;
            var intent = Intent.GetCharacterIntent(user, priority, target);
            intent.HeldItemUseTarget = intent.Positions[0];
           
            return intent;
        }

        public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

            var target = intent.Positions[0];
            // If no floor or zero-height position is found, the use ends without any notice to the
            // user.
            if (!Grid.TryGetFloorOrZeroHeight(target, out var floorOrZeroPosition))
            {
                return;
            }

            // Only height above the user is limited: a floor at Y=3 fails for a user at Y=1
            // (difference 2), while any floor below passes.
            if (floorOrZeroPosition.Y - user.Position.Y > 1)
            {
                return;
            }

            if (!Grid.CanPlace(TypeIds.Fire, floorOrZeroPosition))
            {
                return;
            }

            Item item = new FireItem();
            // Any placement result other than Placed ends the use with nothing reported.
            if (Grid.PlaceOn(item, floorOrZeroPosition) != PlacementResults.Placed)
            {
                return;
            }

            using (var itemList = PooledList<Item>.Acquire())
            {
                Grid.GetObjectsAt(floorOrZeroPosition, itemList.List, true);

                // Notify character of created object
                user.CreatedObject(item);

                EndPosition = item.Position;

                // Notify typed items that they are burnt
                foreach (var it in itemList.List)
                {
                    // Each item in the fire's cell is reported both as ignited and as used on.
                    user.Ignited(it);
                    user.UsedItem(this, it);
                }

                // A character on the cell is reported separately, because the list collects only
                // Item objects.
                var character = Grid.GetObjectAt<Character>(floorOrZeroPosition, true);
                if (character != null)
                {
                    user.UsedItem(this, character);
                }
            }
        }
    }
}
