/*
 * Checks the cell next to a character in each unit direction. For each one it flags whether the
 * ground there is deep water and whether the character could not step there.
 */
using System;
using System.Numerics;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Vector
{
    public class SurroundingsSensor : VectorSensor
    {
        public const string Id = "SurroundingsSensor";
        /// <summary>
        /// Two slots per entry of Vec2Int.UnitDirections, in that list's order: the water flag,
        /// then the blocked flag.
        /// </summary>
        public override int Length { get; } = 8;

        public SurroundingsSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
        }

        public override void GetObservations(CharacterObject character, Span<float> values)
        {
            values.Clear();
            // A character with no grid observes nothing, so all values stay zero.
            if (character.Grid == null)
                return;
            
            var i = 0;
            foreach (Vec2Int directionOffset in Vec2Int.UnitDirections)
            {
                Vec3Int absoluteSensedPosition = character.Transform.GetAbsolutePosition(directionOffset);
                values[i++] = character.Grid.GetGroundMaterialAt(absoluteSensedPosition.XZ) == GroundMaterials.DeepWater
                    ? 1f
                    : 0f;
                // 0 means passable: the surface height is within 1 of the character's position and
                // no occupier object stands there. Otherwise the value is 1.
                values[i++] = ((MathHelpers.IsValidYDelta(character.Grid.GetSurfacePosition(absoluteSensedPosition.XZ), character.Position, maxDelta: 1)
                                && character.Grid.GetObjectAt(absoluteSensedPosition.XZ, obj => obj.Info.IsOccupier) == null)
                    ? 0f
                    : 1f);
            }
        }
    }
}
