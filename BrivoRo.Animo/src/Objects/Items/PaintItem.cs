/*
 * Base class for coloured paint lying on a grid cell; subclasses supply the colour. A splash
 * destroys the paint and credits the causer, while a slash leaves it untouched. Placing paint
 * destroys every other paint in the same cell.
 */
#region Using Directives

using System.Collections.Generic;

using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public abstract class PaintItem : Item
	{
		#region Public Methods / Functions

		public abstract TypeIds GetPaintTypeId();

		#endregion

		#region Protected Methods / Functions

		public override bool OnSplashed(GridObject source, Character causer)
		{
			// The position is captured before Destroy, and that copy is reported to the causer.
			var position = Position;
			Destroy();
			causer.DestroyedObject(this, position);
			return true;
		}


		protected override void OnPlaceOn()
		{
			base.OnPlaceOn();

			// Destroy other paints in this position if necessary
			if (!IsDestroyed)
			{
				using (var others = PooledList<PaintItem>.Acquire())
				{
					Grid.GetObjectsAt<PaintItem>(Position, others.List);
					foreach (var other in others.List)
					{
						if (other != this)
						{
							other.Destroy();
						}
					}
				}
			}
		}

		public override bool OnSlashed(GridObject source, Character causer)
		{
			return false;
		}


		#endregion

	}
}
