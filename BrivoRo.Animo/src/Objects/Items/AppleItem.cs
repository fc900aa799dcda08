/*
 * An apple held by a character is used on the tile the character faces. If a salamander there
 * passes the height check it is fed; otherwise a sprout is planted. GetUseIntentHeld stores the
 * salamander in ExecutionInfo only when feeding, and StartUsing later reads that field to pick the
 * branch, so the two must agree on it. WasPlanted records a successful planting and is cleared by
 * Reset.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.NPCs;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
	public class AppleItem : Item
	{
		public bool WasPlanted;

		public override void Reset()
		{
			base.Reset();
			
			WasPlanted = false;
		}

		public override CharacterIntent GetUseIntentHeld(Character user)
		{
			var position = user.Position + user.Direction;
			var salamanderItem = Grid.GetObjectAt<SalamanderItem>(position, true);
			// A salamander that fails the IsValidYDelta check against the user is treated as
			// absent, so the apple is planted instead of fed.
			if (salamanderItem == null || !user.Position.IsValidYDelta(salamanderItem.Position))
				return GetPlantSproutIntent(user, position);
			return GetFeedToSalamanderIntent(user, position, salamanderItem);
		}

		private CharacterIntent GetFeedToSalamanderIntent(Character user, Vector3Int position, SalamanderItem salamanderItem)
		{
			// Feeding uses the High priority constant and planting uses Normal; both add the
			// item's base priority.
			const int priority = Constants.IntentPriority.High;
			var totalPriority = priority + Info.BasePriority;
			var intent = Intent.GetCharacterIntent(user, totalPriority, position);
			intent.HeldItemUseTarget = position;
			intent.ExecutionInfo = salamanderItem;
			return intent;
		}

		private CharacterIntent GetPlantSproutIntent(Character user, Vector3Int position)
		{
			const int priority = Constants.IntentPriority.Normal;
			var totalPriority = priority + Info.BasePriority;
			var intent = Intent.GetCharacterIntent(user, totalPriority, position);
			intent.HeldItemUseTarget = position;
			return intent;
		}

		public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

			var position = intent.Positions[0];
			var salamander = (SalamanderItem)intent.ExecutionInfo;
			// A null ExecutionInfo means no salamander was recorded when the intent was built,
			// which selects planting.
			if (salamander == null)
			{
				PlantSprout(user, position);
			}
			else
			{
				FeedToSalamander(user, salamander);
			}
		}

		private void FeedToSalamander(Character user, SalamanderItem salamander)
		{
			// The height check is repeated when the intent runs. A failed check returns before
			// anything changes, leaving the apple unused.
			if (!user.Position.IsValidYDelta(salamander.Position)) return;

			// Feed destroys the apple and reports it.
			salamander.Feed(user, this);
			user.UsedItem(this, salamander);
		}

		private void PlantSprout(Character user, Vector3Int position)
		{
			// Any failed check returns early, so the apple stays in hand and no creation, planting
			// or use events are reported.
			if (!Grid.TryGetFloorOrZeroHeight(position, out var placementPosition)) return;
			if (!user.Position.IsValidYDelta(placementPosition)) return;
			if (!Grid.CanPlace(TypeIds.Sprout, placementPosition)) return;

			var sprout = new SproutItem { VariantId = VariantId };
			if (Grid.PlaceOn(sprout, position) != PlacementResults.Placed) return;

			WasPlanted = true;
			user.CreatedObject(sprout);
			user.Planted(this, position);
			user.UsedItem(this, position);
			
			// Position is captured before Destroy, and that captured value is what DestroyedObject
			// is given afterwards.
			var applePosition = Position;
			Destroy();
			user.DestroyedObject(this, applePosition);
		}
	}
}
