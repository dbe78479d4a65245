/*
 * Turns JSON into a Filter<T> by reading a FilterNode tree with both custom converters registered,
 * then wrapping the resulting root node.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FluentFilter.Factories;

public class FilterDeserializer
{
    public static Filter<T> FromJson<T>(string json)
    {
        var settings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter> { new FilterConditionConverter(), new FilterNodeJsonConverter() },
            Formatting = Formatting.Indented
        };

        var node = JsonConvert.DeserializeObject<FilterNode>(json, settings);

        return new Filter<T>(node);
    }
}
