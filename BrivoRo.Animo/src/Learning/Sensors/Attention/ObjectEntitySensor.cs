/*
 * Base for sensors that describe one sensed grid object, relative to the character, as a flat
 * vector of Length values. The array overload takes the slice of observations that starts at
 * offset and is Length values long, and passes it on as a span; if the array is too short, AsSpan
 * throws.
 */
using System;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Attention {
    public abstract class ObjectEntitySensor : Sensor {
        public abstract int Length { get; }

        public abstract void GetObservations(CharacterObject character, GridObject sensedObject, Span<float> values);

        public override SensorSpec SensorSpec => SensorSpec.Vector(Length);

        protected ObjectEntitySensor(SensorConfig sensorConfig) : base(sensorConfig) { }

        public void GetObservations(CharacterObject character, GridObject sensedObject,
                                    float[] observations, int offset = 0) {
            var valSpan = observations.AsSpan(offset, SensorSpec.VectorLength);
            GetObservations(character, sensedObject, valSpan);
        }
    }
}
