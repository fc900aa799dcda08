/*
 * Describes a sensor's output shape as a three-component size plus a kind tag. Factories build
 * vector, attention and grid specs, and accessors turn the shape back into a typed form. Each
 * accessor throws when asked for a kind the spec is not.
 */
using Newtonsoft.Json;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Learning.Sensors
{
    /// <summary>
    /// OptIn serialization keeps only Shape and SensorType in JSON; the derived accessors are
    /// recomputed from them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct SensorSpec
    {
        [JsonProperty]
        public Vec3Int Shape { get; set; }

        [JsonProperty]
        public SensorTypes SensorType { get; set; }

        /// <summary>
        /// A vector of length n is stored as (n, 0, 0).
        /// </summary>
        public static SensorSpec Vector(int length)
        {
            return new SensorSpec
            {
                Shape = new Vec3Int(length, 0, 0),
                SensorType = SensorTypes.Vector
            };
        }
        /// <summary>
        /// Stored as (maxNumObjects, numValuesPerObject, 0).
        /// </summary>
        public static SensorSpec Attention(int maxNumObjects, int numValuesPerObject)
        {
            return new SensorSpec
            {
                Shape = new Vec3Int(maxNumObjects, numValuesPerObject, 0),
                SensorType = SensorTypes.Attention
            };
        }
        public static SensorSpec Grid(int width, int height, int depth)
        {
            return new SensorSpec
            {
                Shape = new Vec3Int(width, height, depth),
                SensorType = SensorTypes.Grid
            };
        }


        /// <summary>
        /// For example, Vector(8).VectorLength returns 8, while calling it on a grid spec throws.
        /// </summary>
        public int VectorLength =>
            SensorType == SensorTypes.Vector
                ? Shape.X
                : throw new System.Exception("Requested vector length from non-vector sensor");

        public AttentionSensorShape AttentionShape =>
            SensorType == SensorTypes.Attention
                ? new AttentionSensorShape(Shape.X, Shape.Y)
                : throw new System.Exception("Requested object attention shape from non object attention sensor");

        public GridSensorShape GridShape =>
            SensorType == SensorTypes.Grid
                ? new GridSensorShape(Shape.X, Shape.Y, Shape.Z)
                : throw new System.Exception("Requested grid shape from non-grid sensor");
    }
    

    /// <summary>
    /// Plain holder for a grid's x length, z length and channel count, filled once by its
    /// constructor.
    /// </summary>
    public struct GridSensorShape
    {
        public readonly int XLength;
        public readonly int ZLength;
        public readonly int ChannelsLength;

        public GridSensorShape(int xLength, int zLength, int channelsLength)
        {
            XLength = xLength;
            ZLength = zLength;
            ChannelsLength = channelsLength;
        }
    }

    /// <summary>
    /// Holds an attention sensor's shape fields, set once by its constructor.
    /// </summary>
    public struct AttentionSensorShape
    {
        // Shape is defined as (MaxNumObjects, NumValuesPerObject)
        public readonly int MaxNumObjects;
        public readonly int NumValuesPerObject;

        public AttentionSensorShape(int maxNumObjects, int numValuesPerObject)
        {
            MaxNumObjects = maxNumObjects;
            NumValuesPerObject = numValuesPerObject;
        }
    }
}
