/*
 * Extension helpers for float and vector math: tolerance comparisons, clamping, rounding to
 * integer vectors, finding the dominant-axis direction and counting the digits of a value in a
 * radix.
 */
using System;
using System.Numerics;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    public static class MathHelpers
    {
        public const float Epsilon = 0.0001f;
        
        /// <summary>
        /// Values within Epsilon count as equal: 0.99995 and 1 differ by 0.00005, so this returns
        /// true even though a &lt; b.
        /// </summary>
        public static bool IsGreaterThanOrApproxEqualTo(this float a, float b)
        {
            if (a.IsApprox(b, Epsilon)) return true;
            return a > b;
        }
        
        public static bool IsLessThanOrApproxEqualTo(this float a, float b)
        {
            if (a.IsApprox(b, Epsilon)) return true;
            return a < b;
        }
        
        /// <summary>
        /// The tolerance is absolute, not relative to the size of the inputs.
        /// </summary>
        public static bool IsApprox(this float a, float b, float tolerance = Epsilon) => Math.Abs(a - b) <= tolerance;
        
        public static float SqrMagnitude(Vector3 a) => a.X * a.X + a.Y * a.Y + a.Z * a.Z;
        
        public static float DistanceSqr(Vector3 a, Vector3 b) => SqrMagnitude(a - b);
        
        public static Vector3 NormalizedSafe(this Vector3 v)
        {
            float len = v.Length();
            // A zero vector would divide by zero and give NaN components, so it maps to Zero
            // instead.
            if (len == 0) return Vector3.Zero;
            return v / len;
        }
        
        public static Vec3Int RoundToInt(this Vector3 v)
        {
            // Math.Round uses round-half-to-even, so 2.5 becomes 2 and 3.5 becomes 4.
            return new Vec3Int((int)Math.Round(v.X), (int)Math.Round(v.Y), (int)Math.Round(v.Z));
        }
        
        public static Vec3Int ToUnitDirection(this Vector3 v)
        {
            // Ties prefer Z, then X. The vector (3, -5, 2) has the largest |Y|, so it gives (0,
            // -1, 0). A zero vector gives (0, 0, 0), since Math.Sign(0) is 0.
            var vAbs = Vector3.Abs(v);
            if (vAbs.Z >= vAbs.X && vAbs.Z >= vAbs.Y) return new Vec3Int(0, 0, Math.Sign(v.Z));
            if (vAbs.X >= vAbs.Y && vAbs.X >= vAbs.Z) return new Vec3Int(Math.Sign(v.X), 0, 0);
            return new Vec3Int(0, Math.Sign(v.Y), 0);
        }
        
        public static bool IsValidYDelta(this Vec3Int a, Vec3Int b, int maxDelta = 1)
        {
            return Vec3Int.YDelta(a, b) <= maxDelta;
        }

        public static float Clamp(this float value, float min, float max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
        
        public static float Clamp01(this float value)
        {
            return Math.Min(Math.Max(value, 0f), 1f);
        }
        
        public static int Clamp(this int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
        
        public static int Round(this float value)
        {
            return (int)System.Math.Round(value);
        }

        public static int NarySize(int value, int radix)
        {
            // Counts the digits of value in the given radix: NarySize(255, 16) recurses once with
            // 15 and returns 2, and 0 gives 1.
            return value < radix ? 1 : NarySize(value / radix, radix) + 1;
        }
    }
}
