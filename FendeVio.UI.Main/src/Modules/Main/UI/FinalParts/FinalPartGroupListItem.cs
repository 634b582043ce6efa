/*
 * Declares a validatable, bindable list item type with no members of its own.
 */
using Prism.Mvvm;
using FendeVio.Core;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public class FinalPartGroupListItem : ValidatableBindableBase
    {
       
    }
}
