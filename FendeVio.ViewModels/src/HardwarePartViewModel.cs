/*
 * Editable copy of a hardware part, plus one finish row for each finish the caller passes in, each
 * row holding that finish's price for the part. Construction copies the part's fields and asks the
 * part for a price per finish index. A finish with no price is still kept but marked unsupported.
 * Rows are looked up by name to read, change or remove prices. ToModel builds a new HardwarePart
 * from the properties and writes back only the rows marked supported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.ViewModels
{
    public class HardwarePartViewModel : ValidatableViewModel
    {
        private int _PartID;
        private int _SupplierId;
        private string _PartNumber;
        private string _Description;
        private float _Multiplier;
        private float _StockLength;
        private float _Weight;
        private int _PackageQuantity;
        private string _CatalogCode;
        private string _CatalogPage;
        private string _PartType;
        private DateTime? _LastModified;

        /// <summary>
        /// Filled by the constructor in the order of the finishes passed in.
        /// </summary>
        public List<HardwarePartFinishViewModel> Finishes { get; set; } = new List<HardwarePartFinishViewModel>();

        public HardwarePartViewModel(HardwarePart hp, Finishes supportedFinishes)
        {
            ToViewModel(hp, supportedFinishes);
        }

        private void ToViewModel(HardwarePart hp, Finishes supportedFinishes)
        {
            SupplierId = hp.SupplierId;
            PartNumber = hp.PartNumber;
            Description = hp.Description;
            PartType = hp.PartType;
            PartID = hp.PartID;
            Multiplier = hp.Multiplier;
            StockLength = hp.StockLength;
            // PackageQuantity is set before the loop because each finish row copies it.
            PackageQuantity = hp.PackageQuantity;
            Weight = hp.Weight;
            CatalogPage = hp.CatalogPage;
            CatalogCode = hp.CatalogCode;

            foreach (var f in supportedFinishes)
            {
                var price = hp.GetPrice(f.Index);
                // The initializer sets PackageQuantity while the row's unit price is still null,
                // so that setter has nothing to rescale, and UnitPrice then takes the part's price
                // as given. Moving UnitPrice above PackageQuantity would divide the price by the
                // quantity: price 12 with quantity 4 would become 3.
                Finishes.Add(new HardwarePartFinishViewModel
                {
                    Name = f.Name,
                    PackageQuantity = PackageQuantity,
                    UnitPrice = price,
                    IsSupported = price.HasValue,
                    Index = f.Index,
                });
            }
        }

        /// <summary>
        /// Returns null both when no row has that name and when the row has no price; with
        /// duplicate names the first row wins.
        /// </summary>
        public decimal? GetPrice(string name)
        {
            return Finishes.FirstOrDefault(fp => fp.Name == name)?.UnitPrice;
        }

        public void UpdatePrice(string name, decimal? value)
        {
            // The name must match a row. The first matching row's UnitPrice is replaced, which
            // also raises that row's PackagePrice notice.
            Finishes.FirstOrDefault(fp => fp.Name == name).UnitPrice = value;
        }

        public void RemovePrice(string name)
        {
            // An unknown name passes null to Remove, which leaves the list unchanged as long as it
            // holds no null entries.
            Finishes.Remove(Finishes.FirstOrDefault(f => f.Name == name));
        }

        private decimal? GetUnitPrice(int index)
        {
            var f = Finishes.FirstOrDefault(fp => fp.Index == index);

            if(f == null || !f.IsSupported) return null;

            return f.UnitPrice.GetValueOrDefault() / (PackageQuantity > 0 ? PackageQuantity : 1);
        }

        #region Model

        public HardwarePart ToModel()
        {
            var model = new HardwarePart();

            model.SupplierId = SupplierId;
            model.PartNumber = PartNumber;
            model.Description = Description;
            model.PartType = PartType;
            model.Multiplier = Multiplier;
            model.PartID = PartID;
            model.StockLength = StockLength;
            model.Weight = Weight;
            model.PackageQuantity = PackageQuantity;
            model.CatalogCode = CatalogCode;
            model.CatalogPage = CatalogPage;

            // Unsupported rows are skipped, so a finish that had no price stays out of the model.
            // LastModified is not copied.
            foreach (var fp in Finishes)
            {
                if(fp.IsSupported)
                    model.Finishes.Add(fp.ToModel());
            }

            return model;
        }
        #endregion 
    
        #region ViewModel HardwarePart Properties

        [Key]
        public int PartID
        {
            get { return _PartID; }
            set { Set(ref _PartID, value); }
        }

        /// <summary>
        /// The range starts at 1, so the default SupplierId of 0 fails the Range check.
        /// </summary>
        [Required, Range(1, int.MaxValue)]
        public int SupplierId
        {
            get { return _SupplierId; }
            set { Set(ref _SupplierId, value); }
        }

        [Required, MaxLength(50)]
        public string PartNumber
        {
            get { return _PartNumber; }
            set { Set(ref _PartNumber, value); }
        }

        [Required, MaxLength(200)]
        public string Description
        {
            get { return _Description; }
            set { Set(ref _Description, value); }
        }

        [Required]
        public float Multiplier
        {
            get { return _Multiplier; }
            set { Set(ref _Multiplier, value); }
        }

        [Required, Range(0, 1000)]
        public float StockLength
        {
            get { return _StockLength; }
            set { Set(ref _StockLength, value); }
        }

        [Required, Range(0, 100000)]
        public float Weight
        {
            get { return _Weight; }
            set { Set(ref _Weight, value); }
        }

        [Required, Range(0, 100000)]
        public int PackageQuantity
        {
            get { return _PackageQuantity; }
            set { Set(ref _PackageQuantity, value); }
        }

        public string CatalogCode
        {
            get { return _CatalogCode; }
            set { Set(ref _CatalogCode, value); }
        }

        public string CatalogPage
        {
            get { return _CatalogPage; }
            set { Set(ref _CatalogPage, value); }
        }

        [Required]
        public string PartType
        {
            get { return _PartType; }
            set { Set(ref _PartType, value); }
        }

        public DateTime? LastModified
        {
            get { return _LastModified; }
            set { Set(ref _LastModified, value); }
        }
        
        #endregion
    }
}
