/*
 * Presents five totals of a Job for editing, each as a value property paired with a flag that
 * tells whether the job's own figure is overridden. The override lives in the job's nullable
 * override field. When that field is non-null the total counts as overridden, and the value
 * property returns the override instead of the computed total. Change notices go only to this
 * class's PropertyChanged event, which passes just the property name. COM clients get events
 * through the source interface named in the attributes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using FendeVio.Entities;

namespace FendeVio.ViewModels
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IMarkupViewModel))]
    [ComSourceInterfaces(typeof(IMarkupViewModelEvents))]
    [ComVisible(true), Guid("1EB19A69-0E3C-4751-B38E-77D7BFAF9537")]
    public class MarkupViewModel : ViewModelBase, IMarkupViewModel
    {
        /// <summary>
        /// The wrapped job. Every read and write goes straight to it, so changes show to anything
        /// else holding the same Job.
        /// </summary>
        private readonly Job _job;

        public delegate void PropertyChangedEventHandler(string propertyName);

        /// <summary>
        /// Has the same name as the inherited event and hides it; the RaisePropertyChanged override
        /// fires this one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public MarkupViewModel(Job job)
        {
            _job = job;
        }
        
        public bool StockTotalIsOverriden
        {
            get { return _job.StockTotalOverride.HasValue; }
            set
            {
                // Acts only when the flag actually changes, so turning it on while already
                // overridden keeps the existing override value.
                if (value != (_job.StockTotalOverride != null))
                {
                    // Turning the override on starts it at 0 rather than at the computed total, so
                    // StockTotal reads 0 until it is edited. Turning it off clears the override,
                    // and StockTotal falls back to the job's own figure.
                    if (value)
                        _job.StockTotalOverride = 0;
                    else
                        _job.StockTotalOverride = null;
                    // Both names are raised because flipping the flag changes what the paired
                    // total returns.
                    RaisePropertyChanged("StockTotalIsOverriden");
                    RaisePropertyChanged("StockTotal");
                }
            }
        }

        public bool DoorTotalIsOverriden
        {
            get { return _job.DoorTotalOverride.HasValue; }
            set
            {
                if (value != (_job.DoorTotalOverride != null))
                {
                    if (value)
                        _job.DoorTotalOverride = 0;
                    else
                        _job.DoorTotalOverride = null;
                    RaisePropertyChanged("DoorTotalIsOverriden");
                    RaisePropertyChanged("DoorTotal");
                }
            }
        }

        public bool MiscPartsTotalIsOverriden
        {
            get { return _job.MiscPartsTotalOverride.HasValue; }
            set
            {
                if (value != (_job.MiscPartsTotalOverride != null))
                {
                    if (value)
                        _job.MiscPartsTotalOverride = 0;
                    else
                        _job.MiscPartsTotalOverride = null;
                    RaisePropertyChanged("MiscPartsTotalIsOverriden");
                    RaisePropertyChanged("MiscPartsTotal");
                }
            }
        }

        public bool GlassTotalIsOverriden
        {
            get { return _job.GlassTotalOverride.HasValue; }
            set
            {
                if (value != (_job.GlassTotalOverride != null))
                {
                    if (value)
                        _job.GlassTotalOverride = 0;
                    else
                        _job.GlassTotalOverride = null;
                    RaisePropertyChanged("GlassTotalIsOverriden");
                    RaisePropertyChanged("GlassTotal");
                }
            }
        }

        public bool JobLaborIsOverriden
        {
            get { return _job.JobLaborOverride.HasValue; }
            set
            {
                if (value != (_job.JobLaborOverride != null))
                {
                    if (value)
                        _job.JobLaborOverride = 0;
                    else
                        _job.JobLaborOverride = null;
                    RaisePropertyChanged("JobLaborIsOverriden");
                    RaisePropertyChanged("JobLabor");
                }
            }
        }

        /// <summary>
        /// Example: with a computed glass total of 1200, GlassTotal reads 1200. Setting it to 1500
        /// stores an override and it reads 1500. Setting GlassTotalIsOverriden to false clears the
        /// override and it reads 1200 again.
        /// </summary>
        public decimal GlassTotal
        {
            get
            {
                if (_job.GlassTotalOverride != null) return _job.GlassTotalOverride.Value;
                return _job.GlassTotal;
            }
            set
            {
                // Any write stores an override, even one equal to the computed total, which is why
                // the flag's notice is raised too.
                _job.GlassTotalOverride = value;
                RaisePropertyChanged("GlassTotal");
                RaisePropertyChanged("GlassTotalIsOverriden");
            }
        }

        public decimal DoorTotal
        {
            get
            {
                if (_job.DoorTotalOverride != null) return _job.DoorTotalOverride.Value;
                return _job.DoorTotal;
            }
            set
            {
                _job.DoorTotalOverride = value;
                RaisePropertyChanged("DoorTotal");
                RaisePropertyChanged("DoorTotalIsOverriden");
            }
        }

        public decimal StockTotal
        {
            get
            {
                if (_job.StockTotalOverride != null) return _job.StockTotalOverride.Value;
                return _job.StockTotal;
            }
            set
            {
                _job.StockTotalOverride = value;
                RaisePropertyChanged("StockTotal");
                RaisePropertyChanged("StockTotalIsOverriden");
            }
        }

        public decimal MiscPartsTotal
        {
            get
            {
                if (_job.MiscPartsTotalOverride != null) return _job.MiscPartsTotalOverride.Value;
                return _job.MiscPartsTotal;
            }
            set
            {
                _job.MiscPartsTotalOverride = value;
                RaisePropertyChanged("MiscPartsTotal");
                RaisePropertyChanged("MiscPartsTotalIsOverriden");
            }
        }

        public decimal JobLabor
        {
            get
            {
                if (_job.JobLaborOverride != null) return _job.JobLaborOverride.Value;
                // Unlike the other totals, labor falls back to the job's LaborTotal rather than a
                // field named after this property.
                return _job.LaborTotal;
            }
            set
            {
                _job.JobLaborOverride = value;
                RaisePropertyChanged("JobLabor");
                RaisePropertyChanged("JobLaborIsOverriden");
            }
        }
        
        /// <summary>
        /// Does not call the base method, so notices raised through it reach only the event
        /// declared above; nothing happens when no handler is attached.
        /// </summary>
        public override void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(propertyName);
        }
    }
}
