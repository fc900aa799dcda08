/*
 * An item used from the grid rather than held. The intent directs the user's use at the item's own
 * position, and starting the use only reports it to the user.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
    public class FakeAgentItem : Item
    {
        public override CharacterIntent GetUseIntentGrid(Character user)
        {
            // Uses Extreme2 priority without adding Info.BasePriority, unlike the other items
            // here.
            var intent = Intent.GetCharacterIntent(user, Constants.IntentPriority.Extreme2);
            intent.GridItemUseTarget = Position;
            return intent;
        }

        public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

            user.UsedItem(this);
        }
    }
}
