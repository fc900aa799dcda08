/*
 * Wraps a grid sensor built from the first child config and flattens its three-dimensional cell
 * observations into one vector. On each call the child fills a reusable x-by-z-by-channel buffer,
 * which is then copied out in row-major order. The constructor throws if the child is not a
 * GridSensor.
 */
using System;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class FlattenedGridSensor : Vector.VectorSensor
    {
        public const string Id = "FlattenedGridSensor";

        private readonly GridSensor _gridSensor;
        /// <summary>
        /// Allocated once in the constructor and refilled on every call, so no array is created per
        /// observation.
        /// </summary>
        private readonly float[,,] _gridSensorObservation;

        public override int Length { get; }

        public FlattenedGridSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            _gridSensor = SensorRegistry.Instance.CreateSensor(sensorConfig.ChildSensorConfigs[0]) as GridSensor;
            if (_gridSensor == null)
                throw new Exception("Could not create FlattenedGridSensor's child Grid Sensor");

            var gridShape = _gridSensor.GridShape;
            _gridSensorObservation = new float[gridShape.XLength, gridShape.ZLength, gridShape.ChannelsLength];
            Length = gridShape.XLength * gridShape.ZLength * gridShape.ChannelsLength;
        }

        public override void GetObservations(CharacterObject character, Span<float> values)
        {
            values.Clear();
            
            _gridSensor.GetGridObservations(character, _gridSensorObservation);

            for (var xIndex = 0; xIndex < _gridSensorObservation.GetLength(0); xIndex++)
            {
                for (var zIndex = 0; zIndex < _gridSensorObservation.GetLength(1); zIndex++)
                {
                    for (var depth = 0; depth < _gridSensorObservation.GetLength(2); depth++)
                    {
                        // Channel varies fastest, then z, then x. For a 5×5 grid with 20 channels,
                        // cell (x 1, z 2, channel 3) goes to 3 + 2·20 + 1·5·20 = 143.
                        var valueOffset = depth 
                                          + zIndex * _gridSensorObservation.GetLength(2) 
                                          + xIndex * _gridSensorObservation.GetLength(1) * _gridSensorObservation.GetLength(2);
                        values[valueOffset] = _gridSensorObservation[xIndex, zIndex, depth];
                    }
                }
            }
        }
    }
}
