namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// Marks a view (or its view model) whose window stays usable while a modal dialog is open.
    /// </summary>
    public interface IStaysInteractiveDuringModalDialogs
    {
    }
}
