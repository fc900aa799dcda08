/*
 * Held water gun that sprays the ground cell directly ahead. GetUseIntentHeld collects ground
 * positions along a path of Range cells, stopping at a high wall or at an occupying character or
 * qualifying item. StartUsing splashes every item at each collected position and reports any
 * character there. It also keeps the last target in EndPosition until Reset.
 */
using System.Collections.Generic;

using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Items
{
	public class WaterGunItem : Item
	{
		private const int Range = 1;

		public Vector3Int? EndPosition;

		public override void Reset()
		{
			base.Reset();
			EndPosition = null;
		}

		public override CharacterIntent GetUseIntentHeld(Character user)
		{
			// The priority given here is replaced with High before the method returns.
			var result = Intent.GetCharacterIntent(user, 0);
			var direction = user.Direction;
			var positions = result.Positions;
			for (int i = 0; i < Range; i++)
			{
				bool obstructed = false;
				// With Range 1 only i = 0 runs, so this is the cell adjacent to the user.
				Vector3Int frontPosition = direction * (i + 1) + user.Position;

				if (Grid.TryGetFloorOrZeroHeight(frontPosition, out Vector3Int groundPosition))
				{
					// Example: a user at Y 3 with ground at Y 6 is obstructed; ground at Y 5 is
					// not.
					obstructed = groundPosition.Y > user.Position.Y + 2;
				}

				if (!obstructed)
				{
					// The occupant check runs only when the ground is not already too high.
					GridObject occupant = Grid.GetObjectAt(frontPosition, true, it => it is Character || (it is Item item && item.Info.ItemType != ItemTypes.Medium && (item.Info.IsOccupier || item.Info.IsLightweight)));
					obstructed |= occupant != null;
				}
				
				// The ground position is stored, not the front cell, and it is added before the
				// loop checks whether to stop.
				positions.Add(groundPosition);
				if (obstructed)
				{
					break;
				}
			}

			result.Priority = Constants.IntentPriority.High;
			result.HeldItemUseTarget = positions[positions.Count - 1];
			return result;
		}

		public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			base.StartUsing(user, intent, toRecalculate, out willContinueUsing);
			EndPosition = intent.HeldItemUseTarget;
			int count = intent.Positions.Count;
			for (int i = 0; i < count; i++)
			{
				Vector3Int pos = intent.Positions[i];

				// Spraying stops at the first position more than one above the user, for example Y
				// 5 against a user at Y 3.
				if (pos.Y - user.Position.Y > 1)
					return;

				using (var gridItems = PooledList<Item>.Acquire())
				{
					Grid.GetObjectsAt(pos, gridItems.List);

					foreach (var item in gridItems.List)
					{
						// Each item is reported as sprayed and used before its OnSplashed runs.
						user.SprayedWaterOn(item);
						user.UsedItem(this, item);
						item.OnSplashed(this, user);
					}

					var character = Grid.GetObjectAt<Character>(pos);
					if (character != null)
					{
						user.UsedItem(this, character);
						user.SprayedWaterOn(character);
					}
				}
			}
		}
	}
}
