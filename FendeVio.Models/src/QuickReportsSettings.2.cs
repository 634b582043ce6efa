/*
 * Holds favorite report ids and favorite item ids, each paired with a string-to-int order map; the
 * constructor creates all four collections empty, so none is null on a new instance.
 */
namespace FendeVio.Models;

public class QuickReportsSettings : MongoModel
{
	public QuickReportsSettings()
	{
		FavoriteReportIds = new List<int>();
		FavoriteReportOrder = new Dictionary<string, int>();
		FavoriteItemIds = new List<string>();
		FavoriteItemOrder = new Dictionary<string, int>();
	}

	public List<int> FavoriteReportIds { get; set; }
	public Dictionary<string, int> FavoriteReportOrder { get; set; }
	public List<string> FavoriteItemIds { get; set; }
	public Dictionary<string, int> FavoriteItemOrder { get; set; }
}
