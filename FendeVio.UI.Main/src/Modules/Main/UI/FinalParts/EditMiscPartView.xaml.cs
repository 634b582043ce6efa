/*
 * Edits one user-added miscellaneous part entry: a Part plus quantity, reason, finish and an id,
 * checked by a MiscPartListItemValidator. Setting Part refreshes the values read through it and
 * asks the owning AddFinalPartViewModel for the finishes that part supports. The edited entry is
 * converted either to a MiscPartListItem or to an ExpandedMiscPartListItem that carries a resolved
 * package price.
 */
using FluentValidation;
using FluentValidation.Results;
using CalvaVex.MVVM;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Util;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FinalParts
{
	public class EditMiscPartViewModel : ValidatableObservable
	{

		#region Fields

		/// <summary>
		/// UpdateSupportedFinishes calls this owner, so it must be non-null before Part is
		/// assigned.
		/// </summary>
		internal AddFinalPartViewModel Owner { get; set; }

		MiscPartListItemValidator _validator = new MiscPartListItemValidator();

		Part _part;

		string _id;

		int _quantity = 1;

		string _reason;

		int _PackageQuantity = 1;

		decimal _Price = 0M;

		List<Finish> _SupportedFinishes = new List<Finish>();

		Finish _finish;

		#endregion Fields

		#region Properties

		public EditMiscPartViewModel(AddFinalPartViewModel owner)
		{

			Owner = owner;
		}

		public Part Part
		{
			get { return _part; }
			set
			{
				SetProperty(ref _part, value);
				// Description, PartType and Multiplier read through Part and have no fields of
				// their own, so their change notices are raised here by hand.
				RaisePropertyChanged(nameof(Description));
				RaisePropertyChanged(nameof(PartType));
				RaisePropertyChanged(nameof(Multiplier));
				RaisePropertyChanged(nameof(SupportedFinishes));
				RaisePropertyChanged(nameof(ShowNoFinishesMessage));

				// Runs after the notifications. It replaces the list through the SupportedFinishes
				// setter, which raises ShowNoFinishesMessage again with the new count.
				UpdateSupportedFinishes();
			}
		}
		public string Id
		{
			get
			{
				return _id;
			}
			set
			{
				SetProperty(ref _id, value);
			}
		}

		public int Quantity
		{
			get { return _quantity; }
			set 
			{ 
				SetProperty(ref _quantity, value);
			}
		}

		public string Description 
		{ 
			// Like the other part-derived values this is null-guarded, so reading it before
			// Part is set yields null.
			get => Part?.Description; 
		}

		public string Reason
		{
			get
			{
				return _reason;
			}
			set
			{
				SetProperty(ref _reason, value);

			}

		}
		public string PartType { get { return Part?.Type; } }

		public int PackageQuantity
		{
			get
			{
				return _PackageQuantity;
			}
			set
			{
				SetProperty(ref _PackageQuantity, value);
			}
		}

		public decimal Price
		{
			get
			{
				return _Price;
			}
			set
			{
				SetProperty(ref _Price, value);
			}
		}
		/// <summary>
		/// With no Part the multiplier falls back to 1.
		/// </summary>
		public float Multiplier { get => Part?.Multiplier ?? 1; }

		public List<Finish> SupportedFinishes 
		{ 
			get 
			{
				return _SupportedFinishes;
			} 
			set
			{
				SetProperty(ref _SupportedFinishes, value);
				RaisePropertyChanged(nameof(ShowNoFinishesMessage));

			} 
		}

		public Finish Finish
		{
			get { return _finish; }
			set { SetProperty(ref _finish, value); }
		}


		/// <summary>
		/// True only once a part is chosen and its finish list is empty, so an empty list before
		/// any selection shows no message.
		/// </summary>
		public bool ShowNoFinishesMessage => Part != null && SupportedFinishes.Count == 0;

		#endregion Properties

		#region Methods

		/// <summary>
		/// Requires Part to be set. A null Finish gives a null FinishId, and Id is passed through
		/// as it is held.
		/// </summary>
		internal MiscPartListItem ToModel()
		{

			MiscPartListItem ret = new MiscPartListItem
			{
				PartId = _part.Id,
				PartNumber = _part.PartNumber,
				Quantity = Quantity,
				Reason = this.Reason,
				FinishId = Finish?.Id,
				Id = _id

			};


			return ret;
		}

		internal ExpandedMiscPartListItem ToExpandedMiscPart()
		{
			// Requires both Part and Finish to be set.
			ExpandedMiscPartListItem ret = new ExpandedMiscPartListItem(_part, Finish);

			ret.FinishId = Finish.Id;

			// The price comes from the finish that ResolvePricedFinish picks for this part. A
			// missing price throws InvalidOperationException rather than falling back to zero.
			var finish = PartSelectionHelpers.ResolvePricedFinish(_part, Finish);

			if (!finish.Price.HasValue)
			{
				throw new InvalidOperationException(
					$"Part '{_part.PartNumber}' has no price for finish '{Finish.Name}'.");
			}

			ret.PackagePrice = finish.Price.Value;

			ret.Quantity = Quantity;
			ret.Reason = Reason;
			// UserAdded marks the entry as editable, because FinalPartAdjustment treats every
			// other source as read-only.
			ret.Source = MiscPartSource.UserAdded;
			ret.Id = _id;

			return ret;
		}

		internal void UpdateSupportedFinishes()
		{
			// Empties the current list object before it is replaced with the owner's list for the
			// new part.
			SupportedFinishes.Clear();

			SupportedFinishes = Owner.GetListOfSupportedFinishes(_part);
		}


		#endregion Methods

		#region Validation

		protected override ValidationResult ValidateProperty(string propertyName)
		{
			// Limits validation to the one named property, so editing Quantity reports only
			// Quantity's rules.
			var val = _validator.Validate(this, strategy => { strategy.IncludeProperties(propertyName); });
			return val;
		}

		protected override ValidationResult ValidateObject()
		{
			ValidationResult results = _validator.Validate(this);
			return results;
		}

		protected override void RaiseErrorsChanged(string propertyName)
		{
			base.RaiseErrorsChanged(propertyName);

			// When the whole object is revalidated, raise the errors for part and finish explicitly
			// so that their validation messages are shown.
			if (propertyName == null)
			{
				RaiseErrorsChanged(nameof(Part));
				RaiseErrorsChanged(nameof(Finish));
			}

		}
		#endregion Validation

	}
}
