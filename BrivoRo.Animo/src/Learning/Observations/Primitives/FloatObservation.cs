/*
 * Writes one float per perception by calling the delegate for the character. Without a name, the
 * delegate's method name becomes the label.
 */
using System;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Learning.Observations.Primitives
{
    public sealed class FloatObservation : Observation
    {
        private readonly Func<Character, float> _perceive;

        public FloatObservation(Observation parent, Func<Character, float> perceive, string name = null)
          : base(parent, name ?? perceive.Method.Name) => _perceive = perceive;

        public override void Perceive(Character character, ObservationBuffer buffer)
        {
            buffer.Write(this, _perceive(character));
        }

        public override int ObservationCount => 1;
    }
}
