/*
 * Adds a grab flag and four optional target vectors to Intent. Dispose clears these along with the
 * base fields and returns the instance to the character-intent pool instead of the general one.
 */
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Simulation.Intents
{
	public class CharacterIntent : Intent
	{
		public override void Dispose()
		{
			Clear();
			CharacterIntentPool.Recycle(this);
		}

		protected override void Clear()
		{
			base.Clear();
			WillGrab = false;
			RelativeDirectionTarget = null;
			RelativeMoveTarget = null;
			HeldItemUseTarget = null;
			GridItemUseTarget = null;
		}

		public bool WillGrab;

		public Vector3Int? RelativeDirectionTarget;

		public Vector3Int? RelativeMoveTarget;

		public Vector3Int? HeldItemUseTarget;

		public Vector3Int? GridItemUseTarget;
	}
}
