using System;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// A view model that loads its data after the view opens and says when it is done, so the view
    /// can act on the loaded data (set focus, select a row).
    /// </summary>
    public interface IViewWithAsyncDataLoad
    {
        event EventHandler<EventArgs> DataLoaded;
    }
}
