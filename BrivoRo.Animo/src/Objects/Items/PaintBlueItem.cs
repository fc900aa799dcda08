/*
 * Paint lying on the grid that reports PaintBlue as its paint type.
 */
#region Using Directives


#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public class PaintBlueItem : PaintItem
	{
		#region Public Methods / Functions

		public override TypeIds GetPaintTypeId()
		{
			return TypeIds.PaintBlue;
		}

		#endregion
	}
}
