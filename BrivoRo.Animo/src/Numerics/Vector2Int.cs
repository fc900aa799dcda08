/*
 * Holds an integer floor coordinate as a value type. It carries two opt-in JSON fields, unit steps
 * along each axis, addition and subtraction, squared, Euclidean and Manhattan lengths, and value
 * equality. Its hash agrees with Equals, so the struct works as a dictionary or set key.
 */
using System;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Numerics
{
    /// <summary>
    /// A floor coordinate: X is the grid's X, Y is the grid's Z.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        /// <summary>
        /// Under opt-in serialization only X and Y carry JsonProperty, so the derived lengths and
        /// the static directions are never written to JSON.
        /// </summary>
        [JsonProperty]
        public int X;
        [JsonProperty]
        public int Y;

        public Vector2Int(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Up is +Y here, which ToVector3IntXZ turns into +Z on the grid.
        /// </summary>
        public static readonly Vector2Int Up = new Vector2Int(0, 1);
        public static readonly Vector2Int Down = new Vector2Int(0, -1);
        public static readonly Vector2Int Left = new Vector2Int(-1, 0);
        public static readonly Vector2Int Right = new Vector2Int(1, 0);

        public void Deconstruct(out int x, out int y) => (x, y) = (X, Y);

        /// <summary>
        /// Computed in int: for (3, 4) it gives 9 + 16 = 25, and Magnitude takes the square root of
        /// that, 5.
        /// </summary>
        public int SqrMagnitude => X * X + Y * Y;
        public float Magnitude => (float)Math.Sqrt(SqrMagnitude);

        /// <summary>
        /// The grid position at height 0 under this floor coordinate.
        /// </summary>
        public Vector3Int ToVector3IntXZ() => new Vector3Int(X, 0, Y);

        public static float Distance(Vector2Int a, Vector2Int b) => (a - b).Magnitude;

        public static int ManhattanDistance(Vector2Int a, Vector2Int b) => Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);

        public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.X + b.X, a.Y + b.Y);
        public static Vector2Int operator -(Vector2Int a, Vector2Int b) => new Vector2Int(a.X - b.X, a.Y - b.Y);
        public static bool operator ==(Vector2Int a, Vector2Int b) => a.Equals(b);
        public static bool operator !=(Vector2Int a, Vector2Int b) => !a.Equals(b);

        public bool Equals(Vector2Int other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2Int other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"{X}, {Y}";
    }
}
