/*
 * A flower that wilts on a timer and can be turned into a seed or handed to another character.
 * Reset moves WiltTimer toward WiltDelay on each call, and sets it straight to WiltDelay when the
 * flower stops being stood on while not held. Once the timer is full, the autonomous intent
 * replaces the flower with a WiltedFlowerItem, in the holder's hands if it is held. Using the
 * flower either gives it to an empty-handed character ahead or places a FlowerSeedItem on the
 * floor ahead, which wilts the flower at once. Splashing restarts the timer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Items
{
    public class FlowerItem : Item
    {
        /// <summary>
        /// The number of Reset calls a fresh timer needs before wilting is possible; e.g. starting
        /// from 0, the timer reaches 30 after 30 Resets.
        /// </summary>
        public const int WiltDelay = 30;

        [JsonProperty]
        public int WiltTimer;
        /// <summary>
        /// The stood-upon state seen at the previous Reset, used to detect the moment the flower is
        /// stepped off.
        /// </summary>
        public bool WasStoodUpon;

        public enum Results
        {
            None = 0,
            Spawn = 1,
            Wilt = 2,
            Gift = 3,
        }

        public Results Result;
        /// <summary>
        /// Set when a seed is placed, and also when an unheld flower wilts on the ground.
        /// </summary>
        public bool DidCreateSeed;

        public override void Reset()
        {
            base.Reset();
            // Stepping off an unheld flower makes it ready to wilt immediately; e.g. stood upon at
            // the last Reset, not stood upon now and not held, so the timer is set to 30.
            if (WasStoodUpon && !IsStoodUpon && !IsBeingHeld)
                WiltTimer = WiltDelay;

            WasStoodUpon = IsStoodUpon;

            // Capped at WiltDelay, so AutonomousIntent only has to compare against that threshold.
            if (WiltTimer < WiltDelay)
                WiltTimer++;

            Result = Results.None;
        }

        protected override Intent AutonomousIntent()
        {
            Intent intent = null;
            // Below the threshold no intent is created and null is returned.
            if (WiltTimer >= WiltDelay)
            {
                var priority = Info.BasePriority + Constants.IntentPriority.Extreme2;
                intent = Intent.GetIntent(this, priority, Position);
                intent.ExecutionInfo = Results.Wilt;
            }
            return intent;
        }


        public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
        {
            // Only the Wilt result is acted on here; any other value does nothing.
            var result = (Results)intent.ExecutionInfo;
            if (result == Results.Wilt)
                TryWilt();
        }

        public override void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
        {
            ExecuteIntent(intent, toRecalculate);
        }

        public override CharacterIntent GetUseIntentHeld(Character user)
        {
            var target = user.Position + user.Direction;
            var character = Grid.GetObjectAt<Character>(target);
            // A gift needs a character one step ahead holding nothing and passing the height check
            // with a tolerance of 1; otherwise the use becomes a seed spawn.
            if (character != null && character.HeldItem == null && MathHelpers.IsValidYDelta(user.Position, character.Position, 1))
            {
                return GetGiftIntent(user, target);
            }
            
            return GetSpawnIntent(user, target);           
        }

        private CharacterIntent GetGiftIntent(Character user, Vector3Int position)
        {
            var priority = Constants.IntentPriority.Normal + Info.BasePriority;
            var intent = Intent.GetCharacterIntent(user, priority, position);
            intent.ExecutionInfo = Results.Gift;
            intent.HeldItemUseTarget = position;
            return intent;
        }

        private CharacterIntent GetSpawnIntent(Character user, Vector3Int position)
        {
            var priority = Constants.IntentPriority.Normal + Info.BasePriority;
            var intent = Intent.GetCharacterIntent(user, priority, position);
            intent.ExecutionInfo = Results.Spawn;
            intent.HeldItemUseTarget = position;
            return intent;
        }

        public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

            var result = (Results)intent.ExecutionInfo;
            var position = intent.Positions[0];

            switch (result)
            {
                case Results.Spawn:
                    // The seed goes on the floor or zero height under the target, and that
                    // position must then pass the height check against the user.
                    position = Grid.GetFloorOrZeroHeightPosition(position);
                    if (!MathHelpers.IsValidYDelta(user.Position, position, 1)) return;
                    if (!Grid.CanPlace(TypeIds.FlowerSeed, position)) return;

                    Item seed = new FlowerSeedItem
                    {
                        VariantId = VariantId
                    };
                    if (user.Grid.PlaceOn(seed, position) != PlacementResults.Placed) return;

                    // Filling the timer makes TryWilt succeed, so spending the flower on a seed
                    // replaces it with a wilted flower at once; if it is still held, the user ends
                    // up holding the wilted flower.
                    WiltTimer = WiltDelay;
                    TryWilt();
                    
                    // These reports come after wilting, when this flower has already been removed
                    // from the grid.
                    user.UsedItem(this, seed);
                    user.CreatedObject(seed);

                    DidCreateSeed = true;
                    break;
                case Results.Gift:
                    var character = Grid.GetObjectAt<Character>(position);
                    // Rechecked here because the receiver may have moved away or grabbed an item
                    // after the intent was made.
                    if (character == null || character.HeldItem != null) return;
                    if (!MathHelpers.IsValidYDelta(user.Position, character.Position, 1)) return;
                    // The giver releases first so the flower is free for the receiver to grab.
                    user.ReleaseItem(true);
                    character.GrabItem(this);
                    user.UsedItem(this, character);
                    break;
                default:
                    // Reached for any result other than Spawn or Gift, such as None.
                    AnimoLogger.LogError("Flower use unknown result");
                    break;
            }
        }

        private bool TryWilt()
        {
            // Returns false and changes nothing until the timer is full.
            if (WiltTimer < WiltDelay) return false;

            var grid = Grid;
            Item wiltedFlower = new WiltedFlowerItem();
            if (IsBeingHeld)
            {
                // The holder must be a Character; the cast throws otherwise.
                var holder = (Character) Holder;
                holder.ReleaseItem(true);

                // Release, removal, PlaceOff and the holder's grab happen in that order, so the
                // wilted flower ends up in the same holder's hands.
                grid.Remove(this);
                grid.PlaceOff(wiltedFlower);
                holder.GrabItem(wiltedFlower);
                holder.Wilted(this);
            }
            else
            {
                // The transform is captured before removal so the wilted flower takes the flower's
                // exact place on the grid.
                var oldTransform = Transform;
                grid.Remove(this);
                grid.PlaceOn(wiltedFlower, oldTransform);
                DidCreateSeed = true;
            }

            return true;
        }

        public override bool OnSplashed(GridObject source, Character causer)
        {
            base.OnSplashed(source, causer);

            // Splashing restarts the countdown from zero, so 30 more Resets are needed before
            // wilting, unless the flower is stepped off first.
            WiltTimer = 0;

            return true;
        }

       
    }
}
