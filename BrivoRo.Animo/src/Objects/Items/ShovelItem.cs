/*
 * Held shovel that digs out the ground block in front of its user. GetUseIntentHeld targets the
 * cell ahead. StartUsing finds the ground under that cell and gives up if it lies more than two
 * below the user. It then removes the block and reports each object that was in the target cell,
 * the block itself, and any state change of a character standing there. DestroyedBlockPosition
 * holds the last dug cell until Reset.
 */
#region Using Directives


using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;
using System.Collections.Generic;

using BrivoRo.Animo.Grid;

#endregion

namespace BrivoRo.Animo.Objects.Items
{
	public class ShovelItem : Item
	{
		#region Public Properties / Indexers

		public Vector3Int? DestroyedBlockPosition
		{
			get;
			private set;
		}
		public bool DidDestroyBlock => DestroyedBlockPosition.HasValue;

		#endregion

		#region Public Methods / Functions

		public override void Reset()
		{
			base.Reset();
			DestroyedBlockPosition = null;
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

			Vector3Int frontPosition = intent.Positions[0];

			// Charge character objects
			Character character = Grid.GetObjectAt<Character>(frontPosition);
			// Captured before digging so a later state change can be detected; it is null when no
			// character is there.
			CharacterStates? previousState = character?.State;


			// Other stuff there
			using (PooledList<GridObject> toBeBroken = PooledList<GridObject>.Acquire())
			{
				// Objects are gathered from the front cell, not from the ground cell found below
				// it.
				Grid.GetObjectsAt(frontPosition, toBeBroken.List);

				// With no ground found, the method returns without any failure callback.
				if (!Grid.TryGetFloorOrZeroHeight(frontPosition, out Vector3Int groundPosition))
					return;

				// Example: a user at Y 5 with ground at Y 2 gives -3, so digging stops; ground at
				// Y 3 gives -2 and is allowed.
				if (groundPosition.Y - user.Position.Y < -2)
					return;

				if (Grid.RemoveBlockAt(groundPosition))
				{
					// Notify user
					foreach (var other in toBeBroken.List)
					{
						user.UsedItem(this, other, groundPosition);

						if (other.IsDestroyed)
							user.DestroyedObject(other, groundPosition);
					}

					// With nothing in the cell, the use is reported on the block position instead.
					if (toBeBroken.List.Count < 1)
						user.UsedItem(this, groundPosition, true);

					user.DestroyedBlock(groundPosition);
					DestroyedBlockPosition = groundPosition;

					// Compares against the default state when no character was there, but character
					// is null in that case anyway.
					if (character != null && character.State != previousState.GetValueOrDefault())
						user.CausedStateChange(character);
				}
				else
				{
					user.DigBlockFailed(groundPosition);
				}
			}
		}
		#endregion
	}
}
