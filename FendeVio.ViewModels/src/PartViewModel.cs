/*
 * Builds an editable view of a Part with one PartFinishViewModel per supported finish, and
 * converts it back with ToModel. The constructor copies the model's fields and creates the
 * finishes before it subscribes to its own PropertyChanged. Only later PackageQuantity changes are
 * therefore pushed into each finish, where they keep package prices and rescale unit prices.
 * Finish prices are read, edited and removed by name, and ToModel writes back only the finishes
 * flagged as supported.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.ViewModels
{
    public class PartViewModel : ValidatableViewModel
    {
        public List<PartFinishViewModel> Finishes { get; set; } = new List<PartFinishViewModel>();

        public PartViewModel(Part part, Finishes supportedFinishes)
        {
            // This runs before the handler is attached, so setting PackageQuantity here does not
            // reach the finishes. Each finish gets the quantity in its initializer instead.
            ToViewModel(part, supportedFinishes);
            PropertyChanged += PartViewModel_PropertyChanged;
        }

        private void PartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PackageQuantity")
            {
                foreach (var item in Finishes)
                    item.PackageQuantity = PackageQuantity;
            }
        }

        private void ToViewModel(Part model, Finishes supportedFinishes)
        {
            PartNumber = model.PartNumber;
            Description = model.Description;
            PartType = model.PartType;
            PartID = model.PartID;
            Multiplier = model.Multiplier;
            StockLength = model.StockLength;
            PackageQuantity = model.PackageQuantity;
            Weight = model.Weight;
            CatalogPage = model.CatalogPage;
            CatalogCode = model.CatalogCode;
            DoesNotNeedCleanupCuts = model.DoesNotNeedCleanupCuts;
            Supplier = model.Supplier;
            JobID = model.JobID;

            foreach (var supportedFinish in supportedFinishes)
            {
                var unitPrice = model.GetPrice(supportedFinish.Index);
                // The initializer sets PackageQuantity before UnitPrice, so the quantity setter
                // sees a null price and the model's price is stored as the unit price unchanged.
                // IsSupported is fixed here by whether the model has a price for that index, and
                // UpdatePrice does not change it.
                Finishes.Add(new PartFinishViewModel
                {
                    Name = supportedFinish.Name,
                    PackageQuantity = PackageQuantity,
                    UnitPrice = unitPrice,
                    IsSupported = unitPrice != null,
                    Index = supportedFinish.Index
                });
            }
        }

        /// <summary>
        /// Uses the first finish with that name and returns null when no name matches or when that
        /// finish's price is null.
        /// </summary>
        public decimal? GetPrice(string name) => Finishes.FirstOrDefault(fp => fp.Name == name)?.UnitPrice;

        /// <summary>
        /// Throws NullReferenceException when no finish has the name. With duplicate names, only
        /// the first match is updated.
        /// </summary>
        public void UpdatePrice(string name, decimal? value) => Finishes.FirstOrDefault(fp => fp.Name == name).UnitPrice = value;

        /// <summary>
        /// With no match, Remove receives null and returns false without changing the list. With
        /// duplicate names, only the first match is removed.
        /// </summary>
        public void RemovePrice(string name) => Finishes.Remove(Finishes.FirstOrDefault(f => f.Name == name));

        private decimal? GetUnitPrice(int index)
        {
            var finish = Finishes.FirstOrDefault(fp => fp.Index == index);

            // A missing or unsupported finish gives null. Otherwise a null price counts as 0 and
            // is divided by PackageQuantity, with 0 or less counting as 1; for example, UnitPrice
            // 12 at quantity 4 gives 3.
            return finish == null || finish.IsSupported == false ? null : finish.UnitPrice.GetValueOrDefault() / (PackageQuantity > 0 ? PackageQuantity : 1);
        }

        public Part ToModel()
        {
            var part = new Part
            {
                Supplier = Supplier,
                PartNumber = PartNumber,
                Description = Description,
                PartType = PartType,
                Multiplier = Multiplier,
                PartID = PartID,
                StockLength = StockLength,
                Weight = Weight,
                PackageQuantity = PackageQuantity,                
                CatalogCode = CatalogCode,
                CatalogPage = CatalogPage,
                DoesNotNeedCleanupCuts = DoesNotNeedCleanupCuts,
                JobID = JobID
            };

            foreach (var finish in Finishes)
            {
                // A finish that had no model price at construction stays unsupported and is left
                // out here, even if UpdatePrice later gave it a price.
                if (finish.IsSupported)
                    part.Finishes.Add(finish.ToModel());
            }

            return part;
        }

        /// <summary>
        /// UserID, LastModified, IsObsolete and DetailName are neither read from the model in
        /// ToViewModel nor written by ToModel.
        /// </summary>
        private int _UserID;
		public int UserID
		{
			get => _UserID;
			set => Set(ref _UserID, value);
		}

		private int _JobID;
		public int JobID
		{
			get => _JobID;
			set => Set(ref _JobID, value);
		}

		private int _PartID;
		public int PartID
		{
			get => _PartID;
			set => Set(ref _PartID, value);
		}

		private string _PartNumber;
		public string PartNumber
		{
			get => _PartNumber;
			set => Set(ref _PartNumber, value);
		}

		private string _PartType;
		public string PartType
		{
			get => _PartType;
			set => Set(ref _PartType, value);
		}

		private string _Description;
		public string Description
		{
			get => _Description;
			set => Set(ref _Description, value);
		}

		private float _Multiplier;
		public float Multiplier
		{
			get => _Multiplier;
			set => Set(ref _Multiplier, value);
		}

		private float _StockLength;
		public float StockLength
		{
			get => _StockLength;
			set => Set(ref _StockLength, value);
		}

		private float _Weight;
		public float Weight
		{
			get => _Weight;
			set => Set(ref _Weight, value);
		}

		private int _PackageQuantity;
		public int PackageQuantity
		{
			get => _PackageQuantity;
			set => Set(ref _PackageQuantity, value);
		}

		private string _CatalogCode;
		public string CatalogCode
		{
			get => _CatalogCode;
			set => Set(ref _CatalogCode, value);
		}

		private string _CatalogPage;
		public string CatalogPage
		{
			get => _CatalogPage;
			set => Set(ref _CatalogPage, value);
		}

		private bool _DoesNotNeedCleanupCuts;
		public bool DoesNotNeedCleanupCuts
		{
			get => _DoesNotNeedCleanupCuts;
			set => Set(ref _DoesNotNeedCleanupCuts, value);
		}

		private System.DateTime? _LastModified;
		public System.DateTime? LastModified
		{
			get => _LastModified;
			set => Set(ref _LastModified, value);
		}

		private string _Supplier;
		public string Supplier
		{
			get => _Supplier;
			set => Set(ref _Supplier, value);
		}

		private bool _IsObsolete;
		public bool IsObsolete
		{
			get => _IsObsolete;
			set => Set(ref _IsObsolete, value);
		}

		private string _DetailName;
		public string DetailName
		{
			get => _DetailName;
			set => Set(ref _DetailName, value);
		}
    }
}
