namespace FendeVio.CommonModels
{
    /// <summary>
    /// A dropdown item whose value is typed: the dropdown still binds DisplayText and Value, and code
    /// reads the selected value without a cast.
    /// </summary>
    public class DropdownItem<T> : DropdownItem
    {
        public DropdownItem(T value, string displayText)
            : base(value, displayText)
        {
        }

        public new T Value
        {
            get => (T)base.Value;
            set => base.Value = value;
        }
    }
}
