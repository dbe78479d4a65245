/*
 * Comparison operators that LambdaFactory turns into checks between a member and a value.
 */
namespace FluentFilter;

public enum ConditionalOperatorEnum
{
    Equals,
    Different,
    GreaterThan,
    LessThan,
    GreaterThanOrEquals,
    LessThanOrEquals,
    Contains,
    StartsWith,
    EndsWith,
    Between,
    IsNull,
    IsNotNull
}
