/*
 * An axe swing slashes whatever stands on the tile the holder faces and records what it hit.
 * StartUsing tries a character first, then an item, and reports a use with no target if neither
 * passes. HitObjectType and HitCharacterId keep the last hit until Reset clears them.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
	public class AxeItem : Item
	{
		public Type HitObjectType { get; private set; }
		public int? HitCharacterId { get; private set; }

		public override void Reset()
		{
			base.Reset();
			
			HitObjectType = null;
			HitCharacterId = null;
		}

		public override CharacterIntent GetUseIntentHeld(Character user)
		{
			var position = user.Position + user.Direction;
			const int priority = Constants.IntentPriority.Normal;
			var totalPriority = priority + Info.BasePriority;
			var intent = Intent.GetCharacterIntent(user, totalPriority, position);
			intent.HeldItemUseTarget = position;
			return intent;
		}

		public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			var target = intent.Positions[0];
			if (!TryUseOnCharacter(target, user))
			{
				if (!TryUseOnItem(target, user))
				{
					user.UsedItem(this, null);
				}
			}
			
			// The base StartUsing is called after the slash and the use report, not before them.
			base.StartUsing(user, intent, toRecalculate, out willContinueUsing);
		}

		private bool TryUseOnCharacter(Vector3Int target, Character user)
		{
			var character = Grid.GetObjectAt<Character>(target);
			if (character == null) return false;
			// A character failing the height check counts as no hit, so the swing falls through to
			// checking for an item.
			if (!character.Position.IsValidYDelta(user.Position)) return false;
			HitObjectType = character.GetType();
			// Only character hits set HitCharacterId; an item hit changes HitObjectType alone.
			HitCharacterId = character.CharacterId;
			character.OnSlashed(this, user);
			user.UsedItem(this, character);
			return true;
		}

		private bool TryUseOnItem(Vector3Int target, Character user)
		{
			var item = Grid.GetObjectAt<Item>(target);
			if (item == null) return false;
			if (!item.Position.IsValidYDelta(user.Position)) return false;

			HitObjectType = item.GetType();
			item.OnSlashed(this, user);
			user.UsedItem(this, item);
			return true;
		}
	}
}
