using System;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// Something a reward source can do, with the kinds of target a rule on it may name. An
    /// interaction without targets needs no target.
    /// </summary>
    public abstract class Interaction
    {
        /// <summary>
        /// The kinds of target a rule may name.
        /// </summary>
        public InteractionTargets[] Targets { get; }

        /// <summary>
        /// The item kinds a rule may name, when the interaction is limited to some; else empty.
        /// </summary>
        public TypeIds[] TargetItemTypes { get; }

        /// <summary>
        /// Which item kinds an Items target may name; null allows every kind.
        /// </summary>
        public Func<ObjectInfo, bool> ItemFilter { get; init; }

        /// <summary>
        /// Which heights a Heights target may name; null allows every height.
        /// </summary>
        public Func<int, bool> HeightFilter { get; init; }

        /// <summary>
        /// Which ground materials a GroundTargets target may name; null allows every material.
        /// </summary>
        public Func<GroundMaterials, bool> GroundMaterialFilter { get; init; }

        /// <summary>
        /// False when the source may not name itself as the target.
        /// </summary>
        public bool CanUserTargetSelf { get; init; } = true;

        public bool HasTarget => Targets.Length > 0 || TargetItemTypes.Length > 0;

        /// <summary>
        /// The id within the interaction's enum.
        /// </summary>
        public abstract int IntId { get; }

        protected Interaction(TypeIds[] targetItemTypes, InteractionTargets[] targets)
        {
            TargetItemTypes = targetItemTypes ?? Array.Empty<TypeIds>();
            Targets = targets ?? Array.Empty<InteractionTargets>();
        }
    }

    /// <summary>
    /// An interaction of one enum family, such as AppleInteractions.
    /// </summary>
    public class Interaction<T> : Interaction where T : unmanaged, Enum
    {
        public T Id { get; }

        public override int IntId => UnsafeUtils.ReinterpretCast<T, int>(Id);

        public Interaction(T id, params InteractionTargets[] targets) : base(null, targets)
        {
            Id = id;
        }

        public Interaction(T id, TypeIds[] targetItemTypes, params InteractionTargets[] targets) : base(targetItemTypes, targets)
        {
            Id = id;
        }

        public override string ToString() => Id.ToString();
    }
}
