/*
 * Wraps an assembly model of type T for data binding. Each property reads from and writes to the
 * model through SetModelProperty, and setters also notify the derived flags that depend on them.
 * The constructor builds part view models for the three part lists by matching part numbers
 * against a given part catalog, and it makes sure the model has a splice configuration.
 * UpdateModel copies edited part lists back into the model, so it must run before the model is
 * used after edits. Validation runs the injected FluentValidation validator with the "default"
 * rule set plus a "Metric" or "Imperial" rule set.
 */
using FluentValidation;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Assemblies
{
	public abstract class AssemblyViewModelBase<T> : ValidatableObservable, IAssemblyViewModel where T : AssemblyBase
	{
		/// <summary>
		/// The model holds all property values; the view model keeps only the part collections and
		/// the metric flag apart from it.
		/// </summary>
		protected T _model;

		public abstract bool IsFramingSystemAssembly { get; }

		public ObservableCollection<EnumItem> MemberTypes { get; } = new ObservableCollection<EnumItem>();

		protected AssemblyViewModelBase(T assembly, IValidator<T> validator, bool isMetric, IEnumerable<Part> parts)
		{
			_model = assembly;
			Validator = validator;
			IsMetric = isMetric;

			// Each assembly part is paired with the first catalog part that has the same
			// PartNumber, or with null if none matches.
			AssemblyParts = new ObservableCollection<AssemblyPartViewModel>(assembly.AssemblyParts.Select(ap => new AssemblyPartViewModel(ap, parts.FirstOrDefault(x => x.PartNumber == ap.PartNumber), IsMetric)));
			SplicedParts = new ObservableCollection<AssemblyPartViewModel>(assembly.SpliceParts.Select(ap => new AssemblyPartViewModel(ap, parts.FirstOrDefault(x => x.PartNumber == ap.PartNumber), IsMetric)));
			EndDamParts = new ObservableCollection<AssemblyPartViewModel>(assembly.EndDamParts.Select(ap => new AssemblyPartViewModel(ap, parts.FirstOrDefault(x => x.PartNumber == ap.PartNumber), IsMetric)));
			// After this step the model and the view model share one non-null splice
			// configuration.
			if (assembly.SpliceConfigurationModel == null)
			{
				SpliceConfigurationModel = assembly.SpliceConfigurationModel = new SpliceConfigurationModel();
			}
			else
			{
				SpliceConfigurationModel = assembly.SpliceConfigurationModel;
			}

			// Populate the list of Member Types
			MemberTypes.Clear();
			// Keeps only MemberType values whose numeric value is at most FC, so the order of the
			// enum's declaration decides which values appear.
			foreach (var item in EnumExtensions.ToList(typeof(MemberType)).Where(v => (MemberType)v.Value <= MemberType.FC))
			{
				MemberTypes.Add(item);
			}
		}

		public T Model
		{
			get => _model;
			set => _model = value;
		}

		public string Id
		{
			get => Model.Id;
			set => SetModelProperty(() => Model.Id, x => Model.Id = x, value);
		}

		public AssemblyType Type
		{
			get => Model.Type;
			set => SetModelProperty(() => Model.Type, x => Model.Type = x, value);
		}

		public int Order
		{
			get => Model.Order;
			set
			{
				SetModelProperty(() => Model.Order, x => Model.Order = x, value);
				// IsDefault is computed from Order, so it must be re-announced whenever Order is
				// set.
				RaisePropertyChanged(nameof(IsDefault));
			}
		}

		public string Name
		{
			get => Model.Name;
			set => SetModelProperty(() => Model.Name, x => Model.Name = x, value);
		}

		public FendeVioResourceName DetailFilePath
		{
			get => Model.DetailFilePath;
			set => SetModelProperty(() => Model.DetailFilePath, x => Model.DetailFilePath = x, value);
		}

		public string DetailLabel
		{
			get => Model.DetailLabel;
			set => SetModelProperty(() => Model.DetailLabel, x => Model.DetailLabel = x, value);
		}

		public string GlassStopAssemblyId
		{
			get => Model.GlassStopAssemblyId;
			set
			{
				// The two visibility flags depend on this id and are re-announced only when the
				// setter reports a change.
				if (SetModelProperty(() => Model.GlassStopAssemblyId, x => Model.GlassStopAssemblyId = x, value))
				{
					RaisePropertyChanged(nameof(ShowGlassStopSide));
					RaisePropertyChanged(nameof(ShowSecondaryGlassStop));
				}
			}
		}

		public GlassStopSide GlassStopSide
		{
			get => Model.GlassStopSide;
			set
			{
				if (SetModelProperty(() => Model.GlassStopSide, x => Model.GlassStopSide = x, value))
				{
					RaisePropertyChanged(nameof(ShowSecondaryGlassStop));
				}
			}
		}

		public string SecondaryGlassStopAssemblyId
		{
			get => Model.SecondaryGlassStopAssemblyId;
			set => SetModelProperty(() => Model.SecondaryGlassStopAssemblyId, x => Model.SecondaryGlassStopAssemblyId = x, value);
		}

		public ContinuousType? ContinuousType
		{
			get => Model.ContinuousType;
			set
			{
				if (SetModelProperty(() => Model.ContinuousType, x => Model.ContinuousType = x, value))
				{
					RaisePropertyChanged(nameof(HorizontalsContinuousIsChecked));
					RaisePropertyChanged(nameof(VerticalsContinuousIsChecked));
				}
			}
		}

		public bool IsStopAssembly => Type == AssemblyType.StopAssembly;

		/// <summary>
		/// This flag and the one below behave like a radio pair. Setting either one to false is
		/// ignored, so unchecking one button cannot overwrite the value written by checking the
		/// other.
		/// </summary>
		public bool HorizontalsContinuousIsChecked
		{
			get => Model.ContinuousType == FendeVio.Models.ContinuousType.Horizontal;
			set
			{
				if (!value)
				{
					return;
				}

				ContinuousType = FendeVio.Models.ContinuousType.Horizontal;
			}
		}

		public bool VerticalsContinuousIsChecked
		{
			// This is true for any value other than Horizontal, including null. An unset
			// ContinuousType therefore shows as vertical until a button writes a value.
			get => Model.ContinuousType != FendeVio.Models.ContinuousType.Horizontal;
			set
			{
				if (!value)
				{
					return;
				}

				ContinuousType = FendeVio.Models.ContinuousType.Vertical;
			}
		}

		/// <summary>
		/// A new list is built on every read. It starts with default(GlassStopSide), then adds Left
		/// and Right for vertical assemblies, or Exterior and Interior for every other model type.
		/// </summary>
		public IReadOnlyList<EnumerationMember> GlassStopSideOptions
		{
			get
			{
				var values = new List<GlassStopSide>
				{
					default(GlassStopSide),
				};

				if (Model is VerticalAssembly)
				{
					values.Add(GlassStopSide.Left);
					values.Add(GlassStopSide.Right);
				}
				else
				{
					values.Add(GlassStopSide.Exterior);
					values.Add(GlassStopSide.Interior);
				}

				return
					values
						.Select(s => new EnumerationMember { Value = s, Description = s.GetDescription() })
						.ToList();
			}
		}

		private bool IsIntermediateMullion => ((Type == AssemblyType.HorizontalIntermediateMullion) || (Type == AssemblyType.VerticalIntermediateMullion));

		public bool ShowGlassStopSide => IsIntermediateMullion && !string.IsNullOrEmpty(GlassStopAssemblyId);

		/// <summary>
		/// For example, an intermediate mullion with a glass stop id and side None shows the side
		/// picker but not the secondary glass stop.
		/// </summary>
		public bool ShowSecondaryGlassStop => ShowGlassStopSide && GlassStopSide != GlassStopSide.None;

		public SpliceConfigurationModel SpliceConfigurationModel
		{
			get => Model.SpliceConfigurationModel;
			set => SetModelProperty(() => Model.SpliceConfigurationModel, x => Model.SpliceConfigurationModel = x, value);
		}

		public bool IsDefault
		{
			// An assembly counts as the default only when its Order is 0.
			get => Order == 0 ? true : false;
		}

		public ObservableCollection<AssemblyPartViewModel> AssemblyParts { get; set; }

		public ObservableCollection<AssemblyPartViewModel> SplicedParts { get; set; }

		public ObservableCollection<AssemblyPartViewModel> EndDamParts { get; set; }

		public double? AddLengthForEndDams
		{
			// Non-receptor assemblies read as null, and the setter ignores them.
			get => IsReceptorAssembly ? (Model as ReceptorAssembly)?.AddLengthForEndDams : default;
			set
			{
				if (IsReceptorAssembly && Model is ReceptorAssembly receptor)
				{
					SetModelProperty(() => receptor.AddLengthForEndDams, x => receptor.AddLengthForEndDams = x, value);
				}
			}
		}

		public bool IsReceptorAssembly => this.Type == (AssemblyType.ContiguousReceptor) || this.Type == (AssemblyType.CurtainWallReceptor);

		public void UpdateModel()
		{
			// New lists are built from the current view-model collections. Parts added or removed
			// in the UI reach the model only through this call.
			Model.AssemblyParts = new List<AssemblyPart>(AssemblyParts.Select(ap => ap.Model));
			Model.SpliceParts = new List<AssemblyPart>(SplicedParts.Select(ap => ap.Model));
			Model.EndDamParts = new List<AssemblyPart>(EndDamParts.Select(ap => ap.Model));
			Model.SpliceConfigurationModel = SpliceConfigurationModel;
		}

		protected IValidator<T> Validator { get; set; }

		public bool IsMetric { get; set; }

		/// <summary>
		/// The explicit interface member exposes the typed model as AssemblyBase to callers that
		/// use IAssemblyViewModel.
		/// </summary>
		AssemblyBase IAssemblyViewModel.Model => Model;

		#region Validation

		protected override ValidationResult ValidateProperty(string propertyName)
		{
			// IsMetric is settable, so changing it switches which measurement rule set the next
			// validation uses.
			string measurementValidation = IsMetric ? "Metric" : "Imperial";
			// Only rules for the named property, and only those in the two named rule sets, are
			// evaluated.
			return Validator.Validate(Model, options => options.IncludeProperties(propertyName).IncludeRuleSets("default", measurementValidation));
		}

		protected override ValidationResult ValidateObject()
		{
			string measurementValidation = IsMetric ? "Metric" : "Imperial";
			return Validator.Validate(Model, options => options.IncludeRuleSets("default", measurementValidation));
		}

		#endregion
	}
}
