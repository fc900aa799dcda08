/*
 * Builds a grid-shaped sensor from the XLength and ZLength options and a list of child cell
 * sensors whose outputs are stacked as channels. Each child's Length adds to the channel count in
 * config order. A helper copies one child's values for one cell into that child's channel range of
 * an x-z-channel array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class GridSensor : Sensor
    {
        public const string Id = "GridSensor";
        
        public const string XLengthProperty = "XLength";
        public const string ZLengthProperty = "ZLength";
        /// <summary>
        /// The grid's Z length is stored in the spec's Y slot.
        /// </summary>
        public override SensorSpec SensorSpec => SensorSpec.Grid(GridShape.XLength, GridShape.ZLength, GridShape.ChannelsLength);

        public GridSensorShape GridShape { get; }
        
        private readonly Vec3Int _gridCenter;
        
        private readonly List<CellSensor> _cellSensors = new List<CellSensor>();
        
        public GridSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            if (!sensorConfig.TryGetIntOption(XLengthProperty, out var xLength))
                throw new Exception("GridSensor requires 'XLength' property");
            if (!sensorConfig.TryGetIntOption(ZLengthProperty, out var zLength))
                throw new Exception("GridSensor requires 'ZLength' property");

            // Children are summed in order. A 12-slot actor sensor followed by a 12-slot terrain
            // sensor gives 24 channels, with the terrain one starting at channel 12. No children
            // gives zero channels without error.
            var channelsLength = 0;

            foreach (var childConfig in sensorConfig.ChildSensorConfigs)
            {
                var cellSensor = SensorRegistry.Instance.CreateSensor(childConfig) as CellSensor;
                if (cellSensor == null)
                    throw new Exception("GridSensor child is not 'CellSensor' or not set");
                
                channelsLength += cellSensor.Length;
                _cellSensors.Add(cellSensor);
            }

            GridShape = new GridSensorShape(xLength, zLength, channelsLength);
            // Integer halves: a 5-wide grid centres on index 2, and a 4-wide one also uses index
            // 2, just past the middle.
            _gridCenter = new Vec3Int(GridShape.XLength / 2, 0, GridShape.ZLength / 2);
        }

        private static void CopyCellObservations(CharacterObject character, CellSensor cellSensor, Vec2Int absolutePosition, float[,,] xzdObservations, int x, int z, int currentChannelIndex)
        {
            // Stack buffer of exactly the child's Length. The child fills it, and its values are
            // then copied into channels currentChannelIndex onward at (x, z).
            Span<float> cellObservations = stackalloc float[cellSensor.Length];
            cellSensor.GetObservations(character, absolutePosition, cellObservations);
            for (var i = 0; i < cellSensor.Length; i++)
                xzdObservations[x, z, currentChannelIndex + i] = cellObservations[i];
        }
    }
}
