using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Grid
{
    /// <summary>
    /// Breadth-first search over the XZ plane of a VoxelGrid, keeping predecessors so a path can be
    /// rebuilt after the search.
    /// </summary>
    public class VoxelGridSearch
    {
        /// <summary>
        /// Four-neighbour connectivity only, so paths never move diagonally.
        /// </summary>
        private static readonly Vector2Int[] neighbourDirections =
            { Vector2Int.Up, Vector2Int.Down, Vector2Int.Left, Vector2Int.Right };

        /// <summary>
        /// Stored for the completion callback and cleared with the rest of the state between
        /// searches.
        /// </summary>
        private object completionCheckData;

        private bool isComplete = false;

        private readonly Queue<Vector2Int> frontier = new Queue<Vector2Int>();
        /// <summary>
        /// Doubles as the visited set; the start maps to itself, so VisitedCount includes the
        /// start.
        /// </summary>
        private readonly Dictionary<Vector2Int, Vector2Int> cameFrom = new Dictionary<Vector2Int, Vector2Int>();
        /// <summary>
        /// Cells marked visited only through steps that enqueueCheck rejected.
        /// </summary>
        private readonly HashSet<Vector2Int> rejected = new HashSet<Vector2Int>();
        private Vector2Int start;

        public int VisitedCount
        {
            get { return cameFrom.Count; }
        }

        /// <summary>
        /// Resets all state first, so each call is independent; the search stops early once
        /// completionCheck accepts a cell.
        /// </summary>
        public void Search(VoxelGrid graph, Vector2Int start,
            System.Func<Vector3Int, Vector3Int, bool> enqueueCheck,
            System.Func<object, Vector3Int, bool> completionCheck = null, object completionCheckData = null)
        {
            Clear();
            this.start = start;

            // A null enqueueCheck allows every step, and a null completionCheck never completes,
            // so the whole reachable grid is explored.
            enqueueCheck ??= (Vector3Int x, Vector3Int y) => true;
            completionCheck ??= (object x, Vector3Int y) => false;
            this.completionCheckData = completionCheckData;

            frontier.Enqueue(start);
            // Marking the start as visited stops a neighbour from re-adding it and ends the walk
            // in GetPathTo.
            cameFrom.Add(start, start);

            while (frontier.Count != 0)
            {
                Vector2Int current = frontier.Dequeue();

                foreach (Vector2Int diretction in neighbourDirections)
                {
                    Vector2Int neighbour = current + diretction;
                    // Cells outside the grid are skipped before they are marked visited.
                    if (!graph.IsInRange(neighbour.ToVector3IntXZ()))
                        continue;

                    Enqueue(graph, neighbour, current, enqueueCheck, completionCheck);
                    // Stops at once; cells still in the frontier stay unexpanded but remain marked
                    // visited.
                    if (isComplete)
                        return;
                }
            }
        }

        public bool DidVisit(Vector2Int goal)
        {
            return cameFrom.ContainsKey(goal);
        }

        /// <summary>
        /// Fills path from goal back towards start, excluding start itself; an unvisited goal
        /// leaves it empty, and goal equal to start also gives an empty list.
        /// </summary>
        public void GetPathTo(Vector2Int goal, List<Vector2Int> path)
        {
            path.Clear();
            if (!DidVisit(goal))
                return;

            Vector2Int current = goal;
            // Ends because every predecessor chain leads back to the start entry, which maps to
            // itself.
            while (current != start)
            {
                path.Add(current);
                current = cameFrom[current];
            }
        }

        public void Clear()
        {
            completionCheckData = null;
            isComplete = false;
            frontier.Clear();
            cameFrom.Clear();
            rejected.Clear();
        }

        private void Enqueue(VoxelGrid graph, Vector2Int neighbour, Vector2Int current, System.Func<Vector3Int, Vector3Int, bool> enqueueCheck, System.Func<object, Vector3Int, bool> completionCheck)
        {
            // A cell is claimed by the first cell that reaches it with an accepted step, which
            // gives breadth-first shortest paths in steps.
            if (cameFrom.ContainsKey(neighbour) && !rejected.Contains(neighbour))
                return;

            // Skip enqueue if an "enqueue callback" returned false, evaluating walk events or something else.
            Vector3Int neighbourPos = graph.GetFloorOrZeroHeightPosition(neighbour.ToVector3IntXZ());
            // Uses floor heights, so the callbacks compare real standing positions rather than the
            // flat grid coordinates.
            Vector3Int fromPos = graph.GetFloorOrZeroHeightPosition(current.ToVector3IntXZ());
            if (!enqueueCheck(fromPos, neighbourPos))
            {
                // A rejected cell is still marked visited, so a path can end on it (an occupied
                // goal), but it is not expanded, and an accepted step from another neighbour
                // claims it later.
                if (rejected.Add(neighbour))
                    cameFrom.Add(neighbour, current);
                return;
            }

            rejected.Remove(neighbour);
            cameFrom[neighbour] = current;

            // Return a completion "success" if a completion "callback" is provided and returned true.
            if (completionCheck(completionCheckData, neighbourPos))
            {
                // The accepted cell is not enqueued, but it is already in cameFrom, so a path to
                // it can be read.
                isComplete = true;
            }
            else
                frontier.Enqueue(neighbour);
        }

        /// <summary>
        /// Allows stepping up at most one block; a drop of any depth is allowed, e.g. from Y 5 to 6
        /// is walkable and 5 to 7 is not.
        /// </summary>
        public static bool IsWalkable(Vector3Int from, Vector3Int to)
        {
            return to.Y <= from.Y + 1;
        }
    }
}
