/*
 * Checks ValidatableViewModel through a small bulk-edit model. Data annotations are checked
 * whenever a property is set through Set. A model's own rule can replace a property's errors
 * through SetPropertyErrors and then raise ErrorsChanged itself.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FendeVio.UIFramework.Mvvm;
using Xunit;

namespace Estimating.Tests.UIFramework;

public class ValidatableViewModelTests
{
    // Shaped like the FendeVio.Controls bulk-edit view models: annotated properties plus a rule of its own.
    private class BulkEdit : ValidatableViewModel
    {
        private string _partType;
        private float _stockLength;

        [Required]
        public string PartType { get => _partType; set => Set(nameof(PartType), ref _partType, value); }

        [Range(0, 100000)]
        public float StockLength { get => _stockLength; set => Set(() => StockLength, ref _stockLength, value); }

        public bool RejectZeroStockLength()
        {
            // Zero or less gets the one error. Otherwise an empty list clears the property's
            // errors.
            var errors = StockLength <= 0 ? new List<string> { "Invalid value for StockLength" } : new List<string>();
            var changed = SetPropertyErrors(nameof(StockLength), errors);
            // The rule raises ErrorsChanged itself, and only when SetPropertyErrors reports that
            // the list changed.
            if (changed) OnErrorsChanged(nameof(StockLength));
            return changed;
        }
    }

    [Fact]
    public void AnnotationsAreCheckedOnSetAndOwnRulesReplaceThePropertysErrors()
    {
        var vm = new BulkEdit();
        var changed = new List<string>();
        vm.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

        vm.PartType = "Mullion";
        // This is above the Range maximum of 100000, so only StockLength gets an error and an
        // ErrorsChanged.
        vm.StockLength = 200000;
        Assert.True(vm.HasErrors);
        Assert.Equal(new[] { nameof(BulkEdit.StockLength) }, changed);
        Assert.Single(vm.GetErrors(nameof(BulkEdit.StockLength)).Cast<string>());

        vm.PartType = null;
        Assert.Single(vm.GetErrors(nameof(BulkEdit.PartType)).Cast<string>());

        vm.PartType = "Mullion";
        // Zero lies inside the Range, so the annotations leave no error even though the own rule
        // rejects it.
        vm.StockLength = 0;
        Assert.False(vm.HasErrors);

        // The own rule reports a change once, then nothing while the errors stay the same.
        Assert.True(vm.RejectZeroStockLength());
        Assert.False(vm.RejectZeroStockLength());
        Assert.Equal("Invalid value for StockLength", vm.GetErrors(nameof(BulkEdit.StockLength)).Cast<string>().Single());

        // Setting the property checks the annotations again, which replaces the own rule's error.
        vm.StockLength = 96;
        Assert.False(vm.HasErrors);
    }
}
