/*
 * Wraps a GlassProduct model for UI binding, passing each property's reads and writes through to
 * the model via SetModelProperty from ValidatableObservable. Two flags, IsUsedInActiveElevation
 * and IsPinned, live only in this wrapper and are never written to the model. FillPattern and
 * FillPatternName are two views of the same model value, so a change through either one raises the
 * other's notification. Validation runs the model through one GlassProductValidator, using the
 * "default" rule set plus either "Metric" or "Imperial" depending on the model's IsMetric flag.
 */
using FluentValidation;
using FluentValidation.Results;
using System;
using System.Drawing;
using FendeVio.Models;
using FendeVio.UI.Common;

namespace FendeVio.Modules.Main.UI.Glass
{
    public class GlassProductWrapper : ValidatableObservable
    {
        /// <summary>
        /// Chains to the main constructor with isUsedInActiveElevation set to false.
        /// </summary>
        public GlassProductWrapper(GlassProduct model) : this(model, false) { }

        /// <summary>
        /// One validator per wrapper, shared by ValidateProperty and ValidateObject.
        /// </summary>
        GlassProductValidator validator = new();

        public GlassProductWrapper(GlassProduct model, bool isUsedInActiveElevation)
        {
            // A null model is rejected up front because every property getter dereferences Model.
            Model = model ?? throw new ArgumentNullException(nameof(model));
            // Assigned through the property setter rather than the backing field, so it passes
            // through SetModelProperty like any later change.
            IsUsedInActiveElevation = isUsedInActiveElevation;
        }

        public GlassProduct Model { get; }

        /// <summary>
        /// Read-only, and it picks which unit rule set the validation overrides include.
        /// </summary>
        public bool IsMetric { get { return Model.IsMetric; } }

        public string? GlassId
        {
            get
            {
                return Model.Id;
            }
            set
            {
                SetModelProperty(
                getter: () => Model.Id,
                setter: x => Model.Id = x,
                newPropertyValue: value);
            }
        }

        public string? Description
        {
            get
            {
                return Model.Description;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.Description,
                    setter: x => Model.Description = x,
                    newPropertyValue: value);
            }
        }

