/*
 * Holds four string properties for one detail: framing system name, file path, label and component
 * type name.
 */
namespace FendeVio.App.Services.ShopDrawings
{
    public class Detail
    {
        public string FramingSystemName { get; set; }
        public string FilePath { get; set; }
        public string Label { get; set; }
        public string ComponentTypeName { get; set; }
    }
}
