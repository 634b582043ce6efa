using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;
using FendeVio.CommonModels;

namespace FendeVio.Models
{
/// <summary>
/// A named set of default markup rates, tax rates, surcharge rates, and title-block
/// text stored once per team. Jobs reference a configuration by name to seed their
/// MarkupSummary; the markup editor can then overlay per-job values on top. Stored at
/// TeamWbp.markupConfigurations.
/// </summary>
[BsonIgnoreExtraElements]
public class MarkupConfiguration
{
	public string Name { get; set; } = "";

	public bool IsDefault { get; set; }

	public decimal MaterialTax { get; set; }

	public decimal OutsideCostsTax { get; set; }

	public decimal LaborTax { get; set; }

	public decimal SurchargeTax { get; set; }

	public decimal MetalAndMiscMarkupRate { get; set; }

	public decimal GlassMarkupRate { get; set; }

	public decimal OutsideCostsMarkupRate { get; set; }

	public decimal LaborMarkupRate { get; set; }

	public decimal MetalSurchargeRate { get; set; }

	public decimal GlassSurchargeRate { get; set; }

	[BsonIgnoreIfNull]
	public bool? MarkupIsTaxed { get; set; }

	[BsonIgnoreIfNull]
	public bool? SurchargesAreMarkedUp { get; set; }

	public string Notes { get; set; }

	public string Exclusions { get; set; }

	public string SectionsBid { get; set; }

	public string CompanyName { get; set; }

	public string EstimatorName { get; set; }

	public string Address1 { get; set; }

	public string Address2 { get; set; }

	public string City { get; set; }

	public string Phone { get; set; }

	public string EstimatorEmail { get; set; }

	public string ContractorCompanyName { get; set; }

	public string ContractorName { get; set; }

	public string ContractorAddress1 { get; set; }

	public string ContractorAddress2 { get; set; }

	public string ContractorCity { get; set; }

	public string ContractorPhone { get; set; }

	public string ContractorEmail { get; set; }

	public List<MarkupAdjustmentLine> AdjustmentLines { get; set; } = new List<MarkupAdjustmentLine>();

	[BsonIgnore]
	public string DisplayName => IsDefault ? Name + " (Default)" : Name;
}

/// <summary>
/// Helpers for the team wbp markup configurations collection.
/// </summary>
public static class MarkupConfigurationDefaults
{
	public const string SeededDefaultName = "Default";

	/// <summary>
	/// Ensures the team has exactly one default configuration. If the collection is empty,
	/// a configuration named "Default" is created from the supplied fallback values
	/// (typically the field defaults already on TeamWbpSettings, mirrored into a
	/// MarkupSummary). Returns true if the team needed seeding.
	/// </summary>
	public static bool EnsureSeeded(TeamWbpSettings team, MarkupDefaults fallback)
	{
		if(team is null)
		{
			throw new ArgumentNullException(nameof(team));
		}

		// A team loaded without the collection gets an empty list first, so the checks below never
		// hit null.
		team.MarkupConfigurations ??= new List<MarkupConfiguration>();

		// An existing collection is never reseeded, only normalised to a single default.
		if(team.MarkupConfigurations.Count > 0)
		{
			EnsureSingleDefault(team.MarkupConfigurations);
			return false;
		}

		// A null fallback still seeds, with every MarkupDefaults field at its own default.
		MarkupConfiguration seed = FromMarkupDefaults(fallback ?? new MarkupDefaults(), SeededDefaultName, isDefault: true);
		team.MarkupConfigurations.Add(seed);
		return true;
	}

	/// <summary>
	/// Guarantees exactly one entry has IsDefault = true. If none do, the first is promoted.
	/// If multiple do, only the first is left as default.
	/// </summary>
	public static void EnsureSingleDefault(IList<MarkupConfiguration> configurations)
	{
		if(configurations is null || configurations.Count == 0)
		{
			return;
		}

		// Captured before the flags are cleared below, so the first flagged entry can still be
		// found and restored.
		List<MarkupConfiguration> defaults = configurations.Where(c => c.IsDefault).ToList();

		// Exactly one default already present leaves the list untouched.
		if(defaults.Count == 1)
		{
			return;
		}

		foreach(MarkupConfiguration config in configurations)
		{
			config.IsDefault = false;
		}

		// With two or more flagged, the earliest in list order wins; with none flagged, index 0 is
		// promoted.
		MarkupConfiguration promoted = defaults.FirstOrDefault() ?? configurations[0];
		promoted.IsDefault = true;
	}

