/*
 * A group joins child nodes with one logical operator; FilterNode is the shared base of groups and
 * conditions.
 */
using System.Collections.Generic;

namespace FluentFilter;
public class FilterGroup : FilterNode
{
    public LogicalOperatorEnum LogicalOperator { get; set; }
    public List<FilterNode> Filters { get; set; } = new List<FilterNode>();
}

public abstract class FilterNode
{
    protected FilterNode()
    {
    }
}
