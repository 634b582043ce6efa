using FendeVio.Models;
using FendeVio.Modules.Main.UI.Labor;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Maps the CosmosDB <c>cached-labor-configs</c> container onto the <see cref="LaborRulesetOption"/>
/// objects consumed by labor UI combo-boxes.
///
/// Decision rules applied by <see cref="BuildOptionsAsync"/>:
///
/// <list type="bullet">
/// <item>
/// SKIP if the configured-labor-set exists in the job's local JobLaborSettings.<br/>
/// <c>labor_configuration_id == job.SelectedLaborSettingsId</c> signals a re-bid: the job already owns this content (the post-migration copy, plus any subsequent user tweaks). We deliberately
/// show ONE entry for it (the local carrier entry) rather than a duplicate carrier alongside the job-local sibling. This holds even when the catalog hash has drifted, because the catalog side might have
/// been updated.
/// </item>
/// <item>
/// Native ruleset (shop config) configured labor sets must be applicable (i.e. <c>job.ShopId IN applicableShopIds</c>).
/// </item>
/// <item>
/// Adapted (Data-Transfer) configured labor sets need staleness annotations if local <c>content_sha256</c> differs from the catalog version.
/// </item>
/// </list>
/// </summary>
public interface ILaborRulesetOptionService
{
	/// <summary>
	/// Build ComboBox options for labor rulesets relevant to a job. Fetches job and reference data fresh to ensure consistency.
	/// </summary>
	Task<List<LaborRulesetOption>> BuildOptionsAsync(Job job);

	/// <summary>
	/// Record that a labor ruleset has been applied to a job. This can be called immediately after applying the job rules, without first saving and closing thie editor.
	/// </summary>
	void RecordApplied(string? laborConfigId);

	/// <summary>
	/// Last successfully-applied configured-labor-set id from this session, or <c>null</c> if none have been recorded.
	/// This can be used to later identify a ruleset even when the active job no longer has it.
	/// </summary>
	string? LastAppliedLaborConfigId { get; }
}
