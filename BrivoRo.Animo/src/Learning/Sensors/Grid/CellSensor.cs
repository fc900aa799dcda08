/*
 * Base for sensors that describe a single grid cell as a fixed-length float vector. Subclasses
 * give Length and fill a span, and this class reports a vector spec of that length.
 */
using System;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    /// <summary>
    /// Simple base class for sensor types whose elements will correspond to cells in a grid.
    /// </summary>
    public abstract class CellSensor : Sensor
    {
        public abstract int Length { get; }
        
        public override SensorSpec SensorSpec => SensorSpec.Vector(Length);
        
        public abstract void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values);

        /// <summary>
        /// Writes into the caller's array starting at offset; AsSpan throws if fewer than Length
        /// slots remain past offset.
        /// </summary>
        public void GetObservations(CharacterObject character, Vec2Int absoluteCell, float[] observations, int offset = 0)
        {
            Span<float> valueRange = observations.AsSpan(offset, SensorSpec.VectorLength);
            GetObservations(character, absoluteCell, valueRange);
        }
        
        protected CellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
        }
    }
}
