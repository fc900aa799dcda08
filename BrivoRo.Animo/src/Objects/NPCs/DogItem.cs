/*
 * Drives a dog-like agent through a turn-based grid simulation. Each tick, Reset counts down
 * turnTimer and advances a state machine: stay, forced move, petting, fetching a launched ball, or
 * random wandering. AutonomousIntent then asks MakeDecision for one or two Decisions and wraps
 * them in an Intent, which ExecuteIntent later plays back as turns, moves, grabs and drops. All
 * planners share one VoxelGridSearch and one path list, so each runs a Search before reading a
 * path from it. Characters start petting through GetUseIntentGrid and StartUsing, and while the
 * dog is being used no autonomous intent is made.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.NPCs
{
    public class DogItem : Item, IAgent
    {
        /// <summary>
        /// One step of a plan. Wait is 0, so a fresh Decision array reads as all waits.
        /// </summary>
        public enum Decision
        {
            Wait = 0,
            MoveForward,
            TurnRight,
            TurnLeft,
            TurnAround,
            Grab,
            Drop
        }

        /// <summary>
        /// Top-level mode kept by Reset. Stay and MoveRandomly alternate on timers, ForceMove ends
        /// at its target, MoveWhenPet runs PetStates and Fetch runs FetchStates.
        /// </summary>
        public enum States
        {
            Stay,
            ForceMove,
            MoveWhenPet,
            Fetch,
            MoveRandomly
        }

        /// <summary>
        /// Order within MoveWhenPet: BeingPet while a character uses the dog, then MovingAfterPet
        /// runs to a cell more than PetMoveDistance away, then Wait lasts WaitPetDuration ticks
        /// before Stay.
        /// </summary>
        public enum PetStates
        {
            Wait,
            BeingPet,
            MovingAfterPet
        }

        /// <summary>
        /// GetBall lasts until an item is held, then ReturnBall heads to the closest character
        /// until the item is dropped.
        /// </summary>
        public enum FetchStates
        {
            GetBall,
            ReturnBall
        }

        /// <summary>
        /// When set, AutonomousIntent takes DecisionOverride instead of the state machine; the
        /// array must hold exactly two entries or AutonomousIntent throws.
        /// </summary>
        [NonSerialized] public bool IsDecisionOverriden = false;
        [NonSerialized] public Decision[] DecisionOverride = new Decision[2];

        /// <summary>
        /// Decisions executed since the last Reset, including the facing turn made when petting
        /// starts.
        /// </summary>
        private List<Decision> _latestDecisions = new List<Decision>();

        // states
        [JsonProperty] public States State;
        [JsonProperty] public PetStates PetState;
        [JsonProperty] public FetchStates FetchState;
        /// <summary>
        /// Ticks left in the current timed phase. Only Reset decrements it, and it stops at zero;
        /// the state machine acts when it reads zero.
        /// </summary>
        [JsonProperty] private int turnTimer = 0;
        [JsonProperty] public Vector3Int ForceMoveTarget;
        [JsonProperty] public bool ForceMoveWillRun;
        /// <summary>
        /// Petting progress. StartUsing sets turnTimer to 2, so this reads 0 right after and 1
        /// after the next Reset; outside BeingPet it is -1.
        /// </summary>
        public int PetStage => State == States.MoveWhenPet && PetState == PetStates.BeingPet ? BeingPetDuration - turnTimer : -1;
        
        /// <summary>
        /// Position as it was at the start of the current tick, before any move.
        /// </summary>
        [NonSerialized]
        public Vector3Int OldPosition;
        
        [JsonProperty, Reference]
        public Item? HeldItem { get; set; }
        
        /// <summary>
        /// True when a MoveForward in this tick could not place the dog; Reset clears it.
        /// </summary>
        public bool DidWalkFail;

        private const int PetMoveDistance = 3;
        private const int BeingPetDuration = 2;
        private const int WaitPetDuration = 2;
        private const int MoveRandomlyDuration = 5;
        private const int StayDuration = 5;
        /// <summary>
        /// Compared against Random.NextDouble: a value above 0.5 turns, otherwise the dog tries to
        /// step forward.
        /// </summary>
        private const float MoveRandomlyRotateChance = 0.5f;

        // used for create a path
        private readonly VoxelGridSearch search = new VoxelGridSearch();
        /// <summary>
        /// Scratch list filled by GetPathTo; the nearest step toward the goal is read from its end.
        /// </summary>
        private readonly List<Vector2Int> path = new List<Vector2Int>();
        /// <summary>
        /// Two-slot buffer returned by Decide. Every Decide call overwrites it, so a returned array
        /// only holds the latest plan.
        /// </summary>
        private readonly Decision[] decisions = new Decision[2];
        /// <summary>
        /// Cell chosen for the run after petting. Null means a new one is chosen on the next
        /// PetMoveDecision.
        /// </summary>
        [JsonProperty] private Vector3Int? petMoveTarget;

        public IReadOnlyList<Decision> LatestDecisions => _latestDecisions;

        /// <summary>
        /// Petting is offered only while idle, wandering or walking under ForceMove; running, being
        /// pet or fetching refuse it.
        /// </summary>
        private bool CanBePet =>
            State switch
            {
                States.Stay => true,
                States.ForceMove => !ForceMoveWillRun,
                States.MoveWhenPet => false,
                States.Fetch => false,
                States.MoveRandomly => true,
                _ => throw new NotImplementedException()
            };

        /// <summary>
        /// Overrides the current mode until Reset sees Position equal to target. Reset's
        /// launched-ball check skips ForceMove, so a fetch does not interrupt it.
        /// </summary>
        public void ForceMove(Vector3Int target, bool willRun)
        {
            State = States.ForceMove;
            ForceMoveWillRun = willRun;
            ForceMoveTarget = target;
        }

        public override void Reset()
        {
            base.Reset();
            _latestDecisions.Clear();
            DidWalkFail = false;
            // Taken before any decision runs this tick, so it holds the start-of-tick cell.
            OldPosition = Position;
            if (turnTimer > 0) turnTimer--;
            
            // A launched ball found on the grid switches State to Fetch only when nobody is using
            // the dog and it is neither fetching nor force-moving.
            if (BeingUsedBy is null && State != States.Fetch && State != States.ForceMove)
            {
                using (var balls = PooledList<BallItem>.Acquire())
                {
                    var count = Grid.GetObjects(balls.List);
                    for (var i = 0; i < count; i++)
                    {
                        var ball = balls.List[i];
                        if (ball.WasLaunched) State = States.Fetch;
                        FetchState = FetchStates.GetBall;
                    }
                }
            }

            // Timer checks run after the decrement above. A phase set to 5 therefore ends on the
            // fifth following Reset.
            switch (State)
            {
                case States.Stay:
                    if (turnTimer == 0)
                    {
                        State = States.MoveRandomly;
                        turnTimer = MoveRandomlyDuration;
                    }

                    break;
                case States.ForceMove:
                    if (Position == ForceMoveTarget)
                    {
                        State = States.Stay;
                        // This Stay uses MoveRandomlyDuration as its length; both constants are 5.
                        turnTimer = MoveRandomlyDuration;
                    }

                    break;
                case States.MoveWhenPet:
                    switch (PetState)
                    {
                        case PetStates.Wait:
                            // After the post-petting run, WaitPetDuration Resets pass before the
                            // dog leaves petting mode for Stay.
                            if (turnTimer == 0)
                            {
                                State = States.Stay;
                                turnTimer = StayDuration;
                            }

                            break;
                        case PetStates.BeingPet:
                            // Clearing petMoveTarget makes PetMoveDecision search for a fresh
                            // target.
                            if (turnTimer == 0)
                            {
                                PetState = PetStates.MovingAfterPet;
                                petMoveTarget = null;
                            }

                            break;
                        // MovingAfterPet is left from PetMoveDecision through WaitForPet, not
                        // here.
                        case PetStates.MovingAfterPet:
                            break;
                    }

                    break;
                case States.Fetch:
                    // With no Character on the grid, the dog drops what it holds and wanders.
                    // Holding an item in GetBall means a Grab worked; an empty mouth in ReturnBall
                    // means a Drop ran.
                    using (var players = PooledList<Character>.Acquire())
                    {
                        Grid.GetObjects(players.List);
                        if (players.List.Count == 0)
                        {
                            if (HeldItem is not null) ReleaseItem(false);
                            State = States.MoveRandomly;
                            turnTimer = MoveRandomlyDuration;
                        }
                        else if (FetchState == FetchStates.GetBall && HeldItem is not null)
                        {
                            FetchState = FetchStates.ReturnBall;
                        }
                        else if(FetchState == FetchStates.ReturnBall && HeldItem is null)
                        {
                            // turnTimer is not set here, so Stay ends at the first Reset that
                            // finds it at zero.
                            State = States.Stay;
                        }
                    }

                    break;
                case States.MoveRandomly:
                    if (turnTimer == 0)
                    {
                        State = States.Stay;
                        turnTimer = StayDuration;
                    }

                    break;
            }
        }

        #region Use

        /// <summary>
        /// Enters BeingPet for BeingPetDuration ticks and turns the dog to the opposite of the
        /// user's facing. The turn is recorded straight into _latestDecisions because ExecuteIntent
        /// does nothing while the dog is used. willContinueUsing is always true here, since
        /// turnTimer was just set to 2.
        /// </summary>
        public override void StartUsing(Character user, CharacterIntent intent, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            base.StartUsing(user, intent, toRecalculate, out _);

            BeingUsedBy = user;

            State = States.MoveWhenPet;
            PetState = PetStates.BeingPet;

            turnTimer = BeingPetDuration;
            willContinueUsing = turnTimer > 0;

            var direction = -user.Direction;
            var decision = Decision.Wait;
            if (direction == Transform.Right)
                decision = Decision.TurnRight;
            else if (direction == Transform.Left)
                decision = Decision.TurnLeft;
            else if (direction == Transform.Back) decision = Decision.TurnAround;

            if (Direction != direction)
            {
                TrySetDirection(direction);
                _latestDecisions.Add(decision);
            }

            user.UsedItem(this);
        }

        public override void HandleConflictUse(Character user, CharacterIntent intent, IEnumerable<Intent> conflicts, List<GridObject> toRecalculate, out bool willContinueUsing)
        {
            // A contested use is handled like an uncontested one; the conflicts are not looked at.
            StartUsing(user, intent, toRecalculate, out willContinueUsing);
        }

        public override bool TryStopUsing(bool willForce)
        {
            // Petting stops early only when forced or in its last tick (turnTimer at 1 or 0), and
            // then always through the base with force.
            if (willForce || turnTimer <= 1) return base.TryStopUsing(true);

            return false;
        }

        public override bool CanMoveWhileUsing(Vector3Int positionOffset, Vector3Int positionTarget)
        {
            // While used, the dog refuses every outside move and turn.
            return false;
        }

        public override bool CanTurnWhileUsing(Vector3Int rotationOffset, Vector3Int rotationTarget)
        {
            return false;
        }

        public override CharacterIntent? GetUseIntentGrid(Character user)
        {
            // Returns a use intent aimed at the dog's own cell unless CanBePet refuses.
            // ExecutionInfo carries the turn that faces the dog opposite to the user, or Wait when
            // it already faces that way.
            if (!CanBePet) return null;
            var direction = -user.Direction;
            CharacterIntent intent;
            if (Direction == direction)
            {
                intent = Intent.GetCharacterIntent(user, Info.BasePriority, Position);
                intent.ExecutionInfo = Decision.Wait;
            }
            else
            {
                intent = Intent.GetCharacterIntent(user, Info.BasePriority, Position);
                intent.ExecutionInfo = TurnDecision(direction);
            }

            intent.GridItemUseTarget = Position;

            return intent;
        }

        #endregion

        #region Intent

        protected override Intent? AutonomousIntent()
        {
            // Turns a two-slot plan into one intent. A plan of Wait, Wait gives no intent.
            if (IsBeingUsed) return null;

            var decisions = IsDecisionOverriden ? DecisionOverride : MakeDecision();
            if (decisions is null) return null;

            if (decisions.Length != 2) throw new Exception("Dog must have exactly 2 decisions.");

            Intent? intent = null;

            // With a second step, the intent's first position is where the first step ends and the
            // second is where the second step ends. Example: MoveForward, MoveForward gives from =
            // Position + Forward and to = from + Direction, because TurnDirection of MoveForward
            // is the current facing.
            if (decisions[1] != Decision.Wait)
            {
                var from = decisions[0] == Decision.MoveForward ? Position + Transform.Forward : Position;
                var secondDirection = TurnDirection(decisions[0]);
                var to = decisions[1] == Decision.MoveForward ? from + secondDirection : from;
                intent = Intent.GetIntent(this, Info.BasePriority, from);
                intent.Positions.Add(to);
                intent.ExecutionInfo = decisions;
            }
            else
            {
                // With only a first step, the position is the front cell for a move and the own
                // cell for turns. Grab and Drop get extra priority.
                switch (decisions[0])
                {
                    case Decision.Wait:
                        return null;
                    case Decision.MoveForward:
                        intent = Intent.GetIntent(this, Info.BasePriority, Position + Transform.Forward);
                        break;
                    case Decision.TurnRight:
                    case Decision.TurnLeft:
                    case Decision.TurnAround:
                        intent = Intent.GetIntent(this, Info.BasePriority, Position);
                        break;
                    case Decision.Grab:
                    case Decision.Drop:
                        intent = Intent.GetIntent(this, Info.BasePriority + Constants.IntentPriority.Normal, Position);
                        break;
                }

                intent!.ExecutionInfo = decisions[0];
            }

            return intent;
        }

        #endregion

        #region State Machine

        private Decision[]? MakeDecision()
        {
            // Stay yields no plan. ForceMove plans only while away from its target, and it
            // searches first so that Walk/RunMoveDecision can read the path.
            switch (State)
            {
                case States.Stay:
                    return null;
                case States.ForceMove:
                    if (Position != ForceMoveTarget)
                    {
                        search.Search(Grid, Position.XZ(), CanMove);
                        if (ForceMoveWillRun)
                            return RunMoveDecision(ForceMoveTarget);
                        return WalkMoveDecision(ForceMoveTarget);
                    }

                    break;
                case States.MoveWhenPet:
                    return PetDecision();
                case States.Fetch:
                    return FetchDecision();
                case States.MoveRandomly:
                    return MoveRandomlyDecision();
            }

            return null;
        }

        private Decision[]? MoveRandomlyDecision()
        {
            // Either turns toward a random horizontal direction or steps forward onto floor ahead.
            // No floor means no plan this tick. A random direction that is none of
            // Transform.Right, Left or Back maps to Wait, which also gives no intent.
            if (Random.NextDouble() > MoveRandomlyRotateChance)
            {
                var randomDirection = Vector3Int.UnitDirectionsXZ[Random.Next(Vector3Int.UnitDirectionsXZ.Length)];
                return Decide(TurnDecision(randomDirection), Decision.Wait);
            }

            var frontPosition = Position + Direction;
            return Grid.HasFloorAt(frontPosition)
                ? Decide(Decision.MoveForward, Decision.Wait)
                : null;
        }

        private Decision[]? PetDecision()
        {
            // During Wait the plan is Wait, Wait, which gives no intent; BeingPet plans nothing.
            Decision[]? result = null;
            switch (PetState)
            {
                case PetStates.Wait:
                    result = Decide(Decision.Wait, Decision.Wait);
                    break;
                case PetStates.BeingPet:
                    break;
                case PetStates.MovingAfterPet:
                    result = PetMoveDecision();
                    break;
            }

            return result;
        }

        private Decision[]? PetMoveDecision()
        {
            Decision[]? decision = null;
            // A target is chosen once: the visitor takes the first offered cell more than
            // PetMoveDistance from the origin and stops the search. Reaching the target, finding
            // none, or finding it unreachable switches to Wait and returns null.
            if (petMoveTarget == null)
            {
                search.Search(Grid, Position.XZ(), CanMove, (origin, cell) =>
                {
                    if (Vector3Int.Distance((Vector3Int) origin, cell) > PetMoveDistance)
                    {
                        petMoveTarget = cell;
                        return true;
                    }

                    return false;
                }, Position);
            }

            if (petMoveTarget != null)
            {
                if (petMoveTarget == Position)
                {
                    WaitForPet();
                }
                else
                {
                    // A fresh search without a visitor fills the path data that RunMoveDecision
                    // reads and tells whether the target can be reached.
                    search.Search(Grid, Position.XZ(), CanMove);
                    if (!search.DidVisit(petMoveTarget.Value.XZ()))
                    {
                        WaitForPet();
                    }
                    else
                    {
                        decision = RunMoveDecision(petMoveTarget.Value);
                    }
                }
            }
            else
            {
                WaitForPet();
            }

            return decision;
        }

        private void WaitForPet()
        {
            PetState = PetStates.Wait;
            turnTimer = WaitPetDuration;
        }

        private Decision[] WalkMoveDecision(Vector3Int goal)
        {
            // Takes one action per tick: a turn if the next path cell is not straight ahead,
            // otherwise a step forward. Without a path, PathedPosition returns Position, so the
            // step is zero and Wait, Wait yields no intent.
            var next = NextPathedPosition(goal);
            var step = next - Position;
            // Clearing Y keeps a step onto higher or lower floor equal to the flat facing.
            step.Y = 0;
            if (step == Vector3Int.Zero)
            {
                AnimoLogger.Log($"Dog could not find path to {goal}. Current State: {State}. Will wait instead.");
                return Decide(Decision.Wait, Decision.Wait);
            }

            if (Direction != step)
            {
                return Decide(TurnDecision(step));
            }

            return Decide(Decision.MoveForward);
        }

        /// <summary>
        /// Plans up to two steps along the current search. Facing wrong gives turn then move. If
        /// the path bends after the next cell it gives move then turn. Otherwise it moves twice,
        /// or once when the goal is the next cell.
        /// </summary>
        private Decision[]? RunMoveDecision(Vector3Int goal)
        {
            var next = NextPathedPosition(goal);
            var step = next - Position;
            step.Y = 0;
            if (step == Vector3Int.Zero)
            {
                AnimoLogger.Log($"Dog could not find path to {goal}. Current State: {State}. Will wait instead.");
                return Decide(Decision.Wait, Decision.Wait);
            }

            if (Direction != step)
            {
                return Decide(TurnDecision(step), Decision.MoveForward);
            }

            // Example: next = Position + (1,0,0) while facing (1,0,0), and afterNext = next +
            // (0,0,1). Then nextStep differs from step, so the plan is to move and then turn.
            var afterNext = PathedPosition(goal, 2);
            // A goal one step away leaves no second cell; the lookup then gives the own position.
            if (afterNext == Position) return Decide(Decision.MoveForward);
            var nextStep = afterNext - next;
            nextStep.Y = 0;
            if (step != nextStep)
            {
                return Decide(Decision.MoveForward, TurnDecision(nextStep));
            }

            return Decide(Decision.MoveForward, Decision.MoveForward);
        }

        private Decision[]? FetchDecision()
        {
            // Without a Character on the grid there is no plan, and Reset leaves Fetch on its next
            // call.
            using var players = PooledList<Character>.Acquire();
            Grid.GetObjects(players.List);
            if (players.List.Count == 0)
            {
                return null;
            }
        
            switch (FetchState)
            {
                case FetchStates.GetBall:
                    return FindBallDecision();
                case FetchStates.ReturnBall:
                    return ReturnBallDecision();
            }

            return null;
        }

        private Decision[]? FindBallDecision()
        {
            // Looks for a ball in the dog's own cell first; otherwise a search stops at the first
            // cell holding one. Standing on the ball gives Grab. No reachable ball gives no plan.
            Decision[]? decisions = null;
            var ball = Grid.GetObjectAt<BallItem>(Position);
            if (ball == null)
            {
                search.Search(Grid, Position.XZ(), CanMove, (_, p) =>
                {
                    ball = Grid.GetObjectAt<BallItem>(p);
                    return ball != null;
                });
            }

            if (ball is not null)
            {
                if (ball.Position == Position)
                {
                    decisions = Decide(Decision.Grab);
                }
                else
                {
                    // The search above stopped early, so a full search is run to give
                    // RunMoveDecision a path to the ball.
                    search.Search(Grid, Position.XZ(), CanMove);
                    decisions = RunMoveDecision(ball.Position);
                }
            }

            return decisions;
        }

        private Decision[]? ReturnBallDecision()
        {
            using var players = PooledList<Character>.Acquire();
            Grid.GetObjects(players.List);
            // The nearest Character is picked by horizontal distance. The path uses
            // VoxelGridSearch.IsWalkable rather than CanMove, so the loop below must check
            // placement.
            Character? closest = null;
            var dist = float.MaxValue;
            foreach (var character in players.List)
            {
                var characterDist = Vector2Int.Distance(character.Position.XZ(), Position.XZ());
                if (characterDist < dist)
                {
                    dist = characterDist;
                    closest = character;
                }
            }

            search.Search(Grid, Position.XZ(), VoxelGridSearch.IsWalkable);
            // closest is non-null because FetchDecision found a Character on this grid in the same
            // call.
            search.GetPathTo(closest!.Position.XZ(), path);

            var hasPath = path.Count > 0;

            var destination = Position.XZ();
            if (hasPath)
            {
                // Walks from the dog's end of the path toward the character and never takes index
                // 0. Example: with four cells, if 3 and 2 allow placement but 1 does not,
                // destination becomes path[2].
                for (var i = path.Count - 1; i > 0; i--)
                {
                    if (!Grid.TryGetFloorOrZeroHeight(path[i].ToVector3IntXZ(), out var location) || !Grid.CanPlace(this, location)) break;

                    destination = path[i];
                }

                hasPath = destination != Position.XZ();
            }

            // If no cell past the dog's own one qualifies, the dog drops the ball where it stands.
            return hasPath
                ? WalkMoveDecision(destination.ToVector3IntXZ())
                : Decide(Decision.Drop);
        }

        private Decision[] Decide(Decision a, Decision b = Decision.Wait)
        {
            // An omitted second step means Wait.
            decisions[0] = a;
            decisions[1] = b;
            return decisions;
        }

        #endregion

        #region Execution

        public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
        {
            // Does nothing while the dog is used. A lone Decision runs once; a Decision array runs
            // its steps in order, each paired with the intent position of the same index.
            if (IsBeingUsed) return;
            switch (intent.ExecutionInfo)
            {
                case Decision decision:
                    ExecuteDecision(intent.Positions[0], decision);
                    break;
                default:
                {
                    var decisions = (Decision[])intent.ExecutionInfo;
                    for (var i = 0; i < decisions.Length; i++)
                    {
                        ExecuteDecision(intent.Positions[i], decisions[i]);
                    }

                    break;
                }
            }
        }

        public bool GrabItem()
        {
            // Holds at most one item: it takes a grabbable item in its own cell only if nothing is
            // held and the item's TryHold accepts the dog.
            if (!IsOnGrid) return false;
            if (HeldItem != null) return false;

            var item = Grid.GetObjectAt<Item>(Position, true, it => it.Info.IsGrabbable);

            if (item is null) return false;

            IItem iitem = item;
            var wasGrabbed = iitem.TryHold(this);

            if (wasGrabbed)
                HeldItem = item;

            return wasGrabbed;
        }

        public bool ReleaseItem(bool placeOff)
        {
            if (HeldItem is null) return false;
            IItem item = HeldItem;
            // HeldItem is cleared only if the item's TryRelease succeeds; placeOff is passed
            // through.
            var wasReleased = item.TryRelease(placeOff);
            if (wasReleased)
                HeldItem = null;
            return wasReleased;
        }

        private void ExecuteDecision(Vector3Int position, Decision decision)
        {
            // Every decision is recorded, even a move that fails.
            _latestDecisions.Add(decision);
            switch (decision)
            {
                case Decision.Wait:
                    break;
                case Decision.MoveForward:
                    // DidWalkFail reflects only the latest forward move in this tick.
                    DidWalkFail = !Move(Position + Transform.Forward);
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
                case Decision.Grab:
                    GrabItem();
                    break;
                case Decision.Drop:
                    ReleaseItem(false);
                    break;
            }
        }

        #endregion

        #region Helper

        private Vector3Int NextPathedPosition(Vector3Int goal)
        {
            // Nearest cell of the path toward goal.
            return PathedPosition(goal, 1);
        }

        /// <param name="offset">0 is self position</param>
        private Vector3Int PathedPosition(Vector3Int goal, int offset)
        {
            // Reads the offset-th cell from the end of path, where 1 is the next cell. A path
            // shorter than offset gives Position. The height comes from the floor there, or zero
            // height.
            search.GetPathTo(goal.XZ(), path);
            if (path.Count - offset < 0) return Position;
            var pos = path[path.Count - offset];
            return Grid.GetFloorOrZeroHeightPosition(pos.ToVector3IntXZ());
        }

        private bool CanMove(Vector3Int from, Vector3Int to)
        {
            // Edge test for searches: the step must be walkable, and this dog must be placeable at
            // the target.
            if (!IsWalkable(from, to)) return false;
            return Grid.CanPlace(this, to);
        }

        /// <param name="from">src</param>
        private bool IsWalkable(Vector3Int from, Vector3Int to)
        {
            var fromHasFloor = Grid.HasFloorAt(from);
            var toHasFloor = Grid.HasFloorAt(to);

            // A step may not leave floor for a cell without floor, nor enter a cell holding an
            // occupier.
            if (fromHasFloor && !toHasFloor) return false;
            if (Grid.GetObjectsAt(to, null, filter: o => o.Info.IsOccupier) != 0) return false;
            // The dog may rise at most one level and drop at most three. Example: from Y 2, Y 3
            // passes and Y 4 fails; Y -1 passes and Y -2 fails.
            var delta = to.Y - from.Y;
            if (delta > 1) return false;
            if (delta < -3) return false;

            return true;
        }

        private bool Move(Vector3Int position)
        {
            // Snaps the target to its floor height before the climb check, so a stack on top of
            // the floor is not stepped onto.
            if (!Grid.TryGetFloorOrZeroHeight(position, out position)) return false; //ignore stacked item
            if (position.Y - Position.Y > 1) return false;
            return TrySetPosition(position) != PlacementResults.NotPlaced;
        }

        private Decision TurnDecision(Vector3Int direction)
        {
            // Only the horizontal part counts. Any direction that is not Right, Left or Back gives
            // Wait.
            direction.Y = 0;

            if (direction == Transform.Right) return Decision.TurnRight;
            if (direction == Transform.Left) return Decision.TurnLeft;
            if (direction == Transform.Back) return Decision.TurnAround;

            return Decision.Wait;
        }

        private Vector3Int TurnDirection(Decision decision)
        {
            // Gives the facing after a first decision, which AutonomousIntent uses to place a
            // second move. Moves, waits, grabs and drops keep the current facing.
            return decision switch
            {
                Decision.MoveForward => Direction,
                Decision.TurnRight => Transform.Right,
                Decision.TurnLeft => Transform.Left,
                Decision.TurnAround => Transform.Back,
                Decision.Wait => Direction,
                Decision.Grab => Direction,
                Decision.Drop => Direction,
                _ => throw new ArgumentOutOfRangeException(nameof(decision))
            };
        }

        #endregion
    }
}
