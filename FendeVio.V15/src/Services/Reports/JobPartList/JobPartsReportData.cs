/*
 * Holds the header values and the part list for a job parts report, exposed to COM so a client can
 * read each property through the generated dual interface.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;
using FendeVio.Services.Reports.ElevationPartList;

namespace FendeVio.Services.Reports.JobPartList
{
 [ComVisible(true)]
 [Guid("75E5FBD7-2057-484F-8332-4B31F5E7FF9D")]
 [ClassInterface(ClassInterfaceType.AutoDual)]
 public class JobPartsReportData
 {
  public User User {get;set;}
  public Company Company {get;set;}
  public Vendor Vendor {get;set;}
  public string JobName{get;set;}
  public string FinishName {get;set;}
  public PartsReportListItems PartList {get;set;} 
 }
}
