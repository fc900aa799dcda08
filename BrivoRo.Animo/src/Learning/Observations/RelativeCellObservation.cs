/*
 * Reports what lies in one cell at a fixed offset from a character. Prepare turns the offset into
 * an absolute position through the character's transform, passes it to
 * GetFloorOrZeroHeightPosition and stores the result for every property to read. The values are
 * two water flags, occupancy, five height bands relative to the character, and item properties for
 * the objects in the cell.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Learning.Observations.Primitives;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Learning.Observations
{
    public class RelativeCellObservation : CompositeObservation
    {
        public readonly Vector3Int GridOffset;
        private Vector3Int _gridPosition;

        public override Observation[] InnerObservations { get; }

        public RelativeCellObservation(Observation parent, string name, Vector3Int gridOffset, List<AffinityData> affinitySlots)
          : base(parent, name)
        {
            GridOffset = gridOffset;

            InnerObservations = new Observation[]
            {
                new BoolObservation(this, IsDeepWater),
                new BoolObservation(this, IsShallowWater),
                new BoolObservation(this, IsOccupied),
                new BoolObservation(this, IsTwoOrMoreBelow),
                new BoolObservation(this, IsOneBelow),
                new BoolObservation(this, IsSameHeight),
                new BoolObservation(this, IsOneAbove),
                new BoolObservation(this, IsTwoOrMoreAbove),
                new ItemObservation(this, false, ItemAtCell, affinitySlots),
            };
        }
        
        public override void Prepare(Character character)
        {
            // Throws when the character is off the grid; AgentObservations writes zeros instead of
            // perceiving in that case.
            if (!character.IsOnGrid) throw new Exception("Character must be on grid");
            Vector3Int absolutePosition = character.Transform.GetAbsolutePosition(GridOffset);
            _gridPosition = character.Grid.GetFloorOrZeroHeightPosition(absolutePosition);
        }

        private bool IsDeepWater(Character c) => c.Grid.GetGroundMaterialAt(_gridPosition) == GroundMaterials.DeepWater;
        private bool IsShallowWater(Character c) => c.Grid.GetGroundMaterialAt(_gridPosition) == GroundMaterials.ShallowWater;
        /// <summary>
        /// Counts the objects whose info marks them as occupiers and compares that count with zero.
        /// </summary>
        private bool IsOccupied(Character c) => c.Grid.GetObjectsAt(_gridPosition, null, exactYMatch: false, filter: gridObject => gridObject.Info.IsOccupier) != 0;
        /// <summary>
        /// The bands use cell Y minus character Y: -3 is two or more below, -1 is one below and 0
        /// is the same height. Deep water also sets this band, so a deep-water cell at the same
        /// height has two bands true.
        /// </summary>
        private bool IsTwoOrMoreBelow(Character c) => IsDeepWater(c) || _gridPosition.Y - c.Position.Y <= -2;
        private bool IsOneBelow(Character c) => _gridPosition.Y - c.Position.Y == -1;
        private bool IsSameHeight(Character c) => _gridPosition.Y - c.Position.Y == 0;
        private bool IsOneAbove(Character c) => _gridPosition.Y - c.Position.Y == 1;
        private bool IsTwoOrMoreAbove(Character c) => _gridPosition.Y - c.Position.Y >= 2;

        private void ItemAtCell(Character c, List<GridObject> outObjects) 
        { 
            c.Grid.GetObjectsAt(_gridPosition, outObjects, exactYMatch: false); // Add all grid objects first
    
            // outObjects.Count is read again on each pass, so held items appended below are
            // visited too. For example, a cell with a character holding an axe yields both
            // objects, which lets DoesDamage be true there.
            for (int i = 0; i < outObjects.Count; i++) // Loop from the start
            { 
                GridObject gridObject = outObjects[i];
                if (gridObject is IAgent agent && agent.HeldItem is Item item) // Check if object is IAgent and has HeldItem of type Item
                {
                    outObjects.Add(item);
                }
            }
        }
    }
}
