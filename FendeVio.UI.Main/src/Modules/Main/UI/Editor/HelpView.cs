using System.Windows.Controls;
using System.Windows.Data;
using Prism.Events;
using Prism.Mvvm;
using FendeVio.Help;
using FendeVio.UI.Common.Settings;

namespace FendeVio.Modules.Main.UI.Editor;

/// <summary>
/// The help window's content: the help page for what the user works on. The editor puts it in a
/// dialog window of its own and saves that window's position.
/// </summary>
public class HelpView : UserControl
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IFormSettingsService _formSettingsService;

    public HelpView(IEventAggregator eventAggregator, IFormSettingsService formSettingsService)
    {
        _eventAggregator = eventAggregator;
        _formSettingsService = formSettingsService;

        var page = new TextBlock { Margin = new System.Windows.Thickness(8), TextWrapping = System.Windows.TextWrapping.Wrap };
        page.SetBinding(TextBlock.TextProperty, new Binding(nameof(HelpViewModel.HelpPath)));
        Content = page;
    }
}

/// <summary>Follows the help context: the page about the screen the user works in.</summary>
public class HelpViewModel : BindableBase
{
    private string _helpPath;

    public HelpViewModel(IEventAggregator eventAggregator)
    {
        eventAggregator.GetEvent<HelpContextChangedEvent>().Subscribe(args => HelpPath = args.HelpPath, ThreadOption.PublisherThread);
    }

    /// <summary>The help page for the current context, such as "/docs/tooltabs-labor.md".</summary>
    public string HelpPath
    {
        get => _helpPath;
        set => SetProperty(ref _helpPath, value);
    }
}
