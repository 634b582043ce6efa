using devDept.Eyeshot;
using Microsoft.Extensions.Logging;
using Prism.Ioc;
using System;
using System.Diagnostics;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.UI.Main.Services;

namespace FendeVio.Modules.Main.UI.Cad
{
  /// <summary>
  /// Changed is true only when TextStyles was written; LoadedFontName is null when the built-in
  /// Arial is in effect.
  /// </summary>
  public readonly record struct FontLoadOutcome(string? LoadedFontName, bool Changed);

  /// <summary>
  /// Applies the drawing's default font to a DesignControl's TextStyles — via
  /// <see cref="TextStyleKeyedCollection.LoadFont(string, string)"/> when the font's TTF
  /// exists, else reverts the Default style to Eyeshot's built-in Arial.
  /// Debug output goes through DebugTracer (category Font) so a font failure is tracked by
  /// the same diagnostics surface as the rest of application events.
  /// </summary>
  public static class DrawingFontLoader
  {
    public static FontLoadOutcome Apply(
      TextStyleKeyedCollection textStyles,
      string? fontName,
      string? currentlyLoaded,
      ILogger? logger = null)
    {
      try
      {
        string? ttf = null;
        if (!string.IsNullOrWhiteSpace(fontName)
            && ContainerLocator.Container?.Resolve<IFontService>() is { } fonts
            && fonts.TryGetFontPath(fontName, out var path))
          ttf = path;

        // A font whose TTF cannot be found counts as null, the same as the Arial fallback, so
        // repeated misses do not rewrite the style.
        var effective = ttf is null ? null : fontName;
        // Case-insensitive, so "arial" and "Arial" count as already loaded.
        if (string.Equals(effective, currentlyLoaded, StringComparison.OrdinalIgnoreCase))
          return new FontLoadOutcome(currentlyLoaded, false);

        if (ttf is not null)
        {
          textStyles.LoadFont("Default", ttf);
        }
        else
        {
          var style = textStyles["Default"];
          // The file name is cleared first so the family name applies instead of an earlier TTF.
          style.FileName = null;
          style.FontFamilyName = "Arial";
        }
        return new FontLoadOutcome(effective, true);
      }
      catch (Exception ex)
      {
        logger?.LogWarning(ex, "Applying the drawing default font failed; using the Eyeshot default.");
        DebugTracer.Write(DebugCategory.Font, $"DrawingFontLoader.Apply failed: {ex.Message}");
        // On failure the caller keeps its previous font name and sees no change.
        return new FontLoadOutcome(currentlyLoaded, false);
      }
    }

  }
}
