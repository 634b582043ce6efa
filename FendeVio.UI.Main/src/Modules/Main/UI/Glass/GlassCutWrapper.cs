/*
 * Wraps a GlassCut model for data binding, exposing its product, placement and dimension values as
 * flat properties that read from and write straight through to the model. Most setters follow the
 * same order: write to the model, raise the change notification, then validate the new value
 * through the base class. GlassTypeName is the exception, held only in the wrapper and never
 * written to the model. The shape-specific dimensions are read-only and test the model's dimension
 * against the rake, arch or gable subtype, returning NaN for any other shape.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Prism.Mvvm;

using FendeVio.Models;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Glass
{
    public class GlassCutWrapper : ValidatableBindableBase
    {
        /// <summary>
        /// Nothing in this class derives this from GlassType, so it stays null until someone
        /// assigns it.
        /// </summary>
        private string _glassTypeName;

        /// <summary>
        /// The getters dereference Model.Product and Model.GlassCutDimension without checks, so
        /// both must be set on the model before the wrapper is bound.
        /// </summary>
        public GlassCutWrapper(GlassCut model)
        {
            Model = model;
        }

        public GlassCut Model { get; }

        #region GlassCut Model Properties

        /// <summary>
        /// Read-only text form of the model's Id, so its format follows whatever type Id has.
        /// </summary>
        public string Id => Model.Id.ToString();

        [Required]
        public string Description
        {
            get { return Model.Product.Description; }
            set
            {
                Model.Product.Description = value;
                RaisePropertyChanged(nameof(Description));
                ValidateProperty(nameof(Description), value);
            }
        }

        public string Label
        {
            get { return Model.Product.ShowLabel; }
            set
            {
                Model.Product.ShowLabel = value;
                RaisePropertyChanged(nameof(Label));
                ValidateProperty(nameof(Label), value);
            }
        }

        [Required]
        public string GlassType
        {
            get { return Model.Product.GlassTypeId; }
            set
            {
                Model.Product.GlassTypeId = value;
                RaisePropertyChanged(nameof(GlassType));
                ValidateProperty(nameof(GlassType), value);
            }
        }

        public string GlassTypeName
        {
            get { return _glassTypeName; }
            set
            {
                _glassTypeName = value;
                RaisePropertyChanged(nameof(GlassTypeName));
                ValidateProperty(nameof(GlassTypeName), value);
            }
        }

        /// <summary>
        /// A plain cast between the model's int and the enum, so an int with no matching member
        /// still converts without error. This setter raises no notification and does no validation.
        /// </summary>
        public Panes Panes
        {
            get { return (Panes)Model.Product.Panes; }
            set { Model.Product.Panes = (int)value; }
        }

        public String PanesName
        {
            // For an int with no matching member, ToString yields its digits, for example "7".
            get { return ((Panes)Model.Product.Panes).ToString(); }
            set
            {
                // Enum.Parse is case-sensitive here; it accepts a member name or a number and
                // throws ArgumentException for anything else, before the model is touched.
                Panes pane = (Panes)Enum.Parse(typeof(Panes), value);
                Model.Product.Panes = (int)pane;
                RaisePropertyChanged(nameof(PanesName));
                ValidateProperty(nameof(PanesName), value);
            }
        }

        [Required]
        public decimal PricePerFoot
        {
            get { return Model.Product.PricePerSquareMeterOrFoot; }
            set
            {
                Model.Product.PricePerSquareMeterOrFoot = value;
                RaisePropertyChanged(nameof(PricePerFoot));
                ValidateProperty(nameof(PricePerFoot), value);
            }
        }

        public string Color
        {
            get { return Model.Product.Color; }
            set
            {
                Model.Product.Color = value;
                RaisePropertyChanged(nameof(Color));
                ValidateProperty(nameof(Color), value);
            }
        }

        /// <summary>
        /// ElevationCode and Location are stored on the cut itself, not on its Product like the
        /// properties above.
        /// </summary>
        public string ElevationCode
        {
            get { return Model.ElevationCode; }
            set
            {
                Model.ElevationCode = value;
                RaisePropertyChanged(nameof(ElevationCode));
                ValidateProperty(nameof(ElevationCode), value);
            }
        }

        public string Location
        {
            get { return Model.Location; }
            set
            {
                Model.Location = value;
                RaisePropertyChanged(nameof(Location));
                ValidateProperty(nameof(Location), value);
            }
        }

        /// <summary>
        /// Width and Height go through the base dimension type, so they work for every shape.
        /// </summary>
        public double Width
        {
            get { return Model.GlassCutDimension.Width; }
            set
            {
                Model.GlassCutDimension.Width = value;
                RaisePropertyChanged(nameof(Width));
                ValidateProperty(nameof(Width), value);
            }
        }

        public double Height
        {
            get { return Model.GlassCutDimension.Height; }
            set
            {
                Model.GlassCutDimension.Height = value;
                RaisePropertyChanged(nameof(Height));
                ValidateProperty(nameof(Height), value);
            }
        }

        /// <summary>
        /// Hands out the dimension object itself; changes made through it raise no notifications
        /// from this wrapper.
        /// </summary>
        public GlassCutDimension GlassCutDimension => Model.GlassCutDimension;

        public double RightHeight
        {
            get
            {
                // The as-cast gives null for any other dimension type, which falls through to NaN;
                // NaN keeps a missing value apart from a real zero.
                var rakeDimension = Model.GlassCutDimension as RakeDimension;
                if (rakeDimension != null)
                {
                    return rakeDimension.RightHeight;
                }

                return double.NaN;
            }
        }

        public double Radius
        {
            get
            {
                var archDimension = Model.GlassCutDimension as ArchDimension;
                if (archDimension != null)
                {
                    return archDimension.Radius;
                }

                return double.NaN;
            }
        }

        public double CenterHeight
        {
            get
            {
                var gableDimension = Model.GlassCutDimension as GableDimension;
                if (gableDimension != null)
                {
                    return gableDimension.CenterHeight;
                }

                return double.NaN;
            }
        }

        #endregion GlassCut Model Properties

        #region Presentation Model Properties

        /// <summary>
        /// Editable and validated like the model properties, and it too writes straight through to
        /// the model.
        /// </summary>
        public string ElevationId
        {
            get { return Model.ElevationId; }
            set
            {
                Model.ElevationId = value;
                RaisePropertyChanged(nameof(ElevationId));
                ValidateProperty(nameof(ElevationId), value);
            }
        }

        public int RowIndex => Model.RowIndex;

        /// <summary>
        /// Column position comes from the model's PanelIndex.
        /// </summary>
        public int ColumnIndex => Model.PanelIndex;

        #endregion Presentation Model Properties
    }
}
