/*
 * Builds a quote from a job's miscellaneous part list and commits it, returning the committed
 * Quote or null. Each list item becomes a line item, with its quantity rounded up to a whole
 * number and a 1-based line number. If any line item fails, nothing is committed. Line item
 * failures and commit failures are each logged and shown to the user in a message box.
 */
using System;
using log4net;
using Newtonsoft.Json;
using OnlineQuotes_CALVOBEX;
using FendeVio.Entities;

namespace FendeVio.Services
{
    public class PeldavelPricingService
    {
        private readonly ILog logger;

        public PeldavelPricingService()
        {
            logger = LogManager.GetLogger("PeldavelPricingService");
        }

        public Quote GetQuote(FendeVio.Entities.User user, Job job, Entities.Lists.MiscPartList listItems)
        {
            Quote q = new Quote();
            q.JobName = job.Name;
            q.SiteID = 1;

            var lineItemErrorsOccurred = false;
            
            // The loop adds every list item, including the last.
            for (var i = 0; i < listItems.Count; ++i)
            {
                var item = listItems[i];
                if (q.AddLineItem(item.PartNumber, (int)Math.Ceiling((double)item.Quantity), item.Description, i + 1) != Quote.ReturnCode.WBP_OQ_SUCCESS)
                {
                    // Only a flag is set, so the remaining items are still added and one combined
                    // error is reported afterwards.
                    lineItemErrorsOccurred = true;
                }
            }

            if (lineItemErrorsOccurred)
            {
                var errorMsg = "An error occurred while preparing to send the quote. One or more line items had errors.";
                logger.Error(errorMsg);
                // The modal box blocks until dismissed, and the method then returns null without
                // calling CommitQuote.
                System.Windows.MessageBox.Show(errorMsg);
                return null;
            }

            var commitResult = q.CommitQuote();
            if (commitResult != Quote.ReturnCode.WBP_OQ_SUCCESS)
            {
                // The failing return code is included in the message that is logged and shown.
                var errorMsg = $"The PELDAVEL server responded with an error ({commitResult}).";
                logger.Error(errorMsg);
                System.Windows.MessageBox.Show(errorMsg);
                return null;
            }

            return q;
        }
    }
}
