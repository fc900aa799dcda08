/*
 * A held seed that plants a PlantedFlowerSeedItem of the same variant on the floor in front of the
 * user. Placement and height checks run before the new object is built, and the planting is
 * reported to the user only after PlaceOn succeeds.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
    public class FlowerSeedItem : Item
    {
        /// <summary>
        /// Set only after a successful planting; Reset clears it.
        /// </summary>
        public bool WasPlanted;

        public override void Reset()
        {
            base.Reset();
            WasPlanted = false;
        }

        public override CharacterIntent GetUseIntentHeld(Character user)
        {
            var target = user.Position + user.Direction;
            var priority = Constants.IntentPriority.Normal + Info.BasePriority;
            var intent = Intent.GetCharacterIntent(user, priority, target);
            intent.HeldItemUseTarget = target;
            return intent;
        }

        public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

            var target = intent.Positions[0];

            // The target drops to the floor or zero height below the tile ahead.
            target = Grid.GetFloorOrZeroHeightPosition(target);
            if (!Grid.CanPlace(TypeIds.PlantedFlowerSeed, target)) return;
            // Planting is refused when that floor fails the height check with a tolerance of 1
            // against the user's position.
            if (!MathHelpers.IsValidYDelta(user.Position, target, 1)) return;

            // The planted seed keeps this seed's VariantId.
            Item plantedSeed = new PlantedFlowerSeedItem
            {
                VariantId = VariantId
            };

            // A failed placement ends the use without any report, leaving WasPlanted false.
            if (Grid.PlaceOn(plantedSeed, target) != PlacementResults.Placed) return;

            user.CreatedObject(plantedSeed);

            WasPlanted = true;
            user.Planted(this, target);
            user.UsedItem(this, target, false);
        }
    }
}
