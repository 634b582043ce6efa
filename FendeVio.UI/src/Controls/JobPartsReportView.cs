/*
 * Shows a job's parts report in a Telerik grid inside a COM-visible WinForms control. Initialize
 * must run first: it stores the job and the two list generators, binds the consolidated part list
 * and hides the ElevationName column. The "Group by Elevation" checkbox later reuses those stored
 * objects to rebind either the by-elevation list or the consolidated one, toggling that column to
 * match. Print and Close only raise events for the host to handle, and Clear Filter empties the
 * grid's filters. Saving and loading the grid layout come from GridControlBase, which uses the
 * per-user JSON path given here.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Reports.ElevationPartList;
using FendeVio.Services.Reports.JobPartList;
using FendeVio.Services.Processing;
using System.IO;
using log4net;

namespace FendeVio.UI.Controls
{
    /// <summary>
    /// Guid fixes the COM class id to ClassId, ClassInterfaceType.None stops an automatic class
    /// interface from being generated, and ComSourceInterfaces exposes the events below through
    /// JobPartsReportViewEvents.
    /// </summary>
    [Guid(JobPartsReportView.ClassId),
    ClassInterface(ClassInterfaceType.None),
    ComSourceInterfaces(typeof(JobPartsReportViewEvents))]

    public class JobPartsReportView : GridControlBase, IJobPartsReportView
    {
        /// <summary>
        /// These stay null until Initialize sets them; the checkbox handler uses them along with
        /// Job.
        /// </summary>
        private JobPartsReportService jobPartsReportService;
        private CutListGenerator cutListGenerator;
        private MiscPartListGenerator miscPartListGenerator;

        // These Guids must be unique for your library. Use a Guid generator to get valid ids.
        public const string ClassId = "851AD025-3598-4C7C-BC56-E6E3C149E253";
        public const string InterfaceId = "F609DD94-81D9-4B00-87C7-132D5EC53057";
        public const string EventsId = "4C3800DD-20F1-41B0-894F-2A7E25AFDBBC";
        #region Registration

        /// <summary>
        /// Registration tools call this when the assembly is registered for COM, and the matching
        /// Unregister when it is unregistered.
        /// </summary>
        [ComRegisterFunction, EditorBrowsable(EditorBrowsableState.Never)]
        static void Register(Type t)
        {
            ComRegistration.RegisterControl(t);
        }

        [ComUnregisterFunction, EditorBrowsable(EditorBrowsableState.Never)]
        static void Unregister(Type t)
        {
            ComRegistration.UnregisterControl(t);
        }
        #endregion

        /// <summary>
        /// Both events carry no arguments, so the host only learns that the button was clicked.
        /// </summary>
        public delegate void PrintReportClickedHandler();
        public delegate void CloseClickedHandler();
        public event PrintReportClickedHandler PrintReportClicked;
        public event CloseClickedHandler CloseClicked;

        public JobPartsReportView()
        {
            // Must come first, because it creates radGridView1 and the buttons that the following
            // lines use.
            InitializeComponent();
            
            // GridControlBase implementation
            grid = radGridView1;
            // The inherited SaveLayout and LoadLayout use grid, logger and fileService, so all
            // three are set here.
            logger = LogManager.GetLogger("JobPartsReportView");
            fileService = new FileService();
            
            LostFocus += LostFocusHandlerForInterop;
            ControlAdded += ControlAddedHandlerForInterop;

            PrintReportButton.Click += PrintReport_Click;
            CloseButton.Click += CloseButton_Click;
            ClearFilterButton.Click += ClearFilter_Click;

            OnCreateControl();
        }

        private Job Job { get; set; }

        /// <summary>
        /// Casts whatever is currently bound; before Initialize the DataSource is null, so this
        /// returns null.
        /// </summary>
        public PartsReportListItems PartList { get { return (PartsReportListItems)radGridView1.DataSource; } }

        public bool GroupByElevationIsChecked
        { 
            get
            {
                return checkBoxGroupByElevation.Checked;
            }
        }

        public void Initialize(Job job, JobPartsReportService jobPartsReportService, CutListGenerator cutListGenerator, MiscPartListGenerator miscPartListGenerator)
        {
            this.jobPartsReportService = jobPartsReportService;
            this.cutListGenerator = cutListGenerator;
            this.miscPartListGenerator = miscPartListGenerator;

            // Assumes job is already cut and mitered so the job's cached cut and miscpart lists are populated
            Job = job; // Save the job late for group by elevation
            // Uses the generators' compiled cut and misc-part lists without recomputing them.
            var listItems = this.jobPartsReportService.GetListItems(job, cutListGenerator.CompiledCutList, miscPartListGenerator.CompiledMiscParts);
            radGridView1.DataSource = listItems;
            
            // Hide the elevation name column - by default, we make sure to show all parts in the job, consolidated together
            var elevationNameColumn = radGridView1.Columns["ElevationName"];
            // Clearing VisibleInColumnChooser as well stops the user from showing the column again
            // through the column chooser.
            elevationNameColumn.IsVisible = false;
            elevationNameColumn.VisibleInColumnChooser = false;
        }

        protected override string GetGridLayoutFilePath()
        {
            // For example, this resolves to "<user settings>\Grid Layouts\JobPartsReport.json";
            // SaveLayout creates the folder when it is missing.
            var filePath = Path.Combine(new FileService().GetLocalUserSettingsLocation(), "Grid Layouts", "JobPartsReport.json");
            return filePath;
        }

        private void PrintReport_Click(object sender, EventArgs e)
        {
            // With no subscriber, the null-conditional call does nothing.
            PrintReportClicked?.Invoke();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            CloseClicked?.Invoke();
        }

        private void ClearFilter_Click(object sender, EventArgs e)
        {
            var filters = radGridView1.FilterDescriptors;
            // Removes filters from the end of the collection one at a time until none remain.
            while (filters.Count > 0)
            {
                filters.RemoveAt(filters.Count - 1);
            }
        }

        /// <summary>
        /// Wired up in InitializeComponent. It rebinds the grid with a freshly built list instead
        /// of using the grid's own grouping. EndUpdate sits in the finally block, so the grid
        /// resumes refreshing even when rebinding fails.
        /// </summary>
        private void checkBoxGroupByElevation_CheckedChanged(object sender, EventArgs e)
        {
            // Prevents the UI from refreshing upon value changes (SuspendLayout)
            radGridView1.BeginUpdate();
            try
            {
                if (checkBoxGroupByElevation.Checked)
                {
                    // Gets the by-elevation items from the same compiled lists, so the rows carry
                    // an ElevationName value worth showing.
                    var listItems = jobPartsReportService.GetListItemsByElevation(Job, cutListGenerator.CompiledCutList, miscPartListGenerator.CompiledMiscParts);
                    radGridView1.DataSource = listItems;
                    
                    // Show the elevation name column
                    var elevationNameColumn = radGridView1.Columns["ElevationName"];
                    elevationNameColumn.IsVisible = true;
                    elevationNameColumn.VisibleInColumnChooser = true;
                }
                else
                {
                    var listItems = jobPartsReportService.GetListItems(Job, cutListGenerator.CompiledCutList,
                        miscPartListGenerator.CompiledMiscParts);
                    radGridView1.DataSource = listItems;

                    // Hide the elevation name column
                    var elevationNameColumn = radGridView1.Columns["ElevationName"];
                    elevationNameColumn.IsVisible = false;
                    elevationNameColumn.VisibleInColumnChooser = false;
                }
            }
            catch (Exception) { }
            finally
            {
                // Resumes the UI from refreshing upon value changes (ResumeLayout)
                radGridView1.EndUpdate();
            }
        }

        #region Component Designer generated code

        private IContainer components = null;
        private System.Windows.Forms.Button CloseButton;
        private RadGridView radGridView1;
        private System.Windows.Forms.Button PrintReportButton;
        private System.Windows.Forms.Button ClearFilterButton;
        private System.Windows.Forms.CheckBox checkBoxGroupByElevation;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All columns except ElevationName are read-only, and new rows are disabled. ElevationName
        /// is created visible and only hidden later by Initialize. The CheckedChanged handler is
        /// attached here, while the three button handlers are attached in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            Telerik.WinControls.UI.GridViewDecimalColumn gridViewDecimalColumn1 = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn1 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn2 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn3 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn4 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn5 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.TableViewDefinition tableViewDefinition1 = new Telerik.WinControls.UI.TableViewDefinition();
            this.CloseButton = new System.Windows.Forms.Button();
            this.radGridView1 = new Telerik.WinControls.UI.RadGridView();
            this.PrintReportButton = new System.Windows.Forms.Button();
            this.ClearFilterButton = new System.Windows.Forms.Button();
            this.checkBoxGroupByElevation = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.radGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).BeginInit();
            this.SuspendLayout();
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.CloseButton.Location = new System.Drawing.Point(597, 373);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(90, 25);
            this.CloseButton.TabIndex = 0;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // radGridView1
            // 
            this.radGridView1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.radGridView1.AutoScroll = true;
            this.radGridView1.BackColor = System.Drawing.SystemColors.Control;
            this.radGridView1.Cursor = System.Windows.Forms.Cursors.Default;
            this.radGridView1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.radGridView1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.radGridView1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.radGridView1.Location = new System.Drawing.Point(3, 34);
            // 
            // 
            // 
            this.radGridView1.MasterTemplate.AllowAddNewRow = false;
            gridViewDecimalColumn1.DataType = typeof(int);
            gridViewDecimalColumn1.DecimalPlaces = 0;
            gridViewDecimalColumn1.EnableExpressionEditor = false;
            gridViewDecimalColumn1.FieldName = "Quantity";
            gridViewDecimalColumn1.HeaderText = "Quantity";
            gridViewDecimalColumn1.Name = "Quantity";
            gridViewDecimalColumn1.ReadOnly = true;
            gridViewDecimalColumn1.Width = 51;
            gridViewTextBoxColumn1.EnableExpressionEditor = false;
            gridViewTextBoxColumn1.FieldName = "PartNumber";
            gridViewTextBoxColumn1.HeaderText = "Part Number";
            gridViewTextBoxColumn1.MinWidth = 3;
            gridViewTextBoxColumn1.Name = "PartNumber";
            gridViewTextBoxColumn1.ReadOnly = true;
            gridViewTextBoxColumn1.Width = 72;
            gridViewTextBoxColumn2.EnableExpressionEditor = false;
            gridViewTextBoxColumn2.FieldName = "LengthString";
            gridViewTextBoxColumn2.HeaderText = "Length";
            gridViewTextBoxColumn2.Name = "LengthString";
            gridViewTextBoxColumn2.ReadOnly = true;
            gridViewTextBoxColumn2.Width = 43;
            gridViewTextBoxColumn3.EnableExpressionEditor = false;
            gridViewTextBoxColumn3.FieldName = "Description";
            gridViewTextBoxColumn3.HeaderText = "Description";
            gridViewTextBoxColumn3.Name = "Description";
            gridViewTextBoxColumn3.ReadOnly = true;
            gridViewTextBoxColumn3.Width = 200;
            gridViewTextBoxColumn4.EnableExpressionEditor = false;
            gridViewTextBoxColumn4.FieldName = "PartType";
            gridViewTextBoxColumn4.HeaderText = "Part Type";
            gridViewTextBoxColumn4.Name = "PartType";
            gridViewTextBoxColumn4.ReadOnly = true;
            gridViewTextBoxColumn4.Width = 55;
            gridViewTextBoxColumn5.FieldName = "ElevationName";
            gridViewTextBoxColumn5.HeaderText = "Elevation";
            gridViewTextBoxColumn5.Name = "ElevationName";
            gridViewTextBoxColumn5.Width = 150;
            this.radGridView1.MasterTemplate.Columns.AddRange(new Telerik.WinControls.UI.GridViewDataColumn[] {
            gridViewDecimalColumn1,
            gridViewTextBoxColumn1,
            gridViewTextBoxColumn2,
            gridViewTextBoxColumn3,
            gridViewTextBoxColumn4,
            gridViewTextBoxColumn5});
            this.radGridView1.MasterTemplate.EnableFiltering = true;
            this.radGridView1.MasterTemplate.ViewDefinition = tableViewDefinition1;
            this.radGridView1.Name = "radGridView1";
            this.radGridView1.ReadOnly = true;
            this.radGridView1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.radGridView1.Size = new System.Drawing.Size(684, 333);
            this.radGridView1.TabIndex = 1;
            // 
            // PrintReportButton
            // 
            this.PrintReportButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.PrintReportButton.Location = new System.Drawing.Point(220, 373);
            this.PrintReportButton.Name = "PrintReportButton";
            this.PrintReportButton.Size = new System.Drawing.Size(100, 25);
            this.PrintReportButton.TabIndex = 2;
            this.PrintReportButton.Text = "Print Report";
            this.PrintReportButton.UseVisualStyleBackColor = true;
            // 
            // ClearFilterButton
            // 
            this.ClearFilterButton.Location = new System.Drawing.Point(3, 3);
            this.ClearFilterButton.Name = "ClearFilterButton";
            this.ClearFilterButton.Size = new System.Drawing.Size(90, 25);
            this.ClearFilterButton.TabIndex = 3;
            this.ClearFilterButton.Text = "Clear Filter";
            this.ClearFilterButton.UseVisualStyleBackColor = true;
            // 
            // checkBoxGroupByElevation
            // 
            this.checkBoxGroupByElevation.AutoSize = true;
            this.checkBoxGroupByElevation.Location = new System.Drawing.Point(153, 8);
            this.checkBoxGroupByElevation.Name = "checkBoxGroupByElevation";
            this.checkBoxGroupByElevation.Size = new System.Drawing.Size(116, 17);
            this.checkBoxGroupByElevation.TabIndex = 5;
            this.checkBoxGroupByElevation.Text = "Group by Elevation";
            this.checkBoxGroupByElevation.UseVisualStyleBackColor = true;
            this.checkBoxGroupByElevation.CheckedChanged += new System.EventHandler(this.checkBoxGroupByElevation_CheckedChanged);
            // 
            // JobPartsReportView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxGroupByElevation);
            this.Controls.Add(this.ClearFilterButton);
            this.Controls.Add(this.PrintReportButton);
            this.Controls.Add(this.radGridView1);
            this.Controls.Add(this.CloseButton);
            this.Name = "JobPartsReportView";
            this.Size = new System.Drawing.Size(691, 401);
            ((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
