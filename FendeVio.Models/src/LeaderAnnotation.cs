/*
 * A note annotation with a font size and a list of leader points stored as x, y pairs; the full
 * constructor tags it as a leader annotation.
 */
using System;
using System.Collections.Generic;

namespace FendeVio.Models;

public class LeaderAnnotation : Annotation
{
    public List<Tuple<double, double>> LeaderPoints { get; set; } = new();

    public LeaderAnnotation()
    {
    }

    /// <summary>
    /// Color is non-nullable here, so the base class's white fallback never applies through this
    /// constructor.
    /// </summary>
    public LeaderAnnotation(string elevationId, double originX, double originY, string note, int fontSize, System.Drawing.Color color) : base(elevationId, originX, originY, color)
    {
        this.Note = note;
        this.FontSize = fontSize;
        this.Type = AnnotationType.LeaderAnnotation;
    }

    public string Note { get; set; }

    public int FontSize { get; set; }

    [Obsolete("Use Color instead")]
    public bool? IsRed { get; set; }
}
