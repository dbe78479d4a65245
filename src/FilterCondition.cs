/*
 * A leaf node naming one member of T, an operator and a comparison value, written to and read from
 * JSON by FilterConditionConverter.
 */
using Newtonsoft.Json;

namespace FluentFilter;

[JsonConverter(typeof(FilterConditionConverter))]
public class FilterCondition : FilterNode
{

    public string? Property { get; set; }
    public ConditionalOperatorEnum Operator { get; set; }
    public object? Value { get; set; }

    public FilterCondition()
    {

    }
}
