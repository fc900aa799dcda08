using System;
using System.Collections;
using System.Collections.Generic;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Rewards
{
    /// <summary>
    /// The interactions one reward source supports.
    /// </summary>
    public abstract class InteractionHolder : IEnumerable<Interaction>
    {
        protected readonly List<Interaction> interactions = new List<Interaction>();

        /// <summary>
        /// The interaction with this id, or null when the id is null or not held.
        /// </summary>
        public Interaction Get(int? id) => id == null ? null : interactions.Find(it => it.IntId == id.Value);

        /// <summary>
        /// The interaction for this enum value, or null when it is of another family or not held.
        /// </summary>
        public Interaction Get<T>(T key) where T : unmanaged, Enum
            => this is InteractionHolder<T> ? Get(UnsafeUtils.ReinterpretCast<T, int>(key)) : null;

        /// <summary>
        /// True when the holder has an interaction of the same family and id.
        /// </summary>
        public abstract bool Contains(Interaction interaction);

        /// <summary>
        /// True when a rule on this source may use the interaction.
        /// </summary>
        public bool Allows(Interaction interaction) => Contains(interaction);

        public IEnumerator<Interaction> GetEnumerator() => interactions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InteractionHolder<T> : InteractionHolder where T : unmanaged, Enum
    {
        public void Add(Interaction<T> interaction) => interactions.Add(interaction);

        public override bool Contains(Interaction interaction)
            => interaction is Interaction<T> && Get(interaction.IntId) != null;
    }
}