	/// <summary>
	/// Returns the team default configuration, or the first one when none is flagged as default.
	/// </summary>
	public static MarkupConfiguration GetDefault(TeamWbpSettings team)
	{
		// Throws rather than returning null, so callers must seed the team first.
		if(team?.MarkupConfigurations == null || team.MarkupConfigurations.Count == 0)
		{
			throw new InvalidOperationException("Team markup configurations have not been seeded.");
		}

		// Falls back to the first entry if the flags were never normalised.
		return team.MarkupConfigurations.FirstOrDefault(c => c.IsDefault)
				?? team.MarkupConfigurations[0];
	}

	/// <summary>
	/// Projects a flat MarkupDefaults value (already on TeamWbpSettings) into a new
	/// MarkupConfiguration. Used to seed the default on first use and to migrate legacy data.
	/// </summary>
	public static MarkupConfiguration FromMarkupDefaults(MarkupDefaults defaults, string name, bool isDefault)
	{
		// Null is treated as all-default values instead of throwing, unlike FromSummary and
		// ApplyTo.
		if(defaults == null)
		{
			defaults = new MarkupDefaults();
		}

		// MarkupIsTaxed and SurchargesAreMarkedUp are not set here and stay null, so they are left
		// out of the stored document.
		return new MarkupConfiguration()
		{
			Name = name,
			IsDefault = isDefault,
			MaterialTax = defaults.MaterialTax,
			OutsideCostsTax = defaults.OutsideCostsTax,
			LaborTax = defaults.LaborTax,
			SurchargeTax = defaults.SurchargeTax,
			MetalAndMiscMarkupRate = defaults.MetalAndMiscMarkupRate,
			GlassMarkupRate = defaults.GlassMarkupRate,
			OutsideCostsMarkupRate = defaults.OutsideCostsMarkupRate,
			LaborMarkupRate = defaults.LaborMarkupRate,
			MetalSurchargeRate = defaults.MetalSurchargeRate,
			GlassSurchargeRate = defaults.GlassSurchargeRate,
			Notes = defaults.Notes,
			Exclusions = defaults.Exclusions,
			SectionsBid = defaults.SectionsBid,
			CompanyName = defaults.CompanyName,
			EstimatorName = defaults.EstimatorName,
			Address1 = defaults.Address1,
			Address2 = defaults.Address2,
			City = defaults.City,
			Phone = defaults.Phone,
			EstimatorEmail = defaults.EstimatorEmail,
			ContractorCompanyName = defaults.ContractorCompanyName,
			ContractorName = defaults.ContractorName,
			ContractorAddress1 = defaults.ContractorAddress1,
			ContractorAddress2 = defaults.ContractorAddress2,
			ContractorCity = defaults.ContractorCity,
			ContractorPhone = defaults.ContractorPhone,
			ContractorEmail = defaults.ContractorEmail,
			AdjustmentLines = new List<MarkupAdjustmentLine>()
		};
	}

