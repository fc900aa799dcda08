/*
 * Builds a fixed-size attention observation: a table with one row per grid object and one column
 * block per child sensor. The constructor reads the row cap from the config, builds each child
 * through the sensor registry, and sums the children's lengths into the row width.
 * GetAttentionObservations sorts a copy of the grid's objects with a comparer keyed to the
 * character's position. It then fills at most the capped number of rows, and each child writes its
 * slice of a row through CopyEntityObservations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Attention {
    public class AttentionSensor : Sensor {
        public const string Id = "AttentionSensor";
        public const string MaxNumEntitiesProperty = "MaxNumEntities";
        /// <summary>
        /// The reported shape is MaxNumObjects rows by NumValuesPerObject columns, so the caller's
        /// array must be at least that size or the writes throw.
        /// </summary>
        public override SensorSpec SensorSpec => SensorSpec.Attention(AttentionSensorShape.MaxNumObjects, AttentionSensorShape.NumValuesPerObject);
        public AttentionSensorShape AttentionSensorShape { get; }

        private readonly List<ObjectEntitySensor> _objectEntityAttentionSensors = new List<ObjectEntitySensor>();
        /// <summary>
        /// One comparer instance is reused by every call, and its Position is overwritten before
        /// each sort.
        /// </summary>
        private DistanceToPositionComparer _comparer = new DistanceToPositionComparer();

        public AttentionSensor(SensorConfig sensorConfig) : base(sensorConfig) {
            int maxNumEntitiesProp;
            if (!sensorConfig.TryGetIntOption(MaxNumEntitiesProperty, out maxNumEntitiesProp)) {
                throw new Exception($"AttentionSensor requires '{MaxNumEntitiesProperty}' property");
            }
            // The row width is the sum of every child's Length, so children of length 30 and 5
            // give 35 values per object.
            var valuesPerObject = 0;
            foreach (var childSensorConfig in sensorConfig.ChildSensorConfigs) {
                // A null result, or a child that is not an ObjectEntitySensor, stops construction
                // with an exception.
                var objAttentionSensor = SensorRegistry.Instance.CreateSensor(childSensorConfig) as ObjectEntitySensor;
                if (objAttentionSensor == null) {
                    throw new Exception($"AttentionSensor child is not '{nameof(ObjectEntitySensor)}' or not set");
                }
                valuesPerObject += objAttentionSensor.Length;
                _objectEntityAttentionSensors.Add(objAttentionSensor);
            }

            AttentionSensorShape = new AttentionSensorShape(maxNumEntitiesProp, valuesPerObject);
        }

        /// <summary>
        /// Rows past the number of objects found are not written, so they keep whatever the
        /// caller's array already held.
        /// </summary>
        public void GetAttentionObservations(CharacterObject character, float[,] numObjNumValsObservations) {
            // The copy is disposed when the block ends, so the sorted list is only used inside it.
            using (var objectsSortedByDistanceToCharacter = character.Grid.Objects.GetPooledCopy()) {
                _comparer.Position = character.Position;
                objectsSortedByDistanceToCharacter.List.Sort(_comparer);
                // With 12 objects and a cap of 8, only the first 8 in sorted order get rows; with
                // 3 objects, only rows 0 to 2 are filled.
                var numPerceivedObjects = Math.Min(objectsSortedByDistanceToCharacter.List.Count,
                                                   AttentionSensorShape.MaxNumObjects);

                for (int objectIndex = 0; objectIndex < numPerceivedObjects; objectIndex++) {
                    var perceivedObject = objectsSortedByDistanceToCharacter.List[objectIndex];
                    // The column offset advances by each child's Length, so with lengths 30 and 5
                    // the second child writes columns 30 to 34.
                    var currentEntityValueIndex = 0;
                    foreach (var objectAttentionSensor in _objectEntityAttentionSensors) {
                        CopyEntityObservations(character, numObjNumValsObservations, objectAttentionSensor,
                                               perceivedObject, objectIndex, currentEntityValueIndex);
                        currentEntityValueIndex += objectAttentionSensor.Length;
                    }
                }
            }
        }

        private static void CopyEntityObservations(CharacterObject character, float[,] numObjNumValsObservations,
                                                   ObjectEntitySensor reusedObjectSensor,
                                                   GridObject perceivedObject, int perceivedObjectIndex,
                                                   int currentEntityValueIndex) {
            // A stack scratch buffer of exactly the child's Length is filled by the child and then
            // copied into the row, because a row of a two-dimensional array can't be handed over
            // as a span.
            Span<float> objAttentionObservation = stackalloc float[reusedObjectSensor.Length];
            reusedObjectSensor.GetObservations(character, perceivedObject, objAttentionObservation);
            for (int i = 0; i < reusedObjectSensor.Length; i++)
                numObjNumValsObservations[perceivedObjectIndex, currentEntityValueIndex + i] =
                    objAttentionObservation[i];
        }
    }
}
