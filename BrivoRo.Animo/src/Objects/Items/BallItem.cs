/*
 * A ball is thrown when held and kicked when on the grid. Both plan a straight flight when the
 * intent is built, recording in BallPhysics where the ball bounces, flies off, lands or carries
 * fire. StartUsing takes that plan, possibly rewritten by a bat hit through HandleConflictUse.
 * TryLand then destroys the ball, hands it to a BounceResolution, or moves it to its landing tile,
 * and reports the hit. Reset clears the per-use state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.NPCs;
using BrivoRo.Animo.Objects.Resolutions;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Simulation;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Items
{
	public class BallItem : Item
	{
		public const int BounceRange = 3;
		public const int ThrowRange = 3;
		public const int KickRange = 3;
		public const int FireDamage = 10;

		/// <summary>
		/// Reset sets this flag when the ending use produced a landing and clears it on the
		/// following Reset, so it stays true for one cycle after a landing.
		/// </summary>
		[NonSerialized]
		public bool WasLaunched;

		[JsonProperty]
		public bool IsCarryingFire { get; internal set; }

		[JsonProperty]
		[Reference]
		public BounceResolution BounceResolution { get; set; }

		public BallResult Result { get; internal set; }
		public BallPhysics Physics { get; internal set; }
		public BallHit Hit { get; }

		public override bool IsOnFire => IsCarryingFire || base.IsOnFire;
        
		public BallItem() => Hit = new BallHit(this);

		public override void Reset()
		{
			// Physics is read here before it is cleared below, so these lines must stay ahead of
			// that reset.
			if (Physics?.LandPosition != null)
				WasLaunched = true;
			else if (WasLaunched)
				WasLaunched = false;

			base.Reset();
			Physics = null;
			Result = BallResult.None;
			if (BounceResolution?.IsDestroyed ?? false)
				BounceResolution = null;

			// Carried fire survives while the ball is off the grid and is lost once Reset finds
			// the ball on the grid.
			if (IsOnGrid)
				IsCarryingFire = false;
		}

		public override CharacterIntent GetUseIntentHeld(Character user)
		{
			var result = GetIntent(user, ThrowRange);
			// A throw targets the first tile of the flight path, while a kick targets the tile in
			// front of the user.
			result.HeldItemUseTarget = result.Positions[0];
			return result;
		}

		public override CharacterIntent GetUseIntentGrid(Character user)
		{
			var result = GetIntent(user, KickRange);
			result.GridItemUseTarget = user.Position + user.Direction;
			return result;
		}

		public override void HandleConflictUse(Character user, CharacterIntent intent, IEnumerable<Intent> conflicts, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			// Without a bat hit, a conflicted use does nothing and the ball is not used.
			willContinueUsing = false;
			if (Hit.PrepareHit(intent, conflicts, toRecalculate))
			{
				StartUsing(user, intent, toRecalculate, out willContinueUsing);
			}
		}

		public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
		{
			base.StartUsing(user, intent, toRecalculate, out willContinueUsing);
			Physics = (BallPhysics)intent.ExecutionInfo;

			if (intent.HeldItemUseTarget != null)
			{
				TryLand(false);
			}
			else if (intent.GridItemUseTarget != null)
			{
				TryLand(true);
			}

			// Fire is applied only after the ball has been moved, at each tile that PrepareFire
			// recorded during planning.
			Physics.FirePositions.ForEach(p => ApplyFire(p, user));
			user.UsedItem(this, null);
		}

		/// <summary>
		/// A tile is marked only when the ball already carries fire and the tile holds a burnable
		/// item. Passing a fire tile sets IsCarryingFire only after that check, so the tile that
		/// ignites the ball is not itself marked. The flag changes during planning, before the use
		/// runs.
		/// </summary>
		public void PrepareFire(BallPhysics physics, Vector3Int position)
		{
			using var pooledList = PooledList<Item>.Acquire();
			var list = pooledList.List;
			Grid.GetObjectsAt(position, list);
			var hasFlammableItem = IsCarryingFire && list.Exists(it => it.Info.CanBurn);
			if (hasFlammableItem)
				physics.FirePositions.Add(position);

			var fire = Grid.GetObjectAt<FireItem>(position);
			IsCarryingFire |= fire != null;
		}

		/// <summary>
		/// Walks up to BounceRange tiles from startPosition; if no tile lets the ball land it ends as a
		/// bounce in the air at the last tile checked.
		/// </summary>
		public void PrepareBounceLanding(BallPhysics physics, Vector3Int aimDirection, Vector3Int startPosition, Func<Vector3Int, bool> willLand)
		{
			var position = startPosition;
			for (var i = 0; i < BounceRange; i++)
			{
				position = Grid.GetFloorOrZeroHeightPosition(aimDirection * (i + 1) + startPosition);
				PrepareFire(physics, position);
            
				// willLand lets the caller accept tiles that CanLand rejects, such as the user's
				// own tile on a bounce back.
				if (CanLand(position, startPosition.Y) || willLand(position))
				{
					physics.LandPosition = position;
					return;
				}
			}
            
			// Reaching this point overwrites any bounce tile the caller had set with the last tile
			// walked.
			physics.BouncePosition = position;
			physics.AirPosition = position;
		}

		/// <summary>
		/// Damage requires carried fire, but a FireItem is attempted at the tile either way, and
		/// its placement may fail.
		/// </summary>
		public void ApplyFire(Vector3Int position, Character source)
		{
			if (IsCarryingFire)
			{
				var character = Grid.GetObjectAt<Character>(position);
				character?.ReceiveDamage(FireDamage, source);
			}

			var fire = new FireItem();
			if (Grid.PlaceOn(fire, position) == PlacementResults.Placed)
			{
				source.CreatedObject(fire);
			}
		}
        
		/// <summary>
		/// Reports the bounce and the landing separately, and both when both are set. Every object
		/// on the bounce tile other than the ball counts as hit, and items there also count as
		/// bounced on. A floor more than one above the start height counts as a hit on the floor
		/// itself. For the landing, each object there is reported along with the ground material,
		/// using DeepWater when the tile is outside the grid.
		/// </summary>
		public void TryNotifyHit(BallPhysics physics, Character source)
		{
			if (physics.BouncePosition != null)
			{
				using var pooledList = PooledList<GridObject>.Acquire();
				var objects = pooledList.List;
				source.Grid.GetObjectsAt(physics.BouncePosition.Value, objects, true, o => o != this);
				foreach (var gridObject in objects)
				{
					source.HitWithProjectile(this, gridObject);
					if (gridObject is Item) source.BouncedOn(this, gridObject);
				}

				var floorPosition = source.Grid.GetFloorOrZeroHeightPosition(physics.BouncePosition.Value);
				if (floorPosition.Y > physics.StartPosition.Y + 1) source.HitWithProjectile(this, floorPosition);
				source.Grid.GetObjectAt<SnowPalItem>(physics.BouncePosition.Value, true)?.OnReceiveHit(this);
			}

			if (physics.LandPosition != null)
			{
				using var pooledList = PooledList<GridObject>.Acquire();
				var objects = pooledList.List;
				source.Grid.GetObjectsAt(physics.LandPosition.Value, objects, true, o => o != this);
				foreach (var gridObject in objects) source.Landed(this, gridObject);
				if (source.Grid.IsInRange(physics.LandPosition.Value))
				{
					var groundMaterial = source.Grid.GetGroundMaterialAt(physics.LandPosition.Value);
					source.Landed(this, groundMaterial);
				}
				else
				{
					source.Landed(this, GroundMaterials.DeepWater);
				}
			}
		}

		private bool CanLand(Vector3Int position, int startY)
		{
			// A floor more than one above the start height blocks landing: with start Y 0, a floor
			// at Y 2 rejects the tile and a floor at Y 1 allows it.
			if (Grid.TryGetFloorOrZeroHeight(position, out var effectiveHeight) && effectiveHeight.Y > startY + 1) return false;
			// Characters and any non-Medium item block landing, including lightweight items.
			var gridObject = Grid.GetObjectAt(position, true,
				it => it is Character || (it is Item item && item.Info.ItemType != ItemTypes.Medium));
			return gridObject == null;
		}

		/// <summary>
		/// The plan for a single use, built in GetIntent and possibly rewritten by BallHit. Each
		/// nullable tile stays null when its event is not part of the flight.
		/// </summary>
		public class BallPhysics
		{
			public bool WasOnGrid;
			public Vector3Int StartPosition;
			public List<Vector3Int> FirePositions = new List<Vector3Int>();
			public Vector3Int? BouncePosition;
			public Vector3Int? AirPosition;
			public Vector3Int? AirDirection;
			public Vector3Int? LandPosition;
			public Vector3Int? PushPosition;
			public Vector3Int? PushDirection;
			public bool WentOutOfBounds;
		}

		public enum BallResult
		{
			None,
			BounceBack,
			BounceFirst,
			BounceRepeat,
			Land,
			BounceLand,
			Pushed,
		}

		/// <summary>
		/// Steps away from the user along its facing direction for range tiles, adding each to the
		/// path. With the user at (0,0,0) facing (1,0,0) and range 3, it checks (1,0,0), (2,0,0)
		/// and (3,0,0). The first tile with a floor more than one above it, or with a blocking
		/// object, stops the loop and plans a bounce back toward the user. Otherwise the last tile
		/// decides between landing and bouncing into the air.
		/// </summary>
		private CharacterIntent GetIntent(Character user, int range)
		{
			const int priority = Constants.IntentPriority.High;
			var totalPriority = priority + Info.BasePriority;
			var intent = Intent.GetCharacterIntent(user, totalPriority);
			var positions = intent.Positions;
			
			var physics = new BallPhysics { StartPosition = Position };
			var direction = user.Direction;
			
			for (var i = 0; i < range; i++)
			{
				var position = direction * (i + 1) + user.Position;
				positions.Add(position);
				// Leaving the grid does not stop the loop; WentOutOfBounds stays set, and TryLand
				// destroys the ball because of it.
				if (!Grid.IsInRange(position))
				{
					physics.AirPosition = position.WithY(0);
					physics.AirDirection = direction;
					physics.WentOutOfBounds = true;
				}

				var willBounceOffWall = false;
				var willBounceOffWater = false;
				var hasFloor = Grid.TryGetFloorOrZeroHeight(position, out var effectiveHeight);
				if (hasFloor)
				{
					if (effectiveHeight.Y > position.Y + 1)
					{
						willBounceOffWall = true;
						willBounceOffWater = true;
					}
				}

				// Lightweight and Medium items do not stop the flight here, but characters and
				// other items do.
				var gridObject = Grid.GetObjectAt(position, true,
					it => it is Character || (it is Item item && !item.Info.IsLightweight && item.Info.ItemType != ItemTypes.Medium));
				willBounceOffWall |= gridObject != null;

				PrepareFire(physics, position);
				if (willBounceOffWall)
				{
					physics.BouncePosition = position;
					// The reverse walk may land on the user's own tile, which TryLand treats as
					// BounceBack.
					PrepareBounceLanding(physics, -direction, position, landPosition =>
					{
						var landingCharacter = Grid.GetObjectAt<Character>(landPosition, true);
						return landingCharacter == user;
					});
                    
					// For a high floor, the bounce tile is moved to the user's height in that
					// column, replacing whatever PrepareBounceLanding stored.
					if (willBounceOffWater)
						physics.BouncePosition = new Vector3Int(position.X, user.Position.Y, position.Z);
					break;
				}

				if (i == range - 1)
				{
					// Unlike the wall check, lightweight items count here, so any non-Medium item
					// on the last tile sends the ball one tile past it into the air, and that tile
					// is added to the path.
					var item = Grid.GetObjectAt<Item>(position, false, item => item.Info.ItemType != ItemTypes.Medium);
					if (item == null)
					{
						// Without a floor, the landing drops to height zero.
						physics.LandPosition = hasFloor ? effectiveHeight : position.WithY(0);
					}
					else
					{
						physics.BouncePosition = item.Position;
						physics.AirPosition = item.Position + direction;
						physics.AirDirection = direction;
						positions.Add(physics.AirPosition.Value);
					}
				}
			}

			intent.ExecutionInfo = physics;
			return intent;
		}

		private void CreateBounceResolution(Vector3Int direction, Vector3Int ballPosition)
		{
			if (Holder is IAgent agent) agent.ReleaseItem(true);
			var resolution = new BounceResolution(WasUsedBy, this, direction.XZ());
			resolution.BallPosition = ballPosition;
			Grid.AddResolution(resolution);
		}

		/// <summary>
		/// Cases are checked in order. Going out of bounds destroys the ball, while a bat push or a
		/// flight without a landing tile both hand it to a bounce resolution. A landing on the
		/// user's tile leaves the ball in place as BounceBack. Any other landing moves the ball
		/// there, or destroys it if the tile is outside the grid.
		/// </summary>
		private void TryLand(bool isOnGrid)
		{
			Physics.WasOnGrid = isOnGrid;
			if (Physics.WentOutOfBounds)
			{
				Destroy();
			}
			else if (Physics.PushPosition != null && Physics.PushDirection != null)
			{
				Result = BallResult.Pushed;
				var direction = Physics.PushDirection.Value;
				Grid.PlaceOff(this);
				CreateBounceResolution(direction, Physics.PushPosition.Value);
			}
			else if (Physics.LandPosition == null)
			{
				Result = BallResult.BounceFirst;
				Grid.PlaceOff(this);
				var flightDirection = (Physics.AirPosition.Value - Physics.StartPosition).ToUnitDirection();
				CreateBounceResolution(flightDirection, Physics.AirPosition.Value);
			}
			else if (Physics.LandPosition.Value == WasUsedBy.Position)
			{
				Result = BallResult.BounceBack;
			}
			else
			{
				Result = Physics.BouncePosition != null
					? BallResult.BounceLand
					: BallResult.Land;
                
				// This sets the landed ball's facing. For example, a bounce at (3,0,0) and a
				// landing at (1,0,0) give (-2,0,0); without a bounce, the vector is measured from
				// StartPosition.
				var direction = Physics.BouncePosition != null
					? Physics.LandPosition.Value - Physics.BouncePosition.Value
					: Physics.LandPosition.Value - Physics.StartPosition;
                
				var transform = new GridTransform(Physics.LandPosition.Value, direction);
				if (Grid.IsInRange(Physics.LandPosition.Value))
				{
					if (isOnGrid)
					{
						Grid.TryMoveObject(this, transform, true);
					}
					else
					{
						// A thrown ball must be released by its holder before it is placed,
						// whereas a kicked ball is moved directly.
						var agent = (IAgent)Holder;
						agent.ReleaseItem(true);
						Grid.PlaceOn(this, transform);
					}
				}
				else
				{
					Destroy();
				}
			}

			TryNotifyHit(Physics, WasUsedBy);
			// A bounce back onto the user is not counted as a kick or a throw.
			if (Result != BallResult.BounceBack)
			{
				if (isOnGrid) WasUsedBy.Kicked(this);
				else WasUsedBy.Threw(this);
			}
		}
	}
}
