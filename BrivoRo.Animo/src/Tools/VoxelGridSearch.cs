/*
 * Runs a breadth-first search over the grid's 2D cells, stepping to four neighbours and letting a
 * caller check judge each step between the two cells' surface positions. Predecessors go into
 * _cameFrom, which GetPathTo later walks backwards. An optional completion check stops the search
 * at the first accepted cell it matches, and the state persists until the next Search or Clear.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    public class VoxelGridSearch
    {
        /// <summary>
        /// Counts the start and rejected cells as well as accepted ones.
        /// </summary>
        public int VisitedCount => _cameFrom.Count;
        readonly Queue<Vec2Int> _frontier = new Queue<Vec2Int>();
        readonly Dictionary<Vec2Int, Vec2Int> _cameFrom = new Dictionary<Vec2Int, Vec2Int>();
        // Cells marked visited only through steps that enqueueCheck rejected.
        readonly HashSet<Vec2Int> _rejected = new HashSet<Vec2Int>();
        bool _isComplete;
        object _completionCheckData;
        Vec2Int _start;

        static readonly Vec2Int[] NeighbourDirections = new[]
        {
            Vec2Int.Forward,
            Vec2Int.Back,
            Vec2Int.Left,
            Vec2Int.Right,
        };

        public void Search(VoxelGrid graph, Vec2Int start, Func<Vec3Int, Vec3Int, bool> enqueueCheck, Func<object, Vec3Int, bool> completionCheck = null, object completionCheckData = null)
        {
            Clear();
            
            _start = start;
            // With no checks given, every step is accepted and the search never stops early, so it
            // floods all reachable in-range cells.
            enqueueCheck ??= (_, _) => true;
            completionCheck ??= (_, _) => false;
            _completionCheckData = completionCheckData;
            
            _frontier.Enqueue(start);
            // The start maps to itself, which marks it visited and gives GetPathTo its stopping
            // point.
            _cameFrom.Add(start, start);

            while (_frontier.Count != 0)
            {
                var current = _frontier.Dequeue();
                foreach (var unitDirection in NeighbourDirections)
                {
                    var neighbour = current + unitDirection;
                    if (!graph.IsInRange(neighbour)) continue;
                    Enqueue(graph, neighbour, current, enqueueCheck, completionCheck);
                    // Stops as soon as a completion match is found and leaves the frontier
                    // unfinished; the matched cell is recorded in _cameFrom but is not enqueued.
                    if (_isComplete) return;
                }
            }
        }
        
        public bool DidVisit(Vec2Int goal) => _cameFrom.ContainsKey(goal);

        /// <summary>
        /// Fills path from the goal back toward the start, goal first and start excluded; a goal
        /// equal to the start, or one never visited, gives an empty list.
        /// </summary>
        public void GetPathTo(Vec2Int goal, List<Vec2Int> path)
        {
            path.Clear();
            if (!DidVisit(goal)) return;
            
            var current = goal;
            while (current != _start)
            {
                path.Add(current);
                current = _cameFrom[current];
            }
        }
        
        public void Clear()
        {
            _completionCheckData = null;
            _isComplete = false;
            
            _frontier.Clear();
            _cameFrom.Clear();
            _rejected.Clear();
        }
        
        void Enqueue(VoxelGrid graph, Vec2Int neighbour, Vec2Int current, Func<Vec3Int, Vec3Int, bool> enqueueCheck, Func<object, Vec3Int, bool> completionCheck)
        {
            // A cell rejected by enqueueCheck is still marked visited, so a path can end on it, but
            // it is not expanded, and an accepted step from another neighbour claims it later.
            if (_cameFrom.ContainsKey(neighbour) && !_rejected.Contains(neighbour)) return;
            
            var a = graph.GetSurfacePosition(neighbour);
            var b = graph.GetSurfacePosition(current);
            // enqueueCheck receives (from, to): the current cell's surface position first and the
            // neighbour's second.
            if (!enqueueCheck(b, a))
            {
                // Only the first rejection records a predecessor; later rejections of the same
                // cell keep it.
                if (_rejected.Add(neighbour)) _cameFrom.Add(neighbour, current);
                return;
            }
            _rejected.Remove(neighbour);
            _cameFrom[neighbour] = current;
            if (completionCheck(_completionCheckData, a))
            {
                _isComplete = true;
            }
            else _frontier.Enqueue(neighbour);
        }

        public static bool IsWalkable(Vec3Int from, Vec3Int to)
        {
            // Allows a climb of at most one level and any drop: from Y 2, a step to Y 3 passes and
            // a step to Y 4 fails.
            return to.Y <= from.Y + 1;
        }
    }
}
