/*
 * Base for sensors whose output is a flat float vector. Subclasses give Length and fill a span,
 * and this class reports a vector spec of that length.
 */
using System;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Vector
{
    /// <summary>
    /// Simple base class for sensor types whose ultimate return type is a vector.
    /// </summary>
    public abstract class VectorSensor : Sensor
    {
        public abstract int Length { get; }
        
        public override SensorSpec SensorSpec => SensorSpec.Vector(Length);
        
        public abstract void GetObservations(CharacterObject character, Span<float> values);

        /// <summary>
        /// Fills the caller's array for Length slots starting at offset; AsSpan throws if the array
        /// is too short.
        /// </summary>
        public void GetObservations(CharacterObject character, float[] observations, int offset = 0)
        {
            Span<float> valueRange = observations.AsSpan(offset, SensorSpec.VectorLength);
            GetObservations(character, valueRange);
        }

        protected VectorSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
        }
    }
}
