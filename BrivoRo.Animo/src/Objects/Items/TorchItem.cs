/*
 * Torch that counts as lit while it is on the grid and a Fire object shares its cell. Burning it
 * always returns true.
 */
#region Using Directives

using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public class TorchItem : Item
	{
		#region Public Properties / Indexers

		public bool IsLit => IsOnGrid && Grid.GetObjectAt(Position, true, TypeIds.Fire) != null;
		#endregion

		#region Public Methods / Functions

		public override bool OnBurn(GridObject source, Character causer)
		{
			return true;
		}
		#endregion
	}
}
