/*
 * Builds at most one wrapped text label under the elevation. EntranceDescriptionTokenResolver
 * resolves the configured format, using FormatLengthForLabel as the callback that turns lengths
 * into text. The label is laid across the full horizontal extent of the elevation parts. When any
 * precondition fails, an empty list is returned rather than null, so callers can always append the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Entrances.Geometry;
using FendeVio.Core.Entrances;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Core.Drawing;

/// <summary>Builds the elevation view description label below the frame from the configured format.</summary>
public class EntranceDescriptionLabelBuilder
{
    public IList<Entity> Build(
        EntranceElevationGeometry geometry,
        RoamingDrawingSettings settings,
        bool isMetric,
        Entrance? entrance,
        DoorFrame? frame,
        DoorLeaf? leaf,
        HandingConvention convention,
        string? mark = null)
    {
        var entities = new List<Entity>();
        if (settings == null || !settings.ShowEntranceDescriptions) return entities;
        if (string.IsNullOrWhiteSpace(settings.EntranceDescriptionFormat)) return entities;
        if (geometry.IsEmpty) return entities;

        var fineParts = geometry.ElevationParts.ToList();
        if (fineParts.Count == 0) return entities;

        var fmt = settings.EntranceDescriptionFormat!;
        string text = EntranceDescriptionTokenResolver.Resolve(
            fmt, entrance, frame, leaf, convention,
            v => FormatLengthForLabel(v, settings, isMetric),
            mark);
        if (string.IsNullOrEmpty(text)) return entities;

        // The span covers all elevation parts, not just the frame: parts running from X 0 to 36
        // and from -2 to 38 give left -2 and width 40.
        var left = fineParts.Min(p => p.X);
        var width = fineParts.Max(p => p.Right) - left;
        if (width <= 0) return entities;

        double textH, drawGap, y;
        // Metric sizes are in millimetres: the text height is the imperial 2.75 scaled by 25.4,
        // and the gap of 127 is the imperial 5 scaled the same way. In both branches y takes
        // whichever is lower, a fixed line or a drop below the lowest geometry.
        if (isMetric)
        {
            textH = 2.75 * 25.4;
            drawGap = 127.0;
            y = Math.Min(-580.0, geometry.MinY - 380.0);
        }
        else
        {
            textH = 2.75;
            drawGap = 5.0;
            // For example, MinY 0 gives min(-20, -15) = -20, while MinY -10 gives min(-20, -25) =
            // -25, which keeps the label clear of low geometry.
            y = Math.Min(-20.0, geometry.MinY - 15.0);
        }

        // Any value other than Left or Right centres the label.
        var align = settings.EntranceDescriptionAlignment switch
        {
            EntranceDescriptionAlignment.Left => MultilineText.alignmentType.MiddleLeft,
            EntranceDescriptionAlignment.Right => MultilineText.alignmentType.MiddleRight,
            _ => MultilineText.alignmentType.MiddleCenter
        };

        var label = new MultilineText(left, y, text, width, textH, drawGap)
        {
            Wrap = true,
            Alignment = align,
            ColorMethod = colorMethodType.byEntity,
            LayerName = "WBP_ElevationDescription"
        };
        entities.Add(label);
        return entities;
    }

    private static string FormatLengthForLabel(double value, RoamingDrawingSettings settings, bool isMetric)
    {
        // Lengths use the glass rounding, which DimensionDisplayRounding works out from the
        // general rounding and the glass-lite flag.
        var r = DimensionDisplayRounding.EffectiveGlassRounding(
            settings.DimensionRounding,
            settings.ApplyDimensionRoundingToGlassLites);
        if (!isMetric && settings.DimensionFormat == DimensionFormat.Architectural)
        {
            value = DimensionDisplayRounding.RoundInches(value, r, isMetric);
            return Metadata.Fract.MakeFraction(value, false,
                DimensionDisplayRounding.GetFractionDenominator(r, isMetric));
        }

        if (!isMetric) value = DimensionDisplayRounding.RoundInches(value, r, isMetric);

        // Metric values are returned unrounded and in plain decimal form, whatever format is
        // chosen.
        if (isMetric || settings.DimensionFormat == DimensionFormat.Decimal) return value.ToString();

        var den = DimensionDisplayRounding.GetFractionDenominator(r, isMetric);
        return settings.DimensionFormat switch
        {
            DimensionFormat.Fractional => Metadata.Fract.MakeFraction(value, false, den),
            DimensionFormat.Architectural => ArchitecturalDimensionFormat.ToArchitectural(value, den),
            _ => value.ToString()
        };
    }
}
