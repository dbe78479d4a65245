/*
 * How a FilterGroup joins its children: And through AndAlso, Or through OrElse.
 */
namespace FluentFilter;

public enum LogicalOperatorEnum
{
    And,
    Or
}
