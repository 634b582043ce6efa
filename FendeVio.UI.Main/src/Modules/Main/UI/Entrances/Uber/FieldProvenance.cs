/*
 * Defines an attached property that tags a UI element with a FieldValueSource. That record says
 * whether a field's value is inherited and carries the explanation text. Values taken from an
 * assembly are marked as not inherited, while component defaults and edges with no stop are marked
 * inherited.
 */
using System.Windows;
using FendeVio.Models.Assemblies;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public static class FieldProvenance
{
    /// <summary>
    /// Defaults to null, so GetSource returns null for an element that was never tagged.
    /// </summary>
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.RegisterAttached(
            "Source",
            typeof(FieldValueSource),
            typeof(FieldProvenance),
            new PropertyMetadata(null));

    public static FieldValueSource GetSource(DependencyObject obj) =>
        (FieldValueSource)obj.GetValue(SourceProperty);

    public static void SetSource(DependencyObject obj, FieldValueSource value) =>
        obj.SetValue(SourceProperty, value);
}

public sealed record FieldValueSource(bool IsInherited, string Explanation)
{
    public static FieldValueSource FromAssembly(AssemblyType type, string assemblyName) =>
        new(false, $"From the \"{Name(type, assemblyName)}\" assembly on this component.");

    public static FieldValueSource FromSharedAssembly(AssemblyType type, string assemblyName) =>
        new(false, $"From the \"{Name(type, assemblyName)}\" assembly, which the other stopped edges share. Entering a different profile here changes this edge only.");

    public static FieldValueSource FromComponentDefault(AssemblyType type) =>
        new(true, $"No {type.GetDescription()} assembly yet, so this shows the component's default profile. Entering a different value here creates the assembly.");

    public static FieldValueSource FromNoStop(AssemblyType type) =>
        new(true, $"No {type.GetDescription()} on this edge, so there is no profile to show. Turning the edge on above adds one.");

    /// <summary>
    /// Uses the type's description when the assembly name is null, empty or whitespace.
    /// </summary>
    private static string Name(AssemblyType type, string assemblyName) =>
        string.IsNullOrWhiteSpace(assemblyName) ? type.GetDescription() : assemblyName;
}
