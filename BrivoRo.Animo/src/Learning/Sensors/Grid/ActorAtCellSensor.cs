/*
 * Encodes the one actor found at a grid cell into twelve floats: a type code, a variant number,
 * the actor's facing relative to the observing character, and two state values. An empty cell
 * yields all zeros. It plugs into a grid sensor as one block of channels per cell.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class ActorAtCellSensor : CellSensor
    {
        public const string Id = "ActorAtCellSensor";

        public override int Length => 12;
        
        public ActorAtCellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
        }

        public const int ActorLength = 4;
        public const int VariantLength = 4;
        public const int RotationLength = 2;

        public const int UnknownActorCode = 15;

        /// <summary>
        /// Type codes 1, 2, 4, 8 and 15 are passed to the binary encoder over a four-slot span. Any
        /// type not listed here, as well as TypeIds.None, falls back to 15.
        /// </summary>
        private static Dictionary<TypeIds, int> ActorTypeIds { get; } = new Dictionary<TypeIds, int>
        {
            {TypeIds.Character, 1},
            {TypeIds.SnowPal, 2 },
            {TypeIds.Dog, 4 },
            {TypeIds.Salamander, 8},
            {TypeIds.None, UnknownActorCode }
        };

        /// <summary>
        /// Slots 0–3 hold the type, 4–7 the variant, 8–9 the relative direction and 10–11 the state
        /// pair. A negative VariantId is written as 0, so it reads the same as variant 0.
        /// </summary>
        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            values.Clear();
            
            var actor = character.Grid.GetObjectAt(absoluteCell, obj => obj.Info.ObjectGroup == ObjectGroup.Actors);

            if (actor == null)
                return;
            
            int typeValue = ActorTypeIds.TryGetValue(actor.TypeId, out int type) ? type : UnknownActorCode;

            var valueSpanStart = 0;
            Span<float> typeSpan = values.Slice(valueSpanStart, ActorLength);
            valueSpanStart += ActorLength;
            
            Span<float> variantSpan = values.Slice(valueSpanStart, VariantLength);
            valueSpanStart += VariantLength;
            
            Span<float> rotationSpan = values.Slice(valueSpanStart, RotationLength);

            // Advances by 2, matching RotationLength, so the state pair lands in slots 10 and 11.
            valueSpanStart += 2;
            Span<float> stateSpan = values.Slice(valueSpanStart, 2);
            
            // ActorTypeId
            ObservationEncoder.AddBinaryNumberObservation(typeValue, typeSpan);
            // VariantId
            if (actor.VariantId < 0)
                ObservationEncoder.AddBinaryNumberObservation(0, variantSpan);
            else
                ObservationEncoder.AddBinaryNumberObservation(actor.VariantId, variantSpan);
            // Actor Rotation
            (rotationSpan[0], rotationSpan[1]) = character.Transform.GetRelativeDirection((Vec2Int)actor.Direction);
            
            // Actor State Info
            (stateSpan[0], stateSpan[1]) = actor.StateObservation;
        }
    }
}
