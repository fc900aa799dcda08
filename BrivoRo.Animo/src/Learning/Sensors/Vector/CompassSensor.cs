/*
 * Points the observing character toward the nearest object of a configured type, and optionally
 * variant. It reports a relative direction, a capped distance and whether the target is being
 * held. Grid objects are put in a pooled list and sorted by the comparer against a point just
 * ahead of the character, and the first match is encoded. UpdateCompass changes the target later.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;


namespace BrivoRo.Animo.Learning.Sensors.Vector
{
    public class CompassSensor : VectorSensor
    {
        public const string Id = "CompassSensor";
        public const string CompassTypeIdProperty = "CompassTypeId";
        public const string CompassVariantIdProperty = "CompassVariantId";
        public const string CompassIgnoreVariantIdProperty = "IgnoreCompassVariantId";
        public const string CompassIndexProperty = "CompassIndex";
        public override int Length => 4;
        public const float MaxCompassDistance = 10.0f;
        public int CompassIndex;
        
        private TypeIds _compassTypeId;
        private int _compassVariantId;
        private bool _ignoreCompassVariantId;

        public CompassSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            if (!sensorConfig.TryGetIntOption(CompassTypeIdProperty, out var compassTypeId))
                throw new Exception("CompassSensor requires 'CompassTypeId' property");
            _compassTypeId = (TypeIds)compassTypeId;
            
            if (!sensorConfig.TryGetIntOption(CompassIndexProperty, out var compassIndex))
                throw new Exception("CompassSensor requires 'CompassIndex' property");
            CompassIndex = compassIndex;

            // Without the option the variant stays 0.
            if (sensorConfig.TryGetIntOption(CompassVariantIdProperty, out var compassVariantId))
                _compassVariantId = compassVariantId;
            
            // The call's result is not checked; the out value is used as returned, with true
            // passed as the third argument.
            sensorConfig.TryGetBoolOption(CompassIgnoreVariantIdProperty, out var ignoreCompassVariantId, true);
            _ignoreCompassVariantId = ignoreCompassVariantId;
        }

        private DistanceToVector3Comparer _comparer = new DistanceToVector3Comparer();
        public override void GetObservations(CharacterObject character, Span<float> values)
        {
            values.Clear();
            if (character.Grid == null)
                return;

            // The using declaration disposes the pooled list when the method returns.
            using var objects = character.Grid.Objects.GetPooledCopy();
            
            var forward = character.Transform.Forward;
            var cellOffset = new Vector3(forward.X, 0, forward.Z) * 0.1f; // We use a slight forward offset to avoid ties
            _comparer.Position = character.Position + cellOffset;
            objects.List.Sort(_comparer);
            
            for (var i = 0; i < objects.List.Count; i++)
            {
                var obj = objects.List[i];
                if (obj == character)
                    continue;
                var isTypeMatch = obj.TypeId == _compassTypeId;
                // True when the variant is ignored or equals the configured one.
                var isVariantMatch = (_ignoreCompassVariantId)
                                     || (!_ignoreCompassVariantId && obj.VariantId == _compassVariantId);

                if (!isTypeMatch || !isVariantMatch)
                    continue;

                // Y is dropped, so only the horizontal offset counts toward direction and
                // distance.
                var positionDelta = character.Transform.GetRelativePosition(obj.Position);
                var positionDelta2D = new Vec3Int(positionDelta.X, 0, positionDelta.Z);
                var normalizedDelta = positionDelta2D.NormalizedSafe();
                
                values[0] = normalizedDelta.X;
                values[1] = normalizedDelta.Z;
                // Distance is scaled by MaxCompassDistance and capped at 1. A delta of (3, 0, 4)
                // has magnitude 5, giving 0.5 with direction (0.6, 0.8); anything 10 or more away
                // gives 1.
                values[2] = Math.Min(positionDelta2D.Magnitude / MaxCompassDistance, 1);
                values[3] = obj is HoldableObject { IsBeingHeld: true } ? 1 : 0;
                
                // Only the first match is reported; if none matches, all four slots remain zero.
                return;
            }
        }

        /// <summary>
        /// Replaces the target type, variant and ignore flag used by later calls to
        /// GetObservations.
        /// </summary>
        public void UpdateCompass(TypeIds typeId, int variantId, bool ignoreVariantId)
        {
            _compassTypeId = typeId;
            _compassVariantId = variantId;
            _ignoreCompassVariantId = ignoreVariantId;
        }

        /// <summary>
        /// Tuple order is index, type, variant, ignore flag.
        /// </summary>
        public (int, TypeIds, int, bool) GetCompassParameters()
        {
            return (CompassIndex, _compassTypeId, _compassVariantId, _ignoreCompassVariantId);
        }
    }
}
