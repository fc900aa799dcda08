namespace BrivoRo.Animo.Learning.Rewards
{
    using System;
    using Grid;
    using Newtonsoft.Json;
    using Objects;
    using Objects.Items;

    /// <summary>
    ///     Hashable, immutable tuple of <see cref="RewardSources" /> and an identifier.
    ///     Since rewards sources come in three flavors (<see cref="IntrinsicCategories" />, <see cref="TypeIds" />, or
    ///     other character), we wanted a strongly typed way of pairing some necessary context with a generic identifier.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public readonly struct RewardSource : IEquatable<RewardSource>
    {
        /// <summary>
        ///     Category of the source. Designates how to interpret <see cref="Id" />.
        /// </summary>
        [JsonProperty]
        public RewardSources Type { get; }

        /// <summary>
        ///     Generic identifier for the source, for use with some type lookup.
        /// </summary>
        [JsonProperty]
        public int Id { get; }

        /// <summary>
        ///     Generic ctor, simply requiring a <see cref="RewardSources" /> type and corresponding key.
        /// </summary>
        public RewardSource(RewardSources type, int id)
        {
            Type = type;
            Id = id;
        }

        /// <summary>
        ///     If this instance is an <see cref="Intrinsic" /> source, we return the contained category.
        /// </summary>
        public IntrinsicCategories IntrinsicSource => (IntrinsicCategories) CheckType(RewardSources.Intrinsic);

        /// <summary>
        ///     If this instance is an <see cref="Item" /> source, we return the contained <see cref="TypeIds" />.
        /// </summary>
        public TypeIds ItemSource => (TypeIds) CheckType(RewardSources.Item);

        /// <summary>
        ///     If this instance is a <see cref="Character" /> source, we return the contained character's id.
        /// </summary>
        public int CharacterSource => CheckType(RewardSources.Character);

        /// <summary>
        ///     Retrieves the interaction holder <see cref="InteractionHolder" /> associated with the stored ID and type.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown in the case that the current <see cref="Type" /> is unknown.</exception>
        public InteractionHolder SupportedInteractions
        {
            get
            {
                switch (Type)
                {
                    // A None source carries no interactions, so callers get null here; Supports on
                    // a None source gives false.
                    case RewardSources.None: return null;
                    // Goes through IntrinsicSource rather than casting Id directly, which repeats
                    // the type check already guaranteed by this case.
                    case RewardSources.Intrinsic: return ObjectInfos.IntrinsicInteractions[IntrinsicSource];
                    case RewardSources.Item: return ObjectInfos.GetInfo((TypeIds) Id).Interactions;
                    // Every character source shares the interactions of the generic Character type
                    // id; the stored character id plays no part in the lookup.
                    case RewardSources.Character: return ObjectInfos.GetInfo(TypeIds.Character).Interactions;

                    default:
                        // Reached only for a RewardSources value outside the four handled cases,
                        // such as an integer cast into the enum or read from JSON.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        ///     Returns the current <see cref="Id" />, as long as the requested type matches the one stored in
        ///     <see cref="Type" />.
        /// </summary>
        /// <exception cref="InvalidCastException">Thrown in the case that the requested type doesn't match the one currently stored.</exception>
        private int CheckType(RewardSources type)
        {
            // The typed accessors never reinterpret Id silently: asking an Item source for its
            // intrinsic category throws instead of returning a meaningless cast.
            if (type != Type) throw new InvalidCastException($"Source is of type {Type}, not of type {type}");
            return Id;
        }

        #region Static Constructors

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="IntrinsicCategories" />-based
        ///     <see cref="RewardSource" />.
        /// </summary>
        public static RewardSource Intrinsic(IntrinsicCategories category) => new RewardSource(RewardSources.Intrinsic, (int) category);

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="TypeIds" />-based
        ///     <see cref="RewardSource" />.
        /// </summary>
        public static RewardSource Item(TypeIds itemId) => new RewardSource(RewardSources.Item, (int) itemId);

        /// <summary>
        ///     Convenience method for creating instances of an <see cref="int" />-based
        ///     <see cref="RewardSource"/>. This assumes a non-zero ID, indicating a valid character.
        /// </summary>
        public static RewardSource Character(int characterId) => new RewardSource(RewardSources.Character, characterId);

        #endregion

        #region Implementing IEquatable<RewardSource>.

        /// <summary>
        /// Two sources are equal only when both the category and the id match, so Item 3 and
        /// Character 3 stay distinct keys.
        /// </summary>
        public bool Equals(RewardSource other) => Type == other.Type && Id == other.Id;

        public override bool Equals(object obj) => obj is RewardSource && Equals((RewardSource) obj);

        /// <summary>
        /// Multiplying the category by 397 before the XOR spreads categories apart, e.g. Type 2
        /// with Id 5 gives 794 ^ 5 = 799, while Type 0 with Id 5 gives 5.
        /// </summary>
        public override int GetHashCode() => (int) Type * 397 ^ Id;

        public static bool operator ==(RewardSource left, RewardSource right) => left.Equals(right);

        public static bool operator !=(RewardSource left, RewardSource right) => !left.Equals(right);

        #endregion

        public override string ToString()
        {
            // The cast to object lets enum, string and int arms share one switch type; each arm
            // uses the matching accessor, so no arm can throw.
            var rhs = Type switch
                      {
                          RewardSources.None      => (object) "None",
                          RewardSources.Intrinsic => IntrinsicSource,
                          RewardSources.Item      => ItemSource,
                          RewardSources.Character => "Character " + CharacterSource,
                          _                       => string.Empty
                      };

            // Prints as "Type:value" with no space, e.g. "Character:Character 7".
            return $"{Type}:{rhs}";
        }

        /// <summary>
        ///     Convenience method to determine if given reward source is capable of handling the given interaction. This is only
        ///     meaningful for <see cref="Interaction"/>s.
        /// </summary>
        public bool Supports(Interaction interaction) => SupportedInteractions?.Contains(interaction) == true;
    }
}
