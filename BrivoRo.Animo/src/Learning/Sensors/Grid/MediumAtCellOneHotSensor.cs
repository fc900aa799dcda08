/*
 * Marks which medium types are present at a grid cell in an eight-slot vector, setting a 1 at the
 * index of each medium present.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class MediumAtCellOneHotSensor : CellSensor
    {
        public const string Id = "MediumAtCellSensor";

        public override int Length => 8;

        public MediumAtCellOneHotSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
        }

        /// <summary>
        /// Known mediums use indices 0–2 and anything unlisted uses 7, so slots 3–6 are never set
        /// here.
        /// </summary>
        public const int UnknownMediumIndex = 7;

        // Effectively a sorted list where the index values are used as encoding
        public static Dictionary<TypeIds, int> MediumTypeIds { get; } = new Dictionary<TypeIds, int>
        {
            { TypeIds.Fire, 0 },
            { TypeIds.BluePaint, 1 },
            { TypeIds.RedPaint, 2 },
            { TypeIds.None, UnknownMediumIndex },
        };

        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            values.Clear();
            
            // The using declaration disposes the lease when the method returns.
            using var objects = character.Grid.LeaseObjectsOfTypeAt<GridObject>(absoluteCell,
                obj => obj.Info.ObjectGroup == ObjectGroup.Mediums);

            // Several mediums can each set their own slot, so more than one 1 may appear. Two
            // mediums of the same type leave a single 1.
            foreach (var obj in objects.List)
            {
                int type = MediumTypeIds.TryGetValue(obj.TypeId, out int mediumType) ? mediumType : UnknownMediumIndex;
                values[type] = 1;
            }
        }
    }
}
