using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BrivoRo.Animo.Grid;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// Saves and loads a VoxelGrid with its objects. Each object is written once, in the grid's
    /// object list; a [Reference] member is written as the InstanceId (a list as the ids, the grid
    /// itself as "parent") and, on load, set to the loaded object after all objects are read.
    /// </summary>
    public class VoxelGridConverter : JsonConverter<VoxelGrid>
    {
        public override void WriteJson(JsonWriter writer, VoxelGrid value, JsonSerializer serializer)
        {
            CreateSerializer(new GridContext(value)).Serialize(writer, value);
        }

        public override VoxelGrid ReadJson(JsonReader reader, Type objectType, VoxelGrid existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var grid = new VoxelGrid();
            var context = new GridContext(grid);
            CreateSerializer(context).Populate(reader, grid);
            context.ResolveReferences();
            return grid;
        }

        // Json.NET hands its context to converters only as a StreamingContext.
#pragma warning disable SYSLIB0050
        private static JsonSerializer CreateSerializer(GridContext context) => new JsonSerializer
        {
            ContractResolver = Resolver,
            // References are written as ids, so a loop back to the grid or an object is no loop.
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            Context = new StreamingContext(StreamingContextStates.All, context),
        };
#pragma warning restore SYSLIB0050

        private static readonly GridContractResolver Resolver = new GridContractResolver();

        private class GridContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                // The grid is written here as a plain object; the attribute would lead back to
                // this converter.
                if (objectType == typeof(VoxelGrid))
                    contract.Converter = null;
                if (objectType == typeof(GridObject))
                    contract.Converter = new GridObjectConverter();
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member.GetCustomAttribute<ReferenceAttribute>() == null)
                    return property;

                if (property.PropertyType == typeof(VoxelGrid))
                {
                    property.Converter = new GridReferenceConverter();
                }
                else
                {
                    property.Converter = new ObjectReferenceConverter();
                    property.ValueProvider = DelayedReferenceValueProvider.GetFor(member);
                }
                return property;
            }
        }

        /// <summary>
        /// Creates each object as the class its saved TypeId names.
        /// </summary>
        private class GridObjectConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => objectType == typeof(GridObject);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;

                var json = JObject.Load(reader);
                var typeId = json[nameof(GridObject.TypeId)].ToObject<TypeIds>();
                var type = ((TypeIds?)typeId).ToType() ?? throw new JsonSerializationException("Unknown TypeId " + typeId);
                var gridObject = Activator.CreateInstance(type, true);
                serializer.Populate(json.CreateReader(), gridObject);
                return gridObject;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        /// <summary>
        /// Writes a referenced object as its InstanceId and a list of them as the ids. Reads them
        /// back as the (id, GridContext) tuple that DelayedReferenceValueProvider hands on.
        /// </summary>
        private class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => true;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                switch (value)
                {
                    case null:
                        writer.WriteNull();
                        break;
                    case GridObject gridObject:
                        writer.WriteValue(gridObject.InstanceId);
                        break;
                    default:
                        serializer.Serialize(writer, ((IEnumerable<GridObject>)value).Select(it => it.InstanceId));
                        break;
                }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var context = (GridContext)serializer.Context.Context;
                switch (reader.TokenType)
                {
                    case JsonToken.Null:
                        return null;
                    case JsonToken.StartArray:
                        return (serializer.Deserialize<Guid[]>(reader), context);
                    default:
                        return (serializer.Deserialize<Guid>(reader), context);
                }
            }
        }
    }
}