	/// <summary>
	/// Projects a per-job MarkupSummary into a new MarkupConfiguration. Single-line legacy
	/// Address/ContractorAddress strings are split on newlines into the multi-line model.
	/// </summary>
	public static MarkupConfiguration FromSummary(MarkupSummary summary, string name, bool isDefault)
	{
		if(summary is null)
		{
			throw new ArgumentNullException(nameof(summary));
		}

		(string address1, string address2, string city) = SplitAddress(summary.Address);
		(string contractorAddress1, string contractorAddress2, string contractorCity) = SplitAddress(summary.ContractorAddress);

		// Adjustment lines are deep copied so later edits to the job summary cannot change the
		// saved configuration.
		return new MarkupConfiguration()
		{
			Name = name,
			IsDefault = isDefault,
			MaterialTax = summary.MaterialTaxRate,
			OutsideCostsTax = summary.OutsideCostsTaxRate,
			LaborTax = summary.LaborTaxRate,
			SurchargeTax = summary.SurchargeTaxRate,
			MetalAndMiscMarkupRate = summary.MetalAndMiscMarkupRate,
			GlassMarkupRate = summary.GlassMarkupRate,
			OutsideCostsMarkupRate = summary.OutsideCostsMarkupRate,
			LaborMarkupRate = summary.LaborMarkupRate,
			MetalSurchargeRate = summary.MetalSurchargeRate,
			GlassSurchargeRate = summary.GlassSurchargeRate,
			MarkupIsTaxed = summary.MarkupIsTaxed,
			SurchargesAreMarkedUp = summary.SurchargesAreMarkedUp,
			Notes = summary.Notes,
			Exclusions = summary.Exclusions,
			SectionsBid = summary.SectionsBid,
			CompanyName = summary.CompanyName,
			EstimatorName = summary.EstimatorName,
			Address1 = address1,
			Address2 = address2,
			City = city,
			Phone = summary.Phone,
			EstimatorEmail = summary.EstimatorEmail,
			ContractorCompanyName = summary.ContractorCompanyName,
			ContractorName = summary.ContractorName,
			ContractorAddress1 = contractorAddress1,
			ContractorAddress2 = contractorAddress2,
			ContractorCity = contractorCity,
			ContractorPhone = summary.ContractorPhone,
			ContractorEmail = summary.ContractorEmail,
			AdjustmentLines = CloneLines(summary.AdjustmentLines)
		};
	}

	/// <summary>
	/// Overlays a configuration onto an existing MarkupSummary. Title-block fields and
	/// numeric defaults are copied; the adjustment lines are replaced with deep copies.
	/// </summary>
	public static void ApplyTo(MarkupConfiguration configuration, MarkupSummary summary)
	{
		if(configuration is null)
		{
			throw new ArgumentNullException(nameof(configuration));
		}

		if(summary is null)
		{
			throw new ArgumentNullException(nameof(summary));
		}

		// Every field is overwritten, including with nulls, so any per-job value on the summary is
		// replaced.
		summary.MaterialTaxRate = configuration.MaterialTax;
		summary.OutsideCostsTaxRate = configuration.OutsideCostsTax;
		summary.LaborTaxRate = configuration.LaborTax;
		summary.SurchargeTaxRate = configuration.SurchargeTax;
		summary.MetalAndMiscMarkupRate = configuration.MetalAndMiscMarkupRate;
		summary.GlassMarkupRate = configuration.GlassMarkupRate;
		summary.OutsideCostsMarkupRate = configuration.OutsideCostsMarkupRate;
		summary.LaborMarkupRate = configuration.LaborMarkupRate;
		summary.MetalSurchargeRate = configuration.MetalSurchargeRate;
		summary.GlassSurchargeRate = configuration.GlassSurchargeRate;
		summary.MarkupIsTaxed = configuration.MarkupIsTaxed;
		summary.SurchargesAreMarkedUp = configuration.SurchargesAreMarkedUp;
		summary.Notes = configuration.Notes;
		summary.Exclusions = configuration.Exclusions;
		summary.SectionsBid = configuration.SectionsBid;
		summary.CompanyName = configuration.CompanyName;
		summary.EstimatorName = configuration.EstimatorName;
		// The three address fields collapse into one CRLF-joined string; a blank line is dropped,
		// not kept as an empty row.
		summary.Address = JoinAddress(configuration.Address1, configuration.Address2, configuration.City);
		summary.Phone = configuration.Phone;
		summary.EstimatorEmail = configuration.EstimatorEmail;
		summary.ContractorCompanyName = configuration.ContractorCompanyName;
		summary.ContractorName = configuration.ContractorName;
		summary.ContractorAddress = JoinAddress(configuration.ContractorAddress1, configuration.ContractorAddress2, configuration.ContractorCity);
		summary.ContractorPhone = configuration.ContractorPhone;
		summary.ContractorEmail = configuration.ContractorEmail;
		// Copies keep the team configuration and the job from sharing line objects.
		summary.AdjustmentLines = CloneLines(configuration.AdjustmentLines);
	}

	/// <summary>
	/// Builds a fresh MarkupSummary for a newly created job. Call with the team default
	/// configuration to seed the markup editor before saving.
	/// </summary>
	public static MarkupSummary CreateForNewJob(MarkupConfiguration configuration, string companyName)
	{
		MarkupSummary summary = new MarkupSummary()
		{
			Title = "Job Estimate"
		};

		// A null configuration throws here from ApplyTo.
		ApplyTo(configuration, summary);
		// Set after ApplyTo on purpose, so the caller's company name replaces the configuration's.
		summary.CompanyName = companyName;
		return summary;
	}

