/*
 * Paint lying on the grid that reports PaintRed as its paint type.
 */
#region Using Directives


#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public class PaintRedItem : PaintItem
	{
		#region Public Methods / Functions

		public override TypeIds GetPaintTypeId()
		{
			return TypeIds.PaintRed;
		}

		#endregion
	}
}
