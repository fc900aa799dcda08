/*
 * Finds a path over a voxel grid with A*. The search runs over X and Z only, and every candidate
 * cell is snapped to its floor height by the grid. GetPathTo keeps its search state in static
 * dictionaries and an open list that it clears at the start of each call, so overlapping calls
 * would share that state. The caller's list receives the resulting path. A TraversalCheck decides
 * whether a single step is allowed, and StandardTraversal is used when none is given.
 * GetNextStepTo runs the search into a pooled list; when no path exists, it falls back to the
 * neighbour nearest the goal by Manhattan distance.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Tools;
using static BrivoRo.Animo.Grid.VoxelGrid;

namespace BrivoRo.Animo.Grid
{
	public static class AStar
	{
		/// <summary>
		/// Maps each reached floor cell to the cell it was entered from. The start cell never gets
		/// an entry, and that missing entry is what stops ReconstructPath.
		/// </summary>
		private static readonly Dictionary<Vector3Int, Vector3Int> CameFrom =
			new Dictionary<Vector3Int, Vector3Int>();

		/// <summary>
		/// Steps taken from the start to each reached cell; every move adds exactly one, whatever
		/// the height change.
		/// </summary>
		private static readonly Dictionary<Vector3Int, int> GCost = new Dictionary<Vector3Int, int>();

		/// <summary>
		/// GCost plus the heuristic for each reached cell. Comparer reads this dictionary live to
		/// order ToVisit.
		/// </summary>
		private static readonly Dictionary<Vector3Int, int> FCost = new Dictionary<Vector3Int, int>();

		private static readonly List<Vector3Int> ToVisit = new List<Vector3Int>();

		/// <summary>
		/// Holds a reference to FCost rather than a copy, so sorting always sees the latest costs.
		/// </summary>
		private static readonly CostComparer Comparer = new CostComparer(FCost);

		/// <summary>
		/// Ignores height: from (0,5,0) to (3,0,-2) the estimate is 3 + 2 = 5.
		/// </summary>
		private static int CostEstimator(Vector3Int start, Vector3Int target)
			=> Vector2Int.ManhattanDistance(start.XZ(), target.XZ());

		/// <summary>
		/// Traversal asks whether a character could be placed at the target cell, whatever object
		/// is actually moving.
		/// </summary>
		private static TypeIds PlacementCheckType = TypeIds.Character;

		public delegate bool TraversalCheck(VoxelGrid grid, Vector3Int from, Vector3Int to);

		public static bool GetPathTo(VoxelGrid grid, Vector3Int start, Vector3Int end, List<Vector3Int> outPath,
			TraversalCheck check = null)
		{
			check = check ?? StandardTraversal;
			var startFloorPosition = grid.GetFloorOrZeroHeightPosition(start);
			ToVisit.Clear();
			ToVisit.Add(startFloorPosition);
			CameFrom.Clear();
			GCost.Clear();
			GCost[startFloorPosition] = 0;
			FCost.Clear();
			FCost[startFloorPosition] = CostEstimator(start, start);

			while (ToVisit.Count > 0)
			{
				// Re-sorting on every iteration puts the cell with the lowest FCost at index 0.
				// Cells without an FCost entry sort last.
				ToVisit.Sort(Comparer);
				var currentPoint = ToVisit[0];
				var currentFloor = grid.GetFloorOrZeroHeightPosition(currentPoint);
				// The goal test compares X and Z only, so the Y value passed in end has no effect.
				if (currentPoint.XZ() == end.XZ())
				{
					ReconstructPath(currentFloor, outPath);
					return true;
				}

				ToVisit.Remove(currentFloor);
				foreach (var unitDirection in Vector3Int.UnitDirectionsXZ)
				{
					var dirFloorPosition = grid.GetFloorOrZeroHeightPosition(unitDirection + currentPoint);
					if (!grid.IsInRange(dirFloorPosition))
						continue;
					if (!check(grid, currentPoint, dirFloorPosition))
						continue;
					var moveCost = GCost[currentPoint] + 1;
					// Skips the neighbour when an equal or cheaper route to it is already
					// recorded; otherwise the route is overwritten.
					if (GCost.TryGetValue(dirFloorPosition, out var directionMoveCost) &&
					    moveCost >= directionMoveCost)
						continue;
					CameFrom[dirFloorPosition] = currentPoint;
					GCost[dirFloorPosition] = moveCost;
					FCost[dirFloorPosition] = moveCost + CostEstimator(dirFloorPosition, end);
					ToVisit.Add(dirFloorPosition);
				}
			}

			return false;
		}

		internal static bool StandardTraversal(VoxelGrid grid, Vector3Int from, Vector3Int to)
		{
			// Rejects deep water, any height change above one (for example Y 2 to Y 4), and cells
			// where a character can't be placed.
			if (grid.GetGroundMaterialAt(to) == GroundMaterials.DeepWater)
				return false;
			if (System.Math.Abs(from.Y - to.Y) > 1)
				return false;
			if (!grid.CanPlace(PlacementCheckType, to))
				return false;

			return true;
		}

		/// <summary>
		/// Follows CameFrom back from the goal until a cell has no predecessor. The start is
		/// therefore left out, and after the reverse the first element is the first step. If the
		/// goal is the start, the path is empty.
		/// </summary>
		private static void ReconstructPath(Vector3Int currentFloor, List<Vector3Int> outPath)
		{
			outPath.Clear();
			while (true)
			{
				if (!CameFrom.TryGetValue(currentFloor, out var previousFloor))
					break;
				outPath.Add(currentFloor);
				currentFloor = previousFloor;
			}

			outPath.Reverse();
		}

		public static Vector3Int GetNextStepTo(VoxelGrid grid, Vector3Int start, Vector3Int end,
			TraversalCheck check = null)
		{
			using (var path = PooledList<Vector3Int>.Acquire())
			{
				bool result = GetPathTo(grid, start, end, path.List, check);
				if (result)
				{
					// When the start is the goal the path is empty, and the start itself is the step.
					return path.List.Count > 0 ? path.List[0] : start;
				}
				//try to get closer
				Vector3Int forward = start + Vector3Int.Forward;
				// These fallback neighbours are plain offsets of start. They are not snapped to a
				// floor, range-checked or passed through the traversal check.
				Vector3Int back = start + Vector3Int.Back;
				Vector3Int left = start + Vector3Int.Left;
				Vector3Int right = start + Vector3Int.Right;
				int fDist = Vector2Int.ManhattanDistance(forward.XZ(), end.XZ());
				int bDist = Vector2Int.ManhattanDistance(back.XZ(), end.XZ());
				int lDist = Vector2Int.ManhattanDistance(left.XZ(), end.XZ());
				int rDist = Vector2Int.ManhattanDistance(right.XZ(), end.XZ());

				// Ties go to forward, then back, then left, then right. For example, with the goal
				// two cells right, only right has distance 1 and wins.
				if (fDist <= bDist && fDist <= lDist && fDist <= rDist)
					return forward;
				else if (bDist <= lDist && bDist <= rDist) return back;
				else if (lDist <= rDist) return left;
				else return right;
			}
		}

		private class CostComparer : IComparer<Vector3Int>
		{
			private readonly Dictionary<Vector3Int, int> _costDict;

			public CostComparer(Dictionary<Vector3Int, int> costDict) => this._costDict = costDict;

			public int Compare(Vector3Int a, Vector3Int b)
			{
				// A cell missing from the dictionary counts as int.MaxValue, so it sorts after
				// every costed cell.
				int aCost = this._costDict.TryGetValue(a, out var aC) ? aC : int.MaxValue;
				int bCost = this._costDict.TryGetValue(b, out var bC) ? bC : int.MaxValue;

				return aCost.CompareTo(bCost);
			}
		}
	}
}
