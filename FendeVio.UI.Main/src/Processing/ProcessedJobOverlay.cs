using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Models;
using Newtonsoft.Json;

namespace FendeVio.Core.Processing
{
    /// <summary>
    /// The processed state of a job as the server sends it after a remote change
    /// (GET api/Jobs/{id}/processed/{token}): the job as saved at the token, per-elevation
    /// artifacts, the job's alerts, and the optimized stock list when the server ran the optimizer.
    /// </summary>
    public class ProcessedJobApplyDto
    {
        public string JobId { get; set; }
        public int Token { get; set; }
        /// <summary>The job as saved at <see cref="Token"/>; the artifacts were made from its elevations.</summary>
        public Job Job { get; set; }
        public List<ProcessedElevationArtifactsDto> ElevationArtifacts { get; set; } = new();
        public List<ProcessedJobAlertDto> Alerts { get; set; } = new();
        /// <summary>Null when the server did not optimize; the client then optimizes locally.</summary>
        public List<StockListItem> StockList { get; set; }
    }

    /// <summary>What processing produced for one elevation.</summary>
    public class ProcessedElevationArtifactsDto
    {
        public string ElevationId { get; set; }
        /// <summary>Null when the server sent none; the client then generates it.</summary>
        public ElevationMetadata Metadata { get; set; }
        public int Joints { get; set; }
        public List<CutListItem> CutList { get; set; } = new();
        public List<CutListItem> GeneratedCutListItems { get; set; } = new();
        public List<MiscPartListItem> GeneratedMiscPartListItems { get; set; } = new();
        public List<GlassCut> GlassCuts { get; set; } = new();
        public List<GlassCut> GeneratedGlassCuts { get; set; } = new();
        public List<OperableWindowItem> GeneratedOperableWindows { get; set; } = new();
        public ElevationLaborSummary LaborSummary { get; set; }
    }

    /// <summary>A job alert as the server reports it (severity by name).</summary>
    public class ProcessedJobAlertDto
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string Resolution { get; set; }
        public string Severity { get; set; }
        public string ElevationId { get; set; }
        public string Distinction { get; set; }
    }

    /// <summary>The JSON form of the processed overlay.</summary>
    public static class ProcessedJobJson
    {
        private static readonly JsonSerializerSettings Settings = new()
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            ContractResolver = new OverlayContractResolver(),
            // The job and the items that carry elevations hold commands, assemblies and parts by their base types.
            Converters = FendeVio.Models.Json.JsonSettings.CreateJsonSettings().Converters,
        };

        /// <summary>A cut list item has two constructors; the overlay's items are made with (part number, elevation, label).</summary>
        private sealed class OverlayContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override Newtonsoft.Json.Serialization.JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (objectType == typeof(CutListItem))
                {
                    var constructor = typeof(CutListItem).GetConstructor(new[] { typeof(string), typeof(string), typeof(string) })!;
                    contract.OverrideCreator = args => constructor.Invoke(args);
                    contract.CreatorParameters.Clear();
                    foreach (var parameter in CreateConstructorParameters(constructor, contract.Properties))
                        contract.CreatorParameters.Add(parameter);
                }
                return contract;
            }
        }

        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        public static string Serialize<T>(T value) => JsonConvert.SerializeObject(value, Settings);
    }

    public static class ProcessedJobOverlayExtensions
    {
        /// <summary>
        /// Replaces the artifacts of every elevation the overlay names (elevations the cache does not
        /// hold are skipped), and the stock list when the overlay has one.
        /// </summary>
        public static void ApplyProcessedOverlay(this JobDataCache cache, ProcessedJobApplyDto overlay)
        {
            if (cache == null) throw new ArgumentNullException(nameof(cache));
            if (overlay == null) throw new ArgumentNullException(nameof(overlay));

            foreach (var artifacts in overlay.ElevationArtifacts)
            {
                if (artifacts?.ElevationId == null || !cache.Elevations.TryGetValue(artifacts.ElevationId, out var elevation))
                    continue;

                elevation.ClearMetadata();
                elevation.Metadata = artifacts.Metadata;
                elevation.Joints = artifacts.Joints;
                elevation.CutList.AddRange(artifacts.CutList ?? new());
                elevation.GeneratedCutListItems.AddRange(artifacts.GeneratedCutListItems ?? new());
                elevation.GeneratedMiscPartListItems.AddRange(artifacts.GeneratedMiscPartListItems ?? new());
                elevation.GlassCuts.AddRange(artifacts.GlassCuts ?? new());
                elevation.GeneratedGlassCuts.AddRange(artifacts.GeneratedGlassCuts ?? new());
                elevation.GeneratedOperableWindows.AddRange(artifacts.GeneratedOperableWindows ?? new());
                elevation.LaborSummary = artifacts.LaborSummary ?? new ElevationLaborSummary();
            }

            if (overlay.StockList != null)
                cache.StockList = overlay.StockList;
        }
    }
}
