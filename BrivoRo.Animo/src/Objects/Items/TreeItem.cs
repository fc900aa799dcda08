/*
 * Tree that becomes an AppleTreeItem of the same variant when splashed. It credits the causer
 * before the base splash handling runs on the already destroyed tree.
 */
#region Using Directives


using Newtonsoft.Json;

using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;

#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public class TreeItem : Item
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
		
		#endregion
		#region Private Methods / Functions

		private void Grow()
		{
			Item appleTree = new AppleTreeItem();
			appleTree.VariantId = VariantId;
			// Grid and Position are captured before Destroy and then used to place the apple tree.
			VoxelGrid grid = Grid;
			Vector3Int position = Position;
			Destroy();
			grid.PlaceOn(appleTree, position);
		}

		#endregion
	}
}
