/*
 * Contract for refreshing a cover page designer and reloading its entities.
 */
namespace FendeVio.UI.Main.UI.CoverPage;

public interface ICoverPageDesignerProxy
{
	void Refresh();
	void ReloadEntities();
}
