/*
 * Base of a tree of named observations that turn a character's state into normalized floats, plus
 * the buffer they write into and exceptions that name the failing node. Each node keeps its
 * parent, so GetPath can build a dotted path from the root for messages. Perceive appends values
 * to an ObservationBuffer, which pairs each float with the node that wrote it and rejects values
 * outside -1 to 1. The buffer borrows two pooled lists on Acquire and returns them on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Learning.Observations.Primitives;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Observations.Primitives
{
    public abstract class Observation
    {
        public Observation Parent { get; }
        public virtual string Name { get; }

        protected Observation(Observation parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        /// <summary>
        /// Walks up to the root, then reverses, so a root "self" with a child "pos" gives [self,
        /// pos] and the path "self.pos".
        /// </summary>
        public List<Observation> GetParentChain()
        {
            List<Observation> processedSources = new List<Observation>();
            Observation active = this;
            do
            {
                processedSources.Add(active);
                active = active.Parent;
            } while (active != null);
            processedSources.Reverse();
            return processedSources;
        }

        public string GetPath()
        {
            return string.Join(".", GetParentChain().Select(it => it.Name));
        }

        /// <summary>
        /// The number of floats this node is expected to write; ObservationCountException reports
        /// it when the actual count differs.
        /// </summary>
        public abstract int ObservationCount { get; }

        public abstract void Perceive(Character character, ObservationBuffer buffer);
    }

    /// <summary>
    /// A default-constructed buffer has no lists, and both properties throw until Acquire has run.
    /// </summary>
    public struct ObservationBuffer : IDisposable
    {
        private PooledList<float> _observations;
        private PooledList<Observation> _sources;

        public List<float> Observations
        {
            get
            {
                if (_observations.List == null) throw new InvalidOperationException("Buffer Not Allocated");
                return _observations.List;
            }
        }

        public List<Observation> Sources
        {
            get
            {
                if (_sources.List == null) throw new InvalidOperationException("Buffer Not Allocated");
                return _sources.List;
            }
        }

        private void Allocate()
        {
            _observations = PooledList<float>.Acquire();
            _sources = PooledList<Observation>.Acquire();
        }

        public void Write(Observation source, float f)
        {
            // Because && binds tighter than ||, infinity is always logged, while NaN is logged
            // only when LogNans is on.
            if (AnimoLogger.LogNans && float.IsNaN(f) || float.IsInfinity(f))
                AnimoLogger.Log($"SelfObservations: Observation at path '{source.GetPath()}' is NaN");
            // NaN fails both comparisons and so passes this check; 1.5 or -1.01 throws.
            if (f > 1 | f < -1)
                throw new ObservationException(source, "Observation value was not normalized");
            // The source and the value are appended together, so the same index in Sources and
            // Observations always describes one value.
            _sources.List.Add(source);
            _observations.List.Add(f);
        }

        public void Dispose()
        {
            _observations.Dispose();
            _sources.Dispose();
        }

        public static ObservationBuffer Acquire()
        {
            var buffer = new ObservationBuffer();
            buffer.Allocate();
            return buffer;
        }
    }

    internal class ObservationException : Exception
    {
        public ObservationException(Observation observation, string message) : base(
            $"Observation exception on {observation.GetPath()}: {message}") { }
    }

    internal class ObservationCountException : ObservationException
    {
        public ObservationCountException(Observation observation, int obsCount) : base(observation,
            $"Observation count mismatch, expected {observation.ObservationCount}, got {obsCount}") { }
    }
}
