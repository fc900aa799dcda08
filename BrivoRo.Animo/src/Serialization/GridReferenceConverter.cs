/*
 * Stands in for a VoxelGrid reference in JSON. On write, the grid held by the serializer's
 * GridContext becomes the string "parent". On read, any non-null string resolves back to that
 * context grid. Both directions need serializer.Context.Context set to a GridContext.
 */
using System;
using Newtonsoft.Json;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Serialization
{
    internal class GridReferenceConverter : JsonConverter
    {
        public sealed override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only string and null tokens are accepted; any other token is logged with its JSON
            // path and read as a null reference.
            if (reader.TokenType != JsonToken.String && reader.TokenType != JsonToken.Null)
            {
                AnimoLogger.LogError("Reference expected to be a string or Null at Json path:" + reader.Path);
                return null;
            }

            // We don't store the reference in the json, we just expect it to be null or parent - i.e. a ref back to the voxel grid that this object is stored on. 
            var referenceValue = (string)reader.Value;
            if (referenceValue == null)
                return null;

            // The string's content is never compared with ParentValue, so any text resolves to the
            // context grid, or to null when no GridContext was supplied.
            var grid = serializer.Context.Context as GridContext;
            return grid?.Grid;
        }        

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var grid = serializer.Context.Context as GridContext;
            // Reference equality on object: only the exact context grid instance becomes the
            // placeholder; any other grid is logged and written as null.
            if (grid != null && value == grid.Grid)
            {
                writer.WriteValue(ParentValue);
                return;
            }

            AnimoLogger.LogError("Ignoring non-parent grid reference at:" + writer.Path);
            writer.WriteNull();
        }
                
        public sealed override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(VoxelGrid));
        }

        private const string ParentValue = "parent";
    }
}
