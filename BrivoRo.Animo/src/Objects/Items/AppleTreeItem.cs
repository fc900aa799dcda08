/*
 * An apple tree drops apples onto tiles next to it, either when a character uses it on the grid or
 * when it is slashed. For a use, the apple count is rolled and the tiles are chosen while the
 * intent is built and stored in intent.Positions; StartUsing later spawns one apple per stored
 * tile. Slashing rolls and picks tiles immediately. Every apple takes the tree's VariantId.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Items
{
	public class AppleTreeItem : Item
	{
		public const int ApplesToSpawnMin = 1;
		public const int ApplesToSpawnMax = 2;

		public override CharacterIntent GetUseIntentGrid(Character user)
		{
			var applesToSpawn = Random.Next(ApplesToSpawnMin, ApplesToSpawnMax + 1);
			const int priority = Constants.IntentPriority.Normal;
			var totalPriority = priority + Info.BasePriority;
			var intent = Intent.GetCharacterIntent(user, totalPriority);
			intent.GridItemUseTarget = Position;
			
			// The pooled list is disposed when the method ends, so its positions are copied into
			// intent.Positions instead of keeping the list itself.
			using var pooledList = PooledList<Vector3Int>.Acquire();
			var list = pooledList.List;
			Grid.GetAdjacentPositionsForItem(Position, applesToSpawn, TypeIds.Apple, list);
			foreach (var position in list) intent.Positions.Add(position);
			
			return intent;
		}

		public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			base.StartUsing(user, intent, toRecalculate, out willContinueUsing);
			
			// If the user fails the height check against the tree, no apples spawn and no use is
			// reported, although the base StartUsing has already run.
			if (!user.Position.IsValidYDelta(Position)) return;
			foreach (var position in intent.Positions) SpawnApple(position, user);
			user.UsedItem(this, null);
		}

		public override bool OnSlashed(GridObject source, Character causer)
		{
			var applesToSpawn = Random.Next(ApplesToSpawnMin, ApplesToSpawnMax + 1);
			using var pooledList = PooledList<Vector3Int>.Acquire();
			var list = pooledList.List;
			Grid.GetAdjacentPositionsForItem(Position, applesToSpawn, TypeIds.Apple, list);
			foreach (var position in list) SpawnApple(position, causer);
			// Apples are spawned before the base slash handling, and its result is returned
			// unchanged.
			return base.OnSlashed(source, causer);
		}

		private void SpawnApple(Vector3Int position, Character causer)
		{
			var apple = new AppleItem { VariantId = VariantId };
			// An apple that fails to place is dropped without any report; only placed apples count
			// as created by the causer.
			if (Grid.PlaceOn(apple, position) == PlacementResults.Placed)
			{
				causer.CreatedObject(apple);
			}
		}
	}
}
