/*
 * Seed that turns into a FlowerItem at its own cell. It raises an autonomous intent only while the
 * grid has water at its position. Executing that intent, or resolving a conflict over it, calls
 * Grow. A splash also grows it after the base splash handling and credits the causer.
 */
using System.Collections.Generic;

using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
	public class PlantedFlowerSeedItem : Item
	{
		protected override Intent AutonomousIntent()
		{
			if (!Grid.HasWaterAt(Position))
				return null;

			// NeverConflict is added on top of the item's base priority.
			var intent = Intent.GetIntent(this, Info.BasePriority + IntentPriority.NeverConflict, Position);
			return intent;
		}

		public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
		{
			Grow();
		}

		public override void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
		{
			ExecuteIntent(intent, toRecalculate);
		}

		public void Grow()
		{
			Item flower = new FlowerItem();
			// Grid and Position are saved before Destroy and then used to place the flower.
			VoxelGrid grid = Grid;
			Vector3Int position = Position;
			Destroy();
			grid.PlaceOn(flower, position);
		}

		public override bool OnSplashed(GridObject source, Character causer)
		{
			base.OnSplashed(source, causer);
			Grow();
			causer.MadeGrow(this);
			return true;
		}
	}
}
