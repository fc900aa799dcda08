/*
 * Wilted flower that a splash revives into a FlowerItem at the same cell, after the base splash
 * handling runs. Used while held, it targets the cell ahead of its holder, but every such use is
 * flagged as failed.
 */
#region Using Directives

using System.Collections.Generic;

using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public class WiltedFlowerItem : Item
	{
		public override CharacterIntent GetUseIntentHeld(Character user)
		{
			// A held item's position and direction are its holder's, so this targets the cell
			// ahead of the user.
			var result = Intent.GetCharacterIntent(user, IntentPriority.NeverConflict, Position + Direction);
			result.HeldItemUseTarget = result.Positions[0];

			return result;
		}

		public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

			user.DidUseFail = true;
		}

		public override bool OnSplashed(GridObject source, Character causer)
		{
			base.OnSplashed(source, causer);
			Item flower = new FlowerItem();
			// Grid and Position are saved before Destroy and then used to place the new flower.
			VoxelGrid grid = Grid;
			Vector3Int position = Position;
			Destroy();
			grid.PlaceOn(flower, position);
			return true;
		}
	}
}
