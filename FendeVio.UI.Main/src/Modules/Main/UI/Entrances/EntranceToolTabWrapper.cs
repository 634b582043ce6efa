/*
 * Adapts an Entrance model and an EntranceCommand to the elevation tool's entrance tab for data
 * binding. Description, door frame and first leaf read and write the Entrance in Model, while the
 * drawing flag, panel numbers and code read and write the Command. Most setters raise
 * PropertyChanged and then call ValidateProperty with the new value. Computed read-only properties
 * are re-read only when a notification names them; EntranceUpdated supplies one for the two
 * description properties.
 */
using Prism.Mvvm;
using System;
using System.ComponentModel.DataAnnotations;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Entrances
{
   /// <summary>View model wrapper class containing <see cref="Entrance"/> and <see cref="EntranceCommand"/>
   /// used for MVVM binding purpose, <c>Elevation Tool Entrance Tab</c>.</summary>
   public class EntranceToolTabWrapper : ValidatableBindableBase
   {
      /// <summary>Initializes a new instance of <see cref="EntranceToolTabWrapper"/>.</summary>
      public EntranceToolTabWrapper() : this(new Entrance(), new EntranceCommand()) { }

      /// <summary>Initializes a new instance of <see cref="EntranceToolTabWrapper"/>.</summary>
      public EntranceToolTabWrapper(Entrance entrance, EntranceCommand command)
      {
         // A null argument throws, so a newly built wrapper always has a Model and a Command for
         // the properties below to dereference; the parameterless constructor meets this with new
         // empty instances.
         if (entrance == null)
            throw new ArgumentNullException(nameof(entrance));

         if (command == null)
            throw new ArgumentNullException(nameof(command));

         this.Model = entrance;
         this.Command = command;
      }
      public EntranceCommand Command { get; set; }

      /// <summary>the wrapped model.</summary>
      public Entrance Model { get; set; }

      /// <summary>
      /// Changes made directly on Model raise nothing, while the setters here notify for
      /// themselves; this re-raises DoorLeafDescription and DoorFrameDescription so bound views
      /// read them again, and no other property.
      /// </summary>
      public void EntranceUpdated()
      {
         this.RaisePropertyChanged(nameof(DoorLeafDescription));
         this.RaisePropertyChanged(nameof(DoorFrameDescription));
      }

      #region Properties
      public string Description
      {
         get => this.Model.Description;
         set
         {
            this.Model.Description = value;
            this.RaisePropertyChanged(nameof(Description));
         }
      }

      public bool IsNotInDrawing
      {
         get => this.Command.IsNotInDrawing;
         set
         {
            this.Command.IsNotInDrawing = value;
            this.RaisePropertyChanged(nameof(IsNotInDrawing));
            this.ValidateProperty(nameof(IsNotInDrawing), value);
         }
      }

      /// <summary>
      /// Takes the last six characters of the frame id; for example "F-00012345" (length 10) gives
      /// Substring(4, 6) = "012345". The start index is computed from Model.DoorFrame.Id, so a
      /// frame must be set, and an id shorter than six characters makes Substring throw.
      /// </summary>
      public string DoorFrameShortId => Model.DoorFrameId.ToString().Substring(Model.DoorFrame!.Id.ToString().Length - 6, 6);

      /// <summary>
      /// Joins the frame and first-leaf descriptions with one space; with no leaf the null
      /// concatenates as empty text, giving for example "Frame A " with a trailing space. A null
      /// DoorFrame throws, because the ! operator does not guard against null.
      /// </summary>
      public string DoorDescription => this.Model.DoorFrame!.Description + " " + this.Model.DoorLeaf1?.Description;
   
      public string DoorFrameId
      {
         get => this.Model.DoorFrameId;
         set
         {
            this.Model.DoorFrameId = value;
            this.RaisePropertyChanged(nameof(DoorFrameId));
            this.ValidateProperty(nameof(DoorFrameId), value);
         }
      }

      public string DoorLeafShortId
      {
         get => this.Model.DoorLeaf1 is not null ? this.Model.DoorLeaf1.Id.ToString().Substring(Model.DoorLeaf1.Id.ToString().Length - 6, 6) : string.Empty;
      }

      public string DoorLeafId
      {
         get => this.Model.DoorLeaf1 is not null ? this.Model.DoorLeaf1.Id.ToString() : string.Empty;
      }

     
      /// <summary>Gets or sets the panel number where entrance is active.
      /// <para><b>True type: </b></para><see cref="int"/>/
      /// <para><b>Validation:</b> [≥1 and ≤200].</para></summary>
      [Range(1, 200)]
      public int PanelNumber
      {
         get => this.Command.StartPanel;
         set
         {
            if (this.Command.StartPanel != value)
            {
               this.Command.StartPanel = value;
               this.RaisePropertyChanged(nameof(PanelNumber));
               this.ValidateProperty(nameof(PanelNumber), value);
            }
         }
      }

      public string SelectedRange
      {
         get
         {
            // StartPanel 3 gives "3", and with IsMultiPanel set and EndPanel 7 it gives "3-7". No
            // setter in this class raises SelectedRange, so a view refreshes it only when another
            // notification names it.
            return !this.Command.IsMultiPanel
               ? $"{ this.Command.StartPanel}"
               : $"{ this.Command.StartPanel}-{ this.Command.EndPanel}";            
         }
      }

      /// <summary>Gets or sets the entrance code as it apears on doors/gates scedule.
      /// <para><b>True type: </b></para><see cref="string"/>/
      /// <para><b>Validation:</b> [≤24 characters].</para></summary>
      [MaxLength(24)]
      public string Code
      {
         get => this.Command.Code;
         set
         {
            // When the code is unchanged, the setter skips both notification and validation;
            // otherwise it stores the value and then validates it, with MaxLength(24) as the
            // declared limit.
            if (this.Command.Code != value)
            {
               this.Command.Code = value;
               this.RaisePropertyChanged(nameof(Code));
               this.ValidateProperty(nameof(Code), value);
            }
         }
      }  

      public string DoorFrameDescription => this.Model.DoorFrame!.Description;

      public string DoorLeafDescription => this.Model.DoorLeaf1 is not null ? this.Model.DoorLeaf1.Description : string.Empty;

      public double DoorFrameHeight => this.Model.DoorFrame!.Height;
      public double DoorFrameWidth => this.Model.DoorFrame!.Width;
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
            // The != test keeps reassignment of the same frame silent. A null frame is stored like
            // any other value and then validated, with Required declared on the property.
            if (this.Model.DoorFrame != value)
            {
               this.Model.DoorFrame = value;
               this.RaisePropertyChanged(nameof(DoorFrame));
               this.ValidateProperty(nameof(DoorFrame), value);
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
            // Unlike DoorFrame, this setter always notifies and validates, even when the same leaf
            // is assigned again.
            this.Model.DoorLeaf1 = value;
            this.RaisePropertyChanged(nameof(DoorLeaf1));
            this.ValidateProperty(nameof(DoorLeaf1), value);
         }
      }
      #endregion Model Properties
   }
}
