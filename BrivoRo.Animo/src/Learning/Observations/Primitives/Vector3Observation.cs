/*
 * Splits a perceived Vector3 into three float children. Prepare caches the vector, and the
 * children read X, Y and Z from that cache.
 */
using System;
using System.Numerics;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Learning.Observations.Primitives
{
    public sealed class Vector3Observation : CompositeObservation
    {
        private readonly Func<Character, Vector3> _perceive;
        private Vector3 _value;

        public override Observation[] InnerObservations { get; }

        public override void Prepare(Character character) => _value = _perceive.Invoke(character);

        /// <summary>
        /// Without an explicit name, the node is named after the perceive delegate's method.
        /// </summary>
        public Vector3Observation(Observation parent, Func<Character, Vector3> perceive, string name = null) : base(parent, name ?? perceive.Method.Name)
        {
            _perceive = perceive;
            InnerObservations = new Observation[]
            {
                new FloatObservation(this, X),
                new FloatObservation(this, Y),
                new FloatObservation(this, Z)
            };
        }

        /// <summary>
        /// These ignore the character passed in and return the cached value, so they stay stale
        /// until Prepare runs again.
        /// </summary>
        private float X(Character character) => _value.X;
        private float Y(Character character) => _value.Y;
        private float Z(Character character) => _value.Z;
    }
}
