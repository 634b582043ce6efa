namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// Interface to opt into <see cref="WindowManager" /> creation lifetime management.
    /// </summary>
    /// <remarks>
    /// This interface is not necessary to implement if you plan to use
    /// <see cref="WindowManager.ShowDialog(string)" />. All view models created by that
    /// method are automatically wired with <see cref="IWindowManager" /> dependency.
    /// </remarks>
    public interface IWindowManagerAware
    {
        /// <summary>
        /// Set by WindowManager when it creates a view model that opts in to its lifetime
        /// management.
        /// </summary>
        IWindowManager WindowManager { get; set; }
    }
}
