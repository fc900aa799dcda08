/*
 * Runs one simulation step over a VoxelGrid in two phases. First, every live object is reset and
 * then asked for an intent, in sort order: characters, items, resolutions, then the rest. Each
 * intent is queued in a bucket keyed by its priority. Buckets are then drained from the lowest
 * priority up: intents in a bucket that share a position go to their sources' HandleConflict, and
 * the rest go to ExecuteIntent. Affected objects get their queued intent replaced, and each
 * character is told when the step is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Simulation.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Simulation
{
	public class SimulationRunner
	{
		public SimulationRunner(VoxelGrid grid)
		{
			_grid = grid;
		}

		public void Simulate()
		{
			// The grid's pending events are cleared between the phases, after intents are
			// calculated and before any intent runs.
			PrepareSimulationStep();
			_grid.PendingEvents.Clear();
			PerformSimulationStep();
		}

		private void PrepareSimulationStep()
		{
			using (PooledList<GridObject> pooledList = PooledList<GridObject>.Acquire())
			{
				List<GridObject> objects = pooledList.List;
				_grid.GetObjects(objects);
				// Objects reset in one pass and calculate intents in a second pass, so every
				// object is reset before any intent is calculated.
				objects.Sort(PrioritySorter);
				foreach (GridObject gridObject in objects)
				{
					if (!gridObject.IsDestroyed)
					{
						gridObject.Reset();
					}
				}
				foreach (GridObject gridObject in objects)
				{
					if (!gridObject.IsDestroyed)
					{
						TryAddIntent(gridObject.CalculateIntent());
					}
				}
			}
		}

		private static int PrioritySorter(GridObject a, GridObject b)
		{
			return GetSortPriority(a).CompareTo(GetSortPriority(b));
		}

		private void PerformSimulationStep()
		{
			List<GridObject> affectedObjects = new List<GridObject>();
			while (_intentBuffer.Count != 0)
			{
				// SortedDictionary enumerates keys in ascending order, so First takes the lowest
				// pending priority. The bucket is copied because handlers remove and add intents
				// while the loop runs. Any intent re-added at this priority stays in the bucket
				// and is handled on the next pass of the while loop.
				HashSet<Intent> bucket = _intentBuffer.First().Value;
				_tieCache.AddRange(bucket);
				// Position lists from the previous bucket return to the pool before the index is
				// rebuilt for this bucket.
				foreach (List<Intent> intents in _intentsByPosition.Values)
				{
					intents.Clear();
					_intentListPool.Recycle(intents);
				}
				_intentsByPosition.Clear();
				foreach (Intent intent in _tieCache)
				{
					foreach (Vector3Int position in intent.Positions)
					{
						List<Intent> intentsAtPosition;
						if (!_intentsByPosition.TryGetValue(position, out intentsAtPosition))
						{
							intentsAtPosition = _intentListPool.Lease();
							_intentsByPosition.Add(position, intentsAtPosition);
						}
						intentsAtPosition.Add(intent);
					}
				}
				foreach (Intent intent in _tieCache)
				{
					// An intent that an earlier handler of this bucket removed is disposed and
					// has no source; it neither acts nor conflicts.
					if (intent.Source == null)
					{
						continue;
					}
					_conflicts.Clear();
					foreach (Vector3Int position in intent.Positions)
					{
						List<Intent> intentsAtPosition = _intentsByPosition[position];
						// Only intents from the current bucket are indexed, so conflicts arise
						// only between equal priorities. For example, a move (0) and a grab (1000)
						// at the same cell never conflict.
						if (intentsAtPosition.Count > 1)
						{
							foreach (Intent other in intentsAtPosition)
							{
								if (other != intent && other.Source != null)
								{
									_conflicts.Add(other);
								}
							}
						}
					}
					try
					{
						if (_conflicts.Count != 0)
						{
							intent.Source.HandleConflict(_conflicts, intent, affectedObjects);
						}
						else
						{
							intent.Source.ExecuteIntent(intent, affectedObjects);
						}
					}
					catch (Exception exception)
					{
						// A handler exception is logged and the loop goes on, and the intent is
						// still removed below.
						AnimoLogger.LogException(exception);
					}
					// Objects the handler reports as affected lose their queued intent and
					// recalculate it. They only recalculate if that intent was still pending, so
					// an object already resolved this step, or that queued no intent, is skipped.
					foreach (GridObject obj in affectedObjects)
					{
						if (_intentBySource.TryGetValue(obj, out Intent queued) && RemoveIntent(queued))
						{
							TryAddIntent(obj.CalculateIntent());
						}
					}
					affectedObjects.Clear();
					RemoveIntent(intent);
				}
				_tieCache.Clear();
			}
			_conflicts.Clear();
			_intentBuffer.Clear();
			_intentBySource.Clear();
			foreach (Character character in _grid.Characters)
			{
				character.OnStepPerformed();
			}
		}

		/// <summary>
		/// Each source may hold at most one queued intent, because Dictionary.Add throws on a
		/// duplicate key.
		/// </summary>
		private void TryAddIntent(Intent intent)
		{
			if (intent == null)
			{
				return;
			}
			HashSet<Intent> bucket;
			if (!_intentBuffer.TryGetValue(intent.Priority, out bucket))
			{
				bucket = _intentSetPool.Lease();
				_intentBuffer.Add(intent.Priority, bucket);
			}
			bucket.Add(intent);
			_intentBySource.Add(intent.Source, intent);
		}

		/// <summary>
		/// Returns true only when the intent is found both in its priority bucket and in the source
		/// index. The source and priority are read before Dispose because disposing resets them. An
		/// emptied bucket is dropped so that First moves on to the next priority.
		/// </summary>
		private bool RemoveIntent(Intent intent)
		{
			HashSet<Intent> bucket;
			if (!_intentBuffer.TryGetValue(intent.Priority, out bucket))
			{
				return false;
			}
			if (!bucket.Remove(intent))
			{
				return false;
			}
			GridObject source = intent.Source;
			int priority = intent.Priority;
			intent.Dispose();
			if (!_intentBySource.Remove(source))
			{
				return false;
			}
			if (bucket.Count == 0)
			{
				_intentBuffer.Remove(priority);
				_intentSetPool.Recycle(bucket);
			}
			return true;
		}

		/// <summary>
		/// Lower values calculate intents first. The checks run in order, so the first type that
		/// matches decides the value.
		/// </summary>
		internal static int GetSortPriority(GridObject obj)
		{
			if (obj is Character)
			{
				return 1;
			}
			if (obj is Item)
			{
				return 2;
			}
			if (obj is Resolution)
			{
				return 3;
			}
			return 4;
		}

		private readonly VoxelGrid _grid;

		private readonly SortedDictionary<int, HashSet<Intent>> _intentBuffer = new SortedDictionary<int, HashSet<Intent>>();

		/// <summary>
		/// Lets an affected object's pending intent be found and replaced.
		/// </summary>
		private readonly Dictionary<GridObject, Intent> _intentBySource = new Dictionary<GridObject, Intent>();

		private readonly HashSet<Intent> _conflicts = new HashSet<Intent>();

		private readonly List<Intent> _tieCache = new List<Intent>();

		private readonly Pool<List<Intent>> _intentListPool = new Pool<List<Intent>>(() => new List<Intent>(), 0);

		private readonly Pool<HashSet<Intent>> _intentSetPool = new Pool<HashSet<Intent>>(() => new HashSet<Intent>(), 0);

		/// <summary>
		/// Rebuilt for each bucket; it maps each grid cell to the bucket's intents that touch it.
		/// </summary>
		private readonly Dictionary<Vector3Int, List<Intent>> _intentsByPosition = new Dictionary<Vector3Int, List<Intent>>();
	}
}
