/*
 * Encodes the object held by the actor at a grid cell as a type encoding followed by two state
 * values. The size of the type encoding depends on the configured encoding. A cell with no actor,
 * or an actor holding nothing, yields all zeros.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class HeldObjectAtCellSensor : CellSensor
    {
        public const string Id = "HeldObjectAtCellSensor";
        
        public const string SensorObservationEncodingProperty = "SensorObservationEncoding";
        
        private readonly ObjectObservationEncodings _sensorObservationEncoding;

        private readonly int _typeEncodingLength;
        
        public override int Length { get; }

        public HeldObjectAtCellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            // The option is an integer cast straight to ObjectObservationEncodings; the
            // constructor throws when it is absent.
            if (!sensorConfig.TryGetIntOption(SensorObservationEncodingProperty, out var sensorEncoding))
                throw new Exception("HeldObjectAtCellSensor requires 'SensorObservationEncoding' property");
            
            _sensorObservationEncoding = (ObjectObservationEncodings)sensorEncoding;

            _typeEncodingLength = ObservationEncoder.GetObjectTypeObservationLength(_sensorObservationEncoding);
            // Two extra slots follow the type encoding for the held object's state pair.
            Length = _typeEncodingLength + 2;
        }
        
        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            values.Clear();
            
            var actor = character.Grid.GetObjectAt<Actor>(absoluteCell);
            var heldObject = actor?.HeldObject;
            if (heldObject == null)
                return;

            // Type slots come first and the state pair takes the final two.
            Span<float> typeSpan = values.Slice(0, _typeEncodingLength);
            Span<float> stateSpan = values.Slice(_typeEncodingLength, 2);
            
            ObservationEncoder.AddObjectTypeObservation(heldObject, _sensorObservationEncoding, typeSpan);
            (stateSpan[0], stateSpan[1]) = heldObject.StateObservation;
        }
    }
}
