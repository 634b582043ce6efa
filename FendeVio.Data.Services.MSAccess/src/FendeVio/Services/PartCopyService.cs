/*
 * Copies finishes and parts from one Jet database file into another. It opens a connection to each
 * file. It asks the user to confirm when the destination has a finish that the source lacks. Then,
 * inside one transaction on the destination, it replaces the finishes and inserts or updates parts
 * matched by part number. A failure in that transaction rolls everything back, and both
 * connections are closed on every path once opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ADODB;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using Connection = ADODB.Connection;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace FendeVio.Services
{
    [ComVisible(true)]
    [Guid("346787D4-77F9-4B84-A194-A2FC2486666D")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PartCopyService : IPartCopyService
    {
        public void CopyAllPartsToVendor(string fromFilePath, string toFilePath)
        {
            if (fromFilePath == null)
                throw new ArgumentNullException(nameof(fromFilePath));
            if (toFilePath == null)
                throw new ArgumentNullException(nameof(toFilePath));

            var fromConnectionString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={fromFilePath}";
            var fromConnection = new ADODB.Connection();
            // The source is opened before the try, so if this Open fails nothing needs closing; a
            // failure opening the destination still reaches the finally.
            fromConnection.Open(fromConnectionString);
            var toConnectionString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={toFilePath}";
            Connection toConnection = new ADODB.Connection();
            // Both connections are closed in the finally below, whatever the outcome, so neither
            // file stays locked.
            try
            {
                toConnection.Open(toConnectionString);
                var fromProvider = new VendorConnectionProvider(fromConnection);
                var toProvider = new VendorConnectionProvider(toConnection);
                // Returning here copies nothing; the user declined after a finish mismatch.
                if (!FinishesAreCompatible(fromProvider, toProvider)) return;

                // The transaction covers only the destination; the source is only read.
                toConnection.BeginTrans();
                try
                {
                    CopyFinishes(fromProvider, toProvider);
                    CopyParts(fromProvider, toProvider);
                    toConnection.CommitTrans();
                }
                catch (Exception e)
                {
                    // Undoes the finishes and any parts already written, then passes the exception
                    // on.
                    toConnection.RollbackTrans();
                    throw e;
                }
            }
            finally
            {
                if (toConnection.State != (int)ObjectStateEnum.adStateClosed)
                    toConnection.Close();
                fromConnection.Close();
            }
        }

        private static bool FinishesAreCompatible(VendorConnectionProvider fromProvider, VendorConnectionProvider toProvider)
        {
            var toService = new FinishService(toProvider);
            var toFinishes = toService.Find();
            var fromFinishes = new FinishService(fromProvider).Find();
            foreach (var toFinish in toFinishes)
            {
                // A destination finish counts as matched when the source has one with the same
                // Name and Index. Finishes that exist only in the source never cause a prompt. For
                // example, a destination (Bronze, 2) against a source (Bronze, 3) is a mismatch.
                var equalFinishExistsInIncoming = fromFinishes.Any(a => a.Name == toFinish.Name && a.Index == toFinish.Index);
                if (equalFinishExistsInIncoming)
                    continue;

                var user = MessageBox.Show(
                    "The finishes in the TO catalog don't exactly match those in the FROM catalog. You will need to reapply a finish to any current jobs you are bidding to prevent inconsistent finishes and prices in the jobs. This can be done from the jobs list window under 'Current Job Utilities'. Continue?", "Inconsistent finish information",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                // The first unmatched finish decides: there is one prompt at most, and No ends the
                // copy with nothing written.
                return user;
            }
            return true;
        }

        private void CopyFinishes(VendorConnectionProvider fromProvider, VendorConnectionProvider toProvider)
        {
            var toService = new FinishService(toProvider);
            var finishes = new FinishService(fromProvider).Find();
            // ReplaceAll receives the complete source list; this runs before CopyParts within the
            // same transaction.
            toService.ReplaceAll(finishes);
        }

        private static void CopyParts(VendorConnectionProvider fromProvider, VendorConnectionProvider toProvider)
        {
            var fromService = new PartService(fromProvider);
            var existingIncomingParts = fromService.FindAll();
            var incomingPartsByPartNumber = new Dictionary<string, Part>();
            foreach (var part in existingIncomingParts)
            {
                // Only the first part with a given number is kept in each lookup. Later duplicates
                // are skipped here but are still copied by the loop below.
                if (incomingPartsByPartNumber.ContainsKey(part.PartNumber))
                    continue;
                incomingPartsByPartNumber.Add(part.PartNumber, part);
            }

            var toService = new PartService(toProvider);
            var existingCurrentParts = toService.FindAll();
            var currentPartsByPartNumber = new Dictionary<string, Part>();
            foreach (var part in existingCurrentParts)
            {
                if (currentPartsByPartNumber.ContainsKey(part.PartNumber))
                    continue;
                currentPartsByPartNumber.Add(part.PartNumber, part);
            }

            int count = 0;
            foreach (var partToCopy in existingIncomingParts)
            {
                var partToInsert = partToCopy.DeepCopy();
                if (currentPartsByPartNumber.ContainsKey(partToCopy.PartNumber))
                {
                    // existing part - resuse it's multiplier and supplier
                    var matchingCurrentCatalogPart = currentPartsByPartNumber[partToCopy.PartNumber];
                    // A part already in the destination keeps its destination PartID, Multiplier
                    // and Supplier and gets the current local time as LastModified. Its other
                    // values come from the source.
                    partToInsert.PartID = matchingCurrentCatalogPart.PartID;
                    partToInsert.LastModified = DateTime.Now;
                    partToInsert.Multiplier = matchingCurrentCatalogPart.Multiplier;
                    partToInsert.Supplier = matchingCurrentCatalogPart.Supplier;
                }
                else
                {
                    // PartID 0 marks a part the destination lacks, which sends it to Insert below.
                    partToInsert.PartID = 0;
                }
                //just for debugging
                try
                {
                    count++;
                    if (partToInsert.PartID == 0)
                        toService.Insert(partToInsert);
                    else
                        toService.Update(partToInsert);
                }
                catch (Exception ex)
                {
                    // Wraps the error with the part number, so the caller sees which part stopped
                    // the copy; CopyAllPartsToVendor then rolls the transaction back.
                    throw new Exception($"Issue while inserting or updating part '{partToInsert.PartNumber}'", ex);
                }
            }
        }
    }
}
