using System.Linq;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// ViewModel wrapper for <see cref="FramingSystem"/> instances.
    /// Exposes a local DateTime for <see cref="FramingSystem.LastModified"/>.
    /// </summary>
    public class FramingSystemRowWrapper : ValidatableBindableBase
    {
        private bool _isPinned;
        private string? _partNumbersSearchText;

        /// <summary>
        /// Initializes a new wrapper around the underlying <see cref="FramingSystem"/> model.
        /// </summary>
        public FramingSystemRowWrapper(FramingSystem row)
        {
            // The wrapper holds this instance and never copies it, so every setter below writes
            // straight through to the model it was given.
            Model = row;
        }

        public FramingSystem Model { get; }

        /// <summary>
        /// Exposed as text for binding and searching; it is recomputed from the model on each read.
        /// </summary>
        public string Id => Model.Id.ToString();
        
        /// <summary>
        /// Gets or sets the friendly description of the framing system.
        /// </summary>
        public string Description
        {
            get => Model.Description;
            // The change is raised before validation runs, so bindings see the new value even when
            // it then fails validation.
            set { Model.Description = value; RaisePropertyChanged(); ValidateProperty(nameof(Description), value); }
        }
        
        /// <summary>
        /// Gets or sets the marketed series name of the framing system.
        /// </summary>
        public string Series
        {
            get => Model.Series;
            set { Model.Series = value; RaisePropertyChanged(); ValidateProperty(nameof(Series), value); }
        }
        
        /// <summary>
        /// Gets or sets the general category describing the framing design.
        /// </summary>
        public FrameCategory Category
        {
            get => Model.Category;
            set { Model.Category = value; RaisePropertyChanged(); ValidateProperty(nameof(Category), value); }
        }
        
        /// <summary>
        /// Gets or sets the joinery type used to join frame members.
        /// </summary>
        public string Joinery
        {
            // This property is named Joinery but reads and writes the model's Type member; rename
            // one and the other does not follow.
            get => Model.Type;
            set { Model.Type = value; RaisePropertyChanged(); ValidateProperty(nameof(Joinery), value); }
        }

        /// <summary>
        /// Gets or sets the width of the glazing unit or glass pocket.
        /// </summary>
        public double GlassThickness
        {
            get => Model.GlassThickness;
            set { Model.GlassThickness = value; RaisePropertyChanged(); ValidateProperty(nameof(GlassThickness), value); }
        }
        
        /// <summary>
        /// Gets or sets the overall frame height (horizontal direction when viewing a single cross-section).
        /// </summary>
        public double Profile
        {
            get => Model.Profile;
            set { Model.Profile = value; RaisePropertyChanged(); ValidateProperty(nameof(Profile), value); }
        }
        
        /// <summary>
        /// Gets or sets the primary method used to secure glass, panels, or louvers.
        /// </summary>
        public string GlazingMethod
        {
            get => Model.GlazingMethod;
            set { Model.GlazingMethod = value; RaisePropertyChanged(); ValidateProperty(nameof(GlazingMethod), value); }
        }
        
        /// <summary>
        /// Gets or sets the designated orientation of the glass when multiple configurations exist.
        /// </summary>
        public string GlassPosition
        {
            get => Model.GlassPosition;
            set { Model.GlassPosition = value; RaisePropertyChanged(); ValidateProperty(nameof(GlassPosition), value); }
        }
        
        /// <summary>
        /// Gets or sets the overall frame width (vertical direction when viewing a single cross-section).
        /// </summary>
        public double Depth
        {
            get => Model.Depth;
            set { Model.Depth = value; RaisePropertyChanged(); ValidateProperty(nameof(Depth), value); }
        }
        
        public System.DateTime LastModified => Model.LastModified;
        
        /// <summary>
        /// Gets the last modified date of the framing system in the local time zone.
        /// </summary>
        public System.DateTime LastModifiedLocal => Model.LastModified.ToLocalTime();
        
        /// <summary>
        /// Gets a value indicating whether the framing system is predefined (not user-created).
        /// </summary>
        public bool IsPredefined => Model.DatasetId == null;
        
        /// <summary>
        /// Gets or sets a value indicating whether this framing system is pinned.
        /// </summary>
        public bool IsPinned
        {
            // Pinning lives only in the wrapper and is not written to the model, so a new wrapper
            // for the same system starts unpinned.
            get => _isPinned;
            set { _isPinned = value; RaisePropertyChanged(); ValidateProperty(nameof(IsPinned), value); }
        }

        /// <summary>
        /// Gets the URL to detailed information or vendor page for the framing system.
        /// </summary>
        public string Url => Model.Url;

        /// <summary>
        /// Gets the part numbers from all referenced cross-sections as a newline-separated string for searching.
        /// </summary>
        public string PartNumbersSearchText
        {
            get
            {
                // This value is built once, on first read, and then cached. Part numbers added to
                // the model later do not appear until a new wrapper is created.
                return _partNumbersSearchText ??= string.Join("\n", Model.GetReferencedPartNumbers());
            }
        }
    }
}
