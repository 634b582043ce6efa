/*
 * Returns the first DescriptionAttribute text on the field named by a value's ToString, as for an
 * enum member, or else that name itself.
 */
namespace FendeVio.Core
{
    public static class EnumDescriptionHelper
    {
        public static string DescriptionAttr<T>(this T source)
        {
            System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])source.GetType().GetField(source.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0) return attributes[0].Description;
            else return source.ToString();
        }
    }
}
