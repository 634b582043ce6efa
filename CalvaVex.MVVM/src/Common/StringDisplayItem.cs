namespace CalvaVex.MVVM.Common
{
    /// <summary>
    /// A string wrapped for display in a list, so a list of plain strings can be bound and edited
    /// like a list of objects.
    /// </summary>
    public class StringDisplayItem
    {
        public StringDisplayItem(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public override string ToString() => Value;
    }
}
