/*
 * Wraps one catalog finish (name, index, part suffix) as a bindable grid row. One constructor
 * copies the fields in from a Finish entity and ToModel copies them back out. Each setter goes
 * through Set so the grid sees the change.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.CatalogFinishes
{
    public class FinishViewModel : FendeVio.UIFramework.Mvvm.ViewModelBase
    {
        public FinishViewModel()
        {

        }
        public FinishViewModel(Finish finish)
        {
            this.Name = finish.Name;
            this.Index = finish.Index;
            this.PartSuffix = finish.PartSuffix;
        }
        private string _name = null;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                Set(ref _name, value);
            }
        }        

        /// <summary>
        /// -1 is the starting index until an insert supplies one; the delete path in
        /// FinishesViewModel clears part prices only for indexes of 0 or more, so a -1 row skips
        /// that step.
        /// </summary>
        private int _index = -1;
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                Set(ref _index, value);
            }
        }

        private string _partSuffix = null;
        public string PartSuffix
        {
            get
            {
                return _partSuffix;
            }
            set
            {
                Set(ref _partSuffix, value);
            }
        }

        /// <summary>
        /// Convers this view model to an entity model.
        /// </summary>
        internal Finish ToModel()
        {
            // Builds a new Finish on each call, so changes made to the returned entity do not flow
            // back into this row.
            return new Finish
            {
                Name = this.Name,
                Index = this.Index,
                PartSuffix = this.PartSuffix
            };
        }
    }
}
