/*
 * A grid creature that, when not stunned, either eats an adjacent flower, steps one cell in a
 * random direction, or spits at the cell ahead. AutonomousIntent stores the chosen Decision in the
 * intent's ExecutionInfo, and ExecuteIntent casts it back and acts on it. Stun and silence are
 * countdowns that each Reset lowers by one. A stun blocks every intent the creature makes on its
 * own, while a silence only blocks spitting. Once fed, its spit grows planted seeds, silences
 * other salamanders and puts out fire, where before it placed fire.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.NPCs
{
    // Gets Stunned
    public class SalamanderItem : Item
    {
        /// <summary>
        /// Counted in Reset calls, since each Reset lowers RemainingStun by one.
        /// </summary>
        private const int SlashStunDuration = 90;
        /// <summary>
        /// Used only when no flower is adjacent: a roll below this moves, and any other roll tries
        /// to spit.
        /// </summary>
        private const float ChanceToMove = 0.75f;
        private const int SilenceDuration = 240;

        [JsonProperty]
        public int RemainingStun;
        [JsonProperty]
        public int RemainingSilence;
        [JsonProperty]
        public bool HasBeenFed;

        /// <summary>
        /// When set, a salamander that is not stunned skips its own choice and emits
        /// DecisionOverride at its own position, with NeverConflict added to its base priority.
        /// </summary>
        [NonSerialized]
        public bool IsDecisionOverriden = false;

        [NonSerialized]
        public Decision DecisionOverride;

        /// <summary>
        /// Travels inside Intent.ExecutionInfo between AutonomousIntent and ExecuteIntent. Wait is
        /// only produced through DecisionOverride.
        /// </summary>
        public enum Decision
        {
            Wait,
            Eat,
            Move,
            Spit
        };

        /// <summary>
        /// Per-tick results that Reset clears and ExecuteIntent sets.
        /// </summary>
        public bool DidWalkFail;
        public bool DidSpit;

        public override void Reset()
        {
            base.Reset();
            DidWalkFail = false;
            DidSpit = false;

            // Math.Max keeps expired countdowns at zero, so a stun of 1 becomes 0 and then stays
            // 0.
            RemainingStun = Math.Max(RemainingStun - 1, 0);
            RemainingSilence = Math.Max(RemainingSilence - 1, 0);
        }

        /// <summary>
        /// The source is always notified, even when the new stun is shorter and has no effect.
        /// Unlike Silence, there is no null check on source here.
        /// </summary>
        public void Stun(Character source, int duration)
        {
            source.StunnedOther(this);

            // A shorter stun never cuts a longer one, so with 100 remaining, a 90-tick stun leaves
            // it at 100.
            if (RemainingStun > duration)
                return;

            RemainingStun = duration;
        }

        public void Silence(Character source, int duration)
        {
            // The null-conditional call lets Spit silence another salamander with no character
            // credited.
            source?.Silenced(this);

            if (RemainingSilence > duration)
                return;

            RemainingSilence = duration;
        }

        /// <summary>
        /// The apple is reported at the feeder's position, not the apple's. HasBeenFed is set
        /// permanently, since nothing here clears it.
        /// </summary>
        public void Feed(Character source, AppleItem apple)
        {
            source.Fed(this);
            source.DestroyedObject(apple, source.Position);
            apple.Destroy();

            HasBeenFed = true;
        }
        public override CharacterIntent GetUseIntentGrid(Character user)
        {
            var intent = Intent.GetCharacterIntent(user);
            intent.GridItemUseTarget = Position;
            return intent;
        }

        protected override Intent AutonomousIntent()
        {
            // A stunned salamander makes no intent of its own, not even the override.
            if (RemainingStun > 0)
                return null;

            if (IsDecisionOverriden)
            {
                // The target is its own position, so ExecuteIntent will not turn it.
                var intent = Intent.GetIntent(this, this.Info.BasePriority + IntentPriority.NeverConflict,
                    this.Position);
                intent.ExecutionInfo = DecisionOverride;
                return intent;
            }


            // The pooled list is given back when the using block ends, including on the early
            // returns below.
            using (var adjacentFlowers = PooledList<FlowerItem>.Acquire())
            {
                Intent toReturn = null;
                FindAdjacentFlowers(adjacentFlowers.List);
                if (adjacentFlowers.List.Count != 0)
                {
                    // Picks uniformly among the up to four flowers found next to it.
                    var flower = adjacentFlowers.List[Random.Next(adjacentFlowers.List.Count)];
                    toReturn = Intent.GetIntent(this, this.Info.BasePriority + Constants.IntentPriority.Normal,
                        flower.Position);
                    toReturn.ExecutionInfo = Decision.Eat;
                }
                else
                {
                    var chance = Random.NextDouble();
                    if (chance < ChanceToMove)
                    {
                        // The target height is snapped to the floor. If that fails, this tick
                        // yields no intent rather than trying another direction.
                        var targetPosition = Position + RandomUtils.Pick(Vector3Int.UnitDirectionsXZ).Value;

                        if (!Grid.TryGetFloorOrZeroHeight(targetPosition, out targetPosition))
                            return null;

                        toReturn = Intent.GetIntent(this, this.Info.BasePriority, targetPosition);
                        toReturn.ExecutionInfo = Decision.Move;
                    }
                    else
                    {
                        // A silenced salamander that rolled a spit does nothing this tick; it does
                        // not fall back to moving.
                        if (RemainingSilence > 0)
                            return null;

                        var spitPosition = Position + Direction;
                        if (!Grid.TryGetFloorOrZeroHeight(spitPosition, out spitPosition))
                            return null;

                        // A fed salamander's spit is raised to High priority.
                        var priority = this.Info.BasePriority + (HasBeenFed ? Constants.IntentPriority.High : Constants.IntentPriority.Normal);
                        toReturn = Intent.GetIntent(this, priority, spitPosition);
                        toReturn.ExecutionInfo = Decision.Spit;
                    }
                }

                return toReturn;
            }
        }



        public override void ExecuteIntent(Intent intent, List<GridObject> toRecalculate)
        {
            // Only the XZ offset decides facing, so a target straight above or below causes no
            // turn.
            if (intent.Positions[0].XZ() != Position.XZ())
            {
                TrySetDirection(intent.Positions[0] - Position);
            }

            // ExecutionInfo must hold a Decision here; any other value makes the cast throw.
            var decision = (Decision)intent.ExecutionInfo;
            switch (decision)
            {
                case Decision.Wait:
                    break;
                case Decision.Eat:
                    EatFlower(intent.Positions[0]);
                    break;
                case Decision.Move:
                    this.DidWalkFail = !Move(intent.Positions[0]);
                    break;
                case Decision.Spit:
                    DidSpit = Spit(intent.Positions[0]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(decision));
            }
        }

        /// <summary>
        /// Adds each flower found in the four XZ neighbours to the caller's list. AutonomousIntent
        /// reads the list's count, not the returned value.
        /// </summary>
        private int FindAdjacentFlowers(List<FlowerItem> adjacentFlowers)
        {
            var adjacentFlowerCount = 0;
            foreach (var direction in Vector3Int.UnitDirectionsXZ)
            {
                var position = Position + direction;
                var flower = Grid.GetObjectAt<FlowerItem>(position);
                if (flower == null) continue;
                adjacentFlowers.Add(flower);
                adjacentFlowerCount++;
            }

            return adjacentFlowerCount;
        }



        private void EatFlower(Vector3Int position)
        {
            // The flower is fetched again at execution, since it may be gone by now; in that case
            // nothing happens.
            var flower = Grid.GetObjectAt<FlowerItem>(position, true);
            if (flower == null) return;
            flower.Destroy();
        }

        private bool Move(Vector3Int position)
        {
            // Climbing more than one level is refused, but drops of any size are allowed. From Y
            // 2, a target at Y 4 fails while Y 3 or Y 0 proceed.
            if ((position.Y - Position.Y) > 1)
                return false;

            return TrySetPosition(position) != PlacementResults.NotPlaced;
        }

        private bool Spit(Vector3Int position)
        {
            // Before feeding, a spit places a new fire, and success depends only on whether the
            // grid placed it.
            if (!this.HasBeenFed)
            {
                var fire = new FireItem();
                return Grid.PlaceOn(fire, position) != PlacementResults.NotPlaced;
            }

            using (var pool = PooledList<Item>.Acquire())
            {
                // After feeding, the spit acts on every item at the target. It reports success
                // even when nothing there reacts.
                this.Grid.GetObjectsAt<Item>(position, pool.List, true);
                foreach (var item in pool.List)
                {
                    if (item is PlantedFlowerSeedItem seed)
                    {
                        seed.Grow();
                    }
                    else if (item is SalamanderItem salamander)
                    {
                        // silenced
                        salamander.Silence(null, SilenceDuration);
                    }
                    else if (item is FireItem fire)
                    {
                        // Intensity is zeroed before Destroy.
                        fire.Intensity = 0;
                        fire.Destroy();
                    }
                }

                return true;
            }
        }

        public override bool OnSlashed(GridObject source, Character causer)
        {
            // The slasher is credited with the stun. It always counts as handled.
            Stun(causer, SlashStunDuration);
            return true;
        }

        // When a water effect hits a Salamander, they get silenced
        public override bool OnSplashed(GridObject source, Character causer)
        {
            // The base handling runs first, then the silence is applied.
            base.OnSplashed(source, causer);
            Silence(causer, SilenceDuration);
            return true;
        }
    }
}
