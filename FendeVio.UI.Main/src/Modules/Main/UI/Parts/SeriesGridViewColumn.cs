/*
 * Gives a Telerik grid column a filter descriptor whose distinct-value part is built by
 * SeriesTagFilter instead of plain equality, while the typed field filter keeps its default
 * expression. CreateFilterExpression joins both parts with AndAlso when both are active.
 */
using System.Linq.Expressions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FendeVio.Modules.Main.UI.Parts;

public class SeriesGridViewColumn : GridViewDataColumn
{
    public override IColumnFilterDescriptor CreateColumnFilterDescriptor()
        => new SeriesColumnFilterDescriptor(this);
}

internal sealed class SeriesColumnFilterDescriptor(GridViewColumn column)
    : MemberColumnFilterDescriptor(column)
{
    public override System.Linq.Expressions.Expression? CreateFilterExpression(Expression instance)
    {
        IColumnFilterDescriptor descriptor = this;
        Expression? distinct = null;
        if (descriptor.DistinctFilter.IsActive)
            distinct = SeriesTagFilter.CreateDistinctExpression(instance, descriptor.DistinctFilter.DistinctValues!);

        Expression? field = null;
        if (descriptor.FieldFilter.IsActive)
            field = descriptor.FieldFilter.CreateFilterExpression(instance);

        if (distinct != null && field != null) return Expression.AndAlso(distinct, field);
        if (distinct != null) return distinct;
        if (field != null) return field;
        // With neither part active, the constant true keeps every row.
        return Expression.Constant(true);
    }
}
