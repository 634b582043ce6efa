/*
 * Holds, in static properties, the attributes of the last part captured, so a new part form can
 * start from them; the state lasts only for the process and is never written anywhere. Capture
 * copies the form's values and sets HasDefaults, and ApplyIfPresent copies them back onto another
 * form. ApplyIfPresent does nothing until Capture has run at least once.
 */
using System;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts;

/// <summary>
/// Remembers type/handling/length and the other attributes for the next part the estimator
/// adds in the same session. Session-only and never persisted.
/// </summary>
internal static class AddPartSessionDefaults
{
    public static bool HasDefaults { get; private set; }
    public static string Type { get; private set; }
    public static PartHandling Handling { get; private set; }
    public static float Length { get; private set; }
    public static bool AllowBreaksAnywhere { get; private set; }
    public static bool DoNotCleanupEnds { get; private set; }
    public static string CatalogCode { get; private set; }
    public static string CatalogPage { get; private set; }
    public static int UnitsPerPackage { get; private set; }

    public static void Capture(PartFormViewModel part)
    {
        Type = part.Type;
        Handling = part.Handling;
        Length = part.Length;
        AllowBreaksAnywhere = part.AllowBreaksAnywhere;
        DoNotCleanupEnds = part.DoNotCleanupEnds;
        CatalogCode = part.CatalogCode;
        CatalogPage = part.CatalogPage;
        HasDefaults = true;
        UnitsPerPackage = part.UnitsPerPackage;
    }

    /// <summary>
    /// Before any Capture, HasDefaults is false and the form keeps its own initial values;
    /// afterwards every stored value, null strings included, overwrites the form.
    /// </summary>
    public static void ApplyIfPresent(PartFormViewModel part)
    {
        if (!HasDefaults) return;

        part.Type = Type;
        part.Handling = Handling;
        part.Length = Length;
        part.AllowBreaksAnywhere = AllowBreaksAnywhere;
        part.DoNotCleanupEnds = DoNotCleanupEnds;
        part.CatalogCode = CatalogCode;
        part.CatalogPage = CatalogPage;
        part.UnitsPerPackage = UnitsPerPackage;
    }
}
