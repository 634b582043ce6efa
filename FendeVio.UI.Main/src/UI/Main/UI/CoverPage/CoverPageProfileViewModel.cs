/*
 * Holds one cover page profile for editing: its name, attributes, image mappings, template bytes
 * and print settings. Two constructors build it from stored profiles, one from a single profile
 * and one that merges an incoming profile with an existing one. Setting SelectedPrinter reloads
 * the paper sizes and picks a default, so the constructors choose the printer before the paper
 * size. Attribute text edits and top margin changes call back into the designer proxy, ToModel
 * converts back to a CoverPageProfile, and DeepCopy round-trips that model through JSON.
 */
using ValvoTec.Controls;
using CalvaVex.MVVM;
using Newtonsoft.Json;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.ShopDrawings;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.UI.Main.UI.CoverPage
{
	public class CoverPageProfileViewModel : BindableBase
	{
		/// <summary>
		/// Job given to the constructors, used when image mappings are added to offer the job's
		/// title block images, and handed on by DeepCopy.
		/// </summary>
		Job _job;
		/// <summary>
		/// Assigned in the constructors after attributes and image mappings are built, and may be
		/// null (DeepCopy passes null), so every use goes through a null-conditional call.
		/// </summary>
		public readonly ICoverPageDesignerProxy CoverPageDesignerProxy;
		string name;
		public string Name 
		{
			get => name;
			set 
			{
				SetProperty(ref name, value);
			}
		}
		public string FileName { get; internal set; }
		public byte[] CoverPageTemplateBytes { get; internal set; }
		ObservableCollection<CoverPageAttributeViewModel> _attributes;
		public ObservableCollection<CoverPageAttributeViewModel> Attributes 
		{ 
			get => _attributes;
			set => SetProperty(ref _attributes, value);
		}

		ObservableCollection<ImageMapViewModel> _imageMapping;

		/// <summary>
		/// The setter moves the CollectionChanged handler from the old collection to the new one,
		/// so only the current collection is watched and only items added after assignment reach
		/// the handler.
		/// </summary>
		public ObservableCollection<ImageMapViewModel> ImageMapping
		{
			get => _imageMapping;
			set
			{
				if (_imageMapping != null)
				{
					_imageMapping.CollectionChanged -= ImageMapping_CollectionChanged;
				}
				SetProperty(ref _imageMapping, value);
				if (_imageMapping != null)
				{
					_imageMapping.CollectionChanged += ImageMapping_CollectionChanged;
				}
			}
		}

		string _selectedPrinter;
		[JsonIgnore]
		List<string> _installedPrinters;
		public List<PaperOrientations> Orientations { get; set; } = new List<PaperOrientations> { PaperOrientations.Landscape, PaperOrientations.Portrait };

		/// <summary>
		/// Titles taken from the existing profile by the merging constructor; every other title
		/// comes from the incoming profile. Matching is exact, case-sensitive string equality.
		/// </summary>
		public static List<string> JobSpecificAttributes = new List<string> { "JOB NAME", "VENDOR NAME", "FRAME SCHEDULE", "DOOR SCHEDULE", "GLASS SCHEDULE", "SHEETS" };


		public string SelectedPrinter
		{
			get
			{
				
				return _selectedPrinter;
			}
			// Acts only on a real change. Paper sizes are reloaded first because
			// UpdateToDefaultPageSettings searches PaperSizes, and the change is announced last.
			set
			{
				if (_selectedPrinter != value)
				{
					_selectedPrinter = value;
					RefreshPaperSizes();
					UpdateToDefaultPageSettings();
					RaisePropertyChanged(nameof(SelectedPrinter));
				}
			}
		}

		[JsonIgnore]
		public List<string> InstalledPrinters
		{
			get => _installedPrinters;
			set
			{
				SetProperty(ref _installedPrinters, value);
			}
		}


		[JsonIgnore]
		ObservableCollection<PaperSizeViewModel> _paperSizes;
		[JsonIgnore]
		public ObservableCollection<PaperSizeViewModel> PaperSizes
		{
			get => _paperSizes;
			set
			{
				SetProperty(ref _paperSizes, value);
			}
		}

		PaperSizeViewModel _selectedPaperSize;

		public PaperSizeViewModel SelectedPaperSize
		{
			get => _selectedPaperSize;
			set
			{
				SetProperty(ref _selectedPaperSize, value);
			}
		}

		double _topMargin;
		public double TopMargin 
		{ 
			get => _topMargin;
			set
			{
				SetProperty(ref _topMargin, value);
				CoverPageDesignerProxy?.ReloadEntities();
			}
		}

		PaperOrientations _orientation;

		public PaperOrientations Orientation
		{
			get => _orientation;
			set
			{
				SetProperty(ref _orientation, value);
			}
		}

		/// <summary>
		/// Derived from Orientation and raises no change notification of its own.
		/// </summary>
		public bool IsLandscape
		{
			get
			{
				return Orientation == PaperOrientations.Landscape;
			}
		}

		/// <summary>
		/// Replaces InstalledPrinters with the names of the printers installed on this machine.
		/// </summary>
		void RefreshPrinters()
		{
			var installed = new List<string>();
			foreach (var installedPrinter in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
			{
				installed.Add(installedPrinter.ToString().ToString());
			}
			InstalledPrinters = installed;
		}

		/// <summary>
		/// Lists the paper sizes reported for the selected printer. The constructors treat an empty
		/// result as that printer being unavailable here. An existing collection is cleared and
		/// refilled rather than replaced, so bound views keep the same instance.
		/// </summary>
		void RefreshPaperSizes()
		{
			var test = new PrinterSettings { PrinterName = SelectedPrinter };
			PrinterSettings.PaperSizeCollection papers = test.PaperSizes;
			var paperSizeViewModels = new List<PaperSizeViewModel>();
			var printerPaperSizes = papers;
			foreach (PaperSize size in printerPaperSizes)
			{
				paperSizeViewModels.Add(new PaperSizeViewModel(size));
			}
			if (PaperSizes != null)
			{
				PaperSizes.Clear();
				PaperSizes.AddRange(paperSizeViewModels);
			}
			else
			{
				PaperSizes = new ObservableCollection<PaperSizeViewModel>(paperSizeViewModels);
			}
			
		}

		/// <summary>
		/// Falls back to default printer settings when the selected name is not valid, then selects
		/// the paper size whose name matches that default, else the first one. When PaperSizes is
		/// empty, SelectedPaperSize becomes null.
		/// </summary>
		void UpdateToDefaultPageSettings()
		{
			var ps = new System.Drawing.Printing.PrinterSettings { PrinterName = SelectedPrinter };
			if (!ps.IsValid)
			{
				ps = new System.Drawing.Printing.PrinterSettings();
			}
			if (SelectedPrinter != null)
			{
				var defaultPainterSettings = ps.DefaultPageSettings.PaperSize;
				var candidatePaperSizeVM = PaperSizes.FirstOrDefault(p => p.PaperName == defaultPainterSettings.PaperName);
				if (candidatePaperSizeVM != null)
				{
					SelectedPaperSize = candidatePaperSizeVM;
				}
				else
				{
					SelectedPaperSize = PaperSizes.FirstOrDefault(); // just take the first, max compatibility
				}

				
			}
		}

		/// <summary>
		/// Leaves every collection null, so ToModel and the other members that read them cannot run
		/// on this instance until they are set.
		/// </summary>
		public CoverPageProfileViewModel() 
		{
		}

		public CoverPageProfileViewModel(CoverPageProfile coverPageProfile, ICoverPageDesignerProxy coverPageDesignerProxy, Job job = null)
		{
			_job = job;
			if (coverPageProfile == null)
			{
				throw new Exception("CoverPageProfile was null in constructor.");
			}
			Name = coverPageProfile.Name;

			Attributes = coverPageProfile == null
				? new ObservableCollection<CoverPageAttributeViewModel>()
				: new ObservableCollection<CoverPageAttributeViewModel>(
					coverPageProfile.Attributes.Select(i => new CoverPageAttributeViewModel(i.Anchor, i.Title, i.Body, i.IsTitleBlockEntity)));
			
			// Null entries in the stored mappings are dropped, and each view model is given the
			// job and the proxy.
			ImageMapping = new ObservableCollection<ImageMapViewModel>(
				(coverPageProfile.ImageMapping?.Where(i => i != null)
					.Select(i => new ImageMapViewModel(i, job, coverPageDesignerProxy)))
				?? new List<ImageMapViewModel>());

			foreach (var attribute in Attributes)
			{
				attribute.PropertyChanged += Attribute_PropertyChanged;
			}

		
			CoverPageTemplateBytes = coverPageProfile.CoverPageTemplateBytes;
			CoverPageDesignerProxy = coverPageDesignerProxy;

			// Printer order: the profile's printer, then the first installed name containing
			// "PDF", then the first installed printer, then an empty string.
			RefreshPrinters();
			SelectedPrinter = coverPageProfile.PrinterName ?? InstalledPrinters.FirstOrDefault(p => p.Contains("PDF")) ?? InstalledPrinters.FirstOrDefault() ?? "";
			if (PaperSizes.Count == 0)  // We are loading a cover page created on another system with printer drivers
										// that are not installed on this. Substitute a supportable printer from the list
										// of installed printers. We try a PDF printer first, and if there isn't one, we just
										// take the first one.
			{

				SelectedPrinter = InstalledPrinters.FirstOrDefault(p => p.Contains("PDF")) ?? InstalledPrinters.FirstOrDefault() ?? "";
			}
			// Matches the saved paper name, else takes the first size; stays null if the printer
			// offers none.
			var candidatePaperSize = PaperSizes.FirstOrDefault(p => p.PaperName == coverPageProfile.PaperName) ?? PaperSizes.FirstOrDefault();	
			{
				SelectedPaperSize = candidatePaperSize;
				SelectedPaperSize = candidatePaperSize;
				// Landscape unless the profile says otherwise.
				Orientation = coverPageProfile?.IsLandscape ?? true ? PaperOrientations.Landscape : PaperOrientations.Portrait;
				// The proxy is already assigned here, so this setter also asks the designer to
				// reload its entities.
				TopMargin = coverPageProfile?.TopMargin ?? .5;
				// Only the file name part is kept, e.g. "C:\Templates\cover.pdf" becomes
				// "cover.pdf".
				FileName = coverPageProfile?.FileName != null ? System.IO.Path.GetFileName(coverPageProfile.FileName): null;
			}
		}

		/// <summary>
		/// This is for when we are auto populating. To account for the case of the outdated reports getting used, we will
		/// copy ALL potential title block entities from the incoming cover page profile and update all the settings with the newest. 
		/// We will however, overwrite those with just the existing job-specific values, handling the "sync" type cases that
		/// the "overwrite" button would normally handle.
		/// </summary>
		public CoverPageProfileViewModel(CoverPageProfile incomingCoverPageProfile, CoverPageProfile existingCoverPageProfile, ICoverPageDesignerProxy coverPageDesignerProxy, Job job)
		{
			_job = job;
			Name = incomingCoverPageProfile?.Name;
			if (incomingCoverPageProfile == null)
			{
				throw new ArgumentNullException("incomingCoverPageProfile was unexpectedly null");
			}
			if (existingCoverPageProfile == null)
			{
				throw new ArgumentNullException("existingCoverPageProfile was unexpectedly null");
			}
			// Example: incoming has NOTES and JOB NAME, existing has JOB NAME and DATE; the result
			// is NOTES from incoming then JOB NAME from existing, and existing DATE is dropped.
			var mergedAttributes = new List<CoverPageAttribute>();

			foreach (var attribute in incomingCoverPageProfile.Attributes)
			{
				if (!JobSpecificAttributes.Contains(attribute.Title))
				{
					mergedAttributes.Add(attribute);	
				}
			}
			foreach (var attribute in existingCoverPageProfile.Attributes)
			{
				if (JobSpecificAttributes.Contains(attribute.Title))
				{
					mergedAttributes.Add(attribute);
				}
			}
			Attributes = new ObservableCollection<CoverPageAttributeViewModel>(
					mergedAttributes.Select(i => new CoverPageAttributeViewModel(i.Anchor, i.Title, i.Body, i.IsTitleBlockEntity)));

			foreach (var attribute in Attributes)
			{
				attribute.PropertyChanged += Attribute_PropertyChanged;
			}

			CoverPageTemplateBytes = incomingCoverPageProfile.CoverPageTemplateBytes;
			FileName = incomingCoverPageProfile.FileName != null ? System.IO.Path.GetFileName(incomingCoverPageProfile.FileName) : null;
			// The empty collection is assigned first so the handler is attached before each image
			// is added, which offers the job's images to every added mapping. Mappings without an
			// anchor are skipped.
			ImageMapping = new ObservableCollection<ImageMapViewModel>();
			foreach (var image in incomingCoverPageProfile.ImageMapping?.Where(i => i != null && i.Anchor != null) ?? Enumerable.Empty<ImageMapping>())
			{
				ImageMapping.Add(new ImageMapViewModel(image, job, coverPageDesignerProxy));
			}
			
			CoverPageDesignerProxy = coverPageDesignerProxy;

			RefreshPrinters();
			// Printer order: incoming, existing, first name containing "PDF", first installed,
			// empty string.
			SelectedPrinter = incomingCoverPageProfile.PrinterName ?? existingCoverPageProfile?.PrinterName ?? InstalledPrinters.FirstOrDefault(p => p.Contains("PDF")) ?? InstalledPrinters.FirstOrDefault() ?? "";
			if (PaperSizes.Count == 0)  // We are loading a cover page created on another system with printer drivers
										// that are not installed on this. Substitute a supportable printer from the list
										// of installed printers. We try existing, then a PDF printer first, and if there isn't one, we just
										// take the first one.
			{
				// First retry uses the existing profile's printer; if it also yields no paper
				// sizes, the next block falls back to a PDF or the first installed printer.
				SelectedPrinter =  existingCoverPageProfile?.PrinterName ?? InstalledPrinters.FirstOrDefault(p => p.Contains("PDF")) ?? InstalledPrinters.FirstOrDefault() ?? "";
			}
			if (PaperSizes.Count == 0)  // We are loading a cover page created on another system with printer drivers
										// that are not installed on this. Substitute a supportable printer from the list
										// of installed printers. We try a PDF printer first, and if there isn't one, we just
										// take the first one.
			{

				SelectedPrinter = InstalledPrinters.FirstOrDefault(p => p.Contains("PDF")) ?? InstalledPrinters.FirstOrDefault() ?? "";
			}
			{
				// A saved paper name not offered by the printer falls back to a Letter size of 850
				// by 1100 hundredths of an inch, which is not added to PaperSizes.
				SelectedPaperSize = PaperSizes.FirstOrDefault(p => p.PaperName == incomingCoverPageProfile.PaperName) ?? new PaperSizeViewModel(new PaperSize("Letter", 850, 1100));
				Orientation = incomingCoverPageProfile.IsLandscape ? PaperOrientations.Landscape : PaperOrientations.Portrait;
			}
			// Set last, after the proxy is assigned, so the designer reloads with the final
			// settings.
			TopMargin = incomingCoverPageProfile.TopMargin;
		}

		/// <summary>
		/// Subscribes before adding so text edits on the new attribute refresh the designer like
		/// the others.
		/// </summary>
		internal void AddAttribute(CoverPageAttributeViewModel a)
		{
			a.PropertyChanged += Attribute_PropertyChanged;
			Attributes.Add(a);
		}

		/// <summary>
		/// Only Body or Title changes trigger a designer refresh; other property changes are
		/// ignored.
		/// </summary>
		private void Attribute_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is CoverPageAttributeViewModel)
			{
				if (e.PropertyName == nameof(CoverPageAttributeViewModel.Body)
					|| e.PropertyName == nameof(CoverPageAttributeViewModel.Title))
				{
					if (sender is not CoverPageAttributeViewModel) return;
					CoverPageDesignerProxy?.Refresh();
				}
			}
		}

		/// <summary>
		/// For each newly added mapping, offers every non-null job title block image that has
		/// bytes; AddImageOptionIfNotDuplicate decides whether an offered image is added. The job's
		/// list is copied before iterating.
		/// </summary>
		private void ImageMapping_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null && _job != null && _job.TitleBlockImageMappings != null)
			{
				foreach (ImageMapViewModel item in e.NewItems)
				{
					foreach (var image in _job.TitleBlockImageMappings.Where(i => i != null).ToList())
					{
						if (image.Bytes != null)
						{
							item.AddImageOptionIfNotDuplicate(image.Bytes);
						}
					}
				}
			}
		}

		/// <summary>
		/// The copy is built from a serialized and deserialized model with a null proxy, so it
		/// never refreshes the designer, and the constructor queries the installed printers again.
		/// </summary>
		internal CoverPageProfileViewModel DeepCopy()
		{
			return new CoverPageProfileViewModel(JsonConvert.DeserializeObject<CoverPageProfile>(JsonConvert.SerializeObject(this.ToModel())) ?? throw new Exception("Deep copy produced a null object."), 
				null, 
				this._job);
		}

		/// <summary>
		/// Serializes a snapshot holding image byte lengths instead of the images, so comparing two
		/// snapshot strings shows whether the profile changed.
		/// </summary>
		internal string SearializedCopy()
		{
			return JsonConvert.SerializeObject(new CoverPageProfileForDiffComparision(this));
		}

		/// <summary>
		/// Without a selected paper size the model gets Letter, 850 by 1100. Image mappings whose
		/// GetAnchorImageMapping returns null are left out.
		/// </summary>
		internal CoverPageProfile ToModel()
		{
			var anchorImageMappings = ImageMapping?.Select(i => i.GetAnchorImageMapping()).Where(i => i != null).Cast<ImageMapping>().ToList()
				?? new List<ImageMapping>();
			return new CoverPageProfile(
				Name,
				Attributes.Select(a => a.ToModel()).ToList(),
				CoverPageTemplateBytes,
				FileName,
				SelectedPrinter,
				SelectedPaperSize?.PaperName ?? "Letter",
				SelectedPaperSize?.PaperSize?.Width ?? 850,
				SelectedPaperSize?.PaperSize?.Height ?? 1100,
				IsLandscape,
				TopMargin,
				anchorImageMappings);
		}

		/// <summary>
		/// Uses the given attributes in place of the current ones. It has no null fallbacks, so
		/// ImageMapping and SelectedPaperSize with its PaperSize must be set or a
		/// NullReferenceException is thrown.
		/// </summary>
		internal CoverPageProfile ToModel(List<CoverPageAttribute> atttributes)
		{
			var anchorImageMappings = ImageMapping.Select(i => i.GetAnchorImageMapping()).Where(i => i != null).Cast<ImageMapping>().ToList();
			return new CoverPageProfile(
				Name, 
				atttributes,
				CoverPageTemplateBytes,
				FileName,
				SelectedPrinter,
				SelectedPaperSize.PaperName,
				SelectedPaperSize.PaperSize.Width,
				SelectedPaperSize.PaperSize.Height,
				IsLandscape,
				TopMargin,
				anchorImageMappings);
		}

	}
}
