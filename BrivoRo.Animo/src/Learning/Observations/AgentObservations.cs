/*
 * Builds the root observation for one character, with no parent, and fixes the order of its
 * values: visible grid cells, affinity targets, stun, deep water and holding flags, then the held
 * item's properties. The same slot list is passed to the grid, affinity and item parts. Perceive
 * fills the whole block with zeros when the character is off the grid, since
 * RelativeCellObservation.Prepare throws in that case.
 */
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Learning.Observations.Primitives;
using System.Collections.Generic;
using BrivoRo.Animo.Grid;

namespace BrivoRo.Animo.Learning.Observations
{
    public class AgentObservations : CompositeObservation
    {
        public override Observation[] InnerObservations { get; }

        public AffinitiesObservation AffinityObservations { get; set; }
        
        public GridObservation GridObservations { get; set; }

        public AgentObservations(string name, List<AffinityData> affinitySlots, int[,] visionMask)
          : base(null, "Character Observation: " + name)
        {
            GridObservations = new GridObservation(this, "Grid", affinitySlots, visionMask);
            AffinityObservations = new AffinitiesObservation(this, "Affinity", affinitySlots);
            InnerObservations = new Observation[]
            {
                GridObservations,
                AffinityObservations,
                
                new BoolObservation(this, IsStunned),
                new BoolObservation(this, IsInDeepWater),
                new BoolObservation(this, IsHoldingItem),

                new ItemObservation(this, true, HeldItem, affinitySlots),
            };
        }

        /// <summary>
        /// Adds at most one item. ItemObservation also takes its label, HeldItem, from this
        /// method's name.
        /// </summary>
        private void HeldItem(Character character, List<GridObject> outItem)
        {
            if (character.HeldItem != null) outItem.Add(character.HeldItem);
        }

        private bool IsStunned(Character character) => character.IsStunned;
        private bool IsInDeepWater(Character character) => character.IsInDeepWater;
        private bool IsHoldingItem(Character character) => character.HeldItem != null;

        public override void Perceive(Character character, ObservationBuffer buffer)
        {
            if (character.IsOnGrid == false)
            {
                // Writes ObservationCount zeros, so the buffer gets the same number of values
                // whether or not the character is on the grid.
                for (var i = 0; i < ObservationCount; i++) buffer.Write(this, 0);
                return;
            }

            base.Perceive(character, buffer);
        }
    }
}
