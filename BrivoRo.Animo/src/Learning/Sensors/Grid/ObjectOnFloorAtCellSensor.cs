/*
 * Encodes what lies at a grid cell as a configurable type encoding plus two state values, choosing
 * which object groups count and how several objects combine. Objects at the cell are sorted by
 * group priority (actors, then regular objects, then mediums), and unsensed groups are skipped.
 * Either only the first sensed object or every sensed object is written into the same span, and an
 * actor's held object can be folded into the actor's entry. The constructor checks the
 * configuration and throws on missing or conflicting options.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class ObjectOnFloorAtCellSensor : CellSensor
    {
        public const string Id = "ObjectOnFloorAtCellSensor";

        public const string SensorObservationEncodingProperty = "SensorObservationEncoding";
        public const string AdditiveObservationEncodingProperty = "AdditiveObservationEncoding";
        public const string SensesActorsObjectGroupsProperty = "SensesActorsObjectGroups";
        public const string SensesRegularObjectGroupsProperty = "SensesRegularObjectGroups";
        public const string SensesMediumsObjectGroupsProperty = "SensesMediumsObjectGroups";
        public const string SensesHeldObjectProperty = "SensesHeldObject";


        public override int Length { get; }

        private readonly ObjectObservationEncodings _sensorObservationEncoding;

        private readonly bool _additiveSensorObservationEncoding;

        private readonly List<ObjectGroup> _sensedObjectGroups = new List<ObjectGroup>();
        private readonly int _typeEncodingLength;

        private readonly bool _sensesHeldObject;
        
        public ObjectOnFloorAtCellSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            if (!sensorConfig.TryGetIntOption(SensorObservationEncodingProperty, out var sensorEncoding))
                throw new Exception("ObjectOnFloorAtCellSensor requires 'SensorObservationEncoding' property");
            _sensorObservationEncoding = (ObjectObservationEncodings)sensorEncoding;

            // Additive mode is on only when the option is found and set to true.
            _additiveSensorObservationEncoding =
                sensorConfig.TryGetBoolOption(AdditiveObservationEncodingProperty, out var additiveEncoding, false) && additiveEncoding;
            // Additive mode writes several objects into one type span, and only OneHot or Flagged
            // are accepted for it.
            if (_additiveSensorObservationEncoding &&
                _sensorObservationEncoding != ObjectObservationEncodings.OneHot &&
                _sensorObservationEncoding != ObjectObservationEncodings.Flagged)
            {
                throw new Exception($"{Id} is unable to use {AdditiveObservationEncodingProperty} with {_sensorObservationEncoding}");
            }
            
            if (sensorConfig.TryGetBoolOption(SensesActorsObjectGroupsProperty, out var sensesActorObjectGroup) && sensesActorObjectGroup)
                _sensedObjectGroups.Add(ObjectGroup.Actors);
            if (sensorConfig.TryGetBoolOption(SensesRegularObjectGroupsProperty, out var sensesRegularObjectGroup) && sensesRegularObjectGroup)
                _sensedObjectGroups.Add(ObjectGroup.Regular);
            if (sensorConfig.TryGetBoolOption(SensesMediumsObjectGroupsProperty, out var sensesMediumObjectGroup) && sensesMediumObjectGroup)
                _sensedObjectGroups.Add(ObjectGroup.Mediums);

            // Held objects are reached through actors, so this option needs the actor group to be
            // sensed.
            if (sensorConfig.TryGetBoolOption(SensesHeldObjectProperty, out var sensesHeldObject) && sensesHeldObject)
            {
                if (!_sensedObjectGroups.Contains(ObjectGroup.Actors))
                    throw new Exception($"{nameof(ObjectOnFloorAtCellSensor)} is has {SensesHeldObjectProperty} without {SensesActorsObjectGroupsProperty}");

                _sensesHeldObject = true;
            }

            // With no sensed group every cell would stay zero, so at least one group is required.
            if (_sensedObjectGroups.Count < 1)
                throw new Exception($"{nameof(ObjectOnFloorAtCellSensor)} requires at least one sensed object group to be configured");

            _typeEncodingLength = ObservationEncoder.GetObjectTypeObservationLength(_sensorObservationEncoding);
            Length = _typeEncodingLength + 2;
        }

        private readonly ObjectGroupPriorityComparer _comparer = new ObjectGroupPriorityComparer();
        
        public override void GetObservations(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            values.Clear();
            
            var typeSpan = values.Slice(0, _typeEncodingLength);
            var stateSpan = values.Slice(_typeEncodingLength, 2);

            using var objects = character.Grid.LeaseObjectsOfTypeAt<GridObject>(absoluteCell);
            // List.Sort is not stable, so objects of the same group have no fixed order among
            // themselves.
            objects.List.Sort(_comparer);
            
            foreach (var gridObject in objects.List)
            {
                // Filtering happens after sorting, so in single-object mode the encoded object is
                // the first one whose group is sensed.
                if (!_sensedObjectGroups.Contains(gridObject.Info.ObjectGroup))
                    continue;

                // The held object is encoded into the same span as the actor, with its own state
                // merged in.
                if (_sensesHeldObject && gridObject is Actor actor && actor.HeldObject != null)
                {
                    ObservationEncoder.AddObjectTypeObservation(actor.HeldObject, _sensorObservationEncoding, typeSpan);
                    (stateSpan[0], stateSpan[1]) = (
                        Math.Max(stateSpan[0], actor.HeldObject.StateObservation.Item1),
                        Math.Max(stateSpan[1], actor.HeldObject.StateObservation.Item2)
                    );
                }

                // Each state slot keeps the larger of its current value and the new one: (0.2, 0)
                // then (0.5, 0.1) gives (0.5, 0.1). Both slots start at 0 after Clear, so negative
                // state values never show.
                ObservationEncoder.AddObjectTypeObservation(gridObject, _sensorObservationEncoding, typeSpan);
                (stateSpan[0], stateSpan[1]) = (
                    Math.Max(stateSpan[0], gridObject.StateObservation.Item1),
                    Math.Max(stateSpan[1], gridObject.StateObservation.Item2)
                );

                // Without additive mode the loop stops after the first sensed object, together
                // with its held object if one was encoded.
                if (!_additiveSensorObservationEncoding)
                    break;
            }
        }

        /// <summary>
        /// Orders objects by the index of their group in the priority list, so actors sort first,
        /// then regular objects, then mediums. A group missing from the list gets index -1 and
        /// sorts ahead of actors, and null objects sort before any object.
        /// </summary>
        public class ObjectGroupPriorityComparer : IComparer<GridObject>
        {
            private readonly List<ObjectGroup> _descendingPriorityObjectGroups = new List<ObjectGroup>
            {
                ObjectGroup.Actors,
                ObjectGroup.Regular,
                ObjectGroup.Mediums,
            };

            public int Compare(GridObject a, GridObject b)
            {
                return a == null
                    ? b == null ? 0 : -1
                    : b == null
                      ? 1
                      : _descendingPriorityObjectGroups.IndexOf(a.Info.ObjectGroup)
                        .CompareTo(_descendingPriorityObjectGroups.IndexOf(b.Info.ObjectGroup));
            }
        }
    }
}
