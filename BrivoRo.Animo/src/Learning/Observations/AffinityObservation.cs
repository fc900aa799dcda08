/*
 * Tracks where each of a character's affinity targets is. AffinitiesObservation makes one
 * AffinityObservation per entry of a shared slot list, and each child keeps only its index into
 * that list. Before its inner observations are read, each child's Prepare reads its slot again,
 * finds the target on the character's grid and stores a direction and a scaled distance. Its
 * Vector3 and float observations then report those two values.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Observations.Primitives;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using Vector3 = System.Numerics.Vector3;

namespace BrivoRo.Animo.Learning.Observations
{
    public class AffinitiesObservation : CompositeObservation
    {
        public sealed override Observation[] InnerObservations { get; }

        public AffinityObservation[] AffinityObservations { get; }

        public AffinitiesObservation(Observation parent, string name, List<AffinityData> affinitySlots) : base(parent, name)
        {
            // Sized from the slot count at construction, so slots added to the list later get no
            // observation. The list must also keep at least this many entries while the children
            // index into it.
            var affinityObservations = new AffinityObservation[affinitySlots.Count];
            for (var i = 0; i < affinitySlots.Count; i++)
            {
                affinityObservations[i] = new AffinityObservation(this, "Affinity Slot " + i, i, affinitySlots);
            }
            AffinityObservations = affinityObservations;
            InnerObservations = affinityObservations;
        }
    }

    /// <summary>
    /// Represents something that the character cares about
    /// </summary>
    public class AffinityObservation : CompositeObservation
    {
        /// <summary>
        /// The maximum distance the character can see.
        /// Any values greater than this will be clipped to this value.
        /// </summary>
        public const float MaxAffinityDistance = 10f;

        public override Observation[] InnerObservations { get; }
        private readonly int _slotNum;

        public GridObject ObservedObject;

        private Vector3 _direction;
        private float _distance;

        private readonly List<AffinityData> _affinitySlots;

        /// <summary>
        /// Creates a new affinity observation
        /// </summary>
        /// <param name="parent">Parent observation</param>
        /// <param name="name">Observation's debug name</param>
        /// <param name="slotNum">Affinity Slot this represents</param>
        /// <param name="affinitySlots">List of all Affinity Datas</param>
        public AffinityObservation(Observation parent, string name, int slotNum, List<AffinityData> affinitySlots) : base(parent, name)
        {
            _slotNum = slotNum;

            // The lambdas read _direction and _distance when perceived, which is after Prepare has
            // set them for this character.
            InnerObservations = new Observation[]
            {
                new Vector3Observation(this, c => _direction, "Direction"),
                new FloatObservation(this, c => _distance, "Distance")
            };

            _affinitySlots = affinitySlots;
        }

        public override void Prepare(Character character)
        {
            // Read on every call, so a changed entry in the shared list is picked up on the next
            // perception.
            AffinityData affinity = _affinitySlots[_slotNum];
            switch (affinity.AffinityType)
            {
                case AffinityType.None:
                    ObservedObject = null;
                    break;
                case AffinityType.Item:
                    ObservedObject = character.Grid.FindClosestAt(character.Position, affinity.ItemType, null);
                    break;
                case AffinityType.Character:
                    ObservedObject = character.Grid.GetCharacter(affinity.CharacterId);
                    break;
                default:
                    // An AffinityType value not listed above throws here rather than keeping the
                    // previous target.
                    throw new ArgumentOutOfRangeException();
            }

            // A missing target, or one not on the grid, reports zero direction and zero distance.
            // A distance of 0 is also what a target in the character's own cell gives.
            if (ObservedObject == null || !ObservedObject.IsOnGrid)
            {
                _direction = Vector3.Zero;
                _distance = 0;
            }
            else
            {
                // Example: a difference of (3, 0, 4) has magnitude 5, giving a distance of 0.5. A
                // difference of (12, 0, 16) has magnitude 20, giving 2, which the next line clips
                // to 1.
                Vector3Int diff = ObservedObject.Position - character.Position;
                _direction = diff.NormalizedSafe();
                _distance = diff.Magnitude / MaxAffinityDistance;
                if (_distance > 1) _distance = 1; //Clip distances that are above the max
            }
        }
    }
}
