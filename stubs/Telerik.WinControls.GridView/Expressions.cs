// Stand-in for Telerik UI for WinForms (calculated columns of RadGridView): only the members this tree calls.
// A column's expression is worked out over the row's item with the expression language of
// System.Data (IIF, arithmetic, comparisons), the item's properties standing for the names.
using System;
using System.ComponentModel;
using System.Data;

namespace Telerik.WinControls.UI
{
    internal static class ColumnExpression
    {
        public static object Evaluate(object item, string expression, Type resultType)
        {
            using (DataTable table = new DataTable())
            {
                DataRow row = table.NewRow();
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                foreach (PropertyDescriptor property in properties)
                {
                    Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    if (!type.IsPrimitive && type != typeof(decimal) && type != typeof(string) && type != typeof(DateTime)) continue;
                    table.Columns.Add(property.Name, type);
                }
                row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    row[column] = properties[column.ColumnName].GetValue(item) ?? DBNull.Value;
                }
                table.Rows.Add(row);
                DataColumn result = table.Columns.Add("__expression", resultType ?? typeof(object), expression);
                object value = row[result];
                return value == DBNull.Value ? null : value;
            }
        }
    }
}
