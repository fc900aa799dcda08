/*
 * Thrown snowball that flies up to three cells straight ahead of its thrower. LaunchIntent walks
 * the path, records each cell, and stops at the first obstruction with a Hit. GetUseIntentHeld
 * copies that path into the user's intent. StartUsing runs ExecuteLaunch, which stuns a hit
 * character or notifies a hit SnowPalItem, stores the path's start, end and result, and destroys
 * the ball. Only after that does the user receive its callbacks.
 */
using System;
using System.Collections.Generic;

using BrivoRo.Animo.Objects.NPCs;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
	public class SmallSnowballItem : Item
	{
		public enum Results
		{
			None,
			OffGrid,
			Land,
			Hit
		}

		/// <summary>
		/// Number of cells ahead that LaunchIntent checks.
		/// </summary>
		public const int Range = 3;
		public const int StunDuration = 1;
		public Vector3Int StartPosition { get; internal set; }
		public Vector3Int EndPosition { get; internal set; }
		public Results Result { get; internal set; }

		public override CharacterIntent GetUseIntentHeld(Character user)
		{
			Intent intent = LaunchIntent(user);
			CharacterIntent result = Intent.GetCharacterIntent(user, intent.Priority);
			result.Positions.AddRange(intent.Positions);
			result.HeldItemUseTarget = result.Positions[0];
			result.ExecutionInfo = intent.ExecutionInfo;
			return result;
		}

		public Intent LaunchIntent(GridObject source)
		{
			var result = Intent.GetIntent(source, Info.BasePriority + Constants.IntentPriority.High, source.Position);

			for(int i = 1; i <= Range; i++)
			{
				// Example: a thrower at (0,0,0) facing (1,0,0) checks (1,0,0), (2,0,0) and
				// (3,0,0).
				Vector3Int frontPosition = source.Position + source.Direction * i;

				// A cell is obstructed when the ground there rises more than one above it, or when
				// a character or a non-lightweight item that is not Medium occupies it.
				bool obstructed = Grid.TryGetFloorOrZeroHeight(frontPosition, out Vector3Int groundPosition) && groundPosition.Y > frontPosition.Y + 1;
				GridObject occupant = Grid.GetObjectAt(frontPosition, true, (it) => it is Character || (it is Item item && !item.Info.IsLightweight && item.Info.ItemType != ItemTypes.Medium));
				obstructed |= occupant != null;
				// The obstructing cell is still added, so it becomes the last position and the
				// landing cell.
				result.Positions.Add(frontPosition);

				if(obstructed)
				{
					result.ExecutionInfo = Results.Hit;
					break;
				}
				
				// The result is rewritten at each step and an off-grid cell does not end the loop.
				// If all three cells are in range the result is Land, set at step 2; if only the
				// third is off the grid it is OffGrid. By step 2 one of the three results is
				// always set.
				if (!Grid.IsInRange(frontPosition))
					result.ExecutionInfo = Results.OffGrid;
				else if (i == 2)
					result.ExecutionInfo = Results.Land;
			}
			return result;
		}

		public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			base.StartUsing(user, intent, toRecalculate, out willContinueUsing);

			var occupant = ExecuteLaunch(intent);

			// A Hit whose landing cell held nothing gets no UsedItem call, but Threw still
			// follows.
			if (Result == Results.Hit)
			{
				if (occupant != null)
				{
					user.UsedItem(this, null);
					user.HitWithProjectile(this, occupant);
					user.HitWithSnowball(occupant);
				}
			}
			else
			{
				user.UsedItem(this, null);
			}

			user.Threw(this);
		}

		/// <summary>
		/// Conflicts are ignored, and the throw proceeds exactly as in StartUsing.
		/// </summary>
		public override void HandleConflictUse(Character user, CharacterIntent intent, IEnumerable<Intent> conflicts, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			StartUsing(user, intent, toRecalculate, out willContinueUsing);
		}

		public GridObject ExecuteLaunch(Intent intent)
		{
			// The last position is the obstructing cell for a Hit, otherwise the final cell
			// checked.
			Vector3Int landingPosition = intent.Positions[intent.Positions.Count - 1];
			Results result = (Results)intent.ExecutionInfo;

			GridObject occupant = null;
			if (result == Results.Hit)
			{
				// Any occupant is taken first. A character, then a SnowPalItem, overrides it, so a
				// SnowPalItem wins when both are present.
				occupant = Grid.GetObjectAt<GridObject>(landingPosition);

				var character = Grid.GetObjectAt<Character>(landingPosition);
				if (character != null)
				{
					character.Stun(null, StunDuration);
					occupant = character;
				}

				var snowPal = Grid.GetObjectAt<SnowPalItem>(landingPosition);
				if (snowPal != null)
				{
					snowPal.OnReceiveHit(this);
					occupant = snowPal;
				}
				
			}
			Result = result;
			EndPosition = landingPosition;
			StartPosition = intent.Positions[0];
			// The ball is destroyed after its start, end and result are stored, so those stay
			// readable afterwards.
			Destroy();
			return occupant;
		}
	}
}
