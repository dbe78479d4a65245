/*
 * Reads and writes filter trees as JSON. FilterNodeJsonConverter handles the abstract FilterNode:
 * it writes groups itself as LogicalOperator plus a Filters array, and on reading tells nodes
 * apart by which key they carry. FilterConditionConverter writes and reads each leaf as Property,
 * Operator and Value. Plain JSON values come back as .NET primitives that LambdaFactory later
 * converts to the member's type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FluentFilter
{
    public class FilterConditionConverter : JsonConverter<FilterCondition>
    {
        public override void WriteJson(JsonWriter writer, FilterCondition value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(nameof(FilterCondition.Property));
            writer.WriteValue(value.Property);
            writer.WritePropertyName(nameof(FilterCondition.Operator));
            writer.WriteValue(value.Operator.ToString()); // Serializando como string
            writer.WritePropertyName(nameof(FilterCondition.Value));

            if (value.Value == null)
            {
                writer.WriteNull();
            }
            else if (value.Value is object[] arr)
            {
                // Serializa array de valores
                writer.WriteStartArray();
                // Each element goes through the serializer on its own, so a Between pair is
                // written using the serializer's settings.
                foreach (var item in arr)
                {
                    serializer.Serialize(writer, item);
                }
                writer.WriteEndArray();
            }
            else
            {
                serializer.Serialize(writer, value.Value);
            }

            writer.WriteEndObject();
        }

        public override FilterCondition? ReadJson(JsonReader reader, Type objectType, FilterCondition? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var jsonObject = JObject.Load(reader);

            // Operator is parsed case-sensitively from the name WriteJson writes; Enum.Parse also
            // takes a numeric string, so a JSON 3 reads as the operator with that value.
            var filter = new FilterCondition
            {
                Property = jsonObject[nameof(FilterCondition.Property)].ToObject<string>(),
                Operator = (ConditionalOperatorEnum)Enum.Parse(typeof(ConditionalOperatorEnum), jsonObject[nameof(FilterCondition.Operator)].ToObject<string>()),
            };

            var valueToken = jsonObject[nameof(FilterCondition.Value)];

            // Arrays come back as object[] of plain values, which is what Between in LambdaFactory
            // expects as an IList.
            if (valueToken is JArray jarr)
            {
                var listaTratada = new List<object>();

                foreach (var item in jarr)
                {
                    object valorTratado;

                    // Only tokens the reader already parsed as dates become DateTime; a date left
                    // as a string stays a string until ConvertValue changes it.
                    if (item.Type == JTokenType.Date)
                    {
                        valorTratado = item.ToObject<DateTime>(); // Newtonsoft converte ISO 8601 direto
                    }
                    else
                    {
                        // Other elements keep their raw value, e.g. integers as long and decimals
                        // as double; a nested array or object is not a JValue and fails this cast.
                        valorTratado = ((JValue)item).Value;
                    }

                    listaTratada.Add(valorTratado);
                }

                filter.Value = listaTratada.ToArray();
            }
            else if (valueToken is JValue val)
            {
                // A single value works the same way: 5 becomes a boxed long, which ConvertValue
                // later narrows for an int member.
                filter.Value = val.Value; // Já converte para tipo .NET
            }
            else
            {
                // Reached for an object token or a missing Value key; a missing key leaves Value
                // null.
                filter.Value = valueToken?.ToObject<object>(serializer);
            }

            return filter;
        }

        public override bool CanRead => true;
        public override bool CanWrite => true;  // Importante, para serializar corretamente
    }

    public class FilterNodeJsonConverter : JsonConverter<FilterNode>
    {
        public override bool CanWrite => true;
        public override bool CanRead => true;

        /// <summary>
        /// Groups are written inline, each child going back through the serializer so nested groups
        /// recurse; any node that is neither a condition nor a group is written as null.
        /// </summary>
        public override void WriteJson(JsonWriter writer, FilterNode value, JsonSerializer serializer)
        {
            if (value is FilterCondition condition)
            {
                serializer.Serialize(writer, condition);
            }
            else if (value is FilterGroup group)
            {
                writer.WriteStartObject();
                writer.WritePropertyName(nameof(FilterGroup.LogicalOperator));
                writer.WriteValue(group.LogicalOperator.ToString());
                writer.WritePropertyName(nameof(FilterGroup.Filters));
                writer.WriteStartArray();
                foreach (var subFilter in group.Filters)
                {
                    serializer.Serialize(writer, subFilter);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            else
            {
                writer.WriteNull();
            }
        }

        public override FilterNode ReadJson(JsonReader reader, Type objectType, FilterNode existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null yields a null node rather than an exception.
            if (reader.TokenType == JsonToken.Null)
                return null;

            var jsonObject = JObject.Load(reader);

            // Property is checked first, so an object carrying both Property and Filters is read
            // as a condition.
            if (jsonObject[nameof(FilterCondition.Property)] != null)
            {
                return jsonObject.ToObject<FilterCondition>(serializer);
            }
            else if (jsonObject[nameof(FilterGroup.Filters)] != null)
            {
                // LogicalOperator is read by name or number without the custom converters, while
                // Filters is read as List<FilterNode> with the serializer, which calls back into
                // this ReadJson for every child.
                return new FilterGroup
                {
                    LogicalOperator = jsonObject[nameof(FilterGroup.LogicalOperator)].ToObject<LogicalOperatorEnum>(),
                    Filters = jsonObject[nameof(FilterGroup.Filters)].ToObject<List<FilterNode>>(serializer)
                };
            }

            throw new JsonSerializationException("Tipo de FilterNode desconhecido.");
        }
    }
}
