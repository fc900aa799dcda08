/*
 * Decides when a simulation run ends: when a step limit is reached, when a required item type is
 * gone from the grid, or when no character is left outside deep water. Validate adjusts the
 * settings to a grid: a zero step limit becomes no limit, and item types the grid lacks are
 * dropped.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Simulation
{
	[JsonObject(MemberSerialization.OptIn)]
	public class EndCondition
	{
		public bool IsMet(VoxelGrid grid, int stepCount)
		{
			// A null StepLimit makes this lifted comparison false, so no limit applies. For
			// example, StepLimit 10 ends the run once stepCount reaches 10.
			if (StepLimit <= stepCount)
			{
				return true;
			}
			foreach (TypeIds requiredItem in RequiredItems)
			{
				if (grid.GetObjects(null, (GridObject it) => it.TypeId == requiredItem) == 0)
				{
					return true;
				}
			}
			if (NeedsCharacters)
			{
				// With no characters at all, this flag stays false and the run counts as ended.
				bool anyOutOfDeepWater = false;
				foreach (Character character in grid.Characters)
				{
					if (!character.IsInDeepWater)
					{
						anyOutOfDeepWater = true;
						break;
					}
				}
				if (!anyOutOfDeepWater)
				{
					return true;
				}
			}
			return false;
		}

		public void Validate(VoxelGrid grid)
		{
			if (StepLimit == 0)
			{
				StepLimit = null;
			}
			// Without this, an item type missing from the start would end the run at once through
			// IsMet.
			RequiredItems.RemoveWhere((TypeIds it) => grid.GetObjects(it) == 0);
		}

		[JsonProperty]
		public int? StepLimit = null;

		[JsonProperty]
		public HashSet<TypeIds> RequiredItems = new HashSet<TypeIds>();

		[JsonProperty]
		public bool NeedsCharacters = false;
	}
}
