/*
 * A grid creature run by a state machine. Each Reset updates State from what it sees along four
 * straight lines of ThrowRange cells, and AutonomousIntent turns the current State into a Decision
 * that ExecuteIntent applies as one step, one turn or a throw. Walking reruns a VoxelGridSearch
 * from the current cell whenever a walk is chosen, then takes only the first step of that path. It
 * keeps one SmallSnowballItem off the grid; a throw places and launches it, then creates the next
 * one. Hits add damage by the hitter's exact type and destroy it once DamageToDestroy is reached.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Simulation;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.NPCs
{
    public class SnowPalItem : Item
    {
        /// <summary>
        /// The three turns are relative to the current transform. ThrowSnowball never reaches
        /// execution on its own; it travels paired with the snowball's launch result.
        /// </summary>
        public enum Decision { Wait, MoveForward, TurnRight, TurnLeft, TurnAround, ThrowSnowball }

        /// <summary>
        /// Reset never leaves Asleep, and in that state MakeDecision always waits.
        /// </summary>
        public enum States
        {
            Idle,
            Wander,
            Aim,
            Throw,
            ForceMove,
            Asleep,
            Flee
        }

        [JsonProperty]
        public States State = States.Idle;

        /// <summary>
        /// Compared with the whole Position, including Y, both to end ForceMove and to keep
        /// walking.
        /// </summary>
        [JsonProperty]
        public Vector3Int ForceMoveTarget;

        [JsonProperty]
        public bool DidWalkFail;

        /// <summary>
        /// Bypasses MakeDecision only; Reset still updates State as usual.
        /// </summary>
        public bool IsDecisionOverriden = false;
        public Decision DecisionOverride;

        /// <summary>
        /// Captured in Reset, before this tick's move.
        /// </summary>
        public Vector3Int OldPosition;

        public bool WasHit;

        /// <summary>
        /// Only grows here. Each hit adds the value from damageByHitterType.
        /// </summary>
        [JsonProperty]
        public int Damage;

        public const int DamageToDestroy = 3;

        public Decision LatestDecision { get; private set; }

        public const int ThrowRange = 3;
        /// <summary>
        /// Countdown for the current state, lowered at the start of each Reset while positive. The
        /// states treat zero as expiry.
        /// </summary>
        [JsonProperty]
        private int turnTimer = 0;
        [JsonProperty]
        [Reference]
        private SmallSnowballItem snowball;

        /// <summary>
        /// Must be searched before PathedPosition reads a path. Every walking branch of
        /// MakeDecision and WanderDecision calls Search first.
        /// </summary>
        private readonly VoxelGridSearch search = new VoxelGridSearch();
        private readonly List<Vector2Int> path = new List<Vector2Int>();

        /// <summary>
        /// Keyed by exact runtime type, so subclasses and unlisted hitters deal 0 through
        /// TryGetValue's default. A bat destroys it in one hit, while balls or snowballs take
        /// three.
        /// </summary>
        private static Dictionary<Type, int> damageByHitterType = new Dictionary<Type, int>
        {
            { typeof(BallItem), 1 },
            { typeof(BatItem), 3 },
            { typeof(SmallSnowballItem), 1 }
        };

        /// <summary>
        /// Durations are counted in Reset calls.
        /// </summary>
        private const int wanderDuration = 10;
        private const int idleDuration = 5;
        private const int throwDuration = 2;
        private const int fleeDuration = 2;

        private const float randomRotationChance = .5f;

        /// <summary>
        /// Overrides whatever state it was in. Reset will not switch it to Flee until it reaches
        /// the exact target cell and goes Idle.
        /// </summary>
        public void ForceMove(Vector3Int target)
        {
            State = States.ForceMove;
            ForceMoveTarget = target;
        }

        public override void Reset()
        {
            base.Reset();
            LatestDecision = Decision.Wait;
            DidWalkFail = false;
            OldPosition = Position;
            WasHit = false;

            // The decrement comes before the state logic, so a timer set to 2 reads 1 during the
            // next Reset's switch.
            if (turnTimer > 0) turnTimer--;

            // Any character in the four XZ neighbours at the same height triggers Flee, except
            // when already fleeing, asleep or force-moving. The early return skips the state
            // switch for this Reset.
            if (AnyAdjacentAnimo(Position) && State != States.Flee
                && State != States.Asleep && State != States.ForceMove)
            {
                State = States.Flee;
                turnTimer = fleeDuration;
                return;
            }

            using (var detectionRange = PooledList<Vector3Int>.Acquire())
            {
                switch (State)
                {
                    case States.Idle:
                        GetDetectionArea(detectionRange.List);
                        var visible = GetTarget(detectionRange.List);
                        switch (GetLocation(visible))
                        {
                            // Idle lasts until its timer runs out, then Wander starts for
                            // wanderDuration Resets.
                            case TargetLocation.NoTarget:
                                if (turnTimer == 0)
                                {
                                    State = States.Wander;
                                    turnTimer = wanderDuration;
                                }
                                break;
                            case TargetLocation.InFront:
                                State = States.Throw;
                                turnTimer = throwDuration;
                                break;
                            case TargetLocation.Other:
                                State = States.Aim;
                                break;
                        }
                        break;
                    case States.Wander:
                        GetDetectionArea(detectionRange.List);
                        visible = GetTarget(detectionRange.List);
                        switch (GetLocation(visible))
                        {
                            case TargetLocation.NoTarget:
                                if (turnTimer == 0)
                                {
                                    State = States.Idle;
                                    turnTimer = idleDuration;
                                }
                                break;
                            case TargetLocation.InFront:
                                // This guard makes a fresh Wander ignore targets briefly. Entering
                                // sets the timer to 10, the next Reset lowers it to 9 and ignores
                                // targets, and the one after lowers it to 8 and reacts.
                                if (turnTimer < wanderDuration - 1)
                                {
                                    State = States.Throw;
                                    turnTimer = throwDuration;
                                }
                                break;
                            case TargetLocation.Other:
                                if (turnTimer < wanderDuration - 1)
                                {
                                    State = States.Aim;
                                }
                                break;
                        }
                        break;
                    case States.Aim:
                        GetDetectionArea(detectionRange.List);
                        visible = GetTarget(detectionRange.List);
                        switch (GetLocation(visible))
                        {
                            case TargetLocation.NoTarget:
                                State = States.Wander;
                                turnTimer = wanderDuration;
                                break;
                            case TargetLocation.InFront:
                                State = States.Throw;
                                turnTimer = throwDuration;
                                break;
                            case TargetLocation.Other:
                                break;
                        }
                        break;
                    // Entering Throw sets the timer to 2, so ThrowDecision waits that tick. The
                    // next Reset lowers it to 1 and the throw is chosen. The one after reaches 0
                    // and switches to Flee.
                    case States.Throw:
                        if (turnTimer == 0)
                        {
                            State = States.Flee;
                            turnTimer = fleeDuration;
                        }
                        break;
                    case States.ForceMove:
                        if (this.Position == ForceMoveTarget)
                        {
                            State = States.Idle;
                            turnTimer = idleDuration;
                        }
                        break;
                    // Fleeing continues while the timer runs or a character is still adjacent.
                    // Only then does it look for a target again.
                    case States.Flee:
                        if (0 < turnTimer)
                        {
                            break;
                        }
                        if (AnyAdjacentAnimo(Position))
                        {
                            break;
                        }
                        GetDetectionArea(detectionRange.List);
                        visible = GetTarget(detectionRange.List);
                        switch (GetLocation(visible))
                        {
                            case TargetLocation.NoTarget:
                                if (turnTimer == 0)
                                {
                                    State = States.Idle;
                                    turnTimer = idleDuration;
                                }
                                break;
                            case TargetLocation.InFront:
                                State = States.Throw;
                                turnTimer = throwDuration;
                                break;
                            case TargetLocation.Other:
                                State = States.Aim;
                                break;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Ignores hits after destruction. The hitter is the character that last used the hitting
        /// item, if any, and is told of the hurt even when the damage is 0.
        /// </summary>
        public void OnReceiveHit(GridObject source)
        {
            if (IsDestroyed)
                return;

            WasHit = true;
            damageByHitterType.TryGetValue(source.GetType(), out int damage);
            Character hitter = null;
            if (source is Item item) hitter = item.WasUsedBy;

            Damage += damage;
            if (hitter != null) hitter.Hurt(this);
            if (Damage >= DamageToDestroy)
            {
                // The position is saved before Destroy, because the destroying character is
                // credited afterwards.
                var position = Position;
                Destroy();
                if (hitter != null) hitter.DestroyedObject(this, position);
            }
        }

        protected override void OnAddToGrid()
        {
            base.OnAddToGrid();
            // A snowball restored with the object is kept, and a new one is created only when none
            // is held.
            if (this.snowball == null) CreateSnowball();
        }

        protected override Intent AutonomousIntent()
        {
            var decision = IsDecisionOverriden ? DecisionOverride : MakeDecision();
            Intent intent = null;

            switch (decision)
            {
                case Decision.Wait:
                    return null;
                case Decision.MoveForward:
                    // Targets the cell ahead at the current height; Move snaps it to the floor
                    // when executed.
                    intent = Intent.GetIntent(this, Info.BasePriority, Position + Transform.Forward);
                    intent.ExecutionInfo = decision;
                    break;
                case Decision.TurnRight:
                case Decision.TurnLeft:
                case Decision.TurnAround:
                    // Turns target the creature's own cell, since they do not move it.
                    intent = Intent.GetIntent(this, Info.BasePriority, Position);
                    intent.ExecutionInfo = decision;
                    break;
                case Decision.ThrowSnowball:
                    // The snowball's own intent is used. Its ExecutionInfo, which must be a
                    // SmallSnowballItem.Results, is wrapped with the decision so ExecuteIntent can
                    // tell a throw from a plain decision.
                    intent = this.snowball.LaunchIntent(this);
                    intent.ExecutionInfo = (decision, (SmallSnowballItem.Results)intent.ExecutionInfo);
                    break;
            }
            return intent;
        }

        /// <summary>
        /// Fills 4 × ThrowRange = 12 cells, ordered by distance, and at each distance forward,
        /// right, back, then left, all at the current height.
        /// </summary>
        private int GetDetectionArea(List<Vector3Int> range)
        {
            range.Clear();

            for (var i = 1; i <= ThrowRange; i++)
            {
                range.Add(this.Transform.Position + this.Transform.Forward * i);
                range.Add(this.Transform.Position + this.Transform.Right * i);
                range.Add(this.Transform.Position + this.Transform.Back * i);
                range.Add(this.Transform.Position + this.Transform.Left * i);
            }

            return range.Count;
        }

        /// <summary>
        /// Returns the first character straight ahead in scan order. Otherwise it returns the last
        /// character seen. A character three cells ahead therefore wins over one a single cell to
        /// the side.
        /// </summary>
        private GridObject GetTarget(List<Vector3Int> positions)
        {
            Character found = null;

            foreach (var position in positions)
            {
                var characterThere = Grid.GetObjectAt<Character>(position);
                if (characterThere == null) continue;
                found = characterThere;
                if (IsInFront(characterThere)) break;
            }

            return found;
        }

        /// <summary>
        /// InFront means ahead but not adjacent, with Y ignored. Facing +X from (0,0,0), a target
        /// at (1,0,0) is Other while one at (2,0,0) is InFront, which leaves room for the throw.
        /// </summary>
        private TargetLocation GetLocation(GridObject target)
        {
            if (target == null) return TargetLocation.NoTarget;
            if (IsInFront(target))
            {
                var position = target.Position;
                position.Y = 0;
                var targetPosition = Position + this.Direction;
                targetPosition.Y = 0;
                return position == targetPosition
                    ? TargetLocation.Other
                    : TargetLocation.InFront;
            }

            return TargetLocation.Other;
        }

        private bool IsInFront(GridObject target)
        {
            var difference = (target.Position - Position).ToUnitDirection();
            return difference == Direction;
        }

        /// <summary>
        /// Checks the four XZ neighbours of the given cell at its height.
        /// </summary>
        private bool AnyAdjacentAnimo(Vector3Int position)
        {
            foreach (var direction in Vector3Int.UnitDirectionsXZ)
            {
                var animo = this.Grid.GetObjectAt<Character>(position + direction);
                if (animo != null) return true;
            }

            return false;
        }

        /// <summary>
        /// Reached anew on every AutonomousIntent. ForceMove at its target, or Flee with no free
        /// cell, falls through to Wait.
        /// </summary>
        private Decision MakeDecision()
        {
            switch (State)
            {
                case States.Idle:
                case States.Asleep:
                    return Decision.Wait;
                case States.Wander:
                    return WanderDecision();
                case States.Aim:
                    return AimDecision();
                case States.Throw:
                    return ThrowDecision();
                case States.ForceMove:
                    if (this.Position != this.ForceMoveTarget)
                    {
                        // The search runs from the current cell each time, so walking adapts to a
                        // changing grid.
                        search.Search(Grid, Position.XZ(), CanMove);
                        return WalkMoveDecision(ForceMoveTarget);
                    }
                    break;
                case States.Flee:
                    var fleeTarget = FleeTarget();
                    if (fleeTarget != null)
                    {
                        search.Search(Grid, Position.XZ(), CanMove);
                        return WalkMoveDecision((Vector3Int)fleeTarget);
                    }
                    break;
            }

            return Decision.Wait;
        }

        /// <summary>
        /// Picks the first neighbour, in UnitDirectionsXZ order, where the creature can be placed
        /// and that has no character next to it.
        /// </summary>
        private Vector3Int? FleeTarget()
        {
            foreach (var direction in Vector3Int.UnitDirectionsXZ)
            {
                var candidate = Position + direction;
                if (!AnyAdjacentAnimo(candidate) && Grid.CanPlace(this, candidate))
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Waits while the timer is above 1, so the throw happens on the Reset that brings it down
        /// to 1.
        /// </summary>
        private Decision ThrowDecision()
        {
            if (turnTimer > 1) return Decision.Wait;
            return Decision.ThrowSnowball;
        }

        /// <summary>
        /// Turns toward the target found now. A target straight ahead gives a forward direction,
        /// which TurnDecision maps to Wait.
        /// </summary>
        private Decision AimDecision()
        {
            using (var pool = PooledList<Vector3Int>.Acquire())
            {
                GetDetectionArea(pool.List);
                var target = GetTarget(pool.List);
                var direction = target.Position - this.Position;
                return TurnDecision(direction.ToUnitDirection());
            }
        }

        /// <summary>
        /// Walks toward the closest character found by the grid, if any. Otherwise it turns at
        /// random half the time, and the pick may be the current facing, which waits. Otherwise it
        /// steps forward only when there is floor ahead.
        /// </summary>
        private Decision WanderDecision()
        {
            Character character = Grid.FindClosestAt<Character>(Position, null);
            if (character != null)
            {
                search.Search(Grid, Position.XZ(), CanMove);
                return WalkMoveDecision(character.Position);
            }
            else if (randomRotationChance > Random.NextDouble())
            {
                var direction = RandomUtils.Pick(Vector3Int.UnitDirectionsXZ);
                return TurnDecision(direction.Value);
            }

            return Grid.HasFloorAt(Position + Direction) ? Decision.MoveForward : Decision.Wait;
        }

        /// <summary>
        /// Takes one step per tick: a turn when the next path cell lies in another direction,
        /// otherwise a forward move. An empty path yields Position, and a zero direction maps to
        /// Wait.
        /// </summary>
        private Decision WalkMoveDecision(Vector3Int goal)
        {
            Vector3Int next = NextPathedPosition(goal);
            // flatten direction so height changes don't affect rotation
            var direction = next - Position;
            direction.Y = 0;
            if (Direction != direction)
            {
                return TurnDecision(direction);
            }
            else
            {
                return Decision.MoveForward;
            }
        }

        public override void HandleConflict(IEnumerable<Intent> conflicts, Intent intent, List<GridObject> toRecalculate)
        {
            // The base handling runs first, and the intent is then still executed.
            base.HandleConflict(conflicts, intent, toRecalculate);
            ExecuteIntent(intent, toRecalculate);
        }

        public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
        {
            // Does nothing while a character is using it.
            if (IsBeingUsed)
                return;
            switch (intent.ExecutionInfo)
            {
                case Decision _:
                    ExecuteDecision((Decision)intent.ExecutionInfo);
                    break;
                case ValueTuple<Decision, SmallSnowballItem.Results> _:
                    var (decision, result) = ((Decision, SmallSnowballItem.Results))intent.ExecutionInfo;
                    if (decision == Decision.ThrowSnowball)
                    {
                        // The snowball's result is put back into ExecutionInfo before launching,
                        // undoing the wrapping done in AutonomousIntent.
                        intent.ExecutionInfo = result;
                        ThrowSnowball(intent);
                    }
                    break;
            }
        }

        private void ExecuteDecision(Decision decision)
        {
            LatestDecision = decision;

            switch (decision)
            {
                case Decision.Wait:
                    break;
                case Decision.MoveForward:
                    DidWalkFail = !Move(this.Position + Transform.Forward);
                    break;
                case Decision.TurnRight:
                    TrySetDirection(Transform.Right);
                    break;
                case Decision.TurnLeft:
                    TrySetDirection(Transform.Left);
                    break;
                case Decision.TurnAround:
                    TrySetDirection(Transform.Back);
                    break;
                case Decision.ThrowSnowball:
                    // A throw only arrives through the tuple path, which carries its result.
                    throw new NotSupportedException("Can't throw a snowball with no result.");
            }
        }

        public override CharacterIntent GetUseIntentGrid(Character user)
        {
            if (!IsOnGrid) return null;
            var intent = Intent.GetCharacterIntent(user);
            intent.GridItemUseTarget = Position;
            return intent;
        }

        private void ThrowSnowball(Intent intent)
        {
            if (this.IsDestroyed) return;
            LatestDecision = Decision.ThrowSnowball;
            // The held snowball is placed at the transform and launched, then replaced at once so
            // the next throw has one.
            Grid.PlaceOn(snowball, Transform);
            snowball.ExecuteLaunch(intent);
            CreateSnowball();
        }

        private void CreateSnowball()
        {
            this.snowball = new SmallSnowballItem();
            Grid.PlaceOff(snowball);
        }

        private Vector3Int NextPathedPosition(Vector3Int goal)
        {
            return PathedPosition(goal, 1);
        }

        /// <summary>
        /// Reads from the end of the path, so an offset of 1 with a path of 4 cells uses index 3.
        /// An empty path returns the current position, and the height is snapped to the floor.
        /// </summary>
        private Vector3Int PathedPosition(Vector3Int goal, int offset)
        {
            search.GetPathTo(goal.XZ(), path);
            if (path.Count - offset < 0) return Position;
            var coords = path[path.Count - offset];
            var position = Grid.GetFloorOrZeroHeightPosition(coords.ToVector3IntXZ());
            return position;
        }

        private bool CanMove(Vector3Int from, Vector3Int to)
        {
            if (!IsWalkable(from, to)) return false;
            return Grid.CanPlace(this, to);
        }

        /// <summary>
        /// A cell is walkable with floor, no occupier, a rise of at most 1 and a drop of at most 3.
        /// From Y 5, a cell at Y 6 or Y 2 passes, while Y 7 or Y 1 fails.
        /// </summary>
        private bool IsWalkable(Vector3Int from, Vector3Int to)
        {
            if (!Grid.HasFloorAt(to)) return false;
            if (Grid.GetObjectsAt(to, null, false, o => o.Info.IsOccupier) != 0) return false;
            var upDistance = to.Y - from.Y;
            return upDistance <= 1 && upDistance >= -3;
        }

        private bool Move(Vector3Int position)
        {
            // The target is snapped to the floor first, then climbs over one level are refused.
            if (!Grid.TryGetFloorOrZeroHeight(position, out var destination)) return false;

            if ((destination.Y - Position.Y) > 1)
                return false;

            return TrySetPosition(destination) != PlacementResults.NotPlaced;
        }

        /// <summary>
        /// Directions are matched against the current transform with Y cleared. Forward, zero or
        /// anything else gives Wait.
        /// </summary>
        private Decision TurnDecision(Vector3Int direction)
        {
            direction.Y = 0;
            if (direction == Transform.Right) return Decision.TurnRight;
            if (direction == Transform.Left) return Decision.TurnLeft;
            if (direction == Transform.Back) return Decision.TurnAround;
            return Decision.Wait;
        }

        /// <summary>
        /// Maps a decision to the facing it leaves; decisions without a turn keep the current
        /// Direction.
        /// </summary>
        private Vector3Int TurnDirection(Decision decision)
        {
            switch (decision)
            {
                case Decision.MoveForward:
                    return Direction;
                case Decision.TurnRight:
                    return Transform.Right;
                case Decision.TurnLeft:
                    return Transform.Left;
                case Decision.TurnAround:
                    return Transform.Back;
                case Decision.Wait:
                    return Direction;
                case Decision.ThrowSnowball:
                    return Direction;
                default:
                    throw new ArgumentOutOfRangeException(nameof(decision));
            }
        }

        public override bool OnSmack(GridObject source, Character causer)
        {
            // The causer is not used; OnReceiveHit finds the hitter from the source item instead.
            this.OnReceiveHit(source);
            return true;
        }

        private enum TargetLocation
        {
            NoTarget,
            InFront,
            Other,
        }
    }
}
