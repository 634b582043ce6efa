/*
 * Wraps one job part together with either a cut list entry or a misc part, and derives the report
 * columns from whichever one is set. Most getters branch on MiscPart being null, so Cut must be
 * set whenever MiscPart is not before Length, Quantity or LengthString is read.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Services.Reports.JobPartList
{
 [ComVisible(true)]
 [Guid("9D641CAA-F19F-4A90-AC25-510883CAFF79")]
 public class JobPartsReportItem
 {
  // Part To Report On/Order
  public Job Job { get; set; }
  public Part Part {get;set;}
  public string JobName
  {
   // Job must be set before JobName, JobId or Cost is read, because these getters dereference it
   // without a null check.
   get { return Job.Name; }
  }
  public int JobId
  {
   get { return Job.Id; }
  }
  public int PartId
  {
   get { return Part.PartID; }
  }
  public string PartNumber
  {
   get
   {
    return Part?.PartNumber;
   }
  }
  public string Description
  {
   get
   {
    return Part?.Description;
   }
  }
  public string PartType => Cut == null ? Part?.PartType : Cut.PartType;

  public string Component
  {
   // Falls back to an empty string, so LengthString can call Contains on the result directly.
   get { return MiscPart == null ? Cut?.PartType ?? "" : Part?.PartType ?? ""; }
  }
  // Part With Cut Information
  public CutListItem Cut { get; set; }

  public string LengthString 
  {
   get
   {
    string component = Component;
    // Vinyl and gasket components report "In Feet" even when a cut is present, so this test has to
    // run before the cut check.
    if (component.Contains("Vinyl") || component.Contains("Gasket"))
     return "In Feet";
    if (Cut != null) // Piece part
    {
     return Length.RoundDownToPrecision(-5) + "\"";
    }
    return "N/A";
   }
  }

  public double Length
  {
   // Misc parts report a length of zero; otherwise Cut is dereferenced directly.
   get { return MiscPart == null ? Cut.CutLengthNumber : 0; }
  }

  public float Quantity
  {
   get { return MiscPart == null ? Cut.Quantity : MiscPart.Quantity; }
  }
  // Part With Misc Part Information
  public MiscPart MiscPart { get; set; }
  public decimal Cost
  {
   get
   {
    return Part.GetPriceOrDefault(Job.Elevations[0].FinishColumn); 
   }
  }

  public PartHandling Handling => MiscPart.Handling;

 }
}
