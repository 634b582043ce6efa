/*
 * Wraps an Entrance for binding, exposing its id, description, frame and two leaves, plus derived
 * short ids, descriptions, sizes, hinge and pivot. Each setter writes into Model, raises
 * PropertyChanged and calls ValidateProperty. The Description, DoorFrame and DoorLeaf1 setters
 * also call RaiseCanExecuteChanged on the optional Command, so anything bound to it re-evaluates
 * whether it can run. Command is assigned from outside after construction.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.ComponentModel.DataAnnotations;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Entrances
{
   public class EntranceWrapper : ValidatableBindableBase
   {
      /// <summary>Initializes a new instance of <see cref="EntranceWrapper"/>.</summary>
      public EntranceWrapper() : this(new Entrance()) { }

      /// <summary>Initializes a new instance of <see cref="EntranceWrapper"/>.</summary>
      public EntranceWrapper(Entrance entrance)
      {
         // There is no null check here: a null entrance is stored, and every property that reads
         // Model then throws.
         this.Model = entrance;
      }

      /// <summary>the wrapped model.</summary>
      public Entrance Model { get; set; }

      #region Properties
      public string Id
      {
         get => this.Model.Id;
         set
         {
            this.Model.Id = value;
            this.RaisePropertyChanged(nameof(Id));
            this.ValidateProperty(nameof(Id), value);
         }
      }

      /// <summary>
      /// Gives the last six characters of the id; for example "EN-1000042" gives "000042". A null
      /// id gives null, and an id shorter than six characters makes Substring throw.
      /// </summary>
      public string? DisplayId => Model.Id?.ToString().Substring(Model.Id.ToString().Length - 6, 6);

      /// <summary>Gets or sets the entrance description.
      /// <para><b>True type: </b></para><see cref="string"/>/
      /// <para><b>Validation:</b> [Required].</para></summary>
      [Required()]
      public string Description
      {
         get => this.Model.Description;
         set
         {
            this.Model.Description = value;
            this.RaisePropertyChanged(nameof(Description));
            this.ValidateProperty(nameof(Description), value);

            // Asks Command to re-query CanExecute after the text changes; the ?. makes this a
            // no-op while no Command is assigned.
            this.Command?.RaiseCanExecuteChanged();
         }
      }

      /// <summary>
      /// Frame-derived values need DoorFrame to be set; the ! operator does no check, so a null
      /// frame throws NullReferenceException on read.
      /// </summary>
      public string DoorFrameShortId => Model.DoorFrame!.Id.ToString().Substring(Model.DoorFrame.Id.ToString().Length - 6, 6);
      public string DoorFrameId => Model.DoorFrame!.Id.ToString();

      public string DoorLeafShortId
      {
         // Leaf-derived values fall back to an empty string when DoorLeaf1 is null, so an entrance
         // with only a frame still displays.
         get => this.Model.DoorLeaf1 is not null ? this.Model.DoorLeaf1.Id.ToString().Substring(Model.DoorLeaf1.Id.ToString().Length - 6, 6) : string.Empty;
      }

      public string DoorLeafId
      {
         get => this.Model.DoorLeaf1 is not null ? this.Model.DoorLeaf1.Id.ToString() : string.Empty;
      }

      public string DoorFrameDescription => this.Model.DoorFrame!.Description;

      public string DoorLeafDescription => this.Model.DoorLeaf1 is not null ? this.Model.DoorLeaf1.Description : string.Empty;

      public double DoorFrameHeight => this.Model.DoorFrame!.Height;
      public double DoorFrameWidth => this.Model.DoorFrame!.Width;
      /// <summary>
      /// The hinge text is the enum's ToString name, or empty when there is no first leaf.
      /// </summary>
      public string DoorLeafHinge => this.Model.DoorLeaf1 is not null ? this.Model.DoorLeaf1.Hinge.ToString() : string.Empty;
      public Pivot? DoorFramePivot => this.Model.DoorFrame!.Pivot;

      #endregion Properties

      #region Model Properties
      /// <summary>Gets or sets the <see cref="DoorFrame"/> used for this entrance.
      /// <para><b>True type: </b></para><see cref="DoorFrame"/>/
      /// <para><b>Validation:</b> [Required].</para></summary>
      [Required()]
      public DoorFrame? DoorFrame
      {
         get => this.Model.DoorFrame;
         set
         {
            // Views and Command are notified only when a different frame is assigned; reassigning
            // the same instance is silent.
            if (this.Model.DoorFrame != value)
            {
               this.Model.DoorFrame = value;
               this.RaisePropertyChanged(nameof(DoorFrame));
               this.ValidateProperty(nameof(DoorFrame), value);
               this.Command?.RaiseCanExecuteChanged();
            }
         }
      }

      /// <summary>Gets or sets the first <see cref="DoorLeaf"/> used for this entrance.
      /// <para><b>True type: </b></para><see cref="DoorLeaf"/>/
      /// <para><b>Validation:</b> none.</para></summary>
      public DoorLeaf? DoorLeaf1
      {
         get => this.Model.DoorLeaf1;
         set
         {
            this.Model.DoorLeaf1 = value;
            this.RaisePropertyChanged(nameof(DoorLeaf1));
            this.ValidateProperty(nameof(DoorLeaf1), value);
            this.Command?.RaiseCanExecuteChanged();
         }
      }

      /// <summary>Gets or sets the second <see cref="DoorLeaf"/> used for this entrance.
      /// <para><b>True type: </b></para><see cref="DoorLeaf"/>/
      /// <para><b>Validation:</b> none.</para></summary>
      public DoorLeaf? DoorLeaf2
      {
         get => this.Model.DoorLeaf2;
         set
         {
            // DoorLeaf2 notifies and validates but, unlike DoorLeaf1, does not notify Command.
            this.Model.DoorLeaf2 = value;
            this.RaisePropertyChanged(nameof(DoorLeaf2));
            this.ValidateProperty(nameof(DoorLeaf2), value);
         }
      }
      #endregion Model Properties

      public DelegateCommand? Command { get; set; }
   }
}
