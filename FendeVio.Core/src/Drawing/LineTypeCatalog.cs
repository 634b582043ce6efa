using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.Core.Drawing
{
    /// <summary>
    /// The dash pattern of each CadLineType, in drawing units: a positive length is a dash, a
    /// negative one a gap and 0 a dot. Continuous has no pattern.
    /// </summary>
    public static class LineTypeCatalog
    {
        public sealed class LineTypeDefinition
        {
            public LineTypeDefinition(CadLineType lineType, string name, string description, params float[] pattern)
            {
                LineType = lineType;
                Name = name;
                Description = description;
                Pattern = pattern;
            }

            public CadLineType LineType { get; }

            /// <summary>The name the drawings register the pattern under.</summary>
            public string Name { get; }

            public string Description { get; }

            public float[] Pattern { get; }
        }

        public static IReadOnlyList<LineTypeDefinition> All { get; } = new[]
        {
            new LineTypeDefinition(CadLineType.Continuous, "Continuous", "Continuous"),
            new LineTypeDefinition(CadLineType.Dash, FendeVioConstants.LINE_TYPE_DASH, "Dash", 2, -1),
            new LineTypeDefinition(CadLineType.ShortDash, FendeVioConstants.LINE_TYPE_SHORT_DASH, "Short dash", 1, -1),
            new LineTypeDefinition(CadLineType.LongDash, FendeVioConstants.LONG_DASH, "Long dash", 4, -1),
            new LineTypeDefinition(CadLineType.SsgDash, FendeVioConstants.SSG_DASH, "SSG dash", 0.5f, -0.5f),
            new LineTypeDefinition(CadLineType.Dashed, nameof(CadLineType.Dashed), "Dashed", 2, -1),
            new LineTypeDefinition(CadLineType.Hidden, nameof(CadLineType.Hidden), "Hidden", 1, -0.5f),
            new LineTypeDefinition(CadLineType.Center, nameof(CadLineType.Center), "Center", 4, -1, 1, -1),
            new LineTypeDefinition(CadLineType.Phantom, nameof(CadLineType.Phantom), "Phantom", 4, -1, 1, -1, 1, -1),
            new LineTypeDefinition(CadLineType.Dot, nameof(CadLineType.Dot), "Dot", 0, -0.5f),
            new LineTypeDefinition(CadLineType.DashDot, nameof(CadLineType.DashDot), "Dash dot", 2, -1, 0, -1),
        };

        public static LineTypeDefinition DefinitionFor(CadLineType lineType) =>
            All.FirstOrDefault(d => d.LineType == lineType) ?? All[0];

        /// <summary>The pattern with every length multiplied by <paramref name="scale"/>.</summary>
        public static float[] ScalePattern(float[] pattern, float scale) => pattern.Select(d => d * scale).ToArray();

        /// <summary>
        /// The pattern as a preview stroke's dash array (dash, gap, dash, ...; all positive, in
        /// stroke widths, two widths per drawing unit); a dot is drawn one width long. Empty for a
        /// continuous line.
        /// </summary>
        public static List<double> PreviewDashes(float[] pattern) =>
            pattern.Select(d => d == 0 ? 1d : Math.Abs(d) * 2d).ToList();
    }
}