        public string? ShowLabel
        {
            get
            {
                return Model.ShowLabel;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.ShowLabel,
                    setter: x => Model.ShowLabel = x,
                    newPropertyValue: value
                    );
            }
        }

        public string? Color
        {
            get
            {
                return Model.Color;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.Color,
                    setter: x => Model.Color = x,
                    newPropertyValue: value
                    );
            }
        }

        public Color? DisplayColor
        {
            get
            {
                return Model.DisplayColor;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.DisplayColor,
                    setter: x => Model.DisplayColor = x,
                    newPropertyValue: value
                    );
            }
        }

        public string? GlassTypeId
        {
            get
            {
                return Model.GlassTypeId;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.GlassTypeId,
                    setter: x => Model.GlassTypeId = x,
                    newPropertyValue: value
                    );
            }
        }

        public string? PanesName
        {
            get
            {
                // The model stores panes as an int, which is cast to the Panes enum to get its
                // name; an int with no matching member comes back as its digits, since that is
                // what Enum.ToString returns.
                return ((Panes)Model.Panes).ToString();
            }
            set
            {
                // Enum.Parse throws on a null or unrecognised name, and it also accepts numeric
                // text such as "2". The parsed value is then written back to the model as an int.
                Panes panesEnum = (Panes)Enum.Parse(typeof(Panes), value);
                SetModelProperty(
                    getter: () => Model.Panes,
                    setter: x => Model.Panes = (int)panesEnum,
                    newPropertyValue: (int)panesEnum
                    );
            }
        }

        public double Thickness
        {
            get
            {
                return Model.Thickness;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.Thickness,
                    setter: x => Model.Thickness = x,
                    newPropertyValue: value
                    );
            }
        }

        public double TotalMaterialThickness
        {
            get
            {
                return Model.TotalMaterialThickness;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.TotalMaterialThickness,
                    setter: x => Model.TotalMaterialThickness = x,
                    newPropertyValue: value
                    );
            }
        }

        public decimal PricePerSquareFoot
        {
            get
            {
                // Passes the model's PricePerSquareMeterOrFoot through unchanged; no unit
                // conversion happens here.
                return Model.PricePerSquareMeterOrFoot;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.PricePerSquareMeterOrFoot,
                    setter: x => Model.PricePerSquareMeterOrFoot = x,
                    newPropertyValue: value
                    );
            }
        }

        public double MinimumBlockArea
        {
            get
            {
                return Model.MinimumBlockArea;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.MinimumBlockArea,
                    setter: x => Model.MinimumBlockArea = x,
                    newPropertyValue: value
                    );
            }
        }

        public string? Supplier
        {
            get
            {
                return Model.Supplier;
            }
            set
            {
                SetModelProperty(
                    getter: () => Model.Supplier,
                    setter: x => Model.Supplier = x,
                    newPropertyValue: value
                    );
            }
        }

        public FillPatterns FillPattern
        {
            get
            {
                return Model.FillPattern;
            }
            set
            {
                // SetModelProperty's result gates the extra notification, so FillPatternName is
                // only refreshed when the value actually changed.
                if (SetModelProperty(
                    getter: () => Model.FillPattern,
                    setter: x => Model.FillPattern = x,
                    newPropertyValue: value
                    ))
                {
                    RaisePropertyChanged(nameof(FillPatternName));
                }
            }
        }

        public string? FillPatternName
        {
            get
            {
                return Model.FillPattern.ToString();
            }
            set
            {
                // Validate the name is a valid FillPatterns enum value
                if (Enum.TryParse<FillPatterns>(value, out var fillPatternsEnum))
                {
                    // A name that fails TryParse leaves the model untouched and raises nothing.
                    // Numeric text such as "3" does parse, even when it matches no named member.
                    if (SetModelProperty(
                        getter: () => Model.FillPattern,
                        setter: x => Model.FillPattern = x,
                        newPropertyValue: fillPatternsEnum
                        ))
                    {
                        // Keeps FillPattern bindings in step when the change came in by name.
                        RaisePropertyChanged(nameof(FillPattern));
                    }
                }
            }
        }

        /// <summary>
        /// Backing state kept only on the wrapper; it is not part of the model or its validation.
        /// </summary>
        bool _isUsedInActiveElevation;

        public bool IsUsedInActiveElevation
        {
            get
            {
                return _isUsedInActiveElevation;
            }
            set
            {
                SetModelProperty(
                    getter: () => _isUsedInActiveElevation,
                    setter: x => _isUsedInActiveElevation = x,
                    newPropertyValue: value
                    );
            }
        }

        bool _isPinned;

        public bool IsPinned
        {
            get
            {
                return _isPinned;
            }
            set
            {
                SetModelProperty(
                    getter: () => _isPinned,
                    setter: x => _isPinned = x,
                    newPropertyValue: value
                    );
            }
        }

        protected override ValidationResult ValidateProperty(string? propertyName)
        {
            // For example, a metric model is checked against the "default" and "Metric" rule sets,
            // and an imperial one against "default" and "Imperial".
            var measurementValidation = this.IsMetric ? "Metric" : "Imperial";
            return validator.Validate(Model, options =>
                {
                    options.IncludeRuleSets("default", measurementValidation);
                    // Restricts validation to the one named property; a null name is passed on as
                    // an empty string.
                    options.IncludeProperties(propertyName ?? string.Empty);
                });
        }

        /// <summary>
        /// Validates the whole model with the same rule-set choice, without any property filter.
        /// </summary>
        protected override ValidationResult ValidateObject()
        {

            var measurementValidation = this.IsMetric ? "Metric" : "Imperial";
            return validator.Validate(Model, options =>
                {
                    options.IncludeRuleSets("default", measurementValidation);
                });
        }
    }
}
