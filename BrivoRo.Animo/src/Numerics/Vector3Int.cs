using System;
using System.Numerics;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Numerics
{
    /// <summary>
    /// A grid position or direction: X and Z span the floor, Y is the height.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct Vector3Int : IEquatable<Vector3Int>
    {
        [JsonProperty]
        public int X;
        [JsonProperty]
        public int Y;
        [JsonProperty]
        public int Z;

        public Vector3Int(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static readonly Vector3Int Zero = new Vector3Int(0, 0, 0);
        public static readonly Vector3Int Up = new Vector3Int(0, 1, 0);
        public static readonly Vector3Int Forward = new Vector3Int(0, 0, 1);
        public static readonly Vector3Int Back = new Vector3Int(0, 0, -1);
        public static readonly Vector3Int Left = new Vector3Int(-1, 0, 0);
        public static readonly Vector3Int Right = new Vector3Int(1, 0, 0);

        /// <summary>
        /// The four horizontal unit steps.
        /// </summary>
        public static readonly Vector3Int[] UnitDirectionsXZ = { Forward, Right, Back, Left };

        /// <summary>
        /// The offsets of the four horizontal neighbours of a cell.
        /// </summary>
        public static readonly Vector3Int[] AdjacentDirectionsXZ = UnitDirectionsXZ;

        public int SqrMagnitude => X * X + Y * Y + Z * Z;
        public float Magnitude => (float)Math.Sqrt(SqrMagnitude);

        public void Deconstruct(out int x, out int y, out int z) => (x, y, z) = (X, Y, Z);

        public Vector3 NormalizedSafe() => ((Vector3)this).NormalizedSafe();

        public Vector3Int WithY(int y) => new Vector3Int(X, y, Z);

        /// <summary>
        /// The floor coordinates: X stays X, Z becomes Y.
        /// </summary>
        public Vector2Int XZ() => new Vector2Int(X, Z);

        /// <summary>
        /// Clamps each component to [-bound, bound].
        /// </summary>
        public Vector3Int ClampBounds(int bound) =>
            new Vector3Int(Math.Clamp(X, -bound, bound), Math.Clamp(Y, -bound, bound), Math.Clamp(Z, -bound, bound));

        /// <summary>
        /// Snaps to the dominant axis, as MathHelpers.ToUnitDirection does for a Vector3.
        /// </summary>
        public Vector3Int ToUnitDirection() => ((Vector3)this).ToUnitDirection();

        public static float Distance(Vector3Int a, Vector3Int b) => (a - b).Magnitude;

        /// <summary>
        /// The height difference between two positions, whichever is higher.
        /// </summary>
        public static int YDelta(Vector3Int a, Vector3Int b) => Math.Abs(a.Y - b.Y);

        public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new Vector3Int(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3Int operator -(Vector3Int a, Vector3Int b) => new Vector3Int(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3Int operator -(Vector3Int a) => new Vector3Int(-a.X, -a.Y, -a.Z);
        public static Vector3Int operator *(Vector3Int a, int b) => new Vector3Int(a.X * b, a.Y * b, a.Z * b);
        public static Vector3Int operator /(Vector3Int a, int b) => new Vector3Int(a.X / b, a.Y / b, a.Z / b);
        public static bool operator ==(Vector3Int a, Vector3Int b) => a.Equals(b);
        public static bool operator !=(Vector3Int a, Vector3Int b) => !a.Equals(b);
        public static implicit operator Vector3(Vector3Int v) => new Vector3(v.X, v.Y, v.Z);

        public bool Equals(Vector3Int other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3Int other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => $"{X}, {Y}, {Z}";
    }
}
