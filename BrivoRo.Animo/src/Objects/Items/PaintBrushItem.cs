/*
 * Held brush that paints the floor cell in front of its user. GetUseIntentHeld targets the cell
 * ahead. StartUsing drops that target to the floor, rejects a height gap that is too large, and
 * destroys any paint of a different colour already there. It then creates and places paint of the
 * type the subclass returns from GetPaintTypeId. Each outcome is reported to the user through a
 * callback, and DidCreatePaint records a success until Reset clears it.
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
	public abstract class PaintBrushItem : Item
	{
		#region Public Properties / Indexers

		/// <summary>
		/// Set only after the new paint is actually placed in StartUsing.
		/// </summary>
		public bool DidCreatePaint = false;

		#endregion

		#region Public Methods / Functions

		public abstract TypeIds GetPaintTypeId();

		public override void Reset()
		{
			base.Reset();
			DidCreatePaint = false;
		}

		public override CharacterIntent GetUseIntentHeld(Character user)
		{
			Vector3Int frontPosition = user.Position + user.Direction;
			int priority = Constants.IntentPriority.Normal + Info.BasePriority;
			CharacterIntent result = Intent.GetCharacterIntent(user, priority, frontPosition);
			result.HeldItemUseTarget = frontPosition;
			return result;
		}

		public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

			var frontPosition = intent.Positions[0];

			// Move to the closest ground position
			frontPosition = Grid.GetFloorOrZeroHeightPosition(frontPosition);

			// Not achievable if too high/low
			if (!MathHelpers.IsValidYDelta(user.Position, frontPosition))
			{
				user.PaintFailed(this);
				return;
			}

			var occupantPaint = Grid.GetObjectAt<PaintItem>(frontPosition);
			bool hadPaint = false;
			if (occupantPaint != null)
			{
				hadPaint = true;

				// Nothing to do if the paint is the same
				if (occupantPaint.GetPaintTypeId() == GetPaintTypeId())
				{
					user.UsedItem(this, occupantPaint, frontPosition);
					user.PaintFailed(this);
					return;
				}
				// The position is read before Destroy and that copy is passed to DestroyedObject.
				var position = occupantPaint.Position;
				occupantPaint.Destroy();
				user.DestroyedObject(occupantPaint, position);
			}

			// When the cell had no paint, occupantPaint is null here; otherwise it is the paint
			// destroyed just above.
			bool canPlace = Grid.CanPlace(GetPaintTypeId(), frontPosition, occupantPaint);
			if (!canPlace)
			{
				user.PaintFailed(this);
				return;
			}

			PaintItem paintItem;
			// Only red and blue map to a paint class; any other type id throws.
			switch (GetPaintTypeId())
			{
				case TypeIds.PaintRed:
					paintItem = new PaintRedItem();
					break;
				case TypeIds.PaintBlue:
					paintItem = new PaintBlueItem();
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
			var placeResult = Grid.PlaceOn(paintItem, frontPosition);
			if (placeResult != PlacementResults.Placed)
			{
				user.PaintFailed(this);
				return;
			}
			// hadPaint is true exactly when occupantPaint is non-null, so this passes the replaced
			// paint or null.
			user.UsedItem(this, hadPaint ? occupantPaint : null, frontPosition);
			user.CreatedObject(paintItem, frontPosition);
			DidCreatePaint = true;

			// Other stuff already there
			using (PooledList<GridObject> others = PooledList<GridObject>.Acquire())
			{
				Grid.GetObjectsAt(frontPosition, others.List, true);
				// Every object now in the cell except the new paint also gets a UsedItem call.
				foreach (var other in others.List)
				{
					if (other != paintItem)
						user.UsedItem(this, other, frontPosition);
				}
			}
		}

		#endregion
	}
}
