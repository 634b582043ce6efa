/*
 * Bindable list item for an elevation offered for import, holding an id, name and description
 * beside the Elevation model. The three string getters return an empty string while unset or null,
 * so bindings never receive null; Model is returned as stored.
 */
using FendeVio.CommonModels;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.Jobs
{
    public class ImportElevationListItem : Prism.Mvvm.BindableBase
    {
        private string _id;
        public string Id
        {
            get => _id ?? "";
            set => SetProperty(ref _id, value);
        }
        private string _name;
        public string Name
        {
            get => _name ?? "";
            set => SetProperty(ref _name, value);
        }
        private string _description;
        public string Description
        {
            get => _description ?? "";
            set => SetProperty(ref _description, value);
        }
        private Elevation _model;
        public Elevation Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }
    }
}
