/*
 * Encodes one grid object as a character sees it: an object-type block, two state values, a held
 * flag and ten location features. The constructor reads the encoding choice from the config and
 * derives the total length from it. GetObservations clears the span, then fills each slice in that
 * order. The location features come from the object's position and direction, transformed into the
 * character's frame.
 */
using System;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Attention {
    public class ObjectTypeAndLocationSensor : ObjectEntitySensor {
        public const string Id = "ObjectTypeAndLocationAttentionSensor";
        public const string SensorObservationEncodingProperty = "SensorObservationEncoding";
        public override int Length { get; }
        private readonly ObjectObservationEncodings _sensorObservationEncoding;
        private readonly int _typeEncodingLength;

        public const int IsHeldObservationLength = 1;
        public const int LocationObservationLength = 10;

        public ObjectTypeAndLocationSensor(SensorConfig sensorConfig) : base(sensorConfig) {
            int encodingInt;
            if (!sensorConfig.TryGetIntOption(SensorObservationEncodingProperty, out encodingInt)) {
                throw new Exception($"{Id} requires '{SensorObservationEncodingProperty}' property");
            }
            // An integer that matches no encoding throws from GetObjectTypeObservationLength on
            // the next line.
            _sensorObservationEncoding = (ObjectObservationEncodings) encodingInt;
            _typeEncodingLength = ObservationEncoder.GetObjectTypeObservationLength(_sensorObservationEncoding);
            // The layout is the type block, 2 state values, 1 held flag and 10 location features;
            // with the 17-value properties encoding this comes to 30.
            Length = _typeEncodingLength + 2 + IsHeldObservationLength + LocationObservationLength;
        }

        public override void GetObservations(CharacterObject character, GridObject sensedObject, Span<float> values) {
            // Clearing is needed because the one-hot encoding sets only one slot and the
            // properties encoding takes the maximum with what is already there, so stale values
            // would otherwise remain.
            values.Clear();
            var itr = 0;
            var typeObservationSpan = values.Slice(itr, _typeEncodingLength);
            itr += _typeEncodingLength;

            var locationObservationSpan = values.Slice(itr, 2);
            itr += 2;
            var isHeldValue = values.Slice(itr, IsHeldObservationLength);
            itr += IsHeldObservationLength;
            var locationAttributeObservationSpan = values.Slice(itr, LocationObservationLength);

            ObservationEncoder.AddObjectTypeObservation(sensedObject, _sensorObservationEncoding,
                                                        typeObservationSpan);
            (locationObservationSpan[0], locationObservationSpan[1]) = sensedObject.StateObservation;
            // This is 1 only for a HoldableObject that is currently held; any other object gives
            // 0.
            isHeldValue[0] = (sensedObject as HoldableObject)?.IsBeingHeld == true ? 1 : 0;
            var absoluteCell = sensedObject.Position;
            var relativePosition = character.Transform.GetRelativePosition(absoluteCell);
            // Height is dropped so that the planar direction and distance features ignore the
            // vertical offset.
            var relativePositionXZ = new Vec3Int(relativePosition.X, 0, relativePosition.Z);
            var normalizedRelativePositionXZ = relativePositionXZ.NormalizedSafe();
            var relativeDirection = character.Transform.GetRelativeDirection((Vec2Int) sensedObject.Direction);
            var heightDifferenceSign = Math.Sign(relativePosition.Y);

            locationAttributeObservationSpan[0] = relativeDirection.X;
            locationAttributeObservationSpan[1] = relativeDirection.Z;
            locationAttributeObservationSpan[2] = normalizedRelativePositionXZ.X;
            locationAttributeObservationSpan[3] = normalizedRelativePositionXZ.Z;
            // Example for the relative offset (3, -1, 4): slot 4 gets -0.2, slot 6 gets -1, and
            // slot 7 gets 0 because a height gap of 1 is not above 2.
            locationAttributeObservationSpan[4] =
                MathHelpers.Clamp(relativePosition.Y / 5f, -1, 1); // 5 seems to be large enough
            // A planar magnitude of 5 gives 0.5 here, and any magnitude of 10 or more gives 1.
            locationAttributeObservationSpan[5] = Math.Min(relativePositionXZ.Magnitude / 10f, 1); // 10 gridpoint span radius is big enough
            locationAttributeObservationSpan[6] = heightDifferenceSign;
            // The height sign is repeated only when the gap exceeds 2 cells, so this slot marks
            // only large drops or climbs.
            locationAttributeObservationSpan[7] = Math.Abs(relativePosition.Y) > 2 ? heightDifferenceSign : 0;
            // These two flags mark an object at exactly the Forward offset in the plane, and an
            // object in the character's own column.
            locationAttributeObservationSpan[8] = relativePositionXZ == Vec3Int.Forward ? 1 : 0;
            locationAttributeObservationSpan[9] = relativePositionXZ == Vec3Int.Zero ? 1 : 0;
        }
    }
}
