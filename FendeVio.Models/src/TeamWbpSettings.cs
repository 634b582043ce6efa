/*
 * Team-level settings tied to one dataset: saw blade thickness, cut length additions, cut order
 * and handing, plus optional cover-page, glass colour, header, markup and drawing-profile lists.
 * DeepCopy makes a detached copy by JSON round trip.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Drawing;

namespace FendeVio.Models
{
    public class TeamWbpSettings : MongoModel
    {
        public TeamWbpSettings(string datasetId, double? sawBladeThickness = null)
        {
            DatasetId = datasetId;
            // Example: passing null or omitting the argument gives 0.125; passing 0.5 keeps 0.5.
            SawBladeThickness = sawBladeThickness == null ? 0.125 : (double)sawBladeThickness;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string? Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string DatasetId { get; set; }

        /// <summary>
        /// The Range attribute takes effect only where data-annotation validation runs; direct
        /// assignment is not checked.
        /// </summary>
        [Range(0.001f, 4.0)]
        public double SawBladeThickness { get; set; }

        public double LengthAddForRakedCuts { get; set; }

        public double LengthAddForArchedCuts { get; set; }

        public List<CoverPageProfile>? CoverPageProfiles { get; set; }

        public CutsInOrder CutOrder { get; set; }

        public bool CutOrderHasBeenSet { get; set; }

        public HandingConvention HandingConvention { get; set; }

        /// <summary>
        /// Omitted from BSON when null, as are the other nullable lists below marked the same way.
        /// </summary>
        [BsonIgnoreIfNull] 
        public Dictionary<string, Color>? PredefinedGlassTypeColors { get; set; }

        [BsonIgnoreIfNull] 
        public List<ReportHeaderLayout>? HeaderLayouts { get; set; }

        [BsonIgnoreIfNull]
        public List<MarkupConfiguration>? MarkupConfigurations { get; set; }

        /// <summary>
        /// ObjectId of the Contact from which cover page fields are pulled.
        /// </summary>
        [BsonIgnoreIfNull]
        [BsonRepresentation(BsonType.ObjectId)]
        public string? MyCompanyContactId { get; set; }

        /// <summary>
        /// Team-shareable drawing profiles.
        /// </summary>
        [BsonIgnoreIfNull]
        public List<RoamingDrawingSettings>? DrawingSettingsConfigurations { get; set; }

        public TeamWbpSettings DeepCopy()
        {
            // Camel-case names are used in both directions so the round trip matches; the
            // null-forgiving operator assumes deserialization returns an object.
            var settings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
            var json = JsonConvert.SerializeObject(this, settings);
            return JsonConvert.DeserializeObject<TeamWbpSettings>(json, settings)!;
        }

        /// <summary>The bulkhead filler rule new jobs of the team start with.</summary>
        public BulkheadFillerRuleSource BulkheadFillerRuleSource { get; set; }
    }
}
