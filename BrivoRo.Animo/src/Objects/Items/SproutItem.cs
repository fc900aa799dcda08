/*
 * Sprout that becomes a TreeItem of the same variant when splashed. OnSplashed grows it first and
 * credits the causer. Only then does the base splash handling run, on the sprout that has already
 * been destroyed. A conflict simply executes the intent.
 */
#region Using Directives

using System.Collections.Generic;

using Newtonsoft.Json;

using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;

#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public class SproutItem : Item
	{
		#region Public Constants / Static Readonly

		public const int GrowthThreshold = 120;

		#endregion

		#region Public Properties / Indexers

		[JsonProperty]
		public int GrowthTimer;

		#endregion

		#region Public Methods / Functions

		public override bool OnSplashed(GridObject source, Character causer)
		{
			Grow();
			causer.MadeGrow(this);
			return base.OnSplashed(source, causer);
		}


		public override void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
		{
			ExecuteIntent(intent, toRecalculate);
		}
		
		#endregion

		#region Private Methods / Functions

		private void Grow()
		{
			Item tree = new TreeItem {VariantId = VariantId};
			// Grid and Position are read before Destroy and then reused to place the tree.
			VoxelGrid grid = Grid;
			Vector3Int position = Position;
			Destroy();
			grid.PlaceOn(tree, position);
		}

		#endregion
	}
}
