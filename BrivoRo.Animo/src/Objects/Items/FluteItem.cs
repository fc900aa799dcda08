/*
 * A held flute whose use locks the user in place for a few steps. Starting to play sets
 * RemainingDuration and keeps the item in use. Each ContinueUsing counts the duration down,
 * TryStopUsing refuses an unforced stop until it reaches zero, and the user can neither move nor
 * turn while using the flute. GetUseIntentHeld offers no intent while a lock remains.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects.Items
{
    public class FluteItem : Item
    {
        /// <summary>
        /// Lock length in ContinueUsing calls; e.g. with 3, an unforced stop fails until three
        /// continues have brought RemainingDuration to 0.
        /// </summary>
        private const int LockDuration = 3;
        [JsonProperty]
        public int RemainingDuration;

        public override CharacterIntent GetUseIntentHeld(Character user)
        {
            if (RemainingDuration > 0)
            {
                // Returning null means no use is offered while the lock is still running.
                return null;
            }

            var intent = Intent.GetCharacterIntent(user, Constants.IntentPriority.High + Info.BasePriority, user.Position);
            intent.HeldItemUseTarget = user.Position;
            return intent;
        }

        public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

            // Forces the out value to true regardless of what base.StartUsing set.
            willContinueUsing = true;
            BeingUsedBy = user;

            RemainingDuration = LockDuration;

            user.UsedItem(this);
        }

        public override void ContinueUsing(List<GridObject> toRecalculate)
        {
            base.ContinueUsing(toRecalculate);
            // Counts down once per continue call; any value at or below zero allows an unforced
            // stop.
            RemainingDuration--;
        }

        public override bool TryStopUsing(bool willForce)
        {
            // Before the lock runs out only a forced stop succeeds, and it ends the lock, so the
            // flute can be played again.
            if (RemainingDuration > 0 && !willForce)
            {
                return false;
            }

            // The lock is cleared before delegating, so it is gone whatever the base call returns.
            RemainingDuration = 0;
            return base.TryStopUsing(willForce);
        }

        public override bool CanMoveWhileUsing(Vector3Int position, Vector3Int moveTarget)
        {
            // Movement is refused for the whole use, not only while the lock runs; turning is
            // refused the same way.
            return false;
        }

        public override bool CanTurnWhileUsing(Vector3Int rotationOffset, Vector3Int rotationTarget)
        {
            return false;
        }
    }
}
