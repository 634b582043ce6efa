/*
 * Drives the parts bulk-edit view model against a fresh V15Kernel catalog that holds the finishes
 * Clear and Bronze and three parts priced at finish indexes 0 and 1. OpenOn resolves a new view
 * model and opens it on the named parts, read back from the catalog, so each test starts from
 * stored values. The tests tick some changes, run ApplyEditsAndCloseCommand, then read every part
 * again, unselected ones included. This shows that only ticked fields on selected parts change and
 * that any invalid ticked value blocks the whole write.
 */
using System;
using System.Linq;
using FendeVio.Controls.Parts;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using Xunit;

namespace Estimating.Tests.V15Screens
{
    public class PartsBulkEditTests : IDisposable
    {
        readonly V15Kernel v15;

        public PartsBulkEditTests()
        {
            V15Screen.Install();
            v15 = new V15Kernel();
            var finishes = v15.Kernel.Get<IFinishService>();
            finishes.Insert(new Finish { Name = "Clear" });
            finishes.Insert(new Finish { Name = "Bronze" });
            var parts = v15.Kernel.Get<IPartService>();
            // Prices at indexes 0 and 1 are 0 and 11 for A-100, 20 and 0 for B-200, and 0 and 0
            // for C-300, so each zero case is covered.
            parts.Insert(NewPart("A-100", 0m, 11m));
            parts.Insert(NewPart("B-200", 20m, 0m));
            parts.Insert(NewPart("C-300", 0m, 0m));
        }

        public void Dispose() => v15.Dispose();

        /// <summary>
        /// Every part starts with multiplier 1.25, stock length 288 and catalog code OLD; the tests
        /// check that these stay put wherever nothing is ticked.
        /// </summary>
        static Part NewPart(string number, decimal price0, decimal price1)
        {
            var part = new Part { PartNumber = number, PartType = "Stock", Description = "Mullion", Multiplier = 1.25f, StockLength = 288f, CatalogCode = "OLD", LastModified = new DateTime(2024, 1, 2) };
            part.Finishes.Add(new PartFinish { Index = 0, UnitPrice = price0 });
            part.Finishes.Add(new PartFinish { Index = 1, UnitPrice = price1 });
            return part;
        }

        PartsBulkEditViewModel OpenOn(params string[] partNumbers)
        {
            var parts = v15.Kernel.Get<IPartService>();
            var vm = v15.Kernel.Get<PartsBulkEditViewModel>();
            // The parts are passed as objects looked up from the catalog by part number.
            vm.OnDialogOpening(new DialogParameters()
                .Add("parts", partNumbers.Select(n => parts.FindOne(n)).ToList())
                .Add("jobId", 0));
            return vm;
        }

        // Parts, Bulk edit on the catalog: the ticked changes go to every selected part (and only those),
        // zero prices of the ticked finish become unset, and the dialog closes with true.
        [Fact]
        public void TheTickedChangesAreWrittenToEverySelectedCatalogPart()
        {
            var vm = OpenOn("A-100", "B-200");
            object closedWith = null;
            vm.RequestClose += r => closedWith = r;

            vm.ChangeMultiplier = true;
            vm.Multiplier = 1.5f;
            vm.ChangeCatalogCode = true;
            vm.CatalogCode = "2025";
            // Only the Clear row is ticked, so zero prices are cleared for that finish alone.
            vm.Finishes.Single(f => f.Name == "Clear").Clear0Prices = true;
            vm.ApplyEditsAndCloseCommand.Execute(null);

            Assert.Equal(true, closedWith);
            var parts = v15.Kernel.Get<IPartService>();
            var a = parts.FindOne("A-100");
            var b = parts.FindOne("B-200");
            var c = parts.FindOne("C-300");
            // C-300 was not selected, so it keeps 1.25 and OLD.
            Assert.Equal(new[] { 1.5f, 1.5f, 1.25f }, new[] { a.Multiplier, b.Multiplier, c.Multiplier });
            Assert.Equal(new[] { "2025", "2025", "OLD" }, new[] { a.CatalogCode, b.CatalogCode, c.CatalogCode });
            // Stock length was not ticked, so it stays 288.
            Assert.Equal(288f, a.StockLength);
            // A-100's index-0 price was 0 and is now unset. Its 11 at index 1 and B-200's 0 at
            // index 1 are untouched, because only the Clear finish was ticked.
            Assert.DoesNotContain(a.Finishes, f => f.Index == 0 && f.UnitPrice != null);
            Assert.Equal(11m, a.Finishes.Single(f => f.Index == 1).UnitPrice);
            Assert.Equal(0m, b.Finishes.Single(f => f.Index == 1).UnitPrice);
            // C-300's zero stays 0 because the part was not selected.
            Assert.Equal(0m, c.Finishes.Single(f => f.Index == 0).UnitPrice);
        }

        // An invalid value for a ticked change keeps the dialog open and writes no part; with nothing
        // ticked the dialog closes with no result.
        [Fact]
        public void AnInvalidTickedValueWritesNothingAndNothingTickedClosesWithoutAResult()
        {
            var vm = OpenOn("A-100");
            var closes = new System.Collections.Generic.List<object>();
            vm.RequestClose += r => closes.Add(r);

            vm.ChangeMultiplier = true;
            vm.Multiplier = 2f;
            vm.ChangeStockLength = true;
            // A stock length of 0 is refused, and the refusal blocks the valid multiplier as well.
            vm.StockLength = 0f;
            vm.ApplyEditsAndCloseCommand.Execute(null);

            Assert.True(vm.HasErrors);
            Assert.Empty(closes);
            // The multiplier is still 1.25, so nothing was written.
            Assert.Equal(1.25f, v15.Kernel.Get<IPartService>().FindOne("A-100").Multiplier);

            vm.ChangeMultiplier = false;
            vm.ChangeStockLength = false;
            vm.ApplyEditsAndCloseCommand.Execute(null);
            // Exactly one close, with null, which shows the first, failed apply never closed the
            // dialog.
            Assert.Equal(new object[] { null }, closes);
        }
    }
}
