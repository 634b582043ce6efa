/*
 * Holds a flat set of text values, each kept in a private backing field behind a public get/set
 * property with no other logic. Many entries come in pairs: a caption property ending in Header
 * and its body text, such as FrameScheduleHeader and FrameSchedule. The rest are single values
 * such as Architect, DrawnBy and ProjectNumber. Nothing is validated or derived, so every value
 * starts as null and reads back exactly as it was last assigned.
 */
using System;
using System.Diagnostics;

namespace FendeVioCore
{
	public class CoverPageInfo
	{
		#region Properties

		/// <summary>
		/// Every backing field is marked DebuggerBrowsable Never, so debugger windows list only the
		/// matching property and no value appears twice.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _ProjectNameHeader1;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _ProjectNameHeader2;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _ProjectAddressHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _GlassShopHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _FrameScheduleHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _FrameSchedule;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _DoorScheduleHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _DoorSchedule;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _GlassScheduleHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _GlassSchedule;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _ContractorNotesHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _ContractorNotes;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _LegendsHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _Legends;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _IndexHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _Index;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _MiscNotesHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _MiscNotes;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _Architect;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _GeneralContractor;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _DrawnBy;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _RevisionDate;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _NumberOfSheets;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _TheDate;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _GlazingContractor;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _ProjectNumber;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _Project;

		/// <summary>
		/// ProjectNameHeader1, ProjectNameHeader2, ProjectAddressHeader and GlassShopHeader have no
		/// body counterpart, unlike the Header properties from FrameScheduleHeader onward.
		/// </summary>
		public string ProjectNameHeader1
		{
			get	=> _ProjectNameHeader1;
			set => _ProjectNameHeader1 = value;
		}

		public string ProjectNameHeader2
		{
			get => _ProjectNameHeader2;
			set => _ProjectNameHeader2 = value;
		}

		public string ProjectAddressHeader
		{
			get => _ProjectAddressHeader;
			set => _ProjectAddressHeader = value;
		}

		public string GlassShopHeader
		{
			get => _GlassShopHeader;
			set => _GlassShopHeader = value;
		}

		/// <summary>
		/// The schedule, notes, legends and index sections are pairs: the Header property holds the
		/// caption and the property without that suffix holds the text. Setting one leaves the
		/// other unchanged.
		/// </summary>
		public string FrameScheduleHeader
		{
			get => _FrameScheduleHeader;
			set => _FrameScheduleHeader = value;
		}

		public string FrameSchedule
		{
			get => _FrameSchedule;
			set => _FrameSchedule = value;
		}

		public string DoorScheduleHeader
		{
			get => _DoorScheduleHeader;
			set => _DoorScheduleHeader = value;
		}

		public string DoorSchedule
		{
			get => _DoorSchedule;
			set => _DoorSchedule = value;
		}

		public string GlassScheduleHeader
		{
			get => _GlassScheduleHeader;
			set => _GlassScheduleHeader = value;
		}

		public string GlassSchedule
		{
			get => _GlassSchedule;
			set => _GlassSchedule = value;
		}

		public string ContractorNotesHeader
		{
			get => _ContractorNotesHeader;
			set => _ContractorNotesHeader = value;
		}

		public string ContractorNotes
		{
			get => _ContractorNotes;
			set => _ContractorNotes = value;
		}

		public string LegendsHeader
		{
			get => _LegendsHeader;
			set => _LegendsHeader = value;
		}

		public string Legends
		{
			get => _Legends;
			set => _Legends = value;
		}

		public string IndexHeader
		{
			get => _IndexHeader;
			set => _IndexHeader = value;
		}

		public string Index
		{
			get => _Index;
			set => _Index = value;
		}

		public string MiscNotesHeader
		{
			get => _MiscNotesHeader;
			set => _MiscNotesHeader = value;
		}

		public string MiscNotes
		{
			get => _MiscNotes;
			set => _MiscNotes = value;
		}

		public string Architect
		{
			get => _Architect;
			set => _Architect = value;
		}

		public string GeneralContractor
		{
			get => _GeneralContractor;
			set => _GeneralContractor = value;
		}

		public string DrawnBy
		{
			get => _DrawnBy;
			set => _DrawnBy = value;
		}

		/// <summary>
		/// RevisionDate is a plain string, so no date is parsed or formatted here; whatever format
		/// the caller uses, including empty or malformed text, is kept as is.
		/// </summary>
		public string RevisionDate
		{
			get => _RevisionDate;
			set => _RevisionDate = value;
		}

		/// <summary>
		/// NumberOfSheets is also text rather than a number, so a value such as "12" is stored
		/// unchanged and nothing checks that it is numeric or positive.
		/// </summary>
		public string NumberOfSheets
		{
			get => _NumberOfSheets;
			set => _NumberOfSheets = value;
		}

		/// <summary>
		/// TheDate is independent of RevisionDate; changing one does not update the other.
		/// </summary>
		public string TheDate
		{
			get => _TheDate;
			set => _TheDate = value;
		}

		public string GlazingContractor
		{
			get => _GlazingContractor;
			set => _GlazingContractor = value;
		}

		public string ProjectNumber
		{
			get => _ProjectNumber;
			set => _ProjectNumber = value;
		}

		/// <summary>
		/// Project and ProjectNumber are separate fields, and neither is filled from the other.
		/// </summary>
		public string Project
		{
			get => _Project;
			set => _Project = value;
		}
		#endregion
	}
}
