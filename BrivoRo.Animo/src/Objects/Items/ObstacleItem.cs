/*
 * Item type that adds no behaviour of its own to the base Item.
 */
#region Using Directives


#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public class ObstacleItem : Item
	{
	}
}
