using System;

using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.Controls;
using FendeVio.UI.Common.Settings;

namespace FendeVio.UI.Common.Prism
{
    /// <summary>
    /// Extensions to the Prism WindowManager.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Opens a dialog using a registered URI that will be navigated to via <see
        /// cref="Prism.Regions.IRegionManager.RequestNavigate(string,System.Uri)"/>.
        /// </summary>
        /// <param name="uri">The URI to open in the dialog via region navigation.</param>
        /// <returns></returns>
        object ShowDialog(string uri);

        /// <summary>
        /// Opens a dialog using a registered URI that will be navigated to via <see
        /// cref="Prism.Regions.IRegionManager.RequestNavigate(string,System.Uri)"/>.
        /// </summary>
        /// <param name="uri">The URI to open in the dialog via region navigation.</param>
        /// <param name="parameters">The parameters to pass to the RequestNavigate method.</param>
        /// <returns></returns>
        object ShowDialog(string uri, NavigationParameters parameters);

        /// <summary>
        /// Opens a dialog with a specified frame or user control as the content.
        /// </summary>
        /// <param name="uri">The frame or usercontrol to open.</param>
        /// <param name="request">The request passed to the window content.</param>
        /// <returns></returns>
        object ShowDialog(string uri, object request);

        /// <summary>
        /// Opens a new window using a registered URI that will be navigated to via <see
        /// cref="Prism.Regions.IRegionManager.RequestNavigate(string,System.Uri)"/>.
        /// </summary>
        /// <param name="uri">The URI to open in a new window via region navigation.</param>
        void Show(string uri);

        /// <summary>
        /// Opens a new window using a registered URI that will be navigated to via <see
        /// cref="Prism.Regions.IRegionManager.RequestNavigate(string,System.Uri)"/> with the specified <see cref="NavigationParameters" />.
        /// </summary>
        /// <param name="uri">The URI to open in a new window via region navigation.</param>
        /// <param name="parameters"> The <see cref="NavigationParameters" /> instance containing the parameters that are passed to the navigation target.</param>
        void Show(string uri, NavigationParameters parameters);

        /// <summary>
        /// Opens a window using a registered URI that will be navigated to via <see
        /// cref="Prism.Regions.IRegionManager.RequestNavigate(string,System.Uri)"/>.
        /// </summary>
        /// <param name="uri">The URI to open in a new window via region navigation.</param>
        /// <returns>True if the window was previously launched and was activated, false otherwise.</returns>
        bool ShowSingleInstance(string uri);

        /// <summary>
        /// Opens a window using a registered URI that will be navigated to via <see
        /// cref="Prism.Regions.IRegionManager.RequestNavigate(string,System.Uri)"/>.
        /// </summary>
        /// <param name="uri">The URI to open in a new window via region navigation.</param>
        /// <param name="parameters">The parameters to pass to the RequestNavigate method.</param>
        /// <returns>True if the window was previously launched and was activated, false otherwise.</returns>
        bool ShowSingleInstance(string uri, NavigationParameters parameters);

        /// <summary>
        /// Set window's <see cref="DialogResult"/>.
        /// </summary>
        /// <param name="returnData">Indicates the dialog box return value.</param>
        void GoBack(object returnData);

        /// <summary>
        /// Closes a window of the provided instance.
        /// </summary>
        void GoBack();
    }
}
