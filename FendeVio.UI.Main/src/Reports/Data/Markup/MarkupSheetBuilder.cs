/*
 * Turns a markup summary and its calculated result into an ordered list of printable rows wrapped
 * in a MarkupSheetDocument, either as a contractor sheet with price, rate and total columns per
 * item or as a customer sheet showing only section figures. Both public builders check their
 * arguments, append rows section by section to a private Sheet accumulator, then pass Sheet.Rows
 * to Document, which adds the job name, quote, date line and two contact blocks. Most amounts are
 * read straight from the MarkupCalculationResult; per-line adjustment and charge totals come from
 * calculator calls, and only a few display sums are added here. CreateSample runs the same path on
 * fixed sample inputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using FendeVio.CommonModels;
using FendeVio.Models;

namespace FendeVio.Reports.Data.Markup
{
    public static class MarkupSheetBuilder
    {
        /// <summary>
        /// Section order matters: AddMiscellaneous ends by writing the job grand total row, so the
        /// optional metrics and the notes print after the grand total. The three object arguments
        /// are required, while a null jobName becomes an empty string in Document.
        /// </summary>
        public static MarkupSheetDocument BuildContractor(
            string jobName,
            MarkupSummary summary,
            MarkupCalculationResult result,
            IMarkupCalculator calculator)
        {
            if (summary == null)
                throw new ArgumentNullException(nameof(summary));
            if (result == null)
                throw new ArgumentNullException(nameof(result));
            if (calculator == null)
                throw new ArgumentNullException(nameof(calculator));

            var sheet = new Sheet();
            AddMaterial(sheet, summary, result, calculator);
            AddLabor(sheet, summary, result, calculator);
            AddMiscellaneous(sheet, summary, result, calculator);
            AddOptionalTotals(sheet, summary, result);
            AddNotes(sheet, summary);
            return Document(jobName, summary, sheet.Rows);
        }

        // Customer digest: section totals only, no per-item markup breakout. The figures are the
        // same ones the contractor sheet ends on.
        public static MarkupSheetDocument BuildCustomer(
            string jobName,
            MarkupSummary summary,
            MarkupCalculationResult result,
            IMarkupCalculator calculator)
        {
            if (summary == null)
                throw new ArgumentNullException(nameof(summary));
            if (result == null)
                throw new ArgumentNullException(nameof(result));
            if (calculator == null)
                throw new ArgumentNullException(nameof(calculator));

            // Material is always printed; labor and miscellaneous sections are left out when their
            // total rounds to zero cents, e.g. a TotalLabor of 0.004 rounds to 0.00 and is
            // skipped, while 0.005 rounds to 0.01 and is kept.
            var sheet = new Sheet();
            AddCustomerMaterial(sheet, summary, result);
            if (!IsZeroMoney(result.TotalLabor))
                AddCustomerLabor(sheet, summary, result);
            if (!IsZeroMoney(result.TotalOutsideCosts))
                AddCustomerMiscellaneous(sheet, summary, result);

            // Grand inserts a spacer first whenever rows already exist, so the job total is always
            // set apart from the last section.
            sheet.Grand("Job Total", result.JobGrandTotal);
            AddNotes(sheet, summary);
            return Document(jobName, summary, sheet.Rows);
        }

        private static void AddCustomerMaterial(Sheet sheet, MarkupSummary summary, MarkupCalculationResult result)
        {
            sheet.Section("Material");
            // The framing figure folds the metal total, its surcharge and its markup into one
            // customer-facing amount; glass uses the same GlassMarkupTaxTotal that the contractor
            // sheet prints as its Glass Total.
            sheet.AmountLine("Framing", result.TotalMetal + result.MetalSurcharge + result.MetalAndMiscMarkup);
            sheet.AmountLine("Glass", result.GlassMarkupTaxTotal);
            sheet.Subtotal("Subtotal", result.MaterialSubtotal);
            sheet.Tax("Tax", summary.MaterialTaxRate, result.MaterialTax);
            sheet.Total("Total Material", result.TotalMaterial);
        }

        private static void AddCustomerLabor(Sheet sheet, MarkupSummary summary, MarkupCalculationResult result)
        {
            sheet.Section("Labor");
            // The pre-tax labor subtotal is summed here from job labor and labor markup, since the
            // result is only read for tax and the taxed total.
            sheet.Subtotal("Subtotal", result.JobLabor + result.LaborMarkup);
            sheet.Tax("Tax", summary.LaborTaxRate, result.LaborTax);
            sheet.Total("Total Labor", result.TotalLabor);
        }

        private static void AddCustomerMiscellaneous(Sheet sheet, MarkupSummary summary, MarkupCalculationResult result)
        {
            sheet.Section("Miscellaneous Charges");
            sheet.Subtotal("Subtotal", result.OutsideCosts + result.OutsideMarkup);
            sheet.Tax("Tax", summary.OutsideCostsTaxRate, result.OutsideTax);
            sheet.Total("Total Miscellaneous", result.TotalOutsideCosts);
        }

        /// <summary>
        /// Toggles are applied to the sample summary before Calculate runs, so the sample figures
        /// reflect the report-level overrides passed in; null toggles are handed through unchanged.
        /// </summary>
        public static MarkupSheetDocument CreateSample(
            bool customer,
            bool? doNotTaxMarkupAmount = null,
            bool? doNotMarkupSurchargeAmount = null)
        {
            var summary = SampleSummary();
            MarkupReportToggles.Apply(summary, doNotTaxMarkupAmount, doNotMarkupSurchargeAmount);
            var calculator = new MarkupCalculator();
            var result = calculator.Calculate(summary, SampleInputs());

            return customer
                ? BuildCustomer("CALVOBEX San Diego Campus", summary, result, calculator)
                : BuildContractor("CALVOBEX San Diego Campus", summary, result, calculator);
        }

        private static void AddMaterial(
            Sheet sheet,
            MarkupSummary summary,
            MarkupCalculationResult result,
            IMarkupCalculator calculator)
        {
            // Each item line shows its own rate only when its override flag is set, otherwise the
            // group rate; e.g. StockMarkupRate 0.15 with the flag off and group rate 0.10 prints
            // 10.000%.
            decimal groupRate = summary.MetalAndMiscMarkupRate;
            sheet.ColumnGroup("Material");
            sheet.Line(
                "Stock Lengths",
                result.StockMaterial,
                Rate(summary.IsStockMarkupRateOverridden, summary.StockMarkupRate, groupRate),
                result.StockMarkup);
            sheet.Line(
                "Entrances",
                result.EntrancesMaterial,
                Rate(summary.IsEntrancesMarkupRateOverridden, summary.EntrancesMarkupRate, groupRate),
                result.EntrancesMarkup);
            sheet.Line(
                "Misc & Hardware",
                result.MiscMaterial,
                Rate(summary.IsMiscMarkupRateOverridden, summary.MiscMarkupRate, groupRate),
                result.MiscMarkup);

            // Metal adjustment lines are shown at the framing group rate, with their totals taken
            // from calculator.AdjustmentLineTotal rather than computed here.
            foreach (var line in Lines(summary, MarkupAdjustmentCategory.Metal))
            {
                sheet.Adjustment(
                    ChargeName(line.Name),
                    line.Amount,
                    groupRate,
                    calculator.AdjustmentLineTotal(summary, MarkupAdjustmentCategory.Metal, line.Amount));
            }

            sheet.Subtotal("Framing Subtotal", result.TotalMetal);
            // A null price leaves the Price column blank, so surcharge and markup rows show only
            // rate and amount.
            sheet.Line("Framing Surcharge", null, summary.MetalSurchargeRate, result.MetalSurcharge);
            sheet.Line("Framing Markup", null, groupRate, result.MetalAndMiscMarkup);
            sheet.Total("Framing Total", result.MetalMiscMarkupTaxTotal);

            // Glass adjustments markup at the glass rate, independent of the framing rate, so they
            // are broken out after the glass base line rather than in the framing adjustment loop.
            decimal glassBase = result.GlassMaterial - result.GlassAdjustments;
            // Printing the base without adjustments keeps the glass adjustment rows below from
            // being counted twice; e.g. GlassMaterial 5,000 with 200 of adjustments shows a Glass
            // line of 4,800 followed by the 200 adjustment.
            sheet.Line("Glass", glassBase, null, null);
            foreach (var line in Lines(summary, MarkupAdjustmentCategory.Glass))
            {
                sheet.Adjustment(
                    ChargeName(line.Name),
                    line.Amount,
                    summary.GlassMarkupRate,
                    calculator.AdjustmentLineTotal(summary, MarkupAdjustmentCategory.Glass, line.Amount));
            }
            sheet.Line("Glass Surcharge", null, summary.GlassSurchargeRate, result.GlassSurcharge);
            sheet.Line("Glass Markup", null, summary.GlassMarkupRate, result.GlassMarkup);
            sheet.Total("Glass Total", result.GlassMarkupTaxTotal);

            // Material tax is shown against the combined framing and glass pre-tax subtotal, not
            // per group.
            sheet.Subtotal("Pre Tax Total", result.MaterialSubtotal);
            sheet.Line("Material Tax", null, summary.MaterialTaxRate, result.MaterialTax);
            sheet.Total("Material Total", result.TotalMaterial);
        }

        private static void AddLabor(
            Sheet sheet,
            MarkupSummary summary,
            MarkupCalculationResult result,
            IMarkupCalculator calculator)
        {
            // The whole labor block, heading included, is skipped when all four labor amounts
            // round to zero cents and there are no labor adjustment lines.
            if (!HasLabor(summary, result))
                return;

            decimal groupRate = summary.LaborMarkupRate;
            sheet.ColumnGroup("Labor");
            sheet.Line(
                "Fabrication",
                result.Fabrication,
                Rate(summary.IsFabricationMarkupRateOverridden, summary.FabricationMarkupRate, groupRate),
                result.FabricationMarkup);
            sheet.Line(
                "Installation",
                result.Installation,
                Rate(summary.IsInstallationMarkupRateOverridden, summary.InstallationMarkupRate, groupRate),
                result.InstallationMarkup);
            sheet.Line(
                "Glazing",
                result.Glazing,
                Rate(summary.IsGlazingMarkupRateOverridden, summary.GlazingMarkupRate, groupRate),
                result.GlazingMarkup);
            sheet.Line(
                "Miscellaneous",
                result.MiscLabor,
                Rate(summary.IsMiscLaborMarkupRateOverridden, summary.MiscLaborMarkupRate, groupRate),
                result.MiscLaborMarkup);

            foreach (var line in Lines(summary, MarkupAdjustmentCategory.Labor))
            {
                sheet.Adjustment(
                    ChargeName(line.Name),
                    line.Amount,
                    groupRate,
                    calculator.AdjustmentLineTotal(summary, MarkupAdjustmentCategory.Labor, line.Amount));
            }

            // The subtotal row comes before the markup and tax rows, so it is the unmarked-up
            // labor figure.
            sheet.Subtotal("Labor Subtotal", result.LaborSubtotal);
            sheet.Line("Labor Markup", null, groupRate, result.LaborMarkup);
            sheet.Line("Labor Tax", null, summary.LaborTaxRate, result.LaborTax);
            sheet.Total("Labor Total", result.TotalLabor);
        }

        private static void AddMiscellaneous(
            Sheet sheet,
            MarkupSummary summary,
            MarkupCalculationResult result,
            IMarkupCalculator calculator)
        {
            // Materializing the filtered charges lets the count decide whether the section prints
            // and then iterates the same list without re-running the filter.
            var charges = Charges(summary).ToList();
            if (charges.Count > 0)
            {
                sheet.ColumnGroup("Miscellaneous Charges");
                foreach (var charge in charges)
                {
                    // Each charge is shown at the outside-costs markup rate, and its total comes
                    // from calculator.MiscellaneousChargeTotal.
                    sheet.Adjustment(
                        ChargeName(charge.Name),
                        charge.Price,
                        summary.OutsideCostsMarkupRate,
                        calculator.MiscellaneousChargeTotal(summary, charge.Price));
                }

                sheet.Line("Misc Costs Markup", null, summary.OutsideCostsMarkupRate, result.OutsideMarkup);
                sheet.Line("Misc Costs Tax", null, summary.OutsideCostsTaxRate, result.OutsideTax);
                sheet.Total("Miscellaneous Total", result.TotalOutsideCosts);
            }

            // The grand total row is written even when there are no charges, because this method
            // also closes the contractor sheet's cost sections.
            sheet.Grand("Job Grand Total", result.JobGrandTotal);
        }

        private static void AddOptionalTotals(Sheet sheet, MarkupSummary summary, MarkupCalculationResult result)
        {
            // The area block prints only when the flag is true.
            if (summary.IncludeAreaMetrics == true)
            {
                decimal price;
                decimal cost;
                // With a positive area the per-square-foot values are derived; e.g. JobGrandTotal
                // 50,000 over 2,500 sq. ft. gives a price of 20.00. Cost uses the framing total
                // plus the glass base, excluding markup, surcharge, tax and glass adjustments. A
                // zero or negative area falls back to the stored values and avoids dividing by
                // zero.
                if (summary.Area > 0)
                {
                    decimal glassBase = result.GlassMaterial - result.GlassAdjustments;
                    price = result.JobGrandTotal / summary.Area;
                    cost = (result.TotalMetal + glassBase) / summary.Area;
                }
                else
                {
                    price = summary.PricePerSquareFoot;
                    cost = summary.CostPerSquareFoot;
                }

                sheet.Section("Perimeter & Square Footage");
                // N0 rounds to a whole number with the current culture's group separators, e.g.
                // 2500 prints as 2,500 in an en-US culture.
                sheet.Metric("Perimeter", summary.Perimeter.ToString("N0", CultureInfo.CurrentCulture) + " ft.");
                sheet.Metric("Area", summary.Area.ToString("N0", CultureInfo.CurrentCulture) + " sq. ft.");
                sheet.Metric("Cost per sq. ft.", Money(cost));
                sheet.Metric("Price per sq. ft.", Money(price));
            }

            if (summary.IncludeMarkupAndSurchargeTotals == true)
            {
                // The markup total sums all four group markups, while the surcharge total covers
                // only metal and glass, the two groups that carry a surcharge rate.
                decimal markup = result.LaborMarkup + result.GlassMarkup + result.MetalAndMiscMarkup
                    + result.OutsideMarkup;
                decimal surcharge = result.MetalSurcharge + result.GlassSurcharge;
                sheet.Section("Markup and Surcharge Totals");
                sheet.Metric("Markup", Money(markup));
                sheet.Metric("Surcharge", Money(surcharge));
            }
        }

        private static void AddNotes(Sheet sheet, MarkupSummary summary)
        {
            // Blank notes add no row, so a summary without notes ends at the last section.
            sheet.Note("Sections Bid", summary.SectionsBid);
            sheet.Note("Exclusions", summary.Exclusions);
            sheet.Note("Notes", summary.Notes);
        }

        private static MarkupSheetDocument Document(string jobName, MarkupSummary summary, List<MarkupSheetRow> rows)
        {
            // A null job name or missing quote becomes an empty string, so the document's header
            // fields are never null.
            return new MarkupSheetDocument
            {
                JobName = jobName ?? "",
                Quote = Quote(summary) ?? "",
                DateLine = Dates(summary),
                LeftContact = Contact(summary.CompanyName, summary.EstimatorName, summary.Address,
                    summary.Phone, summary.EstimatorEmail),
                RightContact = Contact(summary.ContractorCompanyName, summary.ContractorName,
                    summary.ContractorAddress, summary.ContractorPhone, summary.ContractorEmail),
                Rows = rows,
            };
        }

        /// <summary>
        /// Only dates that are set are included, separated by four spaces; if none are set the date
        /// line is an empty string.
        /// </summary>
        private static string Dates(MarkupSummary summary)
        {
            var parts = new List<string>();
            AddDate(parts, "Bid Date", summary.BidDate);
            AddDate(parts, "Start Date", summary.StartDate);
            AddDate(parts, "End Date", summary.EndDate);
            AddDate(parts, "Valid Until", summary.ValidUntil);
            AddDate(parts, "Payment Due By", summary.PaymentDueBy);
            return string.Join("    ", parts);
        }

        /// <summary>
        /// A non-blank quote string wins and is trimmed; otherwise a non-zero quote number is used;
        /// otherwise null, which Document turns into an empty string.
        /// </summary>
        private static string? Quote(MarkupSummary summary)
        {
            if (!string.IsNullOrWhiteSpace(summary.QuoteString))
                return summary.QuoteString.Trim();
            if (summary.QuoteNumber != 0)
                return summary.QuoteNumber.ToString(CultureInfo.CurrentCulture);
            return null;
        }

        private static void AddDate(List<string> parts, string label, DateTime? date)
        {
            if (date == null)
                return;
            // In this fixed pattern the slash is the culture's date separator, so the separator
            // character follows the current culture.
            parts.Add(label + " " + date.Value.ToString("M/d/yyyy", CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Blank entries are dropped and the rest trimmed, then joined with CRLF, so missing fields
        /// leave no empty lines; line breaks inside a single entry, such as a multi-line address,
        /// are kept.
        /// </summary>
        private static string Contact(params string?[] lines)
        {
            var kept = new List<string>();
            foreach (var line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                    kept.Add(line!.Trim());
            }
            return string.Join("\r\n", kept);
        }

        private static decimal Rate(bool overridden, decimal itemRate, decimal groupRate)
            => overridden ? itemRate : groupRate;

        /// <summary>
        /// Lazily yields the summary's adjustment lines for one category, skipping null entries and
        /// lines that have both no name and a zero amount; a null list yields nothing. Being lazy,
        /// HasLabor's Any stops at the first match.
        /// </summary>
        private static IEnumerable<MarkupAdjustmentLine> Lines(MarkupSummary summary, MarkupAdjustmentCategory category)
        {
            if (summary.AdjustmentLines == null)
                yield break;

            foreach (var line in summary.AdjustmentLines)
            {
                if (line == null || line.Category != category)
                    continue;
                if (string.IsNullOrWhiteSpace(line.Name) && line.Amount == 0)
                    continue;
                yield return line;
            }
        }

        /// <summary>
        /// Same filtering as Lines, applied to miscellaneous charges by name and price.
        /// </summary>
        private static IEnumerable<MiscellaneousCharge> Charges(MarkupSummary summary)
        {
            if (summary.MiscellaneousCharges == null)
                yield break;

            foreach (var charge in summary.MiscellaneousCharges)
            {
                if (charge == null)
                    continue;
                if (string.IsNullOrWhiteSpace(charge.Name) && charge.Price == 0)
                    continue;
                yield return charge;
            }
        }

        /// <summary>
        /// A blank name is printed as Charge so an amount-only line still has a label.
        /// </summary>
        private static string ChargeName(string? name)
            => string.IsNullOrWhiteSpace(name) ? "Charge" : name!.Trim();

        /// <summary>
        /// Labor counts as present when any labor amount is non-zero at cent precision or any labor
        /// adjustment line survives filtering.
        /// </summary>
        private static bool HasLabor(MarkupSummary summary, MarkupCalculationResult result)
        {
            return !IsZeroMoney(result.Fabrication)
                || !IsZeroMoney(result.Installation)
                || !IsZeroMoney(result.Glazing)
                || !IsZeroMoney(result.MiscLabor)
                || Lines(summary, MarkupAdjustmentCategory.Labor).Any();
        }

        /// <summary>
        /// Rounds to cents with midpoint away from zero, so only amounts smaller than half a cent
        /// count as zero.
        /// </summary>
        private static bool IsZeroMoney(decimal value)
            => decimal.Round(value, 2, MidpointRounding.AwayFromZero) == 0m;

        /// <summary>
        /// C2 uses the current culture's currency symbol and two decimals.
        /// </summary>
        private static string Money(decimal value) => value.ToString("C2", CultureInfo.CurrentCulture);

        /// <summary>
        /// P3 multiplies by 100 and keeps three decimals, e.g. 0.1 prints as 10.000 % or 10.000%,
        /// depending on culture.
        /// </summary>
        private static string Percent(decimal rate) => rate.ToString("P3", CultureInfo.CurrentCulture);

        /// <summary>
        /// Every rate is set to the same value, and one metal adjustment and one miscellaneous
        /// charge are included, so the sample exercises adjustment rows, the miscellaneous section,
        /// both optional total blocks and all three notes.
        /// </summary>
        private static MarkupSummary SampleSummary()
        {
            return new MarkupSummary
            {
                MetalSurchargeRate = 0.10m,
                GlassSurchargeRate = 0.10m,
                MetalAndMiscMarkupRate = 0.10m,
                GlassMarkupRate = 0.10m,
                LaborMarkupRate = 0.10m,
                MaterialTaxRate = 0.10m,
                LaborTaxRate = 0.10m,
                OutsideCostsMarkupRate = 0.10m,
                OutsideCostsTaxRate = 0.10m,
                CompanyName = "ValvoTec",
                EstimatorName = "Jordan Avery",
                Address = "100 Main Street\r\nSan Diego, CA 92101",
                Phone = "619-555-0100",
                EstimatorEmail = "jordan.avery@bidoffice.example",
                ContractorCompanyName = "Northline Glazing",
                ContractorName = "Casey Lane",
                ContractorAddress = "200 Harbor Drive",
                ContractorPhone = "619-555-0199",
                ContractorEmail = "casey.lane@northline.example",
                QuoteString = "Q-1042",
                BidDate = new DateTime(2026, 9, 30),
                StartDate = new DateTime(2026, 10, 6),
                EndDate = new DateTime(2026, 11, 14),
                ValidUntil = new DateTime(2026, 10, 30),
                PaymentDueBy = new DateTime(2026, 12, 1),
                SectionsBid = "Storefront and curtain wall",
                Exclusions = "Permits and bonds",
                Notes = "Includes brake metal and caulk.",
                Area = 2500,
                Perimeter = 800,
                IncludeAreaMetrics = true,
                IncludeMarkupAndSurchargeTotals = true,
                AdjustmentLines = new List<MarkupAdjustmentLine>
                {
                    new MarkupAdjustmentLine { Name = "Brake metal", Amount = 350m, Category = MarkupAdjustmentCategory.Metal },
                },
                MiscellaneousCharges = new List<MiscellaneousCharge>
                {
                    new MiscellaneousCharge { Name = "Caulk", Price = 700m },
                },
            };
        }

        /// <summary>
        /// The outside-costs base equals the single sample charge price, and small non-zero labor
        /// bases keep the labor section from being skipped.
        /// </summary>
        private static MarkupInputs SampleInputs()
        {
            return new MarkupInputs
            {
                StockMaterialBase = 15344.21m,
                DoorMaterialBase = 9750m,
                MiscMaterialBase = 4670.58m,
                GlassMaterialBase = 5111.86m,
                FabricationBase = 1m,
                InstallationBase = 2m,
                GlazingBase = 3m,
                MiscLaborBase = 4m,
                OutsideCostsBase = 700m,
            };
        }

        /// <summary>
        /// Collects rows in print order. _hasSection stays false until the first heading, so the
        /// sheet never starts with a spacer.
        /// </summary>
        private sealed class Sheet
        {
            public List<MarkupSheetRow> Rows { get; } = new List<MarkupSheetRow>();
            private bool _hasSection;

            /// <summary>
            /// Section and ColumnGroup share _hasSection, so a spacer precedes every heading except
            /// the very first, whichever kind it is.
            /// </summary>
            public void Section(string label)
            {
                if (_hasSection)
                    Spacer();
                _hasSection = true;
                Rows.Add(new MarkupSheetRow { Kind = "Section", Label = label });
            }

            public void ColumnGroup(string heading)
            {
                if (_hasSection)
                    Spacer();
                _hasSection = true;
                // The Columns row puts the header captions into the Price, Rate and Amount fields
                // so a renderer can print them like any line.
                Rows.Add(new MarkupSheetRow { Kind = "Columns", Label = heading, Price = "Price", Rate = "Rate", Amount = "Total" });
            }

            public void Line(string label, decimal? price, decimal? rate, decimal? amount)
            {
                Add("Line", label, price, rate, amount);
            }

            public void Adjustment(string label, decimal price, decimal rate, decimal amount)
            {
                Add("Adjustment", label, price, rate, amount);
            }

            public void AmountLine(string label, decimal amount)
            {
                Add("Line", label, null, null, amount);
            }

            /// <summary>
            /// Tax rows format the rate with two decimals plus a tax rate suffix and leave Price
            /// blank, unlike Line, which uses three-decimal percent.
            /// </summary>
            public void Tax(string label, decimal rate, decimal amount)
            {
                Rows.Add(new MarkupSheetRow
                {
                    Kind = "Line",
                    Label = label,
                    Rate = rate.ToString("P2", CultureInfo.CurrentCulture) + " tax rate",
                    Amount = Money(amount),
                });
            }

            public void Subtotal(string label, decimal amount)
            {
                Add("Subtotal", label, null, null, amount);
            }

            public void Total(string label, decimal amount)
            {
                Add("Total", label, null, null, amount);
            }

            /// <summary>
            /// Unlike headings, the spacer here depends only on whether any row exists, not on
            /// _hasSection.
            /// </summary>
            public void Grand(string label, decimal amount)
            {
                if (Rows.Count > 0)
                    Spacer();
                Add("Grand", label, null, null, amount);
            }

            public void Metric(string label, string amount)
            {
                Rows.Add(new MarkupSheetRow { Kind = "Metric", Label = label, Amount = amount });
            }

            /// <summary>
            /// The body is HTML-encoded before line breaks become br tags, so those tags are not
            /// encoded themselves. CRLF is replaced first, so a Windows line break yields one
            /// break, not two. Body keeps the trimmed plain text.
            /// </summary>
            public void Note(string label, string? body)
            {
                if (string.IsNullOrWhiteSpace(body))
                    return;
                string text = body!.Trim();
                string html = WebUtility.HtmlEncode(text)
                    .Replace("\r\n", "<br/>")
                    .Replace("\n", "<br/>")
                    .Replace("\r", "<br/>");
                string noteHtml = "<br/><span style=\"font-family:Segoe UI;font-size:9pt;color:#333333;\"><b>"
                    + WebUtility.HtmlEncode(label) + "</b><br/>" + html + "</span>";
                Rows.Add(new MarkupSheetRow { Kind = "Note", Label = label, Body = text, NoteHtml = noteHtml });
            }

            private void Spacer()
            {
                Rows.Add(new MarkupSheetRow { Kind = "Spacer", Label = " " });
            }

            /// <summary>
            /// Each null value leaves its column as an empty string; non-null values go through
            /// Money or Percent.
            /// </summary>
            private void Add(string kind, string label, decimal? price, decimal? rate, decimal? amount)
            {
                Rows.Add(new MarkupSheetRow
                {
                    Kind = kind,
                    Label = label,
                    Price = price == null ? "" : Money(price.Value),
                    Rate = rate == null ? "" : Percent(rate.Value),
                    Amount = amount == null ? "" : Money(amount.Value),
                });
            }
        }
    }
}
