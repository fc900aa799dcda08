/*
 * A pooled unit of planned work: a source object, a priority, the grid positions it touches and an
 * opaque ExecutionInfo slot. The static Get factories lease an instance from one of two pools and
 * set its source and priority. Dispose clears every field and recycles the object, so a disposed
 * intent has a null Source and may be handed out again.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Simulation.Intents
{
	public class Intent : System.IComparable<Intent>
	{
		public GridObject Source { get; private set; }

		/// <summary>
		/// Compares by Priority alone, so a lower value sorts first and equal priorities compare as
		/// 0.
		/// </summary>
		public int CompareTo(Intent other)
		{
			if (Priority < other.Priority)
			{
				return -1;
			}
			if (Priority > other.Priority)
			{
				return 1;
			}
			return 0;
		}

		public static Intent GetIntent(GridObject source, int priority)
		{
			Intent intent = IntentPool.Lease();
			intent.Setup(source, priority);
			return intent;
		}

		/// <summary>
		/// Without a priority argument, an intent gets IntentPriority.UseItem, which is 2000.
		/// </summary>
		public static CharacterIntent GetCharacterIntent(GridObject source, int priority = IntentPriority.UseItem)
		{
			CharacterIntent characterIntent = CharacterIntentPool.Lease();
			characterIntent.Setup(source, priority);
			return characterIntent;
		}

		public static Intent GetIntent(GridObject source, int priority, Vector3Int position)
		{
			Intent intent = GetIntent(source, priority);
			intent.Positions.Add(position);
			return intent;
		}

		public static CharacterIntent GetCharacterIntent(GridObject source, int priority, Vector3Int position)
		{
			CharacterIntent characterIntent = GetCharacterIntent(source, priority);
			characterIntent.Positions.Add(position);
			return characterIntent;
		}

		public virtual void Dispose()
		{
			Clear();
			IntentPool.Recycle(this);
		}

		protected virtual void Setup(GridObject source, int priority)
		{
			Source = source;
			Priority = priority;
		}

		protected virtual void Clear()
		{
			Positions.Clear();
			Source = null;
			Priority = 0;
			ExecutionInfo = null;
		}

		public readonly List<Vector3Int> Positions = new List<Vector3Int>();

		public int Priority;

		public object ExecutionInfo;

		/// <summary>
		/// Starts with 1000 general intents and 4 character intents. Either pool creates more when
		/// it runs empty.
		/// </summary>
		protected static Pool<Intent> IntentPool = new Pool<Intent>(() => new Intent(), 1000);

		protected static Pool<CharacterIntent> CharacterIntentPool = new Pool<CharacterIntent>(() => new CharacterIntent(), 4);
	}
}
