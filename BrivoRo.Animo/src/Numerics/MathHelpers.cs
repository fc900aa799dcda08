/*
 * Extension helpers that turn float vectors into integer grid vectors. They cover normalization
 * that tolerates a zero vector, rounding, snapping to a single signed axis, and checking the
 * height gap between two grid cells.
 */
#region Using Directives

using System;
using System.Numerics;

using BrivoRo.Animo.Numerics;

#endregion

namespace BrivoRo.Animo.Numerics
{
	public static class MathHelpers
	{
		public static Vector3 NormalizedSafe(this Vector3 v)
		{
			float mag = v.Length();

			// A zero-length vector returns Vector3.Zero instead of dividing by zero.
			return mag == 0.0f ? Vector3.Zero : v / mag;
		}

		public static Vector3Int RoundToInt(this Vector3 v)
		{
			// Math.Round defaults to round-half-to-even, so 2.5 becomes 2 and 3.5 becomes 4.
			return new Vector3Int((int)Math.Round(v.X), (int)Math.Round(v.Y), (int)Math.Round(v.Z));
		}

		public static Vector3Int ToUnitDirection(this Vector3 v)
		{
			Vector3 vAbs = Vector3.Abs(v);

			// Ties go to Z first, then X. For example, (1,0,1) gives (0,0,1), and a zero vector
			// gives (0,0,0) because Math.Sign(0) is 0.
			if (vAbs.Z >= vAbs.X && vAbs.Z >= vAbs.Y)
				return new Vector3Int(0, 0, Math.Sign(v.Z));
			if (vAbs.X >= vAbs.Y && vAbs.X >= vAbs.Z)
				return new Vector3Int(Math.Sign(v.X), 0, 0);

			return new Vector3Int(0, Math.Sign(v.Y), 0);
		}

		public static bool IsValidYDelta(this Vector3Int a, Vector3Int b, int maxDelta = 1)
		{
			// The limit is inclusive: a delta equal to maxDelta passes.
			return Vector3Int.YDelta(a, b) <= maxDelta;
		}
	}
}
