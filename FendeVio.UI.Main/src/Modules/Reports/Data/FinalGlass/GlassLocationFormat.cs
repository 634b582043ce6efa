namespace FendeVio.Modules.Reports.Data.FinalGlass;

/// <summary>
/// Controls how the Location description is rendered on the Final Glass report (and on the
/// Glass-To-Order export). ElevationMarkAndLocation prepends the parent elevation's Mark — "3.1 (Typ, Int.,
/// 3'0" x 7'0" Opg. Hgt)" produces "402A(3.1): Typ, Int., 3'0" x 7'0" Opg. Hgt". ElevationMarkOnly drops the
/// paren and the location description — "402A-3.1".
///
/// Exposed as a ReportOption with SelectionValues rather than a bool so the Report Options window renders it
/// as a dropdown; a future third option could slot in without touching every call site.
/// </summary>
public enum GlassLocationFormat
{
	/// <summary>Default — "402A(3.1): Typ, Int., 3'0" x 7'0" Opg. Hgt".</summary>
	ElevationMarkAndLocation,

	/// <summary>Elevation Mark only — "402A-3.1". Location description is dropped.</summary>
	ElevationMarkOnly
}
