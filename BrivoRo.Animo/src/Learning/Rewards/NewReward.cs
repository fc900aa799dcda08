/*
 * Describes one reward rule (an amount, a source, an interaction and an optional target) and
 * decides whether a character's pending simulation events satisfy it. The serialized members are
 * linked through their setters. Changing Source clears the interaction and the target, and
 * changing the interaction clears the target, so they must be assigned in the order Source,
 * InteractionId or Interaction, then Target. Evaluate(Character) walks the grid's pending events
 * caused by that character and hands each one to Evaluate(Character, SimulationEvent). That method
 * checks IsValid, then dispatches on the runtime interaction type and its Id to one private
 * predicate. Each predicate matches the event id, then compares the event's source, target,
 * position or ground with the rule's Source and Target, sometimes querying the grid.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Objects.NPCs;
using BrivoRo.Animo.Simulation;
using BrivoRo.Animo.Simulation.Events;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// Only members marked JsonProperty are serialized: RewardAmount, Source, InteractionId and
    /// Target. Scale and Interaction are derived from them. Json.NET sets properties in the order
    /// the document lists them, and the Source and InteractionId setters clear later members, so a
    /// document that sets Source after InteractionId or Target loses those values. Being a struct,
    /// a copy taken before a setter runs keeps its old values.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct NewReward : IEquatable<NewReward>
    {
        /// <summary>
        /// Scale is this value cast to int, and IsValid rejects RewardAmounts.None.
        /// </summary>
        [JsonProperty]
        public RewardAmounts RewardAmount { get; set; }

        /// <summary>
        /// Backing field for Source, so that its setter can clear the members that depend on it.
        /// </summary>
        private RewardSource source;

        /// <summary>
        /// Assigning Source, even to the same value, clears InteractionId and Target, because an
        /// interaction id is only resolved against this source's SupportedInteractions.
        /// </summary>
        [JsonProperty]
        public RewardSource Source
        {
            get => source;
            set
            {
                source = value;
                // InteractionId's own setter also clears Target, so Target ends up null by either
                // route.
                InteractionId = null;
                Target = null;
            }
        }
        /// <summary>
        /// Nullable id resolved against Source.SupportedInteractions. Null means no interaction has
        /// been chosen, which IsValid rejects.
        /// </summary>
        private int? interactionId;

        /// <summary>
        /// Any assignment, including re-assigning the current value, clears Target, since a target
        /// is chosen for one particular interaction.
        /// </summary>
        [JsonProperty]
        public int? InteractionId
        {
            get => interactionId;
            set
            {
                interactionId = value;
                Target = null;
            }
        }

        /// <summary>
        /// Null means no target. Many predicates switch on Target?.Type, where null falls to the
        /// default case. Others read Target.Value directly, which throws InvalidOperationException
        /// when no target is set.
        /// </summary>
        [JsonProperty]
        public RewardTarget? Target { get; set; }

        /// <summary>
        /// Numeric form of RewardAmount, the enum's underlying value.
        /// </summary>
        public int Scale => (int)RewardAmount;

        /// <summary>
        /// Live view of the interaction. The getter resolves InteractionId through the source's
        /// SupportedInteractions and yields null when that collection is null.
        /// </summary>
        public Interaction Interaction
        {
            get => Source.SupportedInteractions?.Get(InteractionId);
            // Setting null clears the id, and a value the source allows stores its IntId. A value
            // it does not allow reassigns the current InteractionId. That keeps the id but still
            // clears Target through the InteractionId setter.
            set => InteractionId = value == null
                ? (int?)null
                : Source.SupportedInteractions.Allows(value) ? value.IntId : InteractionId;
        }

        /// <summary>
        /// Member-wise equality on the four serialized members. Through Nullable equality, two null
        /// Targets or two null InteractionIds count as equal.
        /// </summary>
        public bool Equals(NewReward other)
        {
            return RewardAmount == other.RewardAmount
                && Source.Equals(other.Source)
                && Target.Equals(other.Target)
                && InteractionId == other.InteractionId;
        }

        /// <summary>
        /// Boxed comparison: anything that is not a NewReward, including null, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is NewReward && Equals((NewReward)obj);
        }

        /// <summary>
        /// Both operators delegate to Equals(NewReward), so they agree with Equals and with
        /// GetHashCode.
        /// </summary>
        public static bool operator ==(NewReward left, NewReward right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(NewReward left, NewReward right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Combines the same four members that Equals compares, so equal rewards hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap instead of throwing on overflow.
            unchecked
            {
                // Each step multiplies the running value by 397 and XORs in the next member. With
                // amount value a, source hash s, target hash t and id hash i, the result is
                // ((a*397 ^ s)*397 ^ t)*397 ^ i. A null Target or InteractionId contributes 0
                // through Nullable.GetHashCode.
                var hashCode = (int)RewardAmount;
                hashCode = (hashCode * 397) ^ Source.GetHashCode();
                hashCode = (hashCode * 397) ^ Target.GetHashCode();
                return (hashCode * 397) ^ InteractionId.GetHashCode();
            }
        }

        /// <summary>
        /// Shows the resolved Interaction rather than the raw id, so an id that cannot be resolved
        /// prints nothing in that slot.
        /// </summary>
        public override string ToString()
        {
            return $"{RewardAmount} - {Source} - {Interaction} - {Target}";
        }

        /// <summary>
        /// The checks run from cheapest to most dependent: amount, source type, id, resolved
        /// interaction, source support, and finally a target when the interaction needs one. An
        /// interaction without HasTarget passes with a null Target.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (RewardAmount == RewardAmounts.None)
                    return false;
                if (Source.Type == RewardSources.None)
                    return false;
                // Rules out an unset id before the Interaction getter is used on the following
                // checks.
                if (InteractionId == null)
                    return false;
                if (Interaction == null)
                    return false;
                // Support is asked of the source separately from the lookup that produced
                // Interaction.
                if (!Source.Supports(Interaction))
                    return false;
                // A target is required only when the interaction declares HasTarget. Its type is
                // not checked here, so each predicate decides what a given target type means and
                // may throw for types it does not handle.
                if (Interaction.HasTarget && Target == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Returns true at the first pending event caused by this character that satisfies the
        /// reward, and skips events caused by others. If a predicate throws, for example
        /// NotSupportedException for an unhandled target type, the exception is logged and the scan
        /// moves on to the next event. An invalid reward returns false without reading the grid.
        /// </summary>
        public bool Evaluate(Character character)
        {
            if (!IsValid)
                return false;

            // The pending list is read in place by index. EvaluateShakeAndMakeApple reads the same
            // list again while this loop is running.
            var pendingEvents = character.Grid.PendingEvents;
            for (var i = 0; i < pendingEvents.Count; i++)
            {
                var e = pendingEvents[i];
                // Reference comparison: only events whose Causer is this exact character count.
                if (e.Causer != character)
                    continue;

                // Catching per event stops one bad event or unsupported rule combination from
                // ending the whole scan. The exception goes to AnimoLogger, and that event is
                // treated as no match.
                try
                {
                    if (Evaluate(character, e))
                        return true;
                }
                catch (Exception ex)
                {
                    AnimoLogger.LogError(ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Checks a single event. IsValid is repeated so that direct callers get the same guard.
        /// The switch first matches the runtime type of Interaction, one generic
        /// Interaction&lt;T&gt; per interaction enum, then its Id, and returns that predicate's
        /// result. Unknown enum types or ids throw NotSupportedException. Many ids share a
        /// predicate: most Destroy ids use EvaluateDestroy, and several pet, hug, play and swing
        /// ids use EvaluateUse.
        /// </summary>
        public bool Evaluate(Character character, SimulationEvent simEvent)
        {
            if (!IsValid)
                return false;

            // Interaction is non-null here because IsValid has just confirmed it.
            switch (Interaction)
            {
                // Movement checks compare the character's own positions, facing or surroundings,
                // mostly on MovedSelf or TurnPassed events.
                case Interaction<MovementInteractions> movement:
                    switch (movement.Id)
                    {
                        case MovementInteractions.MoveTowards:
                            return EvaluateMoveTowards(character, simEvent);
                        case MovementInteractions.MoveAway:
                            return EvaluateMoveAway(character, simEvent);
                        case MovementInteractions.MoveUp:
                            return EvaluateMoveUp(character, simEvent);
                        case MovementInteractions.MoveDown:
                            return EvaluateMoveDown(character, simEvent);
                        case MovementInteractions.StepOn:
                            return EvaluateStepOn(character, simEvent);
                        case MovementInteractions.StepOff:
                            return EvaluateStepOff(character, simEvent);
                        case MovementInteractions.StandingOn:
                            return EvaluateStandingOn(character, simEvent);
                        case MovementInteractions.StandingStill:
                            return EvaluateStandingStill(character, simEvent);
                        case MovementInteractions.BeingCloseTo:
                            return EvaluateBeingCloseTo(character, simEvent);
                        case MovementInteractions.Facing:
                            return EvaluateFacing(character, simEvent);
                        case MovementInteractions.MoveFail:
                            return EvaluateMoveFail(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                // Actions performed by the character itself, such as holding, picking up,
                // dropping, talking and failed attempts.
                case Interaction<ActionInteractions> action:
                    switch (action.Id)
                    {
                        case ActionInteractions.Hold:
                            return EvaluateHold(character, simEvent);
                        case ActionInteractions.Pickup:
                            return EvaluatePickup(character, simEvent);
                        case ActionInteractions.Drop:
                            return EvaluateDrop(character, simEvent);
                        case ActionInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case ActionInteractions.Talk:
                            return EvaluateTalk(character, simEvent);
                        case ActionInteractions.PickupFail:
                            return EvaluatePickupFail(character, simEvent);
                        case ActionInteractions.DropFail:
                            return EvaluateDropFail(character, simEvent);
                        case ActionInteractions.UseFail:
                            return EvaluateUseFail(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<StateInteractions> state:
                    switch (state.Id)
                    {
                        case StateInteractions.BecomeState:
                            return EvaluateBecomeState(character, simEvent);
                        case StateInteractions.BeState:
                            return EvaluateBeState(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                // Hug goes through the generic use check. With a Character source, that check
                // compares the used character's id.
                case Interaction<CharacterInteractions> characterInteraction:
                    switch (characterInteraction.Id)
                    {
                        case CharacterInteractions.Hug:
                            return EvaluateUse(character, simEvent);
                        case CharacterInteractions.CauseOtherAnimoToBecome:
                            return EvaluateCauseOtherAnimoToBecome(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                // The object-specific interaction enums follow. Their Destroy ids route to
                // EvaluateDestroy, which reads Source and Target rather than the enum.
                case Interaction<AppleInteractions> apple:
                    switch (apple.Id)
                    {
                        case AppleInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case AppleInteractions.PlantBeside:
                            return EvaluatePlantBeside(character, simEvent);
                        case AppleInteractions.PlantOn:
                            return EvaluatePlantOn(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<AppleTreeInteractions> appleTree:
                    switch (appleTree.Id)
                    {
                        case AppleTreeInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case AppleTreeInteractions.Shake:
                            return EvaluateShakeAndMakeApple(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<BallInteractions> ball:
                    switch (ball.Id)
                    {
                        case BallInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case BallInteractions.Kick:
                            return EvaluateKick(character, simEvent);
                        case BallInteractions.Throw:
                            return EvaluateThrow(character, simEvent);
                        case BallInteractions.HitTarget:
                            return EvaluateHitWithProjectile(character, simEvent);
                        case BallInteractions.LandOn:
                            return EvaluateLandOn(character, simEvent);
                        case BallInteractions.BounceOn:
                            return EvaluateBounceOn(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<CrystalInteractions> crystal:
                    switch (crystal.Id)
                    {
                        case CrystalInteractions.Collect:
                            return EvaluateCollect(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<FlowerInteractions> flower:
                    switch (flower.Id)
                    {
                        case FlowerInteractions.Gift:
                            return EvaluateUse(character, simEvent);
                        case FlowerInteractions.Wilt:
                            return EvaluateWilt(character, simEvent);
                        case FlowerInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case FlowerInteractions.MakeSeed:
                            // Making a seed counts as a Created event whose target is a
                            // FlowerSeed, whatever Source and Target hold.
                            return EvaluateCreateTypeId(simEvent, TypeIds.FlowerSeed);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<WiltedFlowerInteractions> wiltedFlower:
                    switch (wiltedFlower.Id)
                    {
                        case WiltedFlowerInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<FlowerSeedInteractions> flowerSeed:
                    switch (flowerSeed.Id)
                    {
                        case FlowerSeedInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case FlowerSeedInteractions.PlantBeside:
                            return EvaluatePlantBeside(character, simEvent);
                        case FlowerSeedInteractions.PlantOn:
                            return EvaluatePlantOn(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<PlantedFlowerSeedInteractions> plantedFlowerSeed:
                    switch (plantedFlowerSeed.Id)
                    {
                        case PlantedFlowerSeedInteractions.MakeGrow:
                            return EvaluateMakeGrow(character, simEvent);
                        case PlantedFlowerSeedInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<SproutInteractions> sprout:
                    switch (sprout.Id)
                    {
                        case SproutInteractions.MakeGrow:
                            return EvaluateMakeGrow(character, simEvent);
                        case SproutInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<TreeInteractions> tree:
                    switch (tree.Id)
                    {
                        case TreeInteractions.MakeGrow:
                            return EvaluateMakeGrow(character, simEvent);
                        case TreeInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<TorchInteractions> torch:
                    switch (torch.Id)
                    {
                        // Lighting and putting out a torch are detected through the Fire object
                        // that is created or destroyed, not through a use event.
                        case TorchInteractions.Lit:
                            return EvaluateTorchLit(character, simEvent);
                        case TorchInteractions.PutOut:
                            return EvaluateTorchPutOut(character, simEvent);
                        case TorchInteractions.Destroy:
                            // Destroying the torch itself matches a DestroyedObject event for the
                            // source item type and ignores Target.
                            return EvaluateDestroyRewardSource(simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<LargeSnowballInteractions> largeSnowball:
                    switch (largeSnowball.Id)
                    {
                        // Snowball pushes compare the moved object's position before and after the
                        // push, or look for a SnowPal being created.
                        case LargeSnowballInteractions.PushTowards:
                            return EvaluatePushTowards(character, simEvent);
                        case LargeSnowballInteractions.PushAway:
                            return EvaluatePushAway(character, simEvent);
                        case LargeSnowballInteractions.PushOnto:
                            return EvaluatePushOnto(character, simEvent);
                        case LargeSnowballInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<SmallSnowballInteractions> smallSnowball:
                    switch (smallSnowball.Id)
                    {
                        case SmallSnowballInteractions.Throw:
                            return EvaluateThrow(character, simEvent);
                        case SmallSnowballInteractions.HitTarget:
                            return EvaluateHitWithProjectile(character, simEvent);
                        case SmallSnowballInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<SnowballHeapInteractions> snowballHeap:
                    switch (snowballHeap.Id)
                    {
                        case SnowballHeapInteractions.GetSnowball:
                            return EvaluateUse(character, simEvent);
                        case SnowballHeapInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<DestructibleItemInteractions> destructibleItem:
                    switch (destructibleItem.Id)
                    {
                        case DestructibleItemInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<DogInteractions> dog:
                    switch (dog.Id)
                    {
                        case DogInteractions.Pet:
                            return EvaluateUse(character, simEvent);
                        case DogInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<FakeAgentInteractions> fakeAgent:
                    switch (fakeAgent.Id)
                    {
                        case FakeAgentInteractions.Hug:
                            return EvaluateUse(character, simEvent);
                        case FakeAgentInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<SalamanderInteractions> salamander:
                    switch (salamander.Id)
                    {
                        case SalamanderInteractions.Feed:
                            return EvaluateFed(character, simEvent);
                        case SalamanderInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case SalamanderInteractions.Pet:
                            return EvaluateUse(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<SnowPalInteractions> snowPal:
                    switch (snowPal.Id)
                    {
                        case SnowPalInteractions.Make:
                            return EvaluateCreate(character, simEvent);
                        case SnowPalInteractions.Damage:
                            return EvaluateDamage(character, simEvent);
                        case SnowPalInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case SnowPalInteractions.Hug:
                            return EvaluateUse(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<AxeInteractions> axe:
                    switch (axe.Id)
                    {
                        case AxeInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case AxeInteractions.ChopTarget:
                            return EvaluateUse(character, simEvent);
                        case AxeInteractions.SwingMiss:
                            return EvaluateUse(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<BatInteractions> bat:
                    switch (bat.Id)
                    {
                        case BatInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        case BatInteractions.SwingMiss:
                            return EvaluateUse(character, simEvent);
                        case BatInteractions.HitTarget:
                            return EvaluateUse(character, simEvent);
                        case BatInteractions.HitTargetOnto:
                            return EvaluateHitWithBatOnto(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                // Block-maker ids cover plain creation, creation judged by what lies under, at a
                // height or beside, and failure events.
                case Interaction<BlockMakerInteractions> blockMaker:
                    switch (blockMaker.Id)
                    {
                        case BlockMakerInteractions.MakeBlock:
                            return EvaluateMakeBlock(simEvent);
                        case BlockMakerInteractions.MakeBlockUnder:
                            return EvaluateMakeBlockUnder(character, simEvent);
                        case BlockMakerInteractions.MakeBlockAtHeight:
                            return EvaluateMakeBlockAtHeight(character, simEvent);
                        case BlockMakerInteractions.MakeBlockBeside:
                            return EvaluateMakeBlockBeside(character, simEvent);
                        case BlockMakerInteractions.MakeBlockFail:
                            return EvaluateFailMakeBlock(character, simEvent);
                        case BlockMakerInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<FireGunInteractions> fireGun:
                    switch (fireGun.Id)
                    {
                        case FireGunInteractions.SprayTarget:
                            return EvaluateSprayTarget(character, simEvent);
                        case FireGunInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<FluteInteractions> flute:
                    switch (flute.Id)
                    {
                        case FluteInteractions.Play:
                            return EvaluateUse(character, simEvent);
                        case FluteInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        // Hypnotize is accepted by the switch but never matches.
                        case FluteInteractions.Hypnotize:
                            return false;
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<WaterGunInteractions> waterGun:
                    switch (waterGun.Id)
                    {
                        case WaterGunInteractions.SprayTarget:
                            return EvaluateSprayTarget(character, simEvent);
                        case WaterGunInteractions.Destroy:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                // Shovel ids mirror the block-maker ones, with digs detected through
                // DestroyedBlock events.
                case Interaction<ShovelInteractions> shovel:
                    switch (shovel.Id)
                    {
                        case ShovelInteractions.DigBlock:
                            return EvaluateDigBlock(simEvent);
                        case ShovelInteractions.DigBlockUnder:
                            return EvaluateDigBlockUnderTarget(character, simEvent);
                        case ShovelInteractions.DigBlockAtHeight:
                            return EvaluateDigBlockAtHeight(simEvent);
                        case ShovelInteractions.DigBlockBeside:
                            return EvaluateDigBlockBesideTarget(character, simEvent);
                        case ShovelInteractions.DigBlockFail:
                            return EvaluateDigBlockFailed(simEvent);
                        case ShovelInteractions.Destroy:
                            return EvaluateDestroyRewardSource(simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                case Interaction<PaintBrushInteractions> paintBrush:
                    // The paint colour is chosen once from the source item: the blue brush maps to
                    // blue paint and every other brush to red paint. PaintOnCell and PaintFailed
                    // do not use it, because they match on the brush itself.
                    var paintTypeId = Source.ItemSource == TypeIds.PaintBrushBlue ? TypeIds.PaintBlue : TypeIds.PaintRed;
                    switch (paintBrush.Id)
                    {
                        case PaintBrushInteractions.PaintOnCell:
                            return EvaluatePaintOnCell(simEvent);
                        case PaintBrushInteractions.PaintUnderTarget:
                            return EvaluatePaintUnderTarget(character, simEvent, paintTypeId);
                        case PaintBrushInteractions.PaintAtHeight:
                            return EvaluatePaintAtHeight(simEvent, paintTypeId);
                        case PaintBrushInteractions.PaintBeside:
                            return EvaluatePaintBesideTarget(character, simEvent, paintTypeId);
                        case PaintBrushInteractions.PaintFailed:
                            return EvaluatePaintFailed(simEvent);
                        case PaintBrushInteractions.Destroy:
                            return EvaluateDestroyRewardSource(simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                // Putting out a fire counts as destroying it, so Source and Target decide through
                // EvaluateDestroy.
                case Interaction<FireInteractions> fire:
                    switch (fire.Id)
                    {
                        case FireInteractions.Extinguish:
                            return EvaluateDestroy(character, simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                // Cleaning paint counts as destroying an object of the source item type.
                case Interaction<PaintInteractions> paint:
                    switch (paint.Id)
                    {
                        case PaintInteractions.Clean:
                            return EvaluateDestroyRewardSource(simEvent);
                        default:
                            throw new NotSupportedException();
                    }
                // An interaction type with no case here throws, and Evaluate(Character) logs it.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lighting succeeds when a Fire object was created and a Torch is found at the new fire's
        /// position. A fire created anywhere else is rejected.
        /// </summary>
        private bool EvaluateTorchLit(Character character, SimulationEvent simEvent)
        {
            if (!EvaluateCreateTypeId(simEvent, TypeIds.Fire))
                return false;

            var block = character.Grid.GetObjectAt(simEvent.Target.Position, true, TypeIds.Torch);
            if (block == null)
                return false;

            return true;
        }

        /// <summary>
        /// Putting out matches a destroyed Fire and requires a Torch at the event's VectorData, the
        /// position carried by the event rather than the destroyed fire object's.
        /// </summary>
        private bool EvaluateTorchPutOut(Character character, SimulationEvent simEvent)
        {
            if (!EvaluateDestroyTypeId(simEvent, TypeIds.Fire))
                return false;

            var block = character.Grid.GetObjectAt(simEvent.VectorData, true, TypeIds.Torch);
            if (block == null)
                return false;

            return true;
        }

        /// <summary>
        /// Matches the brush being used on a cell. With a Block target the use must have no object
        /// target. With an Items target the object used on must be of the ItemTarget type. Every
        /// other target type, or no target, fails.
        /// </summary>
        private bool EvaluatePaintOnCell(SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Used))
                return false;
            if (simEvent.Source?.TypeId != Source.ItemSource)
                return false;

            switch (Target?.Type)
            {
                case InteractionTargets.Block:
                    return simEvent.Target == null;
                case InteractionTargets.Items:
                    return simEvent.Target?.TypeId == Target?.ItemTarget;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Judged from the paint's Created event. The paint must be the brush's colour, then the
        /// cell at VectorData is inspected for what shares it. Paint objects are ignored, so the
        /// new paint cannot count as its own target.
        /// </summary>
        private bool EvaluatePaintUnderTarget(Character character, SimulationEvent simEvent, TypeIds paintTypeId)
        {
            if (!simEvent.Is(EventIds.Created))
                return false;
            if (simEvent.Target?.TypeId != paintTypeId)
                return false;

            switch (Target?.Type)
            {
                // Anything needs some non-paint object in the cell.
                case InteractionTargets.Anything:
                    return character.Grid.GetObjectAt(simEvent.VectorData, false,
                            gridObject => gridObject.TypeId != paintTypeId) != null;
                case InteractionTargets.Items:
                    // Items needs an object of the ItemTarget type in the cell.
                    return character.Grid.GetObjectAt(simEvent.VectorData, false, Target.Value.ItemTarget) != null;
                case InteractionTargets.Characters:
                    // Characters compares the id of a character found in the cell with
                    // CharacterTarget.
                    return character.Grid.GetObjectAt<Character>(simEvent.VectorData, false)?.CharacterId
                           == Target.Value.CharacterTarget;
                // Nothing is the inverse of Anything: the cell must hold no object other than
                // paint.
                case InteractionTargets.Nothing:
                    return character.Grid.GetObjectAt(simEvent.VectorData, false,
                            gridObject => gridObject.TypeId != paintTypeId) == null;
                // Ground targets, and any type not listed, fail for this interaction.
                case InteractionTargets.GroundTargets:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Matches paint of the brush colour created at the height named by the target. For
        /// example, paint created at y 2 satisfies a Heights target of 2 and no other.
        /// </summary>
        private bool EvaluatePaintAtHeight(SimulationEvent simEvent, TypeIds paintTypeId)
        {
            if (!simEvent.Is(EventIds.Created))
                return false;
            if (simEvent.Target.TypeId != paintTypeId)
                return false;
            // Any target type other than Heights fails here, and so does a null Target.
            if (Target == null || Target.Value.Type != InteractionTargets.Heights)
                return false;
            if (Target?.HeightTarget != simEvent.VectorData.Y)
                return false;

            return true;
        }

        /// <summary>
        /// Paint of the right colour whose cell has a qualifying neighbour, as decided by
        /// EvaluateBesideTarget.
        /// </summary>
        private bool EvaluatePaintBesideTarget(Character character, SimulationEvent simEvent, TypeIds paintTypeId)
        {
            if (!simEvent.Is(EventIds.Created))
                return false;
            if (simEvent.Target.TypeId != paintTypeId)
                return false;
            if (!EvaluateBesideTarget(character, simEvent))
                return false;

            return true;
        }

        /// <summary>
        /// Matches a PaintFailed event raised by the brush type named in Source. Target is not
        /// considered.
        /// </summary>
        private bool EvaluatePaintFailed(SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.PaintFailed))
                return false;
            if (simEvent.Source.TypeId != Source.ItemSource)
                return false;

            return true;
        }

        /// <summary>
        /// Any DestroyedBlock event counts; the tool and the target are not checked.
        /// </summary>
        private bool EvaluateDigBlock(SimulationEvent simEvent)
        {
            return simEvent.Is(EventIds.DestroyedBlock);
        }

        /// <summary>
        /// Matches a use of the source tool and judges what the use hit. Anything needs an object
        /// target, Items needs its type, Characters needs a character with the target id, and
        /// Nothing needs no object. Other target types and a null Target fall through to false.
        /// </summary>
        private bool EvaluateDigBlockUnderTarget(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Used))
                return false;
            if (simEvent.Source?.TypeId != Source.ItemSource)
                return false;

            switch (Target?.Type)
            {
                case InteractionTargets.Anything:
                    return simEvent.Target != null;
                case InteractionTargets.Items:
                    return simEvent.Target?.TypeId == Target.Value.ItemTarget;
                case InteractionTargets.Characters:
                    if (simEvent.Target == null)
                        return false;
                    // The as cast keeps a non-character target from throwing; its id then reads as
                    // null.
                    var actor = simEvent.Target as Character;
                    return actor?.CharacterId == Target.Value.CharacterTarget;
                case InteractionTargets.Nothing:
                    return simEvent.Target == null;
            }

            return false;
        }

        /// <summary>
        /// A dig counts at a height when a block was destroyed with VectorData.Y equal to
        /// HeightTarget. Every other target type fails.
        /// </summary>
        private bool EvaluateDigBlockAtHeight(SimulationEvent simEvent)
        {
            if (!EvaluateDigBlock(simEvent))
                return false;
            if (Target == null || Target.Value.Type != InteractionTargets.Heights)
                return false;
            if (Target.Value.HeightTarget != simEvent.VectorData.Y)
                return false;

            return true;
        }

        /// <summary>
        /// A dig whose cell has a neighbour matching Target, as decided by EvaluateBesideTarget.
        /// </summary>
        private bool EvaluateDigBlockBesideTarget(Character character, SimulationEvent simEvent)
        {
            if (!EvaluateDigBlock(simEvent))
                return false;
            if (!EvaluateBesideTarget(character, simEvent))
                return false;

            return true;
        }

        /// <summary>
        /// Any DigBlockFailed event counts.
        /// </summary>
        private bool EvaluateDigBlockFailed(SimulationEvent simEvent)
        {
            return simEvent.Is(EventIds.DigBlockFailed);
        }

        /// <summary>
        /// Any CreatedBlock event counts. The callers below then read its VectorData or
        /// GroundTarget.
        /// </summary>
        private bool EvaluateMakeBlock(SimulationEvent simEvent)
        {
            return simEvent.Is(EventIds.CreatedBlock);
        }

        /// <summary>
        /// Uses the same target rules as EvaluateDigBlockUnderTarget, applied to a use of the
        /// source block maker.
        /// </summary>
        private bool EvaluateMakeBlockUnder(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Used))
                return false;
            if (simEvent.Source?.TypeId != Source.ItemSource)
                return false;

            switch (Target?.Type)
            {
                case InteractionTargets.Anything:
                    return simEvent.Target != null;
                case InteractionTargets.Items:
                    return simEvent.Target?.TypeId == Target.Value.ItemTarget;
                case InteractionTargets.Characters:
                    if (simEvent.Target == null)
                        return false;
                    var actor = simEvent.Target as Character;
                    return actor?.CharacterId == Target.Value.CharacterTarget;
                case InteractionTargets.Nothing:
                    return simEvent.Target == null;
            }

            return false;
        }

        /// <summary>
        /// A created block matches a Heights target when VectorData.Y equals HeightTarget, or a
        /// GroundTargets target when the event's GroundTarget equals the target ground. Other types
        /// fail.
        /// </summary>
        private bool EvaluateMakeBlockAtHeight(Character character, SimulationEvent simEvent)
        {
            if (!EvaluateMakeBlock(simEvent))
                return false;
            switch (Target?.Type)
            {
                case InteractionTargets.Heights:
                    return simEvent.VectorData.Y == Target.Value.HeightTarget;
                case InteractionTargets.GroundTargets:
                    return simEvent.GroundTarget == Target.Value.GroundTarget;
            }

            return false;
        }

        private bool EvaluateMakeBlockBeside(Character character, SimulationEvent simEvent)
        {
            if (!EvaluateMakeBlock(simEvent))
                return false;
            if (!EvaluateBesideTarget(character, simEvent))
                return false;

            return true;
        }

        /// <summary>
        /// Any FailMakeBlock event counts.
        /// </summary>
        private bool EvaluateFailMakeBlock(Character character, SimulationEvent simEvent)
        {
            return simEvent.Is(EventIds.FailMakeBlock);
        }

        /// <summary>
        /// Public helper shared by the paint, dig and make-block checks. It tries each XZ-adjacent
        /// offset from VectorData and returns true at the first neighbour cell that satisfies
        /// Target, or false if none does. Target types other than the four handled below, and a
        /// null Target, skip every cell, so the result is false.
        /// </summary>
        public bool EvaluateBesideTarget(Character character, SimulationEvent simEvent)
        {
            // Stored as a GridObject so that the predicate below leaves out the acting character
            // when looking for anything in a neighbour cell.
            GridObject characterGridObject = character;
            foreach (var dir in Vector3Int.AdjacentDirectionsXZ)
            {
                var cell = simEvent.VectorData + dir;

                switch (Target?.Type)
                {
                    case InteractionTargets.Anything:
                        if (character.Grid.GetObjectAt(cell, false, gridObject => gridObject != characterGridObject) == null)
                            continue;
                        break;
                    case InteractionTargets.GroundTargets:
                        // Ground is read per cell, so one neighbour of the right material is
                        // enough.
                        if (character.Grid.GetGroundMaterialAt(cell) != Target.Value.GroundTarget)
                            continue;
                        break;
                    case InteractionTargets.Items:
                        if (character.Grid.GetObjectAt(cell, false, Target.Value.ItemTarget) == null)
                            continue;
                        break;
                    case InteractionTargets.Characters:
                        // Characters needs a character in the cell whose id equals
                        // CharacterTarget.
                        var otherCharacter = character.Grid.GetObjectAt<Character>(cell, false);
                        if (otherCharacter?.CharacterId != Target.Value.CharacterTarget)
                            continue;
                        break;
                    default:
                        continue;
                }

                // Reached only when a case breaks instead of continuing, which means this
                // neighbour qualifies.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches a CausedStateChange event when the affected character is now in StateTarget. The
        /// cast throws if the event target is not a Character, and Evaluate(Character) catches and
        /// logs that.
        /// </summary>
        private bool EvaluateCauseOtherAnimoToBecome(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.CausedStateChange))
                return false;

            var target = (Character) simEvent.Target;
            return target.State == Target?.StateTarget;
        }

        /// <summary>
        /// Feeding matches when the fed object's type equals the source item type; Target is not
        /// used.
        /// </summary>
        private bool EvaluateFed(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Fed))
                return false;

            return simEvent.TargetTypeId == Source.ItemSource;
        }

        /// <summary>
        /// Growing matches when the grown object's type is the source item.
        /// </summary>
        private bool EvaluateMakeGrow(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.MadeGrow))
                return false;

            return simEvent.TargetTypeId == Source.ItemSource;
        }

        /// <summary>
        /// Spraying matches a use of the source gun, then checks the target type. Target is read
        /// through Target.Value, so a null Target throws. Anything accepts any use, even one with
        /// no object.
        /// </summary>
        private bool EvaluateSprayTarget(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Used))
                return false;

            if (simEvent.Source.TypeId != Source.ItemSource)
                return false;

            switch (Target.Value.Type)
            {
                case InteractionTargets.Anything:
                    return true;
                case InteractionTargets.Items:
                    return simEvent.TargetTypeId == Target.Value.ItemTarget;
                case InteractionTargets.Characters:
                    var targetCharacter = simEvent.Target as Character;
                    return targetCharacter != null && targetCharacter.CharacterId == Target.Value.CharacterTarget;
                case InteractionTargets.Nothing:
                    return simEvent.Target == null;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Matches a Hurt event. A non-null Target takes precedence: Anything accepts any hurt,
        /// Items compares the hurt object's type, and other types throw. Only without a Target does
        /// Source decide, where an Item source compares the hurt object's type with ItemSource and
        /// other sources throw.
        /// </summary>
        private bool EvaluateDamage(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Hurt))
                return false;

            if (Target != null)
            {
                switch (Target.Value.Type)
                {
                    case InteractionTargets.Anything:
                        return true;
                    case InteractionTargets.Items:
                        return simEvent.TargetTypeId == Target.Value.ItemTarget;
                    default:
                        throw new NotSupportedException();
                }
            }

            switch (Source.Type)
            {
                case RewardSources.Item:
                    return simEvent.TargetTypeId == Source.ItemSource;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Has the same structure as EvaluateDamage, but on Created events. For example, an Items
        /// target of SnowPal matches only a Created event whose TargetTypeId is SnowPal.
        /// </summary>
        private bool EvaluateCreate(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Created))
                return false;

            if (Target != null)
            {
                switch (Target.Value.Type)
                {
                    case InteractionTargets.Anything:
                        return true;
                    case InteractionTargets.Items:
                        return simEvent.TargetTypeId == Target.Value.ItemTarget;
                    default:
                        throw new NotSupportedException();
                }
            }

            switch (Source.Type)
            {
                case RewardSources.Item:
                    return simEvent.TargetTypeId == Source.ItemSource;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A Created event whose target object has the given type. A missing target fails through
        /// the null-conditional.
        /// </summary>
        private bool EvaluateCreateTypeId(SimulationEvent simEvent, TypeIds typeIds)
        {
            return simEvent.Is(EventIds.Created)
                   && simEvent.Target?.TypeId == typeIds;
        }

        /// <summary>
        /// Destroyed-object counterpart of EvaluateCreateTypeId.
        /// </summary>
        private bool EvaluateDestroyTypeId(SimulationEvent simEvent, TypeIds typeIds)
        {
            return simEvent.Is(EventIds.DestroyedObject)
                   && simEvent.Target?.TypeId == typeIds;
        }

        /// <summary>
        /// Matches destruction of an object of the source item type and ignores Target.
        /// </summary>
        private bool EvaluateDestroyRewardSource(SimulationEvent simEvent)
        {
            return EvaluateDestroyTypeId(simEvent, Source.ItemSource);
        }

        /// <summary>
        /// Judges whether a push brought the moved object closer to the nearest object of the
        /// target kind. The moved object must match an Items or Characters target and still exist.
        /// The nearest target is found from its old position (VectorData) and from its new one, and
        /// the push counts when the squared distance after is smaller. Other target types find
        /// nothing and fail.
        /// </summary>
        private bool EvaluatePushTowards(Character character, SimulationEvent simEvent)
        {
            // With a large snowball source and a large snowball item target, a Created event for a
            // SnowPal counts as success. That event would otherwise be rejected by the MovedObject
            // check below.
            if (Target?.Type == InteractionTargets.Items && Source.Type == RewardSources.Item &&
                Source.ItemSource == TypeIds.LargeSnowball &&
                Target?.ItemTarget == TypeIds.LargeSnowball)
            {
                if (simEvent.Is(EventIds.Created))
                {
                    return simEvent.TargetTypeId == TypeIds.SnowPal;
                }
            }

            if (!simEvent.Is(EventIds.MovedObject))
                return false;
            // With an Items target, the moved object must itself be of the ItemTarget type.
            if (Target?.Type == InteractionTargets.Items &&
                Target?.ItemTarget != simEvent.TargetTypeId)
                return false;
            if (Target?.Type == InteractionTargets.Characters)
            {
                var target = simEvent.Target as Character;
                if (target == null)
                    return false;
                if (target.CharacterId != Target?.CharacterTarget)
                    return false;
            }

            // A moved object that is already destroyed fails here, unlike EvaluatePushAway, where
            // it succeeds.
            if (simEvent.Target.IsDestroyed)
                return false;

            // simEvent's position is where the target used to be
            var targetPosBefore = simEvent.VectorData;
            GridObject movedTowardsTarget = null;

            if (Target?.Type == InteractionTargets.Items)
                movedTowardsTarget =
                    character.Grid.FindClosestAt(targetPosBefore, Target.Value.ItemTarget, simEvent.Target);
            if (Target?.Type == InteractionTargets.Characters)
                movedTowardsTarget = character.Grid.FindClosestAt(targetPosBefore, TypeIds.Character,
                    characterId: Target?.CharacterTarget);

            if (movedTowardsTarget == null)
                return false;

            // target's current position
            var targetPosAfter = simEvent.Target.Position;
            GridObject fromTarget = null;

            if (Target?.Type == InteractionTargets.Items)
                fromTarget = character.Grid.FindClosestAt(targetPosAfter, Target.Value.ItemTarget, simEvent.Target);
            if (Target?.Type == InteractionTargets.Characters)
                fromTarget = character.Grid.FindClosestAt(targetPosAfter, TypeIds.Character,
                    characterId: Target?.CharacterTarget);

            if (fromTarget == null)
                return false;

            // Squared distances avoid square roots. For example, a nearest target 3 cells away
            // before and 2 after gives 4 < 9, which is a push towards.
            var toTarget = (movedTowardsTarget.Position - targetPosBefore).SqrMagnitude;
            var fromTargetSq = (fromTarget.Position - targetPosAfter).SqrMagnitude;

            return fromTargetSq < toTarget;
        }

        /// <summary>
        /// Mirrors EvaluatePushTowards with the comparison reversed and without the SnowPal case:
        /// the push counts when the nearest target is farther away afterwards.
        /// </summary>
        private bool EvaluatePushAway(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.MovedObject))
                return false;
            if (Target?.Type == InteractionTargets.Items &&
                Target?.ItemTarget != simEvent.TargetTypeId)
                return false;
            if (Target?.Type == InteractionTargets.Characters)
            {
                var target = simEvent.Target as Character;
                if (target == null)
                    return false;
                if (target.CharacterId != Target?.CharacterTarget)
                    return false;
            }

            // A moved object that the push destroyed counts as pushed away.
            if (simEvent.Target.IsDestroyed)
                return true;

            // simEvent's position is where the target used to be
            var targetPosBefore = simEvent.VectorData;
            GridObject movedAwayFromTarget = null;

            if (Target?.Type == InteractionTargets.Items)
                movedAwayFromTarget =
                    character.Grid.FindClosestAt(targetPosBefore, Target.Value.ItemTarget, simEvent.Target);
            if (Target?.Type == InteractionTargets.Characters)
                movedAwayFromTarget = character.Grid.FindClosestAt(targetPosBefore, TypeIds.Character,
                    characterId: Target?.CharacterTarget);

            if (movedAwayFromTarget == null)
                return false;

            // target's current position
            var targetPosAfter = simEvent.Target.Position;
            GridObject fromTarget = null;

            if (Target?.Type == InteractionTargets.Items)
                fromTarget = character.Grid.FindClosestAt(targetPosAfter, Target.Value.ItemTarget, simEvent.Target);
            if (Target?.Type == InteractionTargets.Characters)
                fromTarget = character.Grid.FindClosestAt(targetPosAfter, TypeIds.Character,
                    characterId: Target?.CharacterTarget);

            if (fromTarget == null)
                return false;

            var toTarget = (movedAwayFromTarget.Position - targetPosBefore).SqrMagnitude;
            var fromTargetSq = (fromTarget.Position - targetPosAfter).SqrMagnitude;

            // Equal distances, such as a sideways move, fail both this check and the push-towards
            // check.
            return fromTargetSq > toTarget;
        }

        /// <summary>
        /// Judges where a pushed object ended up, after the same SnowPal case as
        /// EvaluatePushTowards. If the object was destroyed, only a DeepWater ground target
        /// succeeds. If it is still present, an Items target needs an object of that type at its
        /// new position and a ground target needs that ground there. Other target types throw.
        /// </summary>
        private bool EvaluatePushOnto(Character character, SimulationEvent simEvent)
        {
            if (Target?.Type == InteractionTargets.Items && Source.Type == RewardSources.Item &&
                Source.ItemSource == TypeIds.LargeSnowball &&
                Target?.ItemTarget == TypeIds.LargeSnowball)
            {
                if (simEvent.Is(EventIds.Created))
                {
                    return simEvent.TargetTypeId == TypeIds.SnowPal;
                }
            }

            if (!simEvent.Is(EventIds.MovedObject))
                return false;

            if (simEvent.Target.IsDestroyed)
            {
                // Only a DeepWater ground target accepts a destroyed object; any other target
                // fails.
                if (Target?.Type == InteractionTargets.GroundTargets)
                    return Target?.GroundTarget == GroundMaterials.DeepWater;
                else return false;
            }
            else
            {
                if (Target?.Type == InteractionTargets.Items)
                {
                    // The target has just got where it wants to be, so can look for things there now
                    return character.Grid.GetObjectAt(simEvent.Target.Position, true, Target.Value.ItemTarget) !=
                           null;
                }
                else if (Target?.Type == InteractionTargets.GroundTargets)
                {
                    // The ground at the new position must be the target ground.
                    return Target.Value.GroundTarget == character.Grid.GetGroundMaterialAt(simEvent.Target.Position);
                }
                else throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Compares the character's distance to its nearest target before and after moving itself.
        /// VectorData holds the old position and Position the new one. The nearest Items or
        /// Characters target is found from each point, and the move counts when the squared
        /// distance shrinks: 5 cells before (25) and 4 after (16) counts. The nearest match can be
        /// a different object at each point.
        /// </summary>
        private bool EvaluateMoveTowards(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.MovedSelf))
                return false;

            // simEvent's position is where the character used to be
            var characterPosBefore = simEvent.VectorData;
            GridObject movedTowardsTarget = null;

            if (Target?.Type == InteractionTargets.Items)
                movedTowardsTarget = character.Grid.FindClosestAt(characterPosBefore, Target.Value.ItemTarget);
            if (Target?.Type == InteractionTargets.Characters)
                movedTowardsTarget = character.Grid.FindClosestAt(characterPosBefore, TypeIds.Character, character,
                    Target?.CharacterTarget);

            if (movedTowardsTarget == null)
                return false;

            // character's current position
            var characterPosAfter = character.Position;
            GridObject fromTarget = null;

            if (Target?.Type == InteractionTargets.Items)
                fromTarget = character.Grid.FindClosestAt(characterPosAfter, Target.Value.ItemTarget);
            if (Target?.Type == InteractionTargets.Characters)
                fromTarget = character.Grid.FindClosestAt(characterPosAfter, TypeIds.Character, character,
                    Target?.CharacterTarget);

            if (fromTarget == null)
                return false;

            // Other target types leave both searches empty and have already returned false.
            var toTarget = (movedTowardsTarget.Position - characterPosBefore).SqrMagnitude;
            var fromTargetSq = (fromTarget.Position - characterPosAfter).SqrMagnitude;

            return fromTargetSq < toTarget;
        }

        /// <summary>
        /// Uses the same searches as EvaluateMoveTowards, but the move counts when the squared
        /// distance grows, so equal distances fail both checks.
        /// </summary>
        private bool EvaluateMoveAway(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.MovedSelf))
                return false;

            // simEvent's position is where the character used to be
            var characterPosBefore = simEvent.VectorData;
            GridObject movedAwayFromTarget = null;

            if (Target?.Type == InteractionTargets.Items)
                movedAwayFromTarget = character.Grid.FindClosestAt(characterPosBefore, Target.Value.ItemTarget);
            if (Target?.Type == InteractionTargets.Characters)
                movedAwayFromTarget = character.Grid.FindClosestAt(characterPosBefore, TypeIds.Character, character,
                    Target?.CharacterTarget);

            if (movedAwayFromTarget == null)
                return false;

            // character's current position
            var characterPosAfter = character.Position;
            GridObject fromTarget = null;

            if (Target?.Type == InteractionTargets.Items)
                fromTarget = character.Grid.FindClosestAt(characterPosAfter, Target.Value.ItemTarget);
            if (Target?.Type == InteractionTargets.Characters)
                fromTarget = character.Grid.FindClosestAt(characterPosAfter, TypeIds.Character, character,
                    Target?.CharacterTarget);

            if (fromTarget == null)
                return false;

            var toTarget = (movedAwayFromTarget.Position - characterPosBefore).SqrMagnitude;
            var fromTargetSq = (fromTarget.Position - characterPosAfter).SqrMagnitude;

            return fromTargetSq > toTarget;
        }

        /// <summary>
        /// A self-move counts as up when the new Y exceeds the old Y in VectorData, for example
        /// from 1 to 2. Purely horizontal moves fail.
        /// </summary>
        private bool EvaluateMoveUp(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.MovedSelf))
                return false;

            var characterPosBefore = simEvent.VectorData;

            return character.Position.Y > characterPosBefore.Y;
        }

        /// <summary>
        /// Down when the new Y is below the old Y from VectorData.
        /// </summary>
        private bool EvaluateMoveDown(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.MovedSelf))
                return false;

            var characterPosBefore = simEvent.VectorData;

            return character.Position.Y < characterPosBefore.Y;
        }

        /// <summary>
        /// Stepping onto an object of the ItemTarget type, or onto ground equal to GroundTarget.
        /// Other target types, and a null Target, throw NotSupportedException.
        /// </summary>
        private bool EvaluateStepOn(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.SteppedOnto))
                return false;

            if (Target?.Type == InteractionTargets.Items)
            {
                return simEvent.Target?.TypeId == Target?.ItemTarget;
            }
            else if (Target?.Type == InteractionTargets.GroundTargets)
            {
                return simEvent.GroundTarget == Target?.GroundTarget;
            }
            else throw new NotSupportedException();
        }

        /// <summary>
        /// Mirrors EvaluateStepOn on SteppedOff events, with the same target rules and the same
        /// throw for other types.
        /// </summary>
        private bool EvaluateStepOff(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.SteppedOff))
                return false;
            if (Target?.Type == InteractionTargets.Items)
            {
                // The target has left the voxel, so check the object that was removed.
                return simEvent.Target.TypeId == Target?.ItemTarget;
            }
            else if (Target?.Type == InteractionTargets.GroundTargets)
            {
                return simEvent.GroundTarget == Target?.GroundTarget;
            }
            else throw new NotSupportedException();
        }

        /// <summary>
        /// Checked on every TurnPassed event. A ground target compares the ground at the
        /// character's position. Every other target type is treated as an item target through
        /// Target.Value, so a null Target throws.
        /// </summary>
        private bool EvaluateStandingOn(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.TurnPassed))
                return false;

            if (Target?.Type == InteractionTargets.GroundTargets)
            {
                // Ground is read at the character's current position each turn, so standing there
                // for several turns matches every turn.
                return Target?.GroundTarget == character.Grid.GetGroundMaterialAt(character.Position);
            }
            else
            {
                return character.Grid.GetObjectAt(character.Position, true, Target.Value.ItemTarget) != null;
            }
        }

        /// <summary>
        /// Any StayedOnSameBlock event counts; Target is ignored.
        /// </summary>
        private bool EvaluateStandingStill(Character character, SimulationEvent simEvent) =>
            simEvent.Is(EventIds.StayedOnSameBlock);

        /// <summary>
        /// The event type is not checked, so any event caused by the character can satisfy this.
        /// The nearest target of the given kind is found, both positions are flattened to Y 0, and
        /// the check passes when they share a column or the target lies at one of the XZ-adjacent
        /// offsets. Other target types throw.
        /// </summary>
        private bool EvaluateBeingCloseTo(Character character, SimulationEvent simEvent)
        {
            Vector3Int? target;

            switch (Target?.Type)
            {
                case InteractionTargets.Items:
                    target = character.Grid.FindClosestAt(character.Position, Target.Value.ItemTarget, character)
                        ?.Position;
                    break;
                case InteractionTargets.GroundTargets:
                    target = character.Grid.FindClosestGroundMaterial(character.Position, Target.Value.GroundTarget);
                    break;
                case InteractionTargets.Characters:
                    target = character.Grid.FindClosestAt(character.Position, TypeIds.Character, character,
                        Target.Value.CharacterTarget)?.Position;
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (target == null)
                return false;

            // ignore whether the item is underground
            target = new Vector3Int(target.Value.X, 0, target.Value.Z);
            var charPos = character.Position;
            charPos.Y = 0;

            // Sharing a column counts as close, whatever the height difference.
            if (charPos == target.Value)
                return true;

            foreach (var adjacentDir in Vector3Int.AdjacentDirectionsXZ)
            {
                var adjacentCell = charPos + adjacentDir;
                if (target.Value == adjacentCell)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// On each TurnPassed, the direction from the character to its nearest target is flattened
        /// and reduced to a unit direction, and it must equal character.Direction. Other target
        /// types throw.
        /// </summary>
        private bool EvaluateFacing(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.TurnPassed))
                return false;

            Vector3Int? target;

            switch (Target?.Type)
            {
                case InteractionTargets.Items:
                    target = character.Grid.FindClosestAt(character.Position, Target.Value.ItemTarget)?.Position;
                    break;
                case InteractionTargets.GroundTargets:
                    target = character.Grid.FindClosestGroundMaterial(character.Position, Target.Value.GroundTarget);
                    break;
                case InteractionTargets.Characters:
                    target = character.Grid.FindClosestAt(character.Position, TypeIds.Character, character,
                        Target.Value.CharacterTarget)?.Position;
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (target == null)
                return false;

            // For example, a target two cells along +X and one cell higher gives (2,1,0), which
            // becomes (2,0,0) before ToUnitDirection.
            var distance = target.Value - character.Position;
            // ignore whether the item is underground
            distance.Y = 0;
            // characters aren't units
            distance = distance.ToUnitDirection();

            return distance == character.Direction;
        }

        /// <summary>
        /// Any MovedSelfFail event counts.
        /// </summary>
        private bool EvaluateMoveFail(Character character, SimulationEvent simEvent) =>
            simEvent.Is(EventIds.MovedSelfFail);

        /// <summary>
        /// Checked on TurnPassed against what the character holds now, not against anything the
        /// event carries. Anything needs a held item, Items needs that item's type, and Nothing
        /// needs empty hands. Other target types throw.
        /// </summary>
        private bool EvaluateHold(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.TurnPassed))
                return false;

            switch (Target?.Type)
            {
                case InteractionTargets.Anything:
                    return character.HeldItem != null;
                case InteractionTargets.Items:
                    return character.HeldItem != null && character.HeldItem.TypeId == Target.Value.ItemTarget;
                case InteractionTargets.Nothing:
                    return character.HeldItem == null;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// PickedUp events: Anything accepts any pickup, Items compares the picked-up type, and
        /// other types throw.
        /// </summary>
        private bool EvaluatePickup(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.PickedUp))
                return false;

            switch (Target?.Type)
            {
                case InteractionTargets.Anything:
                    return true;
                case InteractionTargets.Items:
                    return simEvent.TargetTypeId == Target.Value.ItemTarget;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Dropped events, with the same target rules as EvaluatePickup.
        /// </summary>
        private bool EvaluateDrop(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Dropped))
                return false;

            switch (Target?.Type)
            {
                case InteractionTargets.Anything:
                    return true;
                case InteractionTargets.Items:
                    return simEvent.TargetTypeId == Target.Value.ItemTarget;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// An Item source matches destruction of the source item type. An Intrinsic source matches
        /// destruction of the target item type, of anything, or of a block. Other sources throw.
        /// </summary>
        private bool EvaluateDestroy(Character character, SimulationEvent simEvent)
        {
            // A destroyed block is reported apart from destroyed objects.
            if (Target?.Type == InteractionTargets.Block)
                return simEvent.Is(EventIds.DestroyedBlock);

            // For example, an Intrinsic source with an Items target of Apple matches a
            // DestroyedObject event whose TargetTypeId is Apple. An Item source ignores Target
            // entirely.
            if (simEvent.Is(EventIds.DestroyedObject))
            {
                switch (Source.Type)
                {
                    case RewardSources.Item:
                        return simEvent.TargetTypeId == Source.ItemSource;
                    case RewardSources.Intrinsic:
                        return Target?.Type == InteractionTargets.Anything || simEvent.TargetTypeId == Target?.ItemTarget;
                    default:
                        throw new NotSupportedException();
                }
            }

            return false;
        }

        /// <summary>
        /// Talking is read from the character's chosen action on a TurnPassed: it counts when
        /// ActionTaken is Wait.
        /// </summary>
        private bool EvaluateTalk(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.TurnPassed))
                return false;

            return character.ActionTaken == CharacterActions.Wait;
        }

        /// <summary>
        /// These three failure checks accept any event with their id, regardless of Source and
        /// Target.
        /// </summary>
        private bool EvaluatePickupFail(Character character, SimulationEvent simEvent) =>
            simEvent.Is(EventIds.PickupFailed);

        private bool EvaluateDropFail(Character character, SimulationEvent simEvent) =>
            simEvent.Is(EventIds.DropFailed);

        private bool EvaluateUseFail(Character character, SimulationEvent simEvent) => simEvent.Is(EventIds.UseFailed);

        /// <summary>
        /// Fires on the StateChanged event, so it counts once per change; the new state must equal
        /// StateTarget.
        /// </summary>
        private bool EvaluateBecomeState(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.StateChanged))
                return false;

            return character.State == Target?.StateTarget;
        }

        /// <summary>
        /// Checked on each TurnPassed, so it keeps matching for as long as the character stays in
        /// StateTarget.
        /// </summary>
        private bool EvaluateBeState(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.TurnPassed))
                return false;

            return character.State == Target?.StateTarget;
        }

        /// <summary>
        /// Collected events match when the collected type is the source item.
        /// </summary>
        private bool EvaluateCollect(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Collected))
                return false;

            return simEvent.TargetTypeId == Source.ItemSource;
        }

        /// <summary>
        /// Planting the source item counts when a neighbour cell holds something that matches
        /// Target. Objects from every in-range XZ-adjacent cell of VectorData are gathered into one
        /// pooled list, then filtered by target type.
        /// </summary>
        private bool EvaluatePlantBeside(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Planted))
                return false;
            if (simEvent.TargetTypeId != Source.ItemSource)
                return false;

            // The using block disposes the pooled list on exit, so the result is computed inside
            // it.
            using (var gridObjects = PooledList<GridObject>.Acquire())
            {
                var list = gridObjects.List;
                foreach (var dir in Vector3Int.AdjacentDirectionsXZ)
                {
                    var cell = simEvent.VectorData + dir;
                    // Cells outside the grid are skipped before the grid is queried.
                    if (!character.Grid.IsInRange(cell))
                        continue;
                    character.Grid.GetObjectsAt(cell, list);
                }

                // Target.Value throws if no target is set. GroundTargets checks the ground under
                // each gathered object, so a neighbour cell without any object cannot satisfy it.
                var target = Target.Value;
                return list.Where(o =>
                {
                    switch (target.Type)
                    {
                        case InteractionTargets.Anything:
                            return true;
                        case InteractionTargets.Items:
                            return o.TypeId == target.ItemTarget;
                        case InteractionTargets.GroundTargets:
                            return o.Grid.GetGroundMaterialAt(o.Position) == target.GroundTarget;
                        case InteractionTargets.Characters:
                            var c = o as Character;
                            return c != null && c.CharacterId == target.CharacterTarget;
                        default:
                            return false;
                    }
                }).Any();
            }
        }

        /// <summary>
        /// Planting the source item counts for an Anything target, or when the ground at the
        /// planted cell equals GroundTarget. Any other target type is also compared by its
        /// GroundTarget.
        /// </summary>
        private bool EvaluatePlantOn(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Planted))
                return false;
            if (simEvent.TargetTypeId != Source.ItemSource)
                return false;
            if (Target?.Type == InteractionTargets.Anything)
                return true;

            var groundMaterial = character.Grid.GetGroundMaterialAt(simEvent.VectorData);
            return Target?.GroundTarget == groundMaterial;
        }

        /// <summary>
        /// Shaking counts when the source item was used and, anywhere in the grid's pending list,
        /// this character also caused a Created event for an Apple. The order of the two events in
        /// the list does not matter.
        /// </summary>
        private bool EvaluateShakeAndMakeApple(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Used))
                return false;
            if (simEvent.Source.TypeId != Source.ItemSource)
                return false;

            return character.Grid.PendingEvents.Any(e => e.Causer == character &&
                                                         e.Is(EventIds.Created) && e.TargetTypeId == TypeIds.Apple);
        }

        /// <summary>
        /// Covers use-type interactions. For an Item source, the tool used must be the source item,
        /// and then the target decides. For a Character source, the object used must be a character
        /// with the expected id. Any other source type fails.
        /// </summary>
        private bool EvaluateUse(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Used))
                return false;

            if (Source.Type == RewardSources.Item)
            {
                if (simEvent.Source?.TypeId != Source.ItemSource)
                    return false;
                // No Target means a use at nothing: no object, the default ground value and no
                // block.
                if (Target == null)
                    return simEvent.Target == null && simEvent.GroundTarget == default(GroundMaterials) &&
                           !simEvent.DidTargetBlock;
                switch (Target.Value.Type)
                {
                    case InteractionTargets.Anything:
                        return true;
                    case InteractionTargets.Items:
                        return simEvent.Target?.TypeId == Target.Value.ItemTarget;
                    case InteractionTargets.GroundTargets:
                        return simEvent.GroundTarget == Target.Value.GroundTarget;
                    case InteractionTargets.Characters:
                        var c = simEvent.Target as Character;
                        if (c == null)
                            return false;
                        return c.CharacterId == Target.Value.CharacterTarget;
                    // Block matches when the use hit a block, as flagged by DidTargetBlock.
                    case InteractionTargets.Block:
                        return simEvent.DidTargetBlock;
                    default:
                        return false;
                }
            }

            // A Character source casts the target directly; any failure throws, and the caller
            // logs it. Without a target the used character is the source's own.
            if (Source.Type == RewardSources.Character)
            {
                var c = (Character) simEvent.Target;
                return c.CharacterId == (Target?.CharacterTarget ?? Source.CharacterSource);
            }

            return false;
        }

        /// <summary>
        /// Kicked events by the source item type; the target is not checked.
        /// </summary>
        private bool EvaluateKick(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Kicked))
                return false;
            if (simEvent.Source.TypeId != Source.ItemSource)
                return false;

            return true;
        }

        /// <summary>
        /// Threw events by the source item type; the target is not checked.
        /// </summary>
        private bool EvaluateThrow(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Threw))
                return false;
            if (simEvent.Source.TypeId != Source.ItemSource)
                return false;

            return true;
        }

        /// <summary>
        /// A projectile of the source item type hit something. Target.Value is read, so a null
        /// Target throws. Block targets use DidTargetBlock, and unlisted types fail.
        /// </summary>
        private bool EvaluateHitWithProjectile(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.HitWithProjectile))
                return false;
            if (simEvent.Source.TypeId != Source.ItemSource)
                return false;
            switch (Target.Value.Type)
            {
                case InteractionTargets.Anything:
                    return true;
                case InteractionTargets.Items:
                    return simEvent.Target?.TypeId == Target.Value.ItemTarget;
                case InteractionTargets.Characters:
                    var c = simEvent.Target as Character;
                    if (c == null)
                        return false;
                    return c.CharacterId == Target.Value.CharacterTarget;
                case InteractionTargets.Block:
                    return simEvent.DidTargetBlock;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A Landed event for the source item. It is judged like a hit, but accepts a ground target
        /// in place of characters and blocks.
        /// </summary>
        private bool EvaluateLandOn(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.Landed))
                return false;
            if (simEvent.Source.TypeId != Source.ItemSource)
                return false;
            switch (Target.Value.Type)
            {
                case InteractionTargets.Anything:
                    return true;
                case InteractionTargets.Items:
                    return simEvent.Target?.TypeId == Target.Value.ItemTarget;
                case InteractionTargets.GroundTargets:
                    return simEvent.GroundTarget == Target.Value.GroundTarget;
                default:
                    return false;
            }
        }

        /// <summary>
        /// BouncedOn events for the source item, accepting only Anything or Items targets.
        /// </summary>
        private bool EvaluateBounceOn(Character character, SimulationEvent simEvent)
        {
            if (!simEvent.Is(EventIds.BouncedOn))
                return false;
            if (simEvent.Source.TypeId != Source.ItemSource)
                return false;
            switch (Target.Value.Type)
            {
                case InteractionTargets.Anything:
                    return true;
                case InteractionTargets.Items:
                    return simEvent.Target?.TypeId == Target.Value.ItemTarget;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Wilting matches a Wilted event for an object of the source type. For an Item source, it
        /// also matches a SteppedOff event whose object is of the source type. Target is not used,
        /// and other events fail.
        /// </summary>
        private bool EvaluateWilt(Character character, SimulationEvent simEvent)
        {
            if (simEvent.Is(EventIds.Wilted))
            {
                return simEvent.Target.TypeId == Source.ItemSource;
            }
            else if (simEvent.Is(EventIds.SteppedOff))
            {
                if (Source.Type == RewardSources.Item)
                {
                    return simEvent.Target.TypeId == Source.ItemSource;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches a bat hit that moved an object still on the grid, judged by where the object
        /// ended up. VectorData holds the position at the time of the hit and Transform.Position
        /// the current one.
        /// </summary>
        private bool EvaluateHitWithBatOnto(Character character, SimulationEvent simEvent)
        {
            if (!(simEvent.EventId == EventIds.HitWithBat))
                return false;
            // Only slide if an object has just been affected by the bat
            if (!(simEvent.Target != null && simEvent.Target.IsOnGrid))
                return false;

            // Should the bat slide the object?
            // Get current object position
            var objectPosAfter = simEvent.Target.Transform.Position;

            // Check if it was hit at this position when it's not anymore
            var grid = character.Grid;
            // For example, an object hit at (1,0,1) and now at (2,0,1) passes this check; one
            // still at (1,0,1) does not.
            if (objectPosAfter == simEvent.VectorData)
                return false;

            // A null Target fails. Items needs an object of that type at the new position,
            // GroundTargets needs the named ground there, Block accepts any ground except
            // DeepWater, and Heights needs a floor Y equal to HeightTarget.
            switch (Target?.Type)
            {
                case null:
                    return false;
                case InteractionTargets.Items:
                    return grid.GetObjectAt(objectPosAfter, false, Target.Value.ItemTarget) != null;
                case InteractionTargets.GroundTargets:
                    var ground = grid.GetGroundMaterialAt(objectPosAfter);
                    return ground == Target.Value.GroundTarget;
                case InteractionTargets.Block:
                    return grid.GetGroundMaterialAt(objectPosAfter) != GroundMaterials.DeepWater;
                case InteractionTargets.Heights:
                    // When TryGetFloorOrZeroHeight reports failure, the slide does not count.
                    if (!grid.TryGetFloorOrZeroHeight(objectPosAfter, out Vector3Int floorPos))
                        return false;

                    var slideHeight = floorPos.Y;
                    return slideHeight == Target.Value.HeightTarget;
            }

            // Other target types, such as Anything, Characters and Nothing, end here and throw
            // ArgumentOutOfRangeException, which Evaluate(Character) logs.
            throw new ArgumentOutOfRangeException();
        }
    }
}
