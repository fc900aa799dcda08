/*
 * Reports twelve terrain properties for a grid cell. It zeroes the span and then lets
 * ObservationEncoder.AddTerrainPropertiesObservation fill the whole span for the observing
 * character and that cell.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class TerrainAtCellSensor : CellSensor
    {
        public const string Id = "TerrainAtCellSensor";
        

        public override int Length => 12;

        public TerrainAtCellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
        }

        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            values.Clear();
            
            ObservationEncoder.AddTerrainPropertiesObservation(character, absoluteCell, values);
        }
    }
}
