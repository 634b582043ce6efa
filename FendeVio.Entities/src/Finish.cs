using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Collections.Generic;

namespace FendeVio.Entities
{
	/// <summary>
	/// A class representing a finish.
	/// </summary>
	[ComVisible(true)]
	[Guid("B393BA0F-788D-4561-A824-F46CA47A5F39")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Finish
	{
		/// <summary>
		/// The index.
		/// </summary>
		public int Index { get; set; } = -1;

		/// <summary>
		/// The name.
		/// </summary>
		public string? Name { get; set; }

		/// <summary>
		/// The part suffix.
		/// </summary>
		public string? PartSuffix { get; set; }
	}

	/// <summary>
	/// A class representing a collection of finishes.
	/// </summary>
	[ComVisible(true)]
	[Guid("E82098DF-5291-4571-8FC4-28374C7B81C5")]
	[ClassInterface(ClassInterfaceType.None)]
	public class Finishes : List<Finish>, IFinishes
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Finishes"/> class.
		/// </summary>
		public Finishes()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Finishes"/> class.
		/// </summary>
		/// <param name="finishes">The finishes.</param>
		public Finishes(IEnumerable<Finish> finishes) : base(finishes)
		{
		}

		/// <summary>
		/// Gets or sets the id for this collection of finishes.
		/// 
		/// Not tracked for now - but potentially slated for future use.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the color for the first finish.
		/// </summary>
		public String Finish0
		{
			// The getter falls back to "NoFinish" past the end, but the setter indexes directly
			// and throws ArgumentOutOfRangeException if that slot does not exist.
			get => this.Count > 0 ? this[0].Name : "NoFinish";
			set => this[0].Name = value;
		}

		/// <summary>
		/// Gets or sets the color for the second finish.
		/// </summary>
		public String Finish1
		{
			get => this.Count > 1 ? this[1].Name : "NoFinish";
			set => this[1].Name = value;
		}

		/// <summary>
		/// Gets or sets the color for the third finish.
		/// </summary>
		public String Finish2
		{
			get => this.Count > 2 ? this[2].Name : "NoFinish";
			set => this[2].Name = value;
		}

		/// <summary>
		/// Gets or sets the color for the fourth finish.
		/// </summary>
		public String Finish3
		{
			get => this.Count > 3 ? this[3].Name : "NoFinish";
			set => this[3].Name = value;
		}

		/// <summary>
		/// Gets or sets the color for the fifth finish.
		/// </summary>
		public String Finish4
		{
			get => this.Count > 4 ? this[4].Name : "NoFinish";
			set => this[4].Name = value;
		}

		/// <summary>
		/// Gets or sets the color for the sixth finish.
		/// </summary>
		public String Finish5
		{
			get => this.Count > 5 ? this[5].Name : "NoFinish";
			set => this[5].Name = value;
		}

		/// <summary>
		/// Gets or sets the color for the seventh finish.
		/// </summary>
		public String Finish6
		{
			get => this.Count > 6 ? this[6].Name : "NoFinish";
			set => this[6].Name = value;
		}

		/// <summary>
		/// Gets or sets the color for the eighth finish.
		/// </summary>
		public String Finish7
		{
			get => this.Count > 7 ? this[7].Name : "NoFinish";
			set => this[7].Name = value;
		}

		/// <summary>
		/// Gets or sets the color for the nineth finish.
		/// </summary>
		public String Finish8
		{
			get => this.Count > 8 ? this[8].Name : "NoFinish";
			set => this[8].Name = value;
		}

		/// <summary>
		/// Gets or sets the color for the tenth finish.
		/// </summary>
		public String Finish9
		{
			get => this.Count > 9 ? this[9].Name : "NoFinish";
			set => this[9].Name = value;
		}

		/// <summary>
		/// Gets or sets the user's id.
		/// 
		/// Not tracked for now - but potentially slated for future use.
		/// </summary>
		[Obsolete]
		public int UserId { get; set; }

		/// <summary>
		/// Gets or sets the finishes edit date.
		/// 
		/// Not tracked for now - but potentially slated for future use.
		/// </summary>
		[Obsolete]
		public DateTime EditDate { get; set; }

		/// <summary>
		/// Converts a given Finishes object into an array of color names.
		/// </summary>
		public string[] ToArray()
		{
			// Always returns ten entries; slots past Count come back as "NoFinish".
			return new string[] { this.Finish0, this.Finish1, this.Finish2, this.Finish3, this.Finish4, this.Finish5, this.Finish6, this.Finish7, this.Finish8, this.Finish9 };
		}

		/// <summary>
		/// Gets the index of the finish with the given name, or -1 if there is none.
		/// </summary>
		/// <param name="finishName">The name of the finish.</param>
		public int IndexOf(string finishName)
		{

			foreach (var finish in this)
			{
				// Compares names exactly, including case, and returns the finish's stored Index,
				// not its position in the list.
				if (finishName == finish.Name)
				{
					return finish.Index;
				}
			}

			// Also returned when finishName is null and no finish has a null name.
			return -1;
		}

		/// <summary>
		/// Gets the first finish name that is neither blank nor "NoFinish".
		/// </summary>
		public string FirstValidFinish() => this.ToArray().FirstOrDefault(f => !String.IsNullOrWhiteSpace(f) && f != "NoFinish");

		/// <summary>
		/// Sets the colorName for a given finishIndex.  By default, this will set the colorName to be "NoFinish" if there is nothing but
		/// empty space.
		/// </summary>
		/// <param name="finishColumn">The finish column.</param>
		/// <param name="finishColor">The finish color.</param>
		public void Set(int finishColumn, string finishColor)
		{
			// A null or all-whitespace colour is stored as the "NoFinish" marker, so the getters
			// never see a blank slot.
			if (String.IsNullOrWhiteSpace(finishColor)) { finishColor = "NoFinish"; }
			// finishColumn must be below Count, or the list indexer throws.
			this[finishColumn].Name = finishColor;
		}
		System.Collections.IEnumerator IFinishes.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	/// <summary>
	/// Price and finish name for one hardware part in one finish slot.
	/// </summary>
	public class HardwarePartFinish
	{
		public String? FinishName { get; set; }
		public Int32 Index { get; set; }
		public Decimal? UnitPrice { get; set; }

		/// <summary>
		/// A shallow copy, which is enough here because every field is a string, a value type or a
		/// nullable value.
		/// </summary>
		public HardwarePartFinish DeepCopy() => (HardwarePartFinish)this.MemberwiseClone();
	}
}
