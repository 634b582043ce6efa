using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CalvaVex.MVVM.Dialogs;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Core.Constants;
using FendeVio.Core.Extensions;

namespace FendeVio.Modules.Main.UI.Editor.Menu
{
    /// <summary>
    /// An entry of the editor's extensions menu: a menu item an extension's manifest declares, or an
    /// offer to install or update an extension. Clicking it stages the install, or loads the
    /// extension and opens the view the item names. The editor replaces <see cref="Command"/> when the
    /// item names a host command.
    /// </summary>
    public class ExtensionMenuItemViewModel : BindableBase
    {
        private readonly IExtensionService _extensionService;
        private readonly IExtensionInstaller _extensionInstaller;
        private readonly IMessageDialog _messageDialog;
        private readonly IRegionManager _regionManager;
        private readonly ILogger<ExtensionMenuItemViewModel> _logger;
        private ICommand _command;

        public ExtensionMenuItemViewModel(IExtensionService extensionService, IExtensionInstaller extensionInstaller,
            IMessageDialog messageDialog, IRegionManager regionManager, ILogger<ExtensionMenuItemViewModel> logger)
        {
            _extensionService = extensionService;
            _extensionInstaller = extensionInstaller;
            _messageDialog = messageDialog;
            _regionManager = regionManager;
            _logger = logger;
        }

        public ExtensionManifest Manifest { get; set; }

        public ExtensionMenuItem MenuItem { get; set; }

        /// <summary>Set for an install or update entry; null for a manifest's own menu item.</summary>
        public ExtensionInstallCandidate InstallCandidate { get; set; }

        public string Text => MenuItem?.Text;

        public string Tooltip => MenuItem?.Tooltip;

        public bool IsEnabled => MenuItem?.Enabled ?? true;

        public ICommand Command
        {
            get => _command ??= new DelegateCommand(async () => await ExecuteAsync());
            set => SetProperty(ref _command, value);
        }

        private async Task ExecuteAsync()
        {
            try
            {
                if (InstallCandidate != null)
                {
                    if (await _extensionInstaller.StageInstallAsync(InstallCandidate))
                        _messageDialog.ShowMessage($"{InstallCandidate.DisplayName} will be available the next time you start FendeVio16.", "Extension downloaded");
                    else
                        _messageDialog.ShowMessage($"{InstallCandidate.DisplayName} could not be downloaded.", "Extension not downloaded");
                    return;
                }

                if (string.IsNullOrWhiteSpace(MenuItem?.ViewName) || Manifest == null)
                    return;

                // The view is registered by the extension, so it is loaded first.
                if (!_extensionService.IsExtensionLoaded(Manifest.Id))
                {
                    if (!_extensionService.GetDiscoveredExtensions().TryGetValue(Manifest.Id, out var extension)
                        || !await _extensionService.LoadExtensionAsync(extension))
                    {
                        _messageDialog.ShowMessage($"The {Manifest.Name} extension failed to load.", $"{Manifest.Name} unavailable");
                        return;
                    }
                }

                _regionManager.RequestNavigate(MenuItem.FullScreen ? RegionNames.WindowContentRegion : RegionNames.DocumentsRegion, MenuItem.ViewName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Extension menu item {MenuItemId} failed", MenuItem?.Id);
            }
        }
    }
}
