/*
 * Moves a ball through bounces as an off-grid object, one simulation step at a time.
 * CalculateIntent traces the ball's path from BallPosition along AimDirection and builds a
 * BallPhysics record. HandleConflict passes that intent to the ball's hit logic, and ExecuteIntent
 * stores the physics on the ball so TryLand can act on it. A push or an air hang moves the
 * resolution on for another step, while a landing places the ball and ends the resolution. The
 * ball and the resolution point at each other through Ball.BounceResolution: the constructor sets
 * this link and Destroy clears it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Resolutions
{
    public class BounceResolution : Resolution
    {
        [JsonProperty]
        [Reference]
        public BallItem Ball { get; private set; }
        [JsonProperty]
        public Vector2Int AimDirection;
        [JsonProperty]
        public Vector3Int BallPosition;

        /// <summary>
        /// The priority comes from the ball type's info, not from this object's own type.
        /// </summary>
        public override int BasePriority => ObjectInfos.GetInfo(TypeIds.Ball).BasePriority;

        /// <summary>
        /// For loading: the saved members are read in afterwards.
        /// </summary>
        private BounceResolution() : base(null)
        {
        }

        /// <summary>
        /// Registers itself on the ball; BallPosition keeps its default here until it is assigned.
        /// </summary>
        public BounceResolution(GridObject creator, BallItem target, Vector2Int aimDirection) : base(creator)
        {
            Ball = target;
            target.BounceResolution = this;
            AimDirection = aimDirection;
        }

        public override void Reset()
        {
            base.Reset();
            // Once the ball is gone, the resolution removes itself, so CalculateIntent returns
            // null from then on.
            if (Ball == null || Ball.IsDestroyed)
                Destroy();
        }

        public override Intent CalculateIntent()
        {
            if (IsDestroyed)
            {
                return null;
            }

            return GetIntent(BallItem.BounceRange);
        }

        public override void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
        {
            // The intent runs only if the ball's hit logic accepts it against the conflicting
            // intents.
            if (Ball.Hit.PrepareHit(intent, conflicts, toRecalculate))
            {
                ExecuteIntent(intent, toRecalculate);
            }
        }

        public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
        {
            // The physics traced in GetIntent arrive through ExecutionInfo; fire is applied to the
            // traced cells after TryLand.
            Ball.Physics = (BallItem.BallPhysics)intent.ExecutionInfo;
            TryLand();

            Ball.Physics.FirePositions.ForEach(p => Ball.ApplyFire(p, (Character)Creator));
            // A push direction replaces whatever aim TryLand has set.
            if (Ball.Physics.PushDirection.HasValue)
                AimDirection = Ball.Physics.PushDirection.Value.XZ();
        }

        private Intent GetIntent(int range)
        {
            int priority = Constants.IntentPriority.High + BasePriority;
            Intent intent = Intent.GetIntent(this, priority, Vector3Int.Zero);

            // The list is cleared so that it holds only the traced path cells.
            intent.Positions.Clear();
            List<Vector3Int> positions = intent.Positions;

            BallItem.BallPhysics physics = new BallItem.BallPhysics();
            physics.StartPosition = BallPosition;
            Vector3Int aimOffset = AimDirection.ToVector3IntXZ();

            for (int i = 0; i < range; i++)
            {
                // With AimDirection (1,0), BallPosition (4,1,2) and range 3, the targets are
                // (5,1,2), (6,1,2) and (7,1,2), and the trace stops early at the first bounce.
                Vector3Int collisionOffset = aimOffset * (i + 1);
                Vector3Int target = collisionOffset + BallPosition;

                // The position is recorded even when no floor is found.
                bool hasPosition = Grid.TryGetFloorOrZeroHeight(target, out Vector3Int position);
                positions.Add(position);
                bool didBounce = false;
                // For a ball at height 1, a floor at height 4 bounces it, but a floor at height 3
                // does not.
                if (hasPosition)
                {
                    // A floor more than two above the ball's height acts as a wall.
                    didBounce = position.Y > BallPosition.Y + 2;
                }
                // Any character, or any item that is neither medium nor lightweight, also stops
                // the ball.
                bool didBumpMediumOrHeavier = Grid.GetObjectAt(position, true, obj =>
                {
                    if (obj is Character)
                        return true;

                    return obj is Item it && it.Info.ItemType != ItemTypes.Medium && !it.Info.IsLightweight;
                }) != null;
                didBounce |= didBumpMediumOrHeavier;

                // Fire is prepared for every traced cell, including the cell that causes the
                // bounce.
                Ball.PrepareFire(physics, position);
                if (didBounce)
                {
                    physics.BouncePosition = position;
                    // After a bounce, the landing is prepared in the reverse direction from the
                    // bounce cell.
                    Ball.PrepareBounceLanding(physics, -aimOffset, position, _ => false);
                    break;
                }
                else if (i == range - 1)
                {
                    // At the last cell, a non-medium item sends the ball one cell further into the
                    // air; otherwise it lands on the floor there, or gets no landing if there is
                    // no floor.
                    Item item = Grid.GetObjectAt<Item>(position, true, it => it.Info.ItemType != ItemTypes.Medium);
                    if (item == null)
                    {
                        physics.LandPosition = Grid.TryGetFloorOrZeroHeight(position, out Vector3Int floorPosition) ? floorPosition : (Vector3Int?)null;
                    }
                    else
                    {
                        physics.BouncePosition = position;
                        physics.AirPosition = position + aimOffset;
                        physics.AirDirection = aimOffset;
                        positions.Add(physics.AirPosition.Value);
                    }
                }
            }

            intent.ExecutionInfo = physics;
            return intent;
        }

        private void TryLand()
        {
            // The ball flies off the grid until it lands, so it is marked as not having been on
            // the grid.
            Ball.Physics.WasOnGrid = false;

            // The outcomes are checked in order: push, then landing, then air hang.
            if (Ball.Physics.PushPosition.HasValue && Ball.Physics.PushDirection.HasValue)
            {
                Ball.Result = BallItem.BallResult.Pushed;
                BallPosition = Ball.Physics.PushPosition.Value;
                AimDirection = Ball.Physics.PushDirection.Value.XZ();
            }
            else if (Ball.Physics.LandPosition.HasValue)
            {
                Ball.Result = Ball.Physics.BouncePosition.HasValue ? BallItem.BallResult.BounceLand : BallItem.BallResult.Land;
                Vector3Int landingPosition = Ball.Physics.LandPosition.Value;
                // The direction from the start to the landing cell sets both the new aim and the
                // ball's facing.
                Vector3Int landingDirection = (landingPosition - Ball.Physics.StartPosition).ToUnitDirection();

                AimDirection = landingDirection.XZ();
                // A ball that cannot be placed is destroyed, and the resolution ends in either
                // case.
                if (Grid.PlaceOn(Ball, new GridTransform(landingPosition, landingDirection), false) == PlacementResults.NotPlaced)
                    Ball.Destroy();
                Destroy();
            }
            else
            {
                // Neither push nor landing means a hang at AirPosition.
                Vector3Int airPosition = Ball.Physics.AirPosition.Value;
                Vector3Int airDirection = (airPosition - Ball.Physics.StartPosition).ToUnitDirection();
                // The next step starts from the air position.
                BallPosition = airPosition;
                AimDirection = airDirection.XZ();
                Ball.Result = BallItem.BallResult.BounceRepeat;
            }
            // Hits are reported for all three outcomes, after the ball's new position is set.
            Ball.TryNotifyHit(Ball.Physics, (Character)Creator);
        }

        public override void Destroy()
        {
            // The ball is unlinked first, so it no longer refers to a destroyed resolution.
            if (Ball != null)
                Ball.BounceResolution = null;
            base.Destroy();
        }
    }
}
