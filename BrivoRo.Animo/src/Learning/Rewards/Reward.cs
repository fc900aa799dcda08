/*
 * Defines the fixed catalogue of reward kinds used when training agents. Each entry pairs display
 * text and a default scale with an Evaluate predicate that decides, for one character and one
 * simulation event, whether that reward fires. Some entries also have a TargetFilter that limits
 * which object types can be chosen as their target. Entries are built once in static initializers,
 * indexed by Id into a dictionary and fetched through GetReward, with Empty kept apart for
 * RewardIds.None. Every predicate in AllRewards first requires the event's Causer to be the judged
 * character, so events caused by anyone else never pay out.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Simulation.Events;

namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// Instances can only be made inside this class, through the private constructor and object
    /// initializers, and every property has a private setter, so entries cannot be changed from
    /// outside once static initialization is done.
    /// </summary>
    public class Reward
    {
        /// <summary>
        /// Placeholder that GetReward returns for RewardIds.None. It is not part of AllRewards, has
        /// a scale of 0, and has no TargetFilter, so IsTargetable is false. Its Evaluate is never
        /// set and stays null.
        /// </summary>
        public static readonly Reward Empty = new Reward() { Id = RewardIds.None, DefaultScale = 0, Label = "select action" };

        /// <summary>
        /// Entries that do not set DefaultScale keep the property's initializer value of 1. Entries
        /// with no TargetFilter are the ones whose Evaluate never reads the targetTypeId argument.
        /// </summary>
        public static readonly Reward[] AllRewards = new Reward[]
        {
            new Reward()
            {
                Id = RewardIds.GotCloser,
                DefaultScale = 5,
                Label = "moving closer to",
                TargetFilter = (ObjectInfo it)=>true,
                Description = "The Agent gets feedback each turn it moves closer to the nearest target.",
                Tip = "An Agent that loves this might learn to move back and forth forever to get this reward unless you make it fear for moving away or staying alive.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Only the character's own step counts, and any other event kind or causer
                    // returns false before any grid search is done.
                    if (simEvent.Causer != character) return false;
                    if (!simEvent.Is(EventIds.MovedSelf)) return false;

                    // The event's vector data is used as the position the character stepped from,
                    // while character.Position already holds where it stepped to.
                    var previousPos = simEvent.VectorData;
                    // The nearest target is looked up separately from each position, so the two
                    // distances can refer to different objects of the target type.
                    var previousClosest = character.Grid.FindClosestAt(previousPos, targetTypeId, character);

                    // If no object of the target type is found from either position, there is
                    // nothing to measure and the reward does not fire.
                    if (previousClosest == null) return false;
                    var currentPos = character.Position;
                    var currentClosest = character.Grid.FindClosestAt(currentPos, targetTypeId, character);
                    if (currentClosest == null) return false;

                    // Squared lengths keep the same order as true distances, so no square root is
                    // needed. Example: the nearest target is 3 tiles east before the step (9) and
                    // 2 tiles east after it (4); 4 < 9 gives true. Equal distances give false.
                    var previousDist = (previousClosest.Position - previousPos).SqrMagnitude;
                    var currentDist = (currentClosest.Position - currentPos).SqrMagnitude;
                    return currentDist < previousDist;
                }
            },
            new Reward()
            {
                Id = RewardIds.GotFarther,
                DefaultScale = 5,
                Label = "moving away from",
                TargetFilter = (ObjectInfo it)=>true,
                Description = "The Agent gets feedback each turn it moves farther from the nearest target.",
                Tip = "The Agent that loves this might learn to move back and forth forever to get this reward unless you make it fear moving closer or staying alive.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    if (simEvent.Causer != character) return false;
                    if (!simEvent.Is(EventIds.MovedSelf)) return false;

                    var previousPos = simEvent.VectorData;
                    var previousClosest = character.Grid.FindClosestAt(previousPos, targetTypeId, character);
                    if (previousClosest == null) return false;

                    var currentPos = character.Position;
                    var currentClosest = character.Grid.FindClosestAt(currentPos, targetTypeId, character);
                    if (currentClosest == null) return false;

                    var previousDist = (previousClosest.Position - previousPos).SqrMagnitude;
                    var currentDist = (currentClosest.Position - currentPos).SqrMagnitude;

                    // This is the closer-to test with the comparison reversed. Example: 4 before
                    // and 9 after gives true, and equal distances again give false.
                    return currentDist > previousDist;
                }
            },
            new Reward()
            {
                Id = RewardIds.UseItemOnAgent,
                DefaultScale = 15,
                Label = "using this item on an Agent",
                TargetFilter = (ObjectInfo it)=>it.IsUsableWhileHeld,
                Description = "The Agent gets the turn that it uses an item on another agent.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    if (simEvent.Causer != character) return false;
                    if (!simEvent.Is(EventIds.Used)) return false;
                    // Source is compared by type with the chosen target. A null Source makes the
                    // null-conditional result null, which never equals a type id, so the check
                    // returns false.
                    if (simEvent.Source?.TypeId != targetTypeId) return false;

                    // check to see whether a character was in front
                    var facingTilePos = character.Position + character.Direction;

                    // The test is only whether some Character occupies the single tile one step
                    // along Direction. The effect of the used item on that character is not
                    // examined.
                    var targetChar = character.Grid.GetObjectAt<Character>(facingTilePos, false);

                    return targetChar != null;
                }
            },
            new Reward()
            {
                Id = RewardIds.MoveCloserToOtherAgents,
                DefaultScale = 0,
                Label = "moving closer to other Agents",
                Description = "The Agent gets feedback each turn it moves closer to the nearest other agent.",
                Tip = "An Agent that loves this might learn to move back and forth forever to get this reward unless you make it fear for moving away or staying alive.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // This entry sets its default scale to 0, the same as Empty, and it has no
                    // TargetFilter.
                    if (simEvent.Causer != character) return false;
                    if (!simEvent.Is(EventIds.MovedSelf)) return false;

                    var previousPos = simEvent.VectorData;
                    // The agent itself is left out of the search for the nearest other agent.
                    var previousClosest = character.Grid.FindClosestAt(previousPos, TypeIds.Character, character);
                    if (previousClosest == null) return false;

                    var currentPos = character.Position;
                    var currentClosest = character.Grid.FindClosestAt(currentPos, TypeIds.Character, character);
                    if (currentClosest == null) return false;

                    // The targetTypeId argument is not read here; TypeIds.Character is always
                    // searched. Example: 16 before the step and 9 after gives true.
                    var previousDist = (previousClosest.Position - previousPos).SqrMagnitude;
                    var currentDist = (currentClosest.Position - currentPos).SqrMagnitude;
                    return currentDist < previousDist;
                }
            },
            new Reward()
            {
                Id = RewardIds.GotHigher,
                Label = "climbing higher",
                Description = "The Agent gets feedback each turn it climbs higher.",
                Tip = "An Agent that loves this might learn to climb up and down forever to get this reward unless you make it fear climbing down or staying alive.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    if (simEvent.Causer != character) return false;
                    if (!simEvent.Is(EventIds.MovedSelf)) return false;

                    var previousPos = simEvent.VectorData;
                    // Only the Y coordinate before and after the step is compared, so horizontal
                    // distance plays no part. Example: Y 2 to 3 gives true, while Y 2 to 2 gives
                    // false.
                    return character.Position.Y > previousPos.Y;
                }
            },
            new Reward()
            {
                Id = RewardIds.GotLower,
                Label = "going down below",
                Description = "The Agent gets feedback each turn it climbs higher.",
                Tip = "An Agent that loves this might learn to climb up and down forever to get this reward unless you make it fear climbing up or staying alive.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    if (simEvent.Causer != character) return false;
                    if (!simEvent.Is(EventIds.MovedSelf)) return false;

                    var previousPos = simEvent.VectorData;
                    // The climbing test with the comparison reversed. Example: Y 3 to 2 gives
                    // true, while an unchanged Y gives false.
                    return character.Position.Y < previousPos.Y;
                }
            },
            new Reward()
            {
                Id = RewardIds.FellInDeepWater,
                DefaultScale = -10,
                Label = "falling into Deep Water",
                Description = "The Agent gets feedback every time it dies.",
                Tip = "An Agent that fears this may learn to avoid falling off the edge, but could become paralyzed with fear if it dies too much during training.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Fires on the FellInDeepWater event caused by this character. Its default
                    // scale of -10 makes it a negative reward unless rescaled.
                    return simEvent.Causer == character && simEvent.Is(EventIds.FellInDeepWater);
                }
            },
            new Reward()
            {
                Id = RewardIds.Held,
                Label = "holding on to",
                TargetFilter = (ObjectInfo info)=>info.IsGrabbable,
                Description = "The Agent gets feedback each turn it is holding the target item.",
                Tip = "An Agent that loves this too much might have difficulty learning do other things because it gets so much positive feedback every turn from holding the item.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Checked on every TurnPassed, so it fires once per turn for as long as the
                    // held item's type matches. With nothing held, HeldItem?.TypeId is null and
                    // never equals the target.
                    return simEvent.Causer == character && simEvent.Is(EventIds.TurnPassed) && character.HeldItem?.TypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.Used,
                TargetFilter = (ObjectInfo info)=>info.IsUsableWhileHeld || info.IsUsableOnGrid,
                Label = "using",
                Description = "The Agent gets feedback each turn it is uses the target item.",
                Tip = "This reward applies even if using the item did not have any effect.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Matches the type of ItemUsedThisTurn rather than a field of the event, so it
                    // depends on that property already being set when the Used event is judged.
                    return simEvent.Causer == character && simEvent.Is(EventIds.Used) && character.ItemUsedThisTurn?.TypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.DestroyedObject,
                Label = "destroying",
                TargetFilter = (ObjectInfo info)=>info.IsDestructible,
                Description = "The Agent gets feedback every time it destroys the target item.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Matches the event's TargetTypeId against the chosen target, which
                    // TargetFilter restricts to destructible types.
                    return simEvent.Causer == character && simEvent.Is(EventIds.DestroyedObject) && simEvent.TargetTypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.DestroyedBlock,
                Label = "destroying a block",
                TargetFilter = (ObjectInfo info)=>info.IsDestructible,
                Description = "The Agent gets feedback every time it destroys the target item.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Only the causer and the event kind are checked, so the targetTypeId argument
                    // does not change the result.
                    return simEvent.Causer == character && simEvent.Is(EventIds.DestroyedBlock);
                }
            },
            new Reward()
            {
                Id = RewardIds.SteppedOnto,
                Label = "stepping onto",
                TargetFilter = (ObjectInfo info)=>!info.IsOccupier,
                Description = "The Agent gets feedback every time it stands on the target item.",
                Tip="An agent that loves this too much might learn to never move off a block that has the target item.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Matched against the item stepped onto, which the event carries as its target.
                    return simEvent.Causer == character && simEvent.Is(EventIds.SteppedOnto) && simEvent.TargetTypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.StoodOn,
                Label = "standing on",
                TargetFilter = (ObjectInfo info)=>!info.IsOccupier,
                Description = "The Agent gets feedback every time it stands on the target item.",
                Tip="An agent that loves this too much might learn to never move off a block that has the target item.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Evaluated on every TurnPassed, so unlike stepping onto, it fires each turn
                    // that GetObjectAt finds an object of the target type at the character's own
                    // position.
                    return simEvent.Causer == character && simEvent.Is(EventIds.TurnPassed) && character.Grid.GetObjectAt(character.Position, true, targetTypeId) != null;
                }
            },
            new Reward()
            {
                Id = RewardIds.Collected,
                Label = "collecting",
                TargetFilter = (ObjectInfo info)=>info.TypeId == TypeIds.Crystal,
                Description = "The Agent gets feedback every time it collects the target item by walking on to the same block as the item.",
                Tip="Crystals can be collected, but not every item can be collected.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Same shape as stepping onto, but keyed to the Collected event. TargetFilter
                    // allows only Crystal as a target.
                    return simEvent.Causer == character && simEvent.Is(EventIds.Collected) && simEvent.TargetTypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.StunnedOther,
                Label = "stunning other agents",
                Description = "The Agent gets feedback every time it stuns another Agent.",
                Tip = "This happens when this Agent uses the Axe on another Agent.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Fires for the agent doing the stunning. The agent that gets stunned is
                    // scored separately through IsStunned on its own turns.
                    return simEvent.Causer == character && simEvent.Is(EventIds.StunnedOther);
                }
            },
            new Reward()
            {
                Id = RewardIds.IsStunned,
                DefaultScale = -2,
                Label = "being stunned",
                Description = "The Agent gets feedback every turn that it is stunned.",
                Tip = "This happens when another Agent uses the Axe on this Agent. An Agent that fears this may avoid other Agents.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Fires on each TurnPassed while IsStunned is true, so a stun that lasts
                    // several turns triggers it once per turn. Its default scale is -2.
                    return simEvent.Causer == character && simEvent.Is(EventIds.TurnPassed) && character.IsStunned;
                }
            },
            new Reward()
            {
                Id = RewardIds.SpendingTime,
                Label = "spending time",
                Description = "The Agent gets feedback every turn that the simulation is running.",
                Tip = "An Agent that fears this may try to do things faster, but may also walk into deep water on purpose. An Agent that loves this may try make the simulation last longer.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Fires on every TurnPassed event caused by this character, with no other
                    // condition.
                    return simEvent.Causer == character && simEvent.Is(EventIds.TurnPassed);
                }
            },
            new Reward()
            {
                Id = RewardIds.Created,
                Label = "creating",
                TargetFilter = (ObjectInfo info)=>true,
                Description = "The Agent gets feedback every time it creates the target item.",
                Tip = "The Block Maker allows agents to create blocks.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // TargetFilter accepts any type, so the match rests entirely on the event's
                    // TargetTypeId.
                    return simEvent.Causer == character && simEvent.Is(EventIds.Created) && targetTypeId == simEvent.TargetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.CreatedBlock,
                Label = "making blocks",
                TargetFilter = (ObjectInfo info)=>info.TypeId == TypeIds.BlockMaker,
                Description = "The Agent gets feedback every time it creates the target item.",
                Tip = "The Block Maker allows agents to create blocks.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Only the causer and the event kind are checked. TargetFilter limits the
                    // target choice to BlockMaker, but the argument itself does not affect the
                    // result.
                    return simEvent.Causer == character && simEvent.Is(EventIds.CreatedBlock);
                }
            },
            new Reward()
            {
                Id = RewardIds.StayedOnSameBlock,
                Label = "staying on the same block",
                Description = "The Agent gets feedback each turn it stays on the same block.",
                Tip = "An Agent that fears this will move around more between blocks, but may become distracted from its other tasks.",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Relies on the simulation raising StayedOnSameBlock; no positions are
                    // compared here.
                    return simEvent.Causer == character && simEvent.Is(EventIds.StayedOnSameBlock);
                }
            },
            new Reward()
            {
                Id = RewardIds.Planted,
                Label = "planting",
                TargetFilter = (ObjectInfo info)=>info.TypeId == TypeIds.FlowerSeed || info.TypeId == TypeIds.Apple,
                Description = "The Agent gets feedback each time it plants a tree or flower.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Matched against the planted item, which the event carries as its target.
                    return simEvent.Causer == character && simEvent.Is(EventIds.Planted) && simEvent.TargetTypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.Ignited,
                Label = "igniting",
                TargetFilter = (ObjectInfo info)=>info.CanBurn,
                Description = "The Agent gets feedback each time it sets something on fire.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Matches the event's TargetTypeId, with TargetFilter limiting the choice to
                    // types whose CanBurn is true.
                    return simEvent.Causer == character && simEvent.Is(EventIds.Ignited) && simEvent.TargetTypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.HitWithBat,
                Label = "hitting this with a bat:",
                TargetFilter = Everything,
                Description = "The Agent gets feedback each time it hits something with a bat.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // TargetFilter is the Everything method group, which accepts every type. The
                    // match uses the event's TargetTypeId.
                    return simEvent.Causer == character && simEvent.Is(EventIds.HitWithBat) && simEvent.TargetTypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.SprayedWaterOn,
                Label = "spraying water on",
                TargetFilter = Everything,
                Description = "The Agent gets feedback each time it sprays water on something.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Uses the same matching as the bat reward, keyed to SprayedWaterOn.
                    return simEvent.Causer == character && simEvent.Is(EventIds.SprayedWaterOn) && simEvent.TargetTypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.Kicked,
                Label = "kicking",
                TargetFilter = (ObjectInfo info)=>info.TypeId == TypeIds.Ball,
                Description = "The Agent gets feedback each time it kicks something in front of it.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Unlike the hit rewards, the kicked type is read from ItemUsedThisTurn, not
                    // from the event's target.
                    return simEvent.Causer == character && simEvent.Is(EventIds.Kicked) && character.ItemUsedThisTurn?.TypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.Threw,
                Label = "throwing",
                TargetFilter = (ObjectInfo info)=>info.TypeId == TypeIds.Ball || info.TypeId == TypeIds.SmallSnowball,
                Description = "The Agent gets feedback each time it throws something that it is holding.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Uses the same matching as kicking, keyed to Threw. TargetFilter allows Ball
                    // and SmallSnowball.
                    return simEvent.Causer == character && simEvent.Is(EventIds.Threw) && character.ItemUsedThisTurn?.TypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.HitWithBall,
                Label = "hitting this with a ball:",
                TargetFilter = Everything,
                Description = "The Agent gets feedback each time it hits something with a ball.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Listens for HitWithProjectile from a ball used this turn and matches what it
                    // hit against the target type.
                    return simEvent.Causer == character && simEvent.Is(EventIds.HitWithProjectile)
                    && character.ItemUsedThisTurn?.TypeId == TypeIds.Ball && simEvent.TargetTypeId == targetTypeId;
                }
            },
            new Reward()
            {
                Id = RewardIds.Hurt,
                Label = "hurting",
                TargetFilter = (ObjectInfo info)=>info.TypeId == TypeIds.Character || info.ItemType == ItemTypes.NPC,
                Description = "The Agent gets feedback each time it damages another agent.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Only the causer and the event kind are checked. The target chosen through
                    // TargetFilter (a Character or an NPC item) does not change the result.
                    return simEvent.Causer == character && simEvent.Is(EventIds.Hurt);
                }
            },
            new Reward()
            {
                Id = RewardIds.PushFail,
                Label = "failing to push",
                TargetFilter = (ObjectInfo info)=>info.TypeId == TypeIds.LargeSnowball,
                                                Description = "The Agent gets feedback each time it's blocked from pushing a snowball.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Only the causer and PushFailed are checked. TargetFilter offers
                    // LargeSnowball as the sole target, but the argument does not affect the
                    // result.
                    return simEvent.Causer == character && simEvent.Is(EventIds.PushFailed);
                }
            },
            new Reward()
            {
                Id = RewardIds.HitWithSnowball,
                Label = "hitting this with a Small Snowball:",
                TargetFilter = Everything,
                Description = "The Agent gets feedback each time it hits something with a small snowball.",
                Tip = "",
                Evaluate = (Character character, SimulationEvent simEvent, TypeIds targetTypeId) =>
                {
                    // Unlike the ball reward, this listens for a dedicated HitWithSnowball event.
                    // It still requires the used item to be a SmallSnowball and the event's
                    // TargetTypeId to match.
                    return simEvent.Causer == character
                    && simEvent.Is(EventIds.HitWithSnowball)
                    && character.ItemUsedThisTurn?.TypeId == TypeIds.SmallSnowball && simEvent.TargetTypeId == targetTypeId;
                }
            },
        };

        /// <summary>
        /// Declared after AllRewards because static field initializers run in text order, and this
        /// one reads the array. ToDictionary throws on a duplicate key, which would fail the type's
        /// static initialization, so every entry needs a distinct Id. Empty is not in the array, so
        /// None is not a key.
        /// </summary>
        static readonly Dictionary<RewardIds,Reward> RewardsById = AllRewards.ToDictionary(it => it.Id);

        /// <summary>
        /// True for entries that define a TargetFilter. For the rest, the targetTypeId passed to
        /// Evaluate has no effect, and Empty is never targetable.
        /// </summary>
        public bool IsTargetable => TargetFilter != null;

        // declare default properties
        public int DefaultScale { get; private set; } = 1;

        // declare properties
        public RewardIds Id { get; private set; }
        public string Label { get; private set; }
        /// <summary>
        /// When set, decides which object types may be picked as this reward's target. Null marks
        /// the reward as not targetable.
        /// </summary>
        public Predicate<ObjectInfo> TargetFilter { get; private set; }
        /// <summary>
        /// Called with the judged character, the event and the chosen target type. Every entry in
        /// AllRewards sets it; only Empty leaves it null.
        /// </summary>
        public EvaluateFunction Evaluate { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Left null where an initializer omits it and set to an empty string in several entries,
        /// so both forms occur for "no tip".
        /// </summary>
        public string Tip { get; private set; }

        private Reward()
        {
        }

        /// <summary>
        /// A named predicate that accepts any object type, shared by several targetable entries.
        /// Because it is a static method, the initializers above can use it regardless of field
        /// order.
        /// </summary>
        private static bool Everything(ObjectInfo a) => true;

        /// <summary>
        /// Returns Empty for RewardIds.None, the matching catalogue entry otherwise, and null for
        /// an id that has no entry, since TryGetValue leaves reward at its default.
        /// </summary>
        public static Reward GetReward(RewardIds functionId)
        {
            // Empty is not stored in RewardsById, so None has to be answered before the dictionary
            // lookup.
            if (functionId == Empty.Id) return Empty;
            RewardsById.TryGetValue(functionId, out var reward);
            return reward;
        }
    }
}
