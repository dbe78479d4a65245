/*
 * Compiles a FilterNode tree into an expression tree over T. BuildPredicate creates one parameter
 * and BuildExpression walks the tree recursively: each condition becomes a member access compared
 * with a constant, and each group folds its children with AndAlso or OrElse. ConvertValue turns
 * loosely typed values from JSON or callers into the member's type before they become constants,
 * and EnsureMatchingType adds a Convert node where the member and constant types differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace FluentFilter;

public static class LambdaFactory<T>
{
    public static Expression<Func<T, bool>> BuildPredicate(FilterNode node)
    {
        // Every condition is built against this one parameter so the whole body refers to the
        // lambda's own argument.
        var param = Expression.Parameter(typeof(T), "p");
        var body = BuildExpression(node, param);
        return Expression.Lambda<Func<T, bool>>(body, param);
    }

    private static Expression BuildExpression(FilterNode node, ParameterExpression param)
    {
        if (node is FilterCondition filter)
        {
            // Throws ArgumentException when T has no property by that name.
            var prop = Expression.Property(param, filter.Property);
            var memberType = prop.Type;

            switch (filter.Operator)
            {
                case ConditionalOperatorEnum.Equals:
                    // The constant is typed as the member's own type, so a null Value fails here
                    // only for a non-nullable value type.
                    var equalValue = Expression.Constant(
                            ConvertValue(filter.Value, prop.Type),
                            prop.Type);

                    // For a nullable property, e.g. int?, the comparison is lifted: a null member
                    // equals only a null Value.
                    return Expression.Equal(
                        EnsureMatchingType(prop, equalValue.Type),
                        equalValue);


                // Typed like Equals; for a nullable member a null Value matches every member that
                // has a value.
                case ConditionalOperatorEnum.Different:

                    var differentValue = Expression.Constant(
                            ConvertValue(filter.Value, prop.Type),
                            prop.Type);

                    return Expression.NotEqual(
                        EnsureMatchingType(prop, differentValue.Type),
                        differentValue);

                // Ordering needs a comparison defined for the member type: numbers and DateTime
                // work, while a string member makes the expression factory throw
                // InvalidOperationException as the tree is built. The three ordering cases below
                // behave the same.
                case ConditionalOperatorEnum.GreaterThan:

                    var greaterThanValue = Expression.Constant(
                            ConvertValue(filter.Value, prop.Type),
                            prop.Type);


                    return Expression.GreaterThan(
                        EnsureMatchingType(prop, greaterThanValue.Type),
                        greaterThanValue);

                case ConditionalOperatorEnum.LessThan:

                    var lessThanValue = Expression.Constant(
                        ConvertValue(filter.Value, prop.Type),
                        prop.Type);

                    return Expression.LessThan(
                        EnsureMatchingType(prop, lessThanValue.Type),
                        lessThanValue);

                case ConditionalOperatorEnum.GreaterThanOrEquals:

                    var greaterThanOrEqualValue = Expression.Constant(
                            ConvertValue(filter.Value, prop.Type),
                            prop.Type);


                    return Expression.GreaterThanOrEqual(
                        EnsureMatchingType(prop, greaterThanOrEqualValue.Type),
                        greaterThanOrEqualValue);

                case ConditionalOperatorEnum.LessThanOrEquals:

                    var lessThanOrEqualValue = Expression.Constant(
                        ConvertValue(filter.Value, prop.Type),
                        prop.Type);

                    return Expression.LessThanOrEqual(
                        EnsureMatchingType(prop, lessThanOrEqualValue.Type),
                        lessThanOrEqualValue);

                // The member must be a string or Expression.Call throws. The value is turned into
                // text first, e.g. 12 becomes "12", and a null Value throws here. StartsWith and
                // EndsWith below follow the same rules.
                case ConditionalOperatorEnum.Contains:
                    return Expression.Call(
                        prop,
                        typeof(string).GetMethod("Contains", new[] { typeof(string) }),
                        Expression.Constant(filter.Value.ToString()));

                case ConditionalOperatorEnum.StartsWith:
                    return Expression.Call(
                        prop,
                        typeof(string).GetMethod("StartsWith", new[] { typeof(string) }),
                        Expression.Constant(filter.Value.ToString()));

                case ConditionalOperatorEnum.EndsWith:
                    return Expression.Call(
                        prop,
                        typeof(string).GetMethod("EndsWith", new[] { typeof(string) }),
                        Expression.Constant(filter.Value.ToString()));

                case ConditionalOperatorEnum.Between:
                    // Both bounds are inclusive: [1, 10] on an int member gives p.X >= 1 && p.X <=
                    // 10, and [10, 1] matches nothing. Any IList works, including the object[] the
                    // JSON converter produces.
                    if (filter.Value is not IList values || values.Count != 2)
                    {
                        throw new ArgumentException("Para o operador Between, o valor deve ser uma coleção com exatamente dois elementos.");
                    }

                    var start = Expression.Constant(
                        ConvertValue(values[0], memberType),
                        memberType);

                    var end = Expression.Constant(
                        ConvertValue(values[1], memberType),
                        memberType);

                    var lower = EnsureMatchingType(prop, start.Type);
                    var upper = EnsureMatchingType(prop, end.Type);

                    return Expression.AndAlso(
                        Expression.GreaterThanOrEqual(lower, start),
                        Expression.LessThanOrEqual(upper, end)
                    );


                case ConditionalOperatorEnum.IsNull:
                    // A null constant of the member's type needs a reference or nullable member;
                    // for a plain int Expression.Constant throws ArgumentException.
                    return Expression.Equal(prop, Expression.Constant(null, prop.Type));

                case ConditionalOperatorEnum.IsNotNull:
                    return Expression.NotEqual(prop, Expression.Constant(null, prop.Type));

                default:
                    throw new NotSupportedException($"Operador {filter.Operator} não suportado.");
            }
        }
        else if (node is FilterGroup group)
        {
            if (group.Filters == null || group.Filters.Count == 0)
                throw new ArgumentException("Grupo de filtros vazio.");

            var expressions = group.Filters.Select(f => BuildExpression(f, param)).ToList();

            Expression exprReturn = expressions[0];
            // Children fold from the left: [A, B, C] under And becomes (A && B) && C, evaluated in
            // list order with short-circuiting; a single child is returned unchanged.
            for (int i = 1; i < expressions.Count; i++)
            {
                exprReturn = group.LogicalOperator == LogicalOperatorEnum.And
                    ? Expression.AndAlso(exprReturn, expressions[i])
                    : Expression.OrElse(exprReturn, expressions[i]);
            }
            return exprReturn;
        }

        throw new NotSupportedException("Tipo de nó de filtro desconhecido.");
    }

    private static object? ConvertValue(object? value, Type targetType)
    {
        if (value == null)
            return null;

        // Conversion targets the type inside Nullable, so for int? it uses int, and the constant
        // accepts the boxed int. Convert.ChangeType needs IConvertible input: 5L becomes 5, "12"
        // becomes 12, 3000000000L for an int throws OverflowException, and a string for a Guid
        // throws InvalidCastException.
        var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;

        // Tratamento para enum
        if (underlying.IsEnum)
        {
            // Names match ignoring case; a number is first changed to the enum's underlying type,
            // e.g. a long 2 becomes int 2 and then the enum value 2.
            if (value is string s)
                return Enum.Parse(underlying, s, ignoreCase: true);

            // Se o valor for número inteiro que representa o enum
            return Enum.ToObject(underlying, Convert.ChangeType(value, Enum.GetUnderlyingType(underlying)));
        }

        // Caso geral
        return Convert.ChangeType(value, underlying);

    }

    /// <summary>
    /// Returns the member unchanged when its type matches, otherwise wraps it in a Convert node,
    /// e.g. an int member against an int? target becomes Convert(p.X, int?) so the comparison is
    /// lifted.
    /// </summary>
    private static Expression EnsureMatchingType(Expression member, Type targetType)
    {
        if (member.Type == targetType)
            return member;

        if (Nullable.GetUnderlyingType(targetType) == member.Type)
            return Expression.Convert(member, targetType);

        if (Nullable.GetUnderlyingType(member.Type) == targetType)
            return Expression.Convert(member, targetType);

        return Expression.Convert(member, targetType); // fallback
    }
}
