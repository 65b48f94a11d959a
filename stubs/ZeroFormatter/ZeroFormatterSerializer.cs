// Stand-in for ZeroFormatter's ZeroFormatterSerializer (not served by any registry). It hands on to
// Newtonsoft.Json: a [ZeroFormattable] type is written with its [Index] members only, each keyed by
// its index number, and a [Union] type as [union key, object], so data round-trips as ZeroFormatter's
// does. The bytes are UTF-8 JSON, not ZeroFormatter's binary layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ZeroFormatter
{
    public static class ZeroFormatterSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new IndexContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static byte[] Serialize<T>(T obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, typeof(T), Settings));
        }

        /// <summary>
        /// This stub builds the whole object at once, unlike ZeroFormatter, whose deserialized
        /// [ZeroFormattable] objects read their members from the bytes lazily.
        /// </summary>
        public static T Deserialize<T>(byte[] bytes)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), Settings);
        }

        private class IndexContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                // The union and each of its types are written as [union key, object], so an object
                // reads back as its own type wherever it is held.
                for (var type = objectType; type != null; type = type.BaseType)
                {
                    var union = type.GetCustomAttribute<UnionAttribute>(false);
                    if (union != null && (type == objectType || union.SubTypes.Contains(objectType)))
                    {
                        contract.Converter = new UnionConverter(union.SubTypes);
                        break;
                    }
                }
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = base.CreateProperties(type, memberSerialization);
                if (!type.IsDefined(typeof(ZeroFormattableAttribute), true))
                {
                    return properties;
                }
                var indexed = new List<JsonProperty>();
                foreach (var property in properties)
                {
                    // In this stub, [Index] properties need not be virtual, unlike ZeroFormatter,
                    // which rejects a [ZeroFormattable] class whose indexed properties are not
                    // virtual.
                    var index = property.AttributeProvider.GetAttributes(typeof(IndexAttribute), true).Cast<IndexAttribute>().FirstOrDefault();
                    if (index != null)
                    {
                        property.PropertyName = index.Index.ToString();
                        property.Ignored = false;
                        indexed.Add(property);
                    }
                }
                return indexed;
            }
        }

        private class UnionConverter : JsonConverter
        {
            private readonly Type[] subTypes;

            public UnionConverter(Type[] subTypes)
            {
                this.subTypes = subTypes;
            }

            public override bool CanConvert(Type objectType)
            {
                return true;
            }

            private static object KeyOf(object value)
            {
                var key = value.GetType().GetProperties().First(p => Attribute.IsDefined(p, typeof(UnionKeyAttribute), true));
                return key.GetValue(value);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                serializer.Serialize(writer, KeyOf(value));
                writer.WriteStartObject();
                var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(value.GetType());
                foreach (var property in contract.Properties.Where(p => !p.Ignored && p.Readable))
                {
                    writer.WritePropertyName(property.PropertyName);
                    serializer.Serialize(writer, property.ValueProvider.GetValue(value));
                }
                writer.WriteEndObject();
                writer.WriteEndArray();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                var pair = JArray.Load(reader);
                foreach (var subType in subTypes)
                {
                    var key = KeyOf(Activator.CreateInstance(subType));
                    if (JToken.DeepEquals(JToken.FromObject(key, serializer), pair[0]))
                    {
                        var value = Activator.CreateInstance(subType);
                        serializer.Populate(pair[1].CreateReader(), value);
                        return value;
                    }
                }
                throw new JsonSerializationException($"No type of the union {objectType} has the key {pair[0]}.");
            }
        }
    }
}
