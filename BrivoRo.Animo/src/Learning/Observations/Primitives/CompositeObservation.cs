/*
 * Lets an observation be built from child observations, which are written in array order. Perceive
 * runs Prepare first, so children can read any state it sets. It then checks that the children
 * wrote exactly ObservationCount values and throws ObservationCountException otherwise.
 */
using System.Linq;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Learning.Observations.Primitives
{
    public abstract class CompositeObservation : Observation
    {
        private int? _observationCount;
        
        /// <summary>
        /// Summed from the children on first read and then cached. InnerObservations must therefore
        /// be set before that read, and the children's counts must not change afterwards.
        /// </summary>
        public override int ObservationCount => (_observationCount ?? (_observationCount = InnerObservations.Sum(it => it.ObservationCount))).Value;
        public abstract Observation[] InnerObservations { get; }
        
        protected CompositeObservation(Observation parent, string name) : base(parent, name) { }

        public virtual void Prepare(Character character) { }
        
        public override void Perceive(Character character, ObservationBuffer buffer)
        {
            Prepare(character);
            var start = buffer.Observations.Count;
            foreach (var it in InnerObservations) it.Perceive(character, buffer);
            var end = buffer.Observations.Count;
            var observationCount = end - start;
            if (observationCount != ObservationCount) throw new ObservationCountException(this, observationCount);
        }
    }
}
