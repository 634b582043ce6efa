/*
 * A note annotation with a font size, drawn at the base origin; the full constructor tags it as a
 * text annotation, while the parameterless one leaves the kind unset.
 */
using System;

namespace FendeVio.Models;

public class TextAnnotation : Annotation
{
    public TextAnnotation()
    {
    }

    /// <summary>
    /// Color is non-nullable here, so the base class's white fallback never applies.
    /// </summary>
    public TextAnnotation(string elevationId, double originX, double originY, string note, int fontSize, System.Drawing.Color color) : base(elevationId, originX, originY, color)
    {
        this.Note = note;
        this.FontSize = fontSize;
        this.Type = AnnotationType.TextAnnotation;
    }

    public string Note { get; set; }

    public int FontSize { get; set; }

    [Obsolete("Use Color instead")]
    public bool? IsRed { get; set; }
}
