using System.Threading.Tasks;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.UI.Main.Services;

/// <summary>
/// Call before the preview VM subscribes, as the note on the method explains.
/// </summary>
public interface IElevationImageCacheService
{
	/// <summary>
	/// Ensure proposal preview pixmaps needed for any valid Proposal detail drawing file are present on JobEntities. Idempotent — entities
	/// that already carry a productImageKey are skipped, so switching from one CadFile to another (or re-opening the preview
	/// window) is a no-op. This is intended with one explicit exception: If there is data in the RoamingDrawingSettings.productImageLightingsettings setting, it isn't applied retroactively. However, that's only for images that are rendered at high quality.
	///
	/// Must be called BEFORE the preview window's view model subscribes to PropertyChanging on the CadFile, because
	/// setting JobEntity.ProductImageKey synchronously raises DrawingSettings.OnPropertyChanged(this, "ImageInSystem"),
	/// which the downstream report-holder VM resolves to a forced Cosmos rebuild. Acting here makes the subsequent CadFile DrawingSettings writes see a single productImageKey per JobEntities instead of dozens.
	/// </summary>
	Task EnsureProposalImagesAsync(Job job, JobDataCache jobCache);
}
