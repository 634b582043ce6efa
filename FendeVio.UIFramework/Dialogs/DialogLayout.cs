namespace FendeVio.UIFramework.Dialogs
{
    /// <summary>Size and position of a dialog window, kept between openings.</summary>
    public class DialogLayout
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
    }

    /// <summary>Where dialog layouts are kept, by dialog key.</summary>
    public interface IDialogLayoutStore
    {
        /// <summary>Null when no layout was saved for the key.</summary>
        DialogLayout Load(string dialogKey);
        void Save(DialogLayout dialogLayout, string dialogKey);
    }
}
