/*
 * Builds and holds a filter tree for T. Add turns a property lambda into a single condition, the
 * And/Or overloads and Adicionar merge nodes into the root, and ToExpression hands the root to
 * LambdaFactory to get a predicate. Instance methods replace _root in place and return this, so a
 * chain keeps working on one object. Nodes are linked by reference, so a group reached from two
 * filters is shared between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace FluentFilter
{
    public class Filter<T>
    {
        private FilterNode _root;

        public Filter(FilterNode node)
        {
            _root = node;
        }

        /// <summary>
        /// Only the last member's name is kept, so p =&gt; p.Address.City yields "City", which
        /// LambdaFactory then looks up on T itself.
        /// </summary>
        public static Filter<T> Add<TProperty>(Expression<Func<T, TProperty>> propertyExpr, ConditionalOperatorEnum op, object value)
        {
            var property = GetPropertyName(propertyExpr);
            return new Filter<T>(new FilterCondition
            {
                Property = property,
                Operator = op,
                Value = value
            });
        }

        /// <summary>
        /// Chaining flattens runs of one operator: Add(A).And(B) gives And[A, B], a further .And(C)
        /// appends to give And[A, B, C], and a following .Or(D) wraps it as Or[And[A, B, C], D].
        /// </summary>
        public Filter<T> And<TProperty>(Expression<Func<T, TProperty>> propertyExpr, ConditionalOperatorEnum op, object value)
        {
            var right = Add(propertyExpr, op, value);
            _root = Combine(_root, right._root, LogicalOperatorEnum.And);
            return this;
        }

        /// <summary>
        /// The other root is linked, not copied: an And group there becomes one child here instead
        /// of being flattened, and later appends to it through other also show up in this filter.
        /// </summary>
        public Filter<T> And(Filter<T> other)
        {
            _root = Combine(_root, other._root, LogicalOperatorEnum.And);
            return this;
        }

        public Filter<T> Or(Filter<T> other)
        {
            _root = Combine(_root, other._root, LogicalOperatorEnum.Or);
            return this;
        }

        public Filter<T> Or<TProperty>(Expression<Func<T, TProperty>> propertyExpr, ConditionalOperatorEnum op, object value)
        {
            var right = Add(propertyExpr, op, value);
            _root = Combine(_root, right._root, LogicalOperatorEnum.Or);
            return this;
        }

        public Expression<Func<T, bool>> ToExpression()
        {
            return LambdaFactory<T>.BuildPredicate(_root);
        }

        /// <summary>
        /// Only the left side is flattened. When it is already a group with the same operator, the
        /// right node is appended in place and that group is returned; otherwise a new two-child
        /// group is made.
        /// </summary>
        private static FilterNode Combine(FilterNode left, FilterNode right, LogicalOperatorEnum logical)
        {
            if (left is FilterGroup leftGroup && leftGroup.LogicalOperator == logical)
            {
                leftGroup.Filters.Add(right);
                return leftGroup;
            }

            return new FilterGroup
            {
                LogicalOperator = logical,
                Filters = new List<FilterNode> { left, right }
            };
        }

        /// <summary>
        /// The unary case covers a conversion around the member, e.g. with TProperty as object, p
        /// =&gt; p.Age has the body Convert(p.Age). Any other body, such as a method call, throws.
        /// </summary>
        private static string GetPropertyName<TProperty>(Expression<Func<T, TProperty>> expr)
        {
            if (expr.Body is MemberExpression member)
                return member.Member.Name;

            if (expr.Body is UnaryExpression unary && unary.Operand is MemberExpression unaryMember)
                return unaryMember.Member.Name;

            throw new ArgumentException("Expressão não é um membro.");
        }

        /// <summary>
        /// ToExpression throws on this empty group, and the next Adicionar(FilterNode) replaces it
        /// rather than nesting under it.
        /// </summary>
        public void Limpar()
        {
            _root = new FilterGroup
            {
                LogicalOperator = LogicalOperatorEnum.And,
                // Inicializa sem filtros para garantir que não haja condições válidas acidentais
                Filters = new List<FilterNode>()
            };
        }

        /// <summary>
        /// Replaces whatever root existed, so earlier conditions are dropped; an empty sequence
        /// leaves an empty group.
        /// </summary>
        public void Adicionar(IEnumerable<FilterNode> nodes, LogicalOperatorEnum operador = LogicalOperatorEnum.And)
        {
            _root = new FilterGroup
            {
                LogicalOperator = operador,
                Filters = nodes.ToList()
            };
        }

        /// <summary>
        /// Adiciona um nó (FilterCondition ou FilterGroup) à raiz, combinando com AND.
        /// Se não houver nenhum filtro válido, define _root como o próprio node.
        /// </summary>
        public void Adicionar(FilterNode node)
        {
            // Condição 1: Se _root nunca foi inicializado
            // Condição 2: Se _root é um FilterGroup, mas não tem filhos E não é uma condição válida
            if (_root == null || (_root is FilterGroup emptyGroup && !emptyGroup.Filters.Any()))
            {
                // The empty group's logical operator is discarded with it.
                _root = node;
                return;
            }

            // Caso geral: combinar com AND na raiz
            _root = Combine(_root, node, LogicalOperatorEnum.And);
        }

        //Getter para retornar o root node
        public FilterNode RootNode => _root;
    }
}
