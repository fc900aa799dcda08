/*
 * A crystal that issues an intent for its own tile and, when that intent executes, is collected by
 * a character standing there and then destroyed. A conflict is resolved exactly like an
 * uncontested execution.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
    public class CrystalItem : Item
    {
        /// <summary>
        /// Set only when a character collects the crystal, just before it is destroyed.
        /// </summary>
        public bool WasCollected;

        protected override Intent AutonomousIntent()
        {
            return Intent.GetIntent(this, Constants.IntentPriority.Normal + Info.BasePriority, Position);
        }

        public override void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
        {
            ExecuteIntent(intent, toRecalculate);
        }

        public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
        {
            // If no character is on the tile, nothing happens and the crystal stays in place.
            var character = Grid.GetObjectAt<Character>(Position, true);
            if (character == null)
            {
                return;
            }

            WasCollected = true;
            character.Collect(this);
            Destroy();
        }
    }
}