	public static MarkupDefaults ToMarkupDefaults(MarkupConfiguration configuration)
	{
		if(configuration is null)
		{
			throw new ArgumentNullException(nameof(configuration));
		}

		// MarkupIsTaxed, SurchargesAreMarkedUp and AdjustmentLines have no counterpart here and
		// are dropped.
		return new MarkupDefaults()
		{
			MaterialTax = configuration.MaterialTax,
			OutsideCostsTax = configuration.OutsideCostsTax,
			LaborTax = configuration.LaborTax,
			SurchargeTax = configuration.SurchargeTax,
			MetalAndMiscMarkupRate = configuration.MetalAndMiscMarkupRate,
			GlassMarkupRate = configuration.GlassMarkupRate,
			OutsideCostsMarkupRate = configuration.OutsideCostsMarkupRate,
			LaborMarkupRate = configuration.LaborMarkupRate,
			MetalSurchargeRate = configuration.MetalSurchargeRate,
			GlassSurchargeRate = configuration.GlassSurchargeRate,
			Notes = configuration.Notes,
			Exclusions = configuration.Exclusions,
			SectionsBid = configuration.SectionsBid,
			CompanyName = configuration.CompanyName,
			EstimatorName = configuration.EstimatorName,
			Address1 = configuration.Address1,
			Address2 = configuration.Address2,
			City = configuration.City,
			Phone = configuration.Phone,
			EstimatorEmail = configuration.EstimatorEmail,
			ContractorCompanyName = configuration.ContractorCompanyName,
			ContractorName = configuration.ContractorName,
			ContractorAddress1 = configuration.ContractorAddress1,
			ContractorAddress2 = configuration.ContractorAddress2,
			ContractorCity = configuration.ContractorCity,
			ContractorPhone = configuration.ContractorPhone,
			ContractorEmail = configuration.ContractorEmail
		};
	}

	/// <summary>
	/// Splits a newline-delimited address into line1/line2/city. Lines beyond the third are
	/// joined into city to avoid data loss on previously free-form addresses.
	/// </summary>
	public static (string line1, string line2, string city) SplitAddress(string address)
	{
		if(string.IsNullOrEmpty(address))
		{
			return (null, null, null);
		}

		// Both CRLF and LF are accepted; a lone CR is not a separator.
		string[] parts = address.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None);
		// Blank or whitespace-only lines come back as null, not as empty strings.
		string line1 = parts.Length >= 1 ? NullIfEmpty(parts[0]) : null;
		string line2 = parts.Length >= 2 ? NullIfEmpty(parts[1]) : null;
		// Example: "A\nB\nC\nD" yields ("A", "B", "C, D"), so the extra lines are joined into city
		// rather than lost.
		string city = parts.Length >= 3
			? NullIfEmpty(string.Join(", ", parts.Skip(2)))
			: null;
		return (line1, line2, city);
	}

	public static string JoinAddress(string line1, string line2, string city)
	{
		// Null and whitespace entries are skipped, so ("A", null, "C") joins to "A\r\nC".
		IEnumerable<string> candidates = new[] { line1, line2, city }
			.Where(s => !string.IsNullOrWhiteSpace(s));
		string joined = string.Join("\r\n", candidates);
		// All-blank input gives null, matching what SplitAddress returns for an empty address.
		return joined.Length == 0 ? null : joined;
	}

	private static List<MarkupAdjustmentLine> CloneLines(IEnumerable<MarkupAdjustmentLine> lines)
	{
		List<MarkupAdjustmentLine> results = new List<MarkupAdjustmentLine>();

		if(lines == null)
		{
			return results;
		}

		foreach(MarkupAdjustmentLine line in lines)
		{
			// Null entries are dropped, so the copy can be shorter than the source.
			if(line == null)
			{
				continue;
			}

			results.Add(line.DeepCopy());
		}

		return results;
	}

	private static string NullIfEmpty(string value)
	{
		return string.IsNullOrWhiteSpace(value) ? null : value;
	}
}
}
