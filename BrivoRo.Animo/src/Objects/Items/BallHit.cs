/*
 * Turns a ball's flight into a bat hit when a competing intent belongs to a character holding a
 * bat and using it. PrepareHit rewrites the BallPhysics stored in the ball intent's ExecutionInfo.
 * The push direction becomes the batter's facing, and the push tile is the shared tile closest to
 * the ball. A bounce tile not found at or before the push tile is dropped, and the air and landing
 * tiles are cleared. All other conflicting sources are returned for recalculation.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
	public class BallHit
	{
		private readonly BallItem ball;

		public BallHit(BallItem ball) => this.ball = ball;

		public bool PrepareHit(Intent intent, IEnumerable<Intent> conflicts, List<GridObject> toRecalculate)
		{
			var physics = (BallItem.BallPhysics)intent.ExecutionInfo;
			// Only the first conflict that passes every check is used; any later ones are ignored.
			foreach (var conflict in conflicts)
			{
				if (conflict.Source is not Character character) continue;
				var characterIntent = (CharacterIntent)conflict;
				// A null HeldItemUseTarget means the character is not using its held item, so
				// merely standing in the path does not hit the ball.
				if (characterIntent.HeldItemUseTarget == null) continue;
				if (character.HeldItem is not BatItem) continue;
                
				physics.PushDirection = character.Direction;
				physics.PushPosition = GetHitPosition(intent, conflict);
				ValidatePosition(intent, ref physics.BouncePosition);
				physics.AirPosition = null;
				physics.LandPosition = null;
                
				// Every conflicting source except the batter's is queued for recalculation,
				// because the ball's path has just changed.
				toRecalculate.AddRange(conflicts.Where(c => c != conflict).Select(c => c.Source));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the ball path tile that also appears in the conflict's path and lies closest to
		/// the ball, ranked by squared distance. For example, with the ball at (0,0,0), a path
		/// (1,0,0),(2,0,0),(3,0,0) and a conflict covering (2,0,0) and (3,0,0), the distances are 4
		/// and 9, so (2,0,0) wins. Ties keep the earlier tile, and if no tile is shared the result
		/// is the first path tile.
		/// </summary>
		private Vector3Int GetHitPosition(Intent intent, Intent conflict)
		{
			var closestDist = float.MaxValue;
			var result = intent.Positions[0];
			for (var i = 0; i < intent.Positions.Count; i++)
			{
				var position = intent.Positions[i];
				foreach (var other in conflict.Positions)
				{
					if (other == position)
					{
						var dist = (other - ball.Position).SqrMagnitude;
						if (dist < closestDist)
						{
							closestDist = dist;
							result = position;
						}
						// One match per path tile is enough, so the inner search stops there.
						break;
					}
				}
			}
			return result;
		}
        
		/// <summary>
		/// Runs after PushPosition has been set. It keeps position only if it occurs in the path at
		/// or before the push tile, and otherwise sets it to null. Nothing changes when there is no
		/// push tile.
		/// </summary>
		private void ValidatePosition(Intent intent, ref Vector3Int? position)
		{
			var physics = (BallItem.BallPhysics)intent.ExecutionInfo;
			if (physics.PushPosition == null) return;

			var foundBouncePosition = false;
			foreach (var pathPosition in intent.Positions)
			{
				if (pathPosition == position) foundBouncePosition = true;
				if (pathPosition == physics.PushPosition)
				{
					break;
				}
			}

			if (!foundBouncePosition)
			{
				position = null;
			}
		}
	}
}
