using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.Core.Entrances
{
    /// <summary>
    /// Fills an entrance description format ("{EntranceDescription}\r\n{Mark}\r\n{HandingAcronym}...")
    /// from the entrance, its frame and leaf. A line whose tokens all come out empty is dropped, so
    /// missing values leave no blank lines.
    /// </summary>
    public static class EntranceDescriptionTokenResolver
    {
        public static string Resolve(string format, Entrance? entrance, DoorFrame? frame, DoorLeaf? leaf,
            HandingConvention convention, Func<double, string> formatLength, string? mark = null)
        {
            if (string.IsNullOrEmpty(format)) return string.Empty;

            var hand = leaf?.Hand ?? frame?.Hand;
            var tokens = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase)
            {
                ["EntranceDescription"] = entrance?.Description,
                ["Mark"] = mark,
                ["HandingAcronym"] = hand is Hand h
                    ? DoorHanding.GetAcronym(convention, h, leaf?.Swing ?? frame!.Swing, leaf?.ActiveLeaf ?? frame!.ActiveLeaf)
                    : null,
                ["DoorFrameDescription"] = frame?.Description,
                ["DoorFrameNotes"] = frame?.Notes,
                ["DoorLeafDescription"] = leaf?.Description,
                ["DoorLeafNotes"] = leaf?.Notes,
                ["FrameWidth"] = frame is null ? null : formatLength(frame.Width),
                ["FrameHeight"] = frame is null ? null : formatLength(frame.Height),
            };

            var lines = new List<string>();
            foreach (var line in format.Replace("\r\n", "\n").Split('\n'))
            {
                var hadToken = false;
                var anyValue = false;
                var text = System.Text.RegularExpressions.Regex.Replace(line, @"\{(\w+)\}", m =>
                {
                    hadToken = true;
                    if (!tokens.TryGetValue(m.Groups[1].Value, out var value)) return m.Value;
                    if (!string.IsNullOrWhiteSpace(value)) anyValue = true;
                    return value ?? string.Empty;
                });
                if (hadToken && !anyValue && string.IsNullOrWhiteSpace(text)) continue;
                lines.Add(text.TrimEnd());
            }
            return string.Join("\r\n", lines).Trim();
        }
    }
}
