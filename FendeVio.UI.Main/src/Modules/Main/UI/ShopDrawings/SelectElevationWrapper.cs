/*
 * Pairs an elevation with a Selected flag. Setting Selected goes through SetProperty, which raises
 * the change event that the print elevations view model listens to.
 */
using Prism.Events;
using System.ComponentModel.DataAnnotations;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Models;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    public class SelectElevationWrapper : ValidatableBindableBase
    {
        #region Properties
        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }
        public Elevation Elevation { get; set; }

        #endregion
    }
}
