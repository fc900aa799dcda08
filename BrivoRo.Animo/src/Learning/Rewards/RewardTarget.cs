namespace BrivoRo.Animo.Learning.Rewards
{
    using System;
    using Grid;
    using Newtonsoft.Json;
    using Objects;

    /// <summary>
    ///     Hashable, immutable tuple of <see cref="InteractionTargets" /> and an identifier.
    ///     Since rewards targets come in various flavors (<see cref="TypeIds" />, Ground or Height), we wanted a
    ///     strongly typed way of pairing some necessary context with a generic identifier.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public readonly struct RewardTarget : IEquatable<RewardTarget>
    {
        /// <summary>
        ///     Category of the source. Designates how to interpret <see cref="Id" />.
        /// </summary>
        [JsonProperty]
        public InteractionTargets Type { get; }

        /// <summary>
        ///     Generic identifier for the source, for use with some type lookup.
        /// </summary>
        [JsonProperty]
        public int Id { get; }

        /// <summary>
        ///     Generic ctor, simply requiring a <see cref="InteractionTargets" /> type and corresponding key.
        /// </summary>
        public RewardTarget(InteractionTargets type, int id)
        {
            Type = type;
            Id = id;
        }

        /// <summary>
        ///     If this instance is an <see cref="Item" /> target, we return the contained <see cref="TypeIds" />.
        /// </summary>
        public TypeIds ItemTarget => (TypeIds) CheckType(InteractionTargets.Items);

        /// <summary>
        ///     If this instance is a <see cref="Character" /> target, we return the contained characters's id.
        /// </summary>
        public int CharacterTarget => CheckType(InteractionTargets.Characters);

        /// <summary>
        ///     If this instance is an <see cref="GroundTargets" /> target, we return the contained <see cref="GroundMaterials" />.
        /// </summary>
        public GroundMaterials GroundTarget => (GroundMaterials) CheckType(InteractionTargets.GroundTargets);

        /// <summary>
        ///     If this instance is an <see cref="Heights" /> target, we return the contained height.
        /// </summary>
        public int HeightTarget => CheckType(InteractionTargets.Heights);

        /// <summary>
        ///     If this instance is a <see cref="State" /> target, we return the contained <see cref="CharacterStates" />.
        /// </summary>
        public CharacterStates StateTarget => (CharacterStates) CheckType(InteractionTargets.States);

        /// <summary>
        ///     Returns the current <see cref="Id" />, as long as the requestion type matches the one stored in
        ///     <see cref="Type" />.
        /// </summary>
        /// <exception cref="InvalidCastException">Thrown in the case that the requested type doesn't match the one currently stored.</exception>
        private int CheckType(InteractionTargets type)
        {
            // A mismatched accessor throws instead of returning Id, so a height can never be read
            // back as a ground material or a state.
            if (type != Type) throw new InvalidCastException($"Target is of type {Type}, not of type {type}");
            return Id;
        }

        #region Static Constructors

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="TypeIds" />-based
        ///     <see cref="RewardTarget" />.
        /// </summary>
        public static RewardTarget Item(TypeIds itemId) => new RewardTarget(InteractionTargets.Items, (int) itemId);

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="int" />-based
        ///     <see cref="RewardTarget" />.
        /// </summary>
        public static RewardTarget Character(int characterId) => new RewardTarget(InteractionTargets.Characters, characterId);

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="GroundMaterials" />-based
        ///     <see cref="RewardTarget" />.
        /// </summary>
        public static RewardTarget Ground(GroundMaterials ground) => new RewardTarget(InteractionTargets.GroundTargets, (int) ground);

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="Heights" />-based
        ///     <see cref="RewardTarget" />.
        /// </summary>
        public static RewardTarget Height(int height) => new RewardTarget(InteractionTargets.Heights, height);

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="CharacterStates" />-based
        ///     <see cref="RewardTarget" />.
        /// </summary>
        public static RewardTarget State(CharacterStates state) => new RewardTarget(InteractionTargets.States, (int) state);

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="Anything" />-based
        ///     <see cref="RewardTarget" />.
        /// </summary>
        public static RewardTarget Anything() => new RewardTarget(InteractionTargets.Anything, 0);

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="Nothing" />-based
        ///     <see cref="RewardTarget" />.
        /// </summary>
        public static RewardTarget Nothing() => new RewardTarget(InteractionTargets.Nothing, 0);

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="Block" />-based
        ///     <see cref="RewardTarget" />.
        /// </summary>
        public static RewardTarget Block() => new RewardTarget(InteractionTargets.Block, 0);

        #endregion

        #region Implementing IEquatable<RewardTarget>.

        /// <summary>
        /// Equality compares category and id together; Anything, Nothing and Block always carry id
        /// 0, so each has exactly one value.
        /// </summary>
        public bool Equals(RewardTarget other) => Type == other.Type && Id == other.Id;

        public override bool Equals(object obj) => obj is RewardTarget && Equals((RewardTarget) obj);

        /// <summary>
        /// Same hash as RewardSource: the category scaled by 397 is XORed with the id, so Height 1
        /// and Item 1 usually land in different buckets.
        /// </summary>
        public override int GetHashCode() => (int) Type * 397 ^ Id;

        public static bool operator ==(RewardTarget left, RewardTarget right) => left.Equals(right);

        public static bool operator !=(RewardTarget left, RewardTarget right) => !left.Equals(right);

        #endregion

        public override string ToString()
        {
            // Anything, Nothing and Block fall to the default arm and print with an empty value,
            // since their id holds no meaning.
            var rhs = Type switch
                      {
                          InteractionTargets.Items          => (object) ItemTarget,
                          InteractionTargets.GroundTargets  => GroundTarget,
                          InteractionTargets.Characters     => "Character" + CharacterTarget,
                          InteractionTargets.States         => StateTarget,
                          InteractionTargets.Heights        => HeightTarget,
                          _                                 => string.Empty
                      };

            // Uses a colon followed by a space, which differs from the RewardSource format; code
            // that parses these strings has to handle both.
            return $"{Type}: {rhs}";
        }
    }
}
