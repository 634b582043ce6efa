/*
 * Flattens a Part into a validatable, bindable line item with scalar fields and ten price slots,
 * Price0 through Price9, one per finish index. FromModel copies the Part's fields, calls DeepCopy
 * on each finish, and fills each slot with a package price: the Part's price for that index times
 * the package quantity. Each UnitPriceN getter divides its slot back by the same quantity. ToModel
 * builds a new Part from the scalar fields and a second DeepCopy of every entry in Finishes,
 * rather than handing out this item's list.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Parts
{
    public class PartLineItem : ValidatableViewModel
    {
        /// <summary>
        /// Leaves every field at its default; Finishes stays null until FromModel or the setter
        /// assigns a list.
        /// </summary>
        public PartLineItem()
        {

        }

        /// <summary>
        /// Fills the item through FromModel, so the same index check and exception apply.
        /// </summary>
        public PartLineItem(Part p)
        {
            FromModel(p);
        }

        /// <summary>
        /// Can be called again on an existing item. Scalars and Finishes are overwritten, but a
        /// price slot whose index does not appear in p.Finishes keeps its earlier value.
        /// </summary>
        public void FromModel(Part p)
        {
            this.PartNumber = p.PartNumber;
            this.Description = p.Description;
            this.JobID = p.JobID;
            this.PartID = p.PartID;
            this.PartType = p.PartType;
            this.Multiplier = p.Multiplier;
            this.StockLength = p.StockLength;
            this.Weight = p.Weight;
            this.PackageQuantity = p.PackageQuantity;
            this.CatalogPage = p.CatalogPage;
            this.CatalogCode = p.CatalogCode;
            this.Supplier = p.Supplier;
            this.LastModified = p.LastModified;
            this.IsObsolete = p.IsObsolete;

            // Deep copy the finishes.
            this.Finishes = new List<PartFinish>();
            foreach (var f in p.Finishes)
            {
                Finishes.Add(f.DeepCopy());
            }


            // A package quantity of zero or less counts as 1. For example, a price of 2.50 with
            // quantity 12 gives a package price of 30.00, and with quantity 0 it stays 2.50.
            var quantity = PackageQuantity > 0 ? PackageQuantity : 1;
            foreach (var f in p.Finishes)
            {
                // calculate the package price from the unit price
                var index = f.Index;
                // The price comes from Part.GetPrice for the finish's index, not from the copied
                // finish object.
                var price = p.GetPrice(index);
                switch (index)
                {
                    case 0: this.Price0 = price * quantity; break;
                    case 1: this.Price1 = price * quantity; break;
                    case 2: this.Price2 = price * quantity; break;
                    case 3: this.Price3 = price * quantity; break;
                    case 4: this.Price4 = price * quantity; break;
                    case 5: this.Price5 = price * quantity; break;
                    case 6: this.Price6 = price * quantity; break;
                    case 7: this.Price7 = price * quantity; break;
                    case 8: this.Price8 = price * quantity; break;
                    case 9: this.Price9 = price * quantity; break;
                    // An index outside 0 to 9 throws after the scalar fields, Finishes and any
                    // earlier slots have already been set, leaving the item partly filled.
                    default:
                        throw new ArgumentException($"Part '{p.PartNumber}' has an invalid index set for finish '{f.FinishName}'");
                }
            }
        }

        /// <summary>
        /// Prices reach the new Part only through the copied Finishes list; the PriceN slots and
        /// UnitPriceN values are not read here.
        /// </summary>
        public Part ToModel()
        {
            var p = new Part
            {
                PartNumber = this.PartNumber,
                Description = this.Description,
                Multiplier = this.Multiplier,
                StockLength = this.StockLength,
                Weight = this.Weight,
                PartType = this.PartType,
                JobID = this.JobID,
                PartID = this.PartID,
                PackageQuantity = this.PackageQuantity,
                CatalogPage = this.CatalogPage,
                CatalogCode = this.CatalogCode,
                Supplier = this.Supplier,
                IsObsolete = this.IsObsolete,
                LastModified = this.LastModified
            };

            // Deep copy the finishes.
            p.Finishes = new List<PartFinish>();
            foreach (var f in this.Finishes)
            {
                p.Finishes.Add( f.DeepCopy() );
            }

            return p;
        }

        #region Properties

        public int JobID
        {
            get => _JobID;
            set => Set(ref _JobID, value);
        }
        private int _JobID;

        public int PartID
        {
            get => _PartID;
            set => Set(ref _PartID, value);
        }
        private int _PartID;

        /// <summary>
        /// RequiredAttribute by default rejects null, empty and whitespace-only strings;
        /// MinLength(1) additionally demands at least one character.
        /// </summary>
        [Required]
        [MinLength(1)]
        public string PartNumber
        {
            get => _PartNumber;
            set => Set(ref _PartNumber, value);
        }
        private string _PartNumber;

        /// <summary>
        /// PartType must be non-null and not blank under the default RequiredAttribute rules.
        /// </summary>
        [Required]
        public string PartType
        {
            get => _PartType;
            set => Set(ref _PartType, value);
        }
        private string _PartType;

        public string Description
        {
            get => _Description;
            set => Set(ref _Description, value);
        }
        private string _Description;

        public float Multiplier
        {
            get => _Multiplier;
            set => Set(ref _Multiplier, value);
        }
        private float _Multiplier;

        /// <summary>
        /// Holds the copies made in FromModel; ToModel copies these again when it builds a Part.
        /// </summary>
        public List<PartFinish> Finishes
        {
            get => _Finishes;
            set => Set(ref _Finishes, value);
        }

        private List<PartFinish> _Finishes;

        public float StockLength
        {
            get => _StockLength;
            set => Set(ref _StockLength, value);
        }
        private float _StockLength;

        public float Weight
        {
            get => _Weight;
            set => Set(ref _Weight, value);
        }
        private float _Weight;

        /// <summary>
        /// Serves as the multiplier in FromModel and the divisor in every UnitPriceN getter; values
        /// of zero or less are treated as 1 in both places.
        /// </summary>
        public int PackageQuantity
        {
            get => _PackageQuantity;
            set => Set(ref _PackageQuantity, value);
        }
        private int _PackageQuantity;

        public string CatalogCode
        {
            get => _CatalogCode;
            set => Set(ref _CatalogCode, value);
        }
        private string _CatalogCode;

        public string CatalogPage
        {
            get => _CatalogPage;
            set => Set(ref _CatalogPage, value);
        }
        private string _CatalogPage;

        public DateTime? LastModified
        {
            get => _LastModified;
            set => Set(ref _LastModified, value);
        }
        private DateTime? _LastModified;

        public string Supplier
        {
            get => _Supplier;
            set => Set(ref _Supplier, value);
        }
        private string _Supplier;

        #endregion

        #region Unit Price

        /// <summary>
        /// Computed on each read as Price0 divided by the package quantity, with a quantity of zero
        /// or less treated as 1. For example, 30.00 over 12 gives 2.50, and a null Price0 gives
        /// null. UnitPrice1 to UnitPrice9 follow the same rule for their own slots.
        /// </summary>
        public decimal? UnitPrice0
        {
            get
            {
                var p = Price0;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }

        public decimal? UnitPrice1
        {
            get
            {
                var p = Price1;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }

        public decimal? UnitPrice2
        {
            get
            {
                var p = Price2;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }

        public decimal? UnitPrice3
        {
            get
            {
                var p = Price3;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }


        public decimal? UnitPrice4
        {
            get
            {
                var p = Price4;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }


        public decimal? UnitPrice5
        {
            get
            {
                var p = Price5;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }


        public decimal? UnitPrice6
        {
            get
            {
                var p = Price6;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }


        public decimal? UnitPrice7
        {
            get
            {
                var p = Price7;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }


        public decimal? UnitPrice8
        {
            get
            {
                var p = Price8;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }

        public decimal? UnitPrice9
        {
            get
            {
                var p = Price9;
                var q = (PackageQuantity > 0 ? PackageQuantity : 1);

                return p / q;
            }
        }


        /// <summary>
        /// Holds the package price for finish index 0; the setter also raises a change for
        /// UnitPrice0 because that getter is derived from this slot. Price1 to Price9 do the same
        /// for their indices.
        /// </summary>
        public decimal? Price0
        {
            get => _Price0;
            set { Set(ref _Price0, value); RaisePropertyChanged("UnitPrice0"); }
        }
        private decimal? _Price0;

        /// <summary>
        /// Backing fields from index 1 upward are named _packagePriceN, but they hold the same kind
        /// of package price that _Price0 holds for index 0.
        /// </summary>
        public decimal? Price1
        {
            get => _packagePrice1;
            set { Set(ref _packagePrice1, value); RaisePropertyChanged("UnitPrice1"); }
        }
        private decimal? _packagePrice1;

        public decimal? Price2
        {
            get => _packagePrice2;
            set { Set(ref _packagePrice2, value); RaisePropertyChanged("UnitPrice2"); }
        }
        private decimal? _packagePrice2;

        public decimal? Price3
        {
            get => _packagePrice3;
            set { Set(ref _packagePrice3, value); RaisePropertyChanged("UnitPrice3"); }
        }
        private decimal? _packagePrice3;

        public decimal? Price4
        {
            get => _packagePrice4;
            set { Set(ref _packagePrice4, value); RaisePropertyChanged("UnitPrice4"); }
        }
        private decimal? _packagePrice4;

        public decimal? Price5
        {
            get => _packagePrice5;
            set { Set(ref _packagePrice5, value); RaisePropertyChanged("UnitPrice5"); }
        }
        private decimal? _packagePrice5;

        public decimal? Price6
        {
            get => _packagePrice6;
            set { Set(ref _packagePrice6, value); RaisePropertyChanged("UnitPrice6"); }
        }
        private decimal? _packagePrice6;

        public decimal? Price7
        {
            get => _packagePrice7;
            set { Set(ref _packagePrice7, value); RaisePropertyChanged("UnitPrice7"); }
        }
        private decimal? _packagePrice7;

        public decimal? Price8
        {
            get => _packagePrice8;
            set { Set(ref _packagePrice8, value); RaisePropertyChanged("UnitPrice8"); }
        }
        private decimal? _packagePrice8;

        public decimal? Price9
        {
            get => _packagePrice9;
            set { Set(ref _packagePrice9, value); RaisePropertyChanged("UnitPrice9"); }
        }
        private decimal? _packagePrice9;

        #endregion

        /// <summary>
        /// Copied to and from Part.IsObsolete; nothing in this class reads it otherwise.
        /// </summary>
        public bool IsObsolete
        {
            get => _IsObsolete;
            set => Set(ref _IsObsolete, value);
        }
        private bool _IsObsolete;
    }
}
