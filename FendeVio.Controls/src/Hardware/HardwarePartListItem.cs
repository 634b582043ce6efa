/*
 * Wraps a HardwarePart entity as a bindable, validatable item for editing. FromModel copies the
 * entity's fields in, and ToModel builds a new entity from the scalar fields and the finish list.
 * All state lives in private fields written through the base class's Set helper, so each property
 * change is announced to bindings. Prices are kept per finish index in ten package-price slots,
 * and ten read-only unit-price properties divide them by the package quantity on every read.
 * Because the unit prices store nothing, each setter they depend on (Price0..Price9 and
 * PackageQuantity) raises their change notifications itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Hardware
{
    /// <summary>
    /// Editable view model for one hardware part. Price0..Price9 hold package prices, one slot per
    /// finish index. UnitPrice0..UnitPrice9 are derived from them by dividing by the package
    /// quantity.
    /// </summary>
    public class HardwarePartListItem : ValidatableViewModel
    {
        /// <summary>
        /// Backing fields for the bindable properties below. Inside the class they are written only
        /// by the property setters, so every change passes through Set.
        /// </summary>
        private int _PartID;
        private string _PartNumber;
        private string _PartType;
        private string _Description;
        private float _Multiplier;
        /// <summary>
        /// Holds finish objects owned by this item: FromModel and ToModel both copy finishes, so
        /// nothing here is shared with an entity.
        /// </summary>
        private List<HardwarePartFinish> _Finishes;
        private float _StockLength;
        private float _Weight;
        private int _PackageQuantity;
        private string _CatalogCode;
        private string _CatalogPage;
        private DateTime? _LastModified;
        private int _SupplierId;

        /// <summary>
        /// Package price for finish index 0. It plays the same role as the _packagePrice fields
        /// below, which back Price1..Price9.
        /// </summary>
        private decimal? _Price0;
        
        private decimal? _packagePrice1;
        private decimal? _packagePrice2;
        private decimal? _packagePrice3;
        private decimal? _packagePrice4;
        private decimal? _packagePrice5;
        private decimal? _packagePrice6;
        private decimal? _packagePrice7;
        private decimal? _packagePrice8;
        private decimal? _packagePrice9;
       
        /// <summary>
        /// Finishes stays null until FromModel or the Finishes setter assigns a list. ToModel
        /// enumerates that list, so one must be assigned before ToModel is called.
        /// </summary>
        public HardwarePartListItem()
            : base()
        {
        }

        public HardwarePartListItem(HardwarePart p)
        {
            // p must not be null, because FromModel reads its members without checking.
            FromModel(p);
        }

        /// <summary>
        /// Copies every field from the entity and fills the price slot for each finish. Slots whose
        /// index no finish uses keep their current value, which is null on a new instance.
        /// </summary>
        public void FromModel(HardwarePart p)
        {
            // Each assignment goes through a property setter and raises a change notification. The
            // PackageQuantity assignment also raises all ten UnitPrice notifications.
            this.PartNumber = p.PartNumber;
            this.Description = p.Description;
            this.PartID = p.PartID;
            this.PartType = p.PartType;
            this.Multiplier = p.Multiplier;
            this.StockLength = p.StockLength;
            this.Weight = p.Weight;
            // PackageQuantity must be set before the price loop below, because pkgQty is read from
            // this property and not from p.
            this.PackageQuantity = p.PackageQuantity;
            this.CatalogPage = p.CatalogPage;
            this.CatalogCode = p.CatalogCode;
            this.SupplierId = p.SupplierId;

            this.LastModified = p.LastModified;

            // Finishes are deep-copied so that edits made here do not change the entity passed in.
            this.Finishes = new List<HardwarePartFinish>();
            // p.Finishes must not be null, since both loops in this method enumerate it.
            foreach (var f in p.Finishes)
            {
                this.Finishes.Add(f.DeepCopy());
            }

            // A package quantity of zero or less counts as 1, so a part without packaging has
            // package price equal to unit price. UnitPriceN uses the same rule, so the two
            // conversions always invert each other.
            var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
            // The loop reads the entity's own finishes for index and price. The copies in
            // this.Finishes are not consulted.
            foreach (var pf in p.Finishes)
            {
                var index = pf.Index;
                // The entity returns a per-unit price, which is scaled to a package price here.
                // For example, 2.50 with a package quantity of 4 stores 10.00, and UnitPriceN then
                // shows 2.50 again.
                var price = p.GetPrice(index);
                // If two finishes share an index, the later one in the list overwrites the slot
                // set by the earlier one.
                switch (index)
                {
                    case 0:
                        Price0 = price * pkgQty;
                        break;
                    case 1:
                        Price1 = price * pkgQty;
                        break;
                    case 2:
                        Price2 = price * pkgQty;
                        break;
                    case 3:
                        Price3 = price * pkgQty;
                        break;
                    case 4:
                        Price4 = price * pkgQty;
                        break;
                    case 5:
                        Price5 = price * pkgQty;
                        break;
                    case 6:
                        Price6 = price * pkgQty;
                        break;
                    case 7:
                        Price7 = price * pkgQty;
                        break;
                    case 8:
                        Price8 = price * pkgQty;
                        break;
                    case 9:
                        Price9 = price * pkgQty;
                        break;
                    // Only finish indexes 0 through 9 have a slot. Any other index throws partway
                    // through the loop, so slots for finishes handled before it are already set.
                    default:
                        // The message names the part and the finish so the bad entry can be found
                        // in the data.
                        throw new ArgumentException("Part '" + p.PartNumber + "' has an invalid index set for finish '" + pf.FinishName + "'");
                }
            }
        }

        /// <summary>
        /// Builds a new entity from the editable fields. Finishes are deep-copied, so the returned
        /// model shares no finish objects with this item.
        /// </summary>
        public HardwarePart ToModel()
        {
            // The scalar fields copied here are the same set that FromModel reads, so a
            // FromModel/ToModel pair keeps them unchanged.
            var p = new HardwarePart();
            p.PartNumber = this.PartNumber;
            p.Description = this.Description;
            p.Multiplier = this.Multiplier;
            p.StockLength = this.StockLength;
            p.Weight = this.Weight;
            p.PartType = this.PartType;
            p.PartID = this.PartID;
            p.PackageQuantity = this.PackageQuantity;
            p.CatalogPage = this.CatalogPage;
            p.CatalogCode = this.CatalogCode;
            p.SupplierId = this.SupplierId;
            p.LastModified = this.LastModified;
            p.Finishes = new List<HardwarePartFinish>();
            foreach (var f in this.Finishes)
            {
                p.Finishes.Add(f.DeepCopy());
            }

            return p;
        }

        /// <summary>
        /// Set comes from ValidatableViewModel and both stores the value and raises the change
        /// notification used by bindings.
        /// </summary>
        public int PartID
        {
            get { return _PartID; }
            set { Set(ref _PartID, value); }
        }

        /// <summary>
        /// Validation needs a non-null part number of at least one character.
        /// </summary>
        [Required]
        [MinLength(1)]
        public string PartNumber
        {
            get
            {
                return this._PartNumber;
            }

            set
            {
                this.Set(ref this._PartNumber, value);
            }
        }

        /// <summary>
        /// With DataAnnotations' default AllowEmptyStrings of false, Required rejects null, empty
        /// and whitespace-only part types.
        /// </summary>
        [Required]
        public string PartType
        {
            get
            {
                return this._PartType;
            }

            set
            {
                this.Set(ref this._PartType, value);
            }
        }

        /// <summary>
        /// This property has no validation attributes, so null or empty descriptions pass
        /// validation.
        /// </summary>
        public string Description
        {
            get
            {
                return this._Description;
            }

            set
            {
                this.Set(ref this._Description, value);
            }
        }

        /// <summary>
        /// Copied unchanged in both directions. No range is enforced here.
        /// </summary>
        public float Multiplier
        {
            get
            {
                return this._Multiplier;
            }

            set
            {
                Set(ref this._Multiplier, value);
            }
        }

        /// <summary>
        /// A change is raised only when the list itself is replaced. List&lt;T&gt; raises no
        /// collection notifications, so items added after assignment, as FromModel does, are not
        /// announced.
        /// </summary>
        public List<HardwarePartFinish> Finishes
        {
            get
            {
                return this._Finishes;
            }

            set
            {
                this.Set(ref this._Finishes, value);
            }
        }

        public float StockLength
        {
            get
            {
                return this._StockLength;
            }

            set
            {
                Set(ref this._StockLength, value);
            }
        }

        public float Weight
        {
            get
            {
                return this._Weight;
            }

            set
            {
                Set(ref this._Weight, value);
            }
        }

        /// <summary>
        /// Each UnitPriceN divides by this value, so a change must refresh all ten. For example,
        /// with Price3 = 12, a quantity of 3 shows UnitPrice3 = 4, and setting the quantity to 0
        /// shows 12.
        /// </summary>
        public int PackageQuantity
        {
            get
            {
                return this._PackageQuantity;
            }

            set
            {
                Set(ref this._PackageQuantity, value);
                // The bound of 10 matches slots 0..9. The names built here must match the
                // UnitPrice property names exactly, or bindings miss the update.
                for (int i = 0; i < 10; i++)
                {
                    RaisePropertyChanged("UnitPrice" + i);
                }
            }
        }

        public string CatalogCode
        {
            get
            {
                return this._CatalogCode;
            }

            set
            {
                this.Set(ref this._CatalogCode, value);
            }
        }

        public string CatalogPage
        {
            get
            {
                return this._CatalogPage;
            }

            set
            {
                this.Set(ref this._CatalogPage, value);
            }
        }

        /// <summary>
        /// Null is kept as null in both directions.
        /// </summary>
        public DateTime? LastModified
        {
            get
            {
                return this._LastModified;
            }

            set
            {
                this.Set(ref this._LastModified, value);
            }
        }

        public int SupplierId
        {
            get
            {
                return this._SupplierId;
            }

            set
            {
                Set(ref this._SupplierId, value);
            }
        }
        
        /// <summary>
        /// Null when the package price is null, because the division is lifted over decimal?. Has
        /// no setter: it changes only through Price0 or PackageQuantity.
        /// </summary>
        public decimal? UnitPrice0
        {
            // The value is computed on every read and never stored. The division uses decimal
            // arithmetic with no rounding to cents, so 10.00 over a quantity of 3 gives
            // 3.3333333333333333333333333333.
            get
            {
                // A zero or negative quantity is treated as 1, the same rule FromModel uses when
                // it scales prices up.
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price0;
                return price / pkgQty;
            }
        }
        
        /// <summary>
        /// Same rule as UnitPrice0, applied to Price1. UnitPrice2..UnitPrice9 follow the same
        /// pattern, each with its own price slot.
        /// </summary>
        public decimal? UnitPrice1
        {
            get
            {
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price1;
                return price / pkgQty;
            }
        }

        public decimal? UnitPrice2
        {
            get
            {
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price2;
                return price / pkgQty;
            }
        }
        public decimal? UnitPrice3
        {
            get
            {
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price3;
                return price / pkgQty;
            }
        }
        public decimal? UnitPrice4
        {
            get
            {
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price4;
                return price / pkgQty;
            }
        }
        public decimal? UnitPrice5
        {
            get
            {
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price5;
                return price / pkgQty;
            }
        }
        public decimal? UnitPrice6
        {
            get
            {
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price6;
                return price / pkgQty;
            }
        }
        public decimal? UnitPrice7
        {
            get
            {
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price7;
                return price / pkgQty;
            }
        }
        public decimal? UnitPrice8
        {
            get
            {
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price8;
                return price / pkgQty;
            }
        }
        public decimal? UnitPrice9
        {
            get
            {
                var pkgQty = this.PackageQuantity > 0 ? this.PackageQuantity : 1;
                var price = this.Price9;
                return price / pkgQty;
            }
        }

        /// <summary>
        /// The setter also raises UnitPrice0, because that computed property has no setter of its
        /// own to raise the change. The same pairing holds for Price1..Price9.
        /// </summary>
        public decimal? Price0
        {
            get
            {
                return this._Price0;
            }

            set
            {
                // The field is stored before UnitPrice0 is raised, so a binding that re-reads
                // UnitPrice0 in response sees the new package price.
                Set(ref this._Price0, value);
                RaisePropertyChanged("UnitPrice0");
            }
        }

        public decimal? Price1
        {
            get
            {
                // Price1..Price9 read and write the _packagePrice fields with the matching number.
                return this._packagePrice1;
            }

            set
            {
                // As in Price0, the new value is stored first and the derived unit price is raised
                // second.
                Set(ref this._packagePrice1, value);
                RaisePropertyChanged("UnitPrice1");
            }
        }

        public decimal? Price2
        {
            get
            {
                return this._packagePrice2;
            }

            set
            {
                Set(ref this._packagePrice2, value);
                RaisePropertyChanged("UnitPrice2");
            }
        }

        public decimal? Price3
        {
            get
            {
                return this._packagePrice3;
            }

            set
            {
                Set(ref this._packagePrice3, value);
                RaisePropertyChanged("UnitPrice3");
            }
        }
        public decimal? Price4
        {
            get
            {
                return this._packagePrice4;
            }

            set
            {
                Set(ref this._packagePrice4, value);
                RaisePropertyChanged("UnitPrice4");
            }
        }
        public decimal? Price5
        {
            get
            {
                return this._packagePrice5;
            }

            set
            {
                Set(ref this._packagePrice5, value);
                RaisePropertyChanged("UnitPrice5");
            }
        }
        public decimal? Price6
        {
            get
            {
                return this._packagePrice6;
            }

            set
            {
                Set(ref this._packagePrice6, value);
                RaisePropertyChanged("UnitPrice6");
            }
        }
        public decimal? Price7
        {
            get
            {
                return this._packagePrice7;
            }

            set
            {
                Set(ref this._packagePrice7, value);
                RaisePropertyChanged("UnitPrice7");
            }
        }
        public decimal? Price8
        {
            get
            {
                return this._packagePrice8;
            }

            set
            {
                Set(ref this._packagePrice8, value);
                RaisePropertyChanged("UnitPrice8");
            }
        }
        public decimal? Price9
        {
            get
            {
                return this._packagePrice9;
            }

            set
            {
                Set(ref this._packagePrice9, value);
                // UnitPrice9 is the last slot, matching the highest finish index that FromModel
                // accepts.
                RaisePropertyChanged("UnitPrice9");
            }
        }
    }
}
