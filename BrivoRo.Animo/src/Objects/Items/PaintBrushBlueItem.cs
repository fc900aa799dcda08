/*
 * Brush whose paint type makes the shared brush logic place blue paint.
 */
#region Using Directives


#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public class PaintBrushBlueItem : PaintBrushItem
	{
		public override TypeIds GetPaintTypeId()
		{
			return TypeIds.PaintBlue;
		}
	}
}
