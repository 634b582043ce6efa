/*
 * Test doubles for services the main module asks for: a dialog that records what it would show and
 * declines every prompt, an in-memory settings store, and a resolver that returns nothing.
 */
using System.Collections.Generic;
using CalvaVex.MVVM.Dialogs;
using DryIoc;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Services;

namespace Estimating.Tests.UiMain;

/// <summary>Records the messages a service shows instead of showing them.</summary>
internal sealed class RecordingMessageDialog : IMessageDialog
{
    /// <summary>
    /// Entries are always stored as (message, title), although ShowError takes the title first;
    /// ShowException records an empty title.
    /// </summary>
    public List<(string Message, string Title)> Shown { get; } = new();
    public void ShowMessage(string message, string title = "") => Shown.Add((message, title));
    public void ShowError(string title, string message) => Shown.Add((message, title));
    public void ShowError(string title, Exception exception) => Shown.Add((exception.Message, title));
    public void ShowException(Exception exception) => Shown.Add((exception.Message, ""));
    /// <summary>
    /// Every yes/no prompt answers false and every input modal returns null, so code under test
    /// takes its declining path.
    /// </summary>
    public bool Prompt(string message, string title) => false;
    public bool WarningPrompt(string message, string title) => false;
    public Dictionary<string, string> InputModal(string title, Dictionary<string, string> fields, string buttonText, string validationErrorMessage) => null;
    public void SocketException() { }
    public bool? CutsFromLongestOrShortestPrompt() => null;
}

/// <summary>A local settings store in memory: what the report services read the unit display from.</summary>
internal sealed class MemoryLocalSettings : ILocalUserSettingsService
{
    /// <summary>
    /// Keys are matched exactly and case-sensitively, and values are returned as saved, with no
    /// conversion.
    /// </summary>
    private readonly Dictionary<string, object> _values = new();
    public string CachedSaveDirectory { get; set; }
    public object LoadLocalSetting(string settingName, object defaultValue, Action<string, Exception> showErrorAction = null)
        => _values.TryGetValue(settingName, out var v) ? v : defaultValue;
    public void SaveLocalSetting(string settingName, object value, Action<string, Exception> showErrorAction = null) => _values[settingName] = value;
    /// <summary>
    /// Always returns null, never a path.
    /// </summary>
    public string SaveDialogUsingCachedSaveDirectory(string jobName, string reportName, string fileFilter = "", string defaultExtension = "") => null;
}

/// <summary>A resolver that resolves nothing (the paths under test ask it for nothing).</summary>
internal sealed class NoResolver : IResolver
{
    public object GetService(Type serviceType) => null;
    public object Resolve(Type serviceType, IfUnresolved ifUnresolved) => null;
    public object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved, Type requiredServiceType, object[] args) => null;
    /// <summary>
    /// Returns an empty sequence rather than null when many services are asked for.
    /// </summary>
    public IEnumerable<object> ResolveMany(Type serviceType) => Array.Empty<object>();
}
