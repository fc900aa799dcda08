/*
 * Wraps predicates as observations that each write a single 1 or 0 into the buffer.
 * BoolObservation tests the perceiving character, while OrBoolObservation ignores the character
 * and tests indices up to a count read at perception time.
 */
using System;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Learning.Observations.Primitives
{
    public sealed class BoolObservation : Observation
    {
        /// <summary>
        /// Exactly one buffer slot is reserved, matching the single Write in Perceive.
        /// </summary>
        public override int ObservationCount => 1;
        private readonly Func<Character, bool> _perceive;

        /// <summary>
        /// With no name given, the predicate's method name becomes the observation's name.
        /// </summary>
        public BoolObservation(Observation parent, Func<Character, bool> perceive, string name = null)
          : base(parent, name ?? perceive.Method.Name)
        {
            _perceive = perceive;
        }

        public override void Perceive(Character character, ObservationBuffer buffer)
        {
            // True maps to 1 and false to 0.
            buffer.Write(this, _perceive(character) ? 1 : 0);
        }
    }

    /// <summary>
    /// Writes 1 if the check holds for any index from 0 to count minus 1, otherwise 0; a count of
    /// zero always writes 0. Stops at the first match.
    /// </summary>
    public sealed class OrBoolObservation : Observation
    {
        public override int ObservationCount => 1;
        private readonly Func<int, bool> _perceive;
        private readonly Func<int> _count;

        public OrBoolObservation(Observation parent, Func<int> count, Func<int, bool> perceive, string name = null)
          : base(parent, name ?? perceive.Method.Name)
        {
            _count = count;
            _perceive = perceive;
        }

        public override void Perceive(Character character, ObservationBuffer buffer)
        {
            // The count is fetched anew on each perception, so it may change between calls; a
            // negative count writes 0 like zero.
            var count = _count();
            for (int i = 0; i < count; i++)
            {
                if (!_perceive(i)) continue;
                buffer.Write(this, 1);
                return;
            }
            buffer.Write(this, 0);
        }
    }
}
