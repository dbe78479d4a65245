/*
 * Serializes a filter's root node as indented JSON, with FilterNodeJsonConverter writing groups
 * and conditions and StringEnumConverter writing enums by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FluentFilter
{
    public static class FilterExtensions
    {
        public static string ToJson<T>(this Filter<T> filter)
        {
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new FilterNodeJsonConverter());
            settings.Converters.Add(new StringEnumConverter());

            return JsonConvert.SerializeObject(filter.RootNode, Formatting.Indented, settings);
        }
    }
}
