/*
 * Encodes a value from a fixed option list as one boolean child per option. Prepare finds the
 * option's index, and each child reports whether that index is its own.
 */
using System;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Learning.Observations.Primitives;

namespace BrivoRo.Animo.Learning.Observations.Primitives
{
    public class OneHotObservation<T> : CompositeObservation
    {
        private readonly Func<Character, T> _perceive;
        private readonly T[] _options;
        private int _value;

        public override Observation[] InnerObservations { get; }

        public override void Prepare(Character character)
        {
            // Must run before the children are read. A value not in the options gives -1, so every
            // child reports false.
            _value = Array.IndexOf(_options, _perceive.Invoke(character));
        }

        public OneHotObservation(Observation parent, string name, Func<Character, T> perceive, T[] options, string[] labels) : base(parent, name)
        {
            _perceive = perceive;
            _options = options;
            InnerObservations = new Observation[_options.Length];
            for (int index = 0; index < _options.Length; index++)
            {
                // A fresh copy per iteration, so each lambda keeps its own index.
                int optionIndex = index;
                // labels must have at least as many entries as options, or indexing throws.
                InnerObservations[index] = new BoolObservation(this, c => _value == optionIndex, labels[optionIndex]);
            }
        }
    }
}
