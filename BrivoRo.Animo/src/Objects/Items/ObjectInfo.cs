/*
 * Fixed description of an object type: grab, use, burn, water-destruction and push flags, plus the
 * types it creates or turns into.
 */
using System;
using BrivoRo.Animo.Learning.Rewards;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.NPCs;
using BrivoRo.Animo.Simulation.Intents;

namespace BrivoRo.Animo.Objects.Items
{
    public record ObjectInfo
    {
        public TypeIds TypeId { get; init; }
        public Type Type { get; init; }
        public bool IsGrabbable { get; init; }
        public bool IsOccupier { get; init; }
        public bool IsUsableWhileHeld { get; init; }
        public bool IsUsableOnGrid { get; init; }
        public bool IsLightweight { get; init; }
        public ItemTypes ItemType { get; init; }
        public bool IsDestructible { get; init; }
        public bool CanBurn { get; init; }
        public int MaximumBurnAmount { get; init; }
        public bool IsDestroyedInDeepWater { get; init; }
        public bool IsDestroyedInShallowWater { get; init; }
        public InteractionHolder Interactions { get; init; }
        /// <summary>
        /// Computed from Type on every read rather than stored; pushes and other uses add it to
        /// their intent priority.
        /// </summary>
        public int BasePriority => IntentPriority.GetPriority(Type);
        public bool IsDroppedWhenUsed { get; init; }
        /// <summary>
        /// Defaults to an empty array when no initializer sets it.
        /// </summary>
        public TypeIds[] CreatesItems { get; init; } = Array.Empty<TypeIds>();
        public TypeIds[] TurnsInto { get; init; } = Array.Empty<TypeIds>();
        public bool CanBePushed { get; init; }
    }
}
