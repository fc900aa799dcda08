/*
 * Heap on the grid that hands out snowballs. Using it targets the heap's own cell. StartUsing
 * creates a new SmallSnowballItem, places it off the grid, gives it to the user and reports the
 * use, while the heap itself stays in place.
 */
using System.Collections.Generic;

using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
	public class SnowballHeapItem : Item
	{
		public override CharacterIntent GetUseIntentGrid(Character user)
		{
			CharacterIntent result = Intent.GetCharacterIntent(user, Info.BasePriority + Constants.IntentPriority.High, Position);
			result.GridItemUseTarget = Position;
			return result;
		}

		public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			base.StartUsing(user, intent, toRecalculate, out willContinueUsing);
			
			var ball = new SmallSnowballItem();
			Grid.PlaceOff(ball);
			user.GrabItem(ball);
			user.UsedItem(this, null);
		}
	}
}
