/*
 * Hashes everything that affects an elevation's drawn image into one string, so callers can
 * compare fingerprints to see whether an image is stale. The selected elevation fields, drawing
 * settings, glass colours and an already computed framing fingerprint are serialized to JSON with
 * the project's shared settings, then hashed with SHA-256.
 */
using Newtonsoft.Json;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using FendeVio.Models;
using FendeVio.Models.Json;

namespace FendeVio.Core.Processing
{
    public class ElevationImageFingerprint
    {
        public static string Compute(Elevation elevation, RoamingDrawingSettings drawingSettings, IReadOnlyDictionary<string, Color> glassTypeColors, string framingFingerprint)
        {
            string payload = JsonConvert.SerializeObject(new
            {
                Commands = elevation.Commands,
                Settings = elevation.Settings,
                elevation.OriginalHeight,
                elevation.OriginalWidth,
                elevation.NumberOfPanels,
                elevation.FrameId,
                elevation.CaulkJoints,
                elevation.Annotations,
                elevation.MakeUnmodifiedPanelsEqual,
                elevation.ElevationType,
                Framing = framingFingerprint,
                Drawing = drawingSettings,
                GlassTypeColors = glassTypeColors
            }, JsonSettings.CreateJsonSettings());

            // Gives 64 uppercase hex characters; any change to a serialized value changes the JSON
            // and so the hash.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(payload)));
        }
    }
}
