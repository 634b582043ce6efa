namespace FendeVio.UI.Controls
{
    partial class FinalPartsListControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            Telerik.WinControls.UI.GridViewComboBoxColumn stateColumn = new Telerik.WinControls.UI.GridViewComboBoxColumn();
            Telerik.WinControls.UI.GridViewCheckBoxColumn saveColumn = new Telerik.WinControls.UI.GridViewCheckBoxColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn quantityColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn partNumberColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn descriptionColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn finishColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewComboBoxColumn partTypeColumn = new Telerik.WinControls.UI.GridViewComboBoxColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn stockLengthColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn packageQuantityColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn packagesToOrderColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn unitPriceColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn packagePriceColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn multiplierColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn totalPriceColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn packageWeightColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn totalWeightColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewDecimalColumn partIdColumn = new Telerik.WinControls.UI.GridViewDecimalColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn supplierColumn = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.TableViewDefinition tableViewDefinition1 = new Telerik.WinControls.UI.TableViewDefinition();
            this.enumBinder1 = new Telerik.WinControls.UI.Data.EnumBinder();
            this.radGridView1 = new Telerik.WinControls.UI.RadGridView();
            this.miscPartBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.ClearFilterButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            this.PrintReportSplitButton = new Telerik.WinControls.UI.RadSplitButton();
            this.PrintReportFull = new Telerik.WinControls.UI.RadMenuItem();
            this.PrintReportSimplifiedButton = new Telerik.WinControls.UI.RadMenuItem();
            this.PrintReportNoPricesButton = new Telerik.WinControls.UI.RadMenuItem();
            this.AddButton = new System.Windows.Forms.Button();
            this.RemoveButton = new System.Windows.Forms.Button();
            this.ExportSplitButton = new Telerik.WinControls.UI.RadSplitButton();
            this.TruliteExportButton = new Telerik.WinControls.UI.RadMenuItem();
            this.CsvExportButton = new Telerik.WinControls.UI.RadMenuItem();
            this.GtsExportButton = new Telerik.WinControls.UI.RadMenuItem();
            this.YkkOrderExportButton = new Telerik.WinControls.UI.RadMenuItem();
            this.stockListItemBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.cutListItemBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.ChangeMultipliersToolButton = new System.Windows.Forms.Button();
            this.AddHardwareButton = new System.Windows.Forms.Button();
            this.UpdateMasterPartsButton = new System.Windows.Forms.Button();
            this.PriceByUnitsCheckbox = new System.Windows.Forms.CheckBox();
            this.FactorInInventory = new System.Windows.Forms.CheckBox();
            this.EditPartButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.radGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.miscPartBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PrintReportSplitButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExportSplitButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stockListItemBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cutListItemBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // enumBinder1
            // 
            this.enumBinder1.Source = typeof(FendeVio.Entities.CutListItemState);
            stateColumn.DataSource = this.enumBinder1;
            stateColumn.DataType = typeof(FendeVio.Entities.CutListItemState);
            stateColumn.DisplayMember = "Description";
            stateColumn.FieldName = "State";
            stateColumn.HeaderText = "State";
            stateColumn.IsAutoGenerated = true;
            stateColumn.Name = "State";
            stateColumn.ReadOnly = true;
            stateColumn.ValueMember = "Value";
            this.enumBinder1.Target = stateColumn;
            // 
            // radGridView1
            // 
            this.radGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.radGridView1.BackColor = System.Drawing.SystemColors.Control;
            this.radGridView1.Cursor = System.Windows.Forms.Cursors.Default;
            this.radGridView1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.radGridView1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.radGridView1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.radGridView1.Location = new System.Drawing.Point(0, 35);
            // 
            // 
            // 
            this.radGridView1.MasterTemplate.AllowAddNewRow = false;
            this.radGridView1.MasterTemplate.AllowCellContextMenu = false;
            this.radGridView1.MasterTemplate.AllowRowHeaderContextMenu = false;
            this.radGridView1.MasterTemplate.AutoGenerateColumns = false;
            saveColumn.EnableExpressionEditor = false;
            saveColumn.FieldName = "Save";
            saveColumn.HeaderText = "Save";
            saveColumn.IsAutoGenerated = true;
            saveColumn.IsVisible = false;
            saveColumn.MinWidth = 20;
            saveColumn.Name = "Save";
            saveColumn.ReadOnly = true;
            saveColumn.VisibleInColumnChooser = false;
            saveColumn.Width = 46;
            quantityColumn.DataType = typeof(float);
            quantityColumn.EnableExpressionEditor = false;
            quantityColumn.FieldName = "Quantity";
            quantityColumn.HeaderText = "Quantity";
            quantityColumn.IsAutoGenerated = true;
            quantityColumn.Name = "Quantity";
            quantityColumn.Width = 64;
            partNumberColumn.EnableExpressionEditor = false;
            partNumberColumn.FieldName = "PartNumber";
            partNumberColumn.HeaderText = "Part Number";
            partNumberColumn.IsAutoGenerated = true;
            partNumberColumn.Name = "PartNumber";
            partNumberColumn.ReadOnly = true;
            partNumberColumn.Width = 75;
            descriptionColumn.EnableExpressionEditor = false;
            descriptionColumn.FieldName = "Description";
            descriptionColumn.HeaderText = "Description";
            descriptionColumn.IsAutoGenerated = true;
            descriptionColumn.Name = "Description";
            descriptionColumn.Width = 200;
            finishColumn.EnableExpressionEditor = false;
            finishColumn.FieldName = "FinishName";
            finishColumn.HeaderText = "Finish";
            finishColumn.Name = "FinishColumn";
            finishColumn.ReadOnly = true;
            partTypeColumn.EnableExpressionEditor = false;
            partTypeColumn.FieldName = "PartType";
            partTypeColumn.HeaderText = "Part Type";
            partTypeColumn.Name = "PartType";
            partTypeColumn.Width = 90;
            stockLengthColumn.DataType = typeof(float);
            stockLengthColumn.DecimalPlaces = 6;
            stockLengthColumn.EnableExpressionEditor = false;
            stockLengthColumn.FieldName = "StockLength";
            stockLengthColumn.HeaderText = "Stock Length";
            stockLengthColumn.Name = "StockLength";
            stockLengthColumn.ReadOnly = true;
            stockLengthColumn.Width = 80;
            packageQuantityColumn.DataType = typeof(int);
            packageQuantityColumn.EnableExpressionEditor = false;
            packageQuantityColumn.FieldName = "PackageQuantity";
            packageQuantityColumn.HeaderText = "Package Quantity";
            packageQuantityColumn.IsAutoGenerated = true;
            packageQuantityColumn.Name = "PackageQuantity";
            packageQuantityColumn.Width = 96;
            packagesToOrderColumn.DataType = typeof(int);
            packagesToOrderColumn.EnableExpressionEditor = false;
            packagesToOrderColumn.FieldName = "PackagesToOrder";
            packagesToOrderColumn.HeaderText = "Pkgs To Order";
            packagesToOrderColumn.Name = "PackagesToOrder";
            packagesToOrderColumn.ReadOnly = true;
            packagesToOrderColumn.Width = 80;
            unitPriceColumn.EnableExpressionEditor = false;
            unitPriceColumn.FieldName = "UnitPrice";
            unitPriceColumn.FormatString = "{0:C}";
            unitPriceColumn.HeaderText = "Unit Price";
            unitPriceColumn.IsAutoGenerated = true;
            unitPriceColumn.Name = "UnitPrice";
            unitPriceColumn.Width = 64;
            packagePriceColumn.EnableExpressionEditor = false;
            packagePriceColumn.FieldName = "PackagePrice";
            packagePriceColumn.FormatString = "{0:C}";
            packagePriceColumn.HeaderText = "Pkg Price";
            packagePriceColumn.Name = "Package Price";
            packagePriceColumn.ReadOnly = true;
            packagePriceColumn.Width = 64;
            multiplierColumn.DataType = typeof(float);
            multiplierColumn.DecimalPlaces = 4;
            multiplierColumn.EnableExpressionEditor = false;
            multiplierColumn.FieldName = "Multiplier";
            multiplierColumn.HeaderText = "Multiplier";
            multiplierColumn.Name = "Multiplier";
            multiplierColumn.Width = 75;
            totalPriceColumn.EnableExpressionEditor = false;
            totalPriceColumn.Expression = "IIF(Quantity < 0, 0, PackagesToOrder * PackageQuantity * UnitPrice * Multiplier) ";
            totalPriceColumn.FormatString = "{0:C}";
            totalPriceColumn.HeaderText = "Total";
            totalPriceColumn.Name = "TotalPrice";
            totalPriceColumn.ReadOnly = true;
            totalPriceColumn.Width = 100;
            packageWeightColumn.DataType = typeof(float);
            packageWeightColumn.EnableExpressionEditor = false;
            packageWeightColumn.FieldName = "Weight";
            packageWeightColumn.FormatString = "{0:0.0}";
            packageWeightColumn.HeaderText = "Package Weight";
            packageWeightColumn.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            packageWeightColumn.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            packageWeightColumn.Name = "PackageWeight";
            packageWeightColumn.ReadOnly = true;
            packageWeightColumn.Width = 89;
            totalWeightColumn.EnableExpressionEditor = false;
            totalWeightColumn.Expression = "PackagesToOrder * PackageWeight";
            totalWeightColumn.HeaderText = "Total Weight";
            totalWeightColumn.Name = "TotalWeight";
            totalWeightColumn.ReadOnly = true;
            partIdColumn.DataType = typeof(int);
            partIdColumn.DecimalPlaces = 0;
            partIdColumn.EnableExpressionEditor = false;
            partIdColumn.FieldName = "PartId";
            partIdColumn.HeaderText = "PartId";
            partIdColumn.IsAutoGenerated = true;
            partIdColumn.IsVisible = false;
            partIdColumn.Name = "PartId";
            partIdColumn.ReadOnly = true;
            partIdColumn.VisibleInColumnChooser = false;
            supplierColumn.EnableExpressionEditor = false;
            supplierColumn.FieldName = "Supplier";
            supplierColumn.HeaderText = "Supplier";
            supplierColumn.Name = "Supplier";
            this.radGridView1.MasterTemplate.Columns.AddRange(new Telerik.WinControls.UI.GridViewDataColumn[] {
            saveColumn,
            quantityColumn,
            partNumberColumn,
            descriptionColumn,
            finishColumn,
            partTypeColumn,
            stockLengthColumn,
            packageQuantityColumn,
            packagesToOrderColumn,
            unitPriceColumn,
            packagePriceColumn,
            multiplierColumn,
            totalPriceColumn,
            packageWeightColumn,
            totalWeightColumn,
            partIdColumn,
            supplierColumn});
            this.radGridView1.MasterTemplate.DataSource = this.miscPartBindingSource;
            this.radGridView1.MasterTemplate.EnableFiltering = true;
            this.radGridView1.MasterTemplate.MultiSelect = true;
            this.radGridView1.MasterTemplate.ViewDefinition = tableViewDefinition1;
            this.radGridView1.Name = "radGridView1";
            this.radGridView1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.radGridView1.Size = new System.Drawing.Size(1150, 428);
            this.radGridView1.TabIndex = 0;
            // 
            // miscPartBindingSource
            // 
            this.miscPartBindingSource.DataSource = typeof(FendeVio.Entities.MiscPart);
            // 
            // ClearFilterButton
            // 
            this.ClearFilterButton.Location = new System.Drawing.Point(0, 3);
            this.ClearFilterButton.Name = "ClearFilterButton";
            this.ClearFilterButton.Size = new System.Drawing.Size(100, 26);
            this.ClearFilterButton.TabIndex = 2;
            this.ClearFilterButton.Text = "Clear Filter";
            this.ClearFilterButton.UseVisualStyleBackColor = true;
            this.ClearFilterButton.Click += new System.EventHandler(this.ClearFilterButton_Click);
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CloseButton.Location = new System.Drawing.Point(1060, 469);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(90, 25);
            this.CloseButton.TabIndex = 4;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // PrintReportSplitButton
            // 
            this.PrintReportSplitButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.PrintReportSplitButton.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.PrintReportFull,
            this.PrintReportSimplifiedButton,
            this.PrintReportNoPricesButton});
            this.PrintReportSplitButton.Location = new System.Drawing.Point(885, 469);
            this.PrintReportSplitButton.Name = "PrintReportSplitButton";
            this.PrintReportSplitButton.Size = new System.Drawing.Size(110, 25);
            this.PrintReportSplitButton.TabIndex = 6;
            this.PrintReportSplitButton.Text = "Print Report";
            // 
            // PrintReportFull
            // 
            this.PrintReportFull.Name = "PrintReportFull";
            this.PrintReportFull.Text = "Print Full Report (Landscape) ";
            this.PrintReportFull.Click += new System.EventHandler(this.PrintReportFull_Click);
            // 
            // PrintReportSimplifiedButton
            // 
            this.PrintReportSimplifiedButton.Name = "PrintReportSimplifiedButton";
            this.PrintReportSimplifiedButton.Text = "Print Basic Report (Portrait)";
            this.PrintReportSimplifiedButton.Click += new System.EventHandler(this.PrintReportSimplifiedButton_Click);
            // 
            // PrintReportNoPricesButton
            // 
            this.PrintReportNoPricesButton.Name = "PrintReportNoPricesButton";
            this.PrintReportNoPricesButton.Text = "Print Report w/o Prices";
            this.PrintReportNoPricesButton.Click += new System.EventHandler(this.PrintReportNoPricesButton_Click);
            // 
            // AddButton
            // 
            this.AddButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AddButton.Location = new System.Drawing.Point(178, 469);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new System.Drawing.Size(105, 25);
            this.AddButton.TabIndex = 7;
            this.AddButton.Text = "Add Line Item";
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // RemoveButton
            // 
            this.RemoveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.RemoveButton.Location = new System.Drawing.Point(289, 469);
            this.RemoveButton.Name = "RemoveButton";
            this.RemoveButton.Size = new System.Drawing.Size(105, 25);
            this.RemoveButton.TabIndex = 8;
            this.RemoveButton.Text = "Remove Line Item";
            this.RemoveButton.UseVisualStyleBackColor = true;
            this.RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // ExportSplitButton
            // 
            this.ExportSplitButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ExportSplitButton.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.TruliteExportButton,
            this.CsvExportButton,
            this.GtsExportButton,
            this.YkkOrderExportButton});
            this.ExportSplitButton.Location = new System.Drawing.Point(0, 469);
            this.ExportSplitButton.Name = "ExportSplitButton";
            this.ExportSplitButton.Size = new System.Drawing.Size(125, 24);
            this.ExportSplitButton.TabIndex = 9;
            this.ExportSplitButton.Text = "Export To";
            // 
            // TruliteExportButton
            // 
            this.TruliteExportButton.Name = "TruliteExportButton";
            this.TruliteExportButton.Text = "Trulite Order Format";
            this.TruliteExportButton.ToolTipText = "Create a file to send to Trulite";
            this.TruliteExportButton.Click += new System.EventHandler(this.TruliteExportButton_Click);
            // 
            // CsvExportButton
            // 
            this.CsvExportButton.Name = "CsvExportButton";
            this.CsvExportButton.Text = "CSV (Standard)";
            this.CsvExportButton.Click += new System.EventHandler(this.CsvExportButton_Click);
            // 
            // GtsExportButton
            // 
            this.GtsExportButton.Name = "GtsExportButton";
            this.GtsExportButton.Text = "GTS File Format";
            this.GtsExportButton.Click += new System.EventHandler(this.GtsExportButton_Click);
            // 
            // YkkOrderExportButton
            // 
            this.YkkOrderExportButton.Name = "YkkOrderExportButton";
            this.YkkOrderExportButton.Text = "YKK AP Order Format";
            this.YkkOrderExportButton.Click += new System.EventHandler(this.YkkOrderExportButton_Click);
            // 
            // stockListItemBindingSource
            // 
            this.stockListItemBindingSource.DataSource = typeof(FendeVio.Entities.StockListItem);
            // 
            // cutListItemBindingSource
            // 
            this.cutListItemBindingSource.DataSource = typeof(FendeVio.Entities.CutListItem);
            // 
            // ChangeMultipliersToolButton
            // 
            this.ChangeMultipliersToolButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ChangeMultipliersToolButton.Location = new System.Drawing.Point(814, 3);
            this.ChangeMultipliersToolButton.Name = "ChangeMultipliersToolButton";
            this.ChangeMultipliersToolButton.Size = new System.Drawing.Size(149, 26);
            this.ChangeMultipliersToolButton.TabIndex = 11;
            this.ChangeMultipliersToolButton.Text = "Change Job Multipliers";
            this.ChangeMultipliersToolButton.UseVisualStyleBackColor = true;
            this.ChangeMultipliersToolButton.Click += new System.EventHandler(this.ChangeMultipliersToolButton_Click);
            // 
            // AddHardwareButton
            // 
            this.AddHardwareButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.AddHardwareButton.Location = new System.Drawing.Point(673, 3);
            this.AddHardwareButton.Name = "AddHardwareButton";
            this.AddHardwareButton.Size = new System.Drawing.Size(135, 26);
            this.AddHardwareButton.TabIndex = 12;
            this.AddHardwareButton.Text = "Add Other Hardware";
            this.AddHardwareButton.UseVisualStyleBackColor = true;
            this.AddHardwareButton.Click += new System.EventHandler(this.AddHardwareButton_Click);
            // 
            // UpdateMasterPartsButton
            // 
            this.UpdateMasterPartsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.UpdateMasterPartsButton.Location = new System.Drawing.Point(540, 3);
            this.UpdateMasterPartsButton.Name = "UpdateMasterPartsButton";
            this.UpdateMasterPartsButton.Size = new System.Drawing.Size(127, 26);
            this.UpdateMasterPartsButton.TabIndex = 13;
            this.UpdateMasterPartsButton.Text = "Update Master Parts";
            this.UpdateMasterPartsButton.UseVisualStyleBackColor = true;
            this.UpdateMasterPartsButton.Click += new System.EventHandler(this.UpdateMasterPartsButton_Click);
            // 
            // PriceByUnitsCheckbox
            // 
            this.PriceByUnitsCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.PriceByUnitsCheckbox.AutoSize = true;
            this.PriceByUnitsCheckbox.Location = new System.Drawing.Point(781, 474);
            this.PriceByUnitsCheckbox.Name = "PriceByUnitsCheckbox";
            this.PriceByUnitsCheckbox.Size = new System.Drawing.Size(84, 17);
            this.PriceByUnitsCheckbox.TabIndex = 14;
            this.PriceByUnitsCheckbox.Text = "Price by unit";
            this.PriceByUnitsCheckbox.UseVisualStyleBackColor = true;
            this.PriceByUnitsCheckbox.CheckedChanged += new System.EventHandler(this.PriceByUnitsCheckbox_CheckedChanged);
            // 
            // FactorInInventory
            // 
            this.FactorInInventory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.FactorInInventory.AutoSize = true;
            this.FactorInInventory.Location = new System.Drawing.Point(613, 474);
            this.FactorInInventory.Name = "FactorInInventory";
            this.FactorInInventory.Size = new System.Drawing.Size(159, 17);
            this.FactorInInventory.TabIndex = 15;
            this.FactorInInventory.Text = "Exclude inventory from price";
            this.FactorInInventory.UseVisualStyleBackColor = true;
            this.FactorInInventory.CheckedChanged += new System.EventHandler(this.ExcludeInventoryCheckbox_CheckedChanged);
            // 
            // EditPartButton
            // 
            this.EditPartButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.EditPartButton.Location = new System.Drawing.Point(428, 469);
            this.EditPartButton.Name = "EditPartButton";
            this.EditPartButton.Size = new System.Drawing.Size(105, 24);
            this.EditPartButton.TabIndex = 16;
            this.EditPartButton.Text = "Edit Job Part...";
            this.EditPartButton.UseVisualStyleBackColor = true;
            this.EditPartButton.Click += new System.EventHandler(this.EditPartClicked);
            // 
            // FinalPartsListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.EditPartButton);
            this.Controls.Add(this.FactorInInventory);
            this.Controls.Add(this.PriceByUnitsCheckbox);
            this.Controls.Add(this.UpdateMasterPartsButton);
            this.Controls.Add(this.AddHardwareButton);
            this.Controls.Add(this.ChangeMultipliersToolButton);
            this.Controls.Add(this.ExportSplitButton);
            this.Controls.Add(this.RemoveButton);
            this.Controls.Add(this.AddButton);
            this.Controls.Add(this.PrintReportSplitButton);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.ClearFilterButton);
            this.Controls.Add(this.radGridView1);
            this.Name = "FinalPartsListControl";
            this.Size = new System.Drawing.Size(1150, 499);
            ((System.ComponentModel.ISupportInitialize)(this.radGridView1.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.miscPartBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PrintReportSplitButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExportSplitButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stockListItemBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cutListItemBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Telerik.WinControls.UI.RadGridView radGridView1;
        private Telerik.WinControls.UI.Data.EnumBinder enumBinder1;
        private System.Windows.Forms.BindingSource cutListItemBindingSource;
        private System.Windows.Forms.BindingSource stockListItemBindingSource;
        private System.Windows.Forms.BindingSource miscPartBindingSource;
        private System.Windows.Forms.Button ClearFilterButton;
        private System.Windows.Forms.Button CloseButton;
        private Telerik.WinControls.UI.RadSplitButton PrintReportSplitButton;
        private Telerik.WinControls.UI.RadMenuItem PrintReportFull;
        private System.Windows.Forms.Button AddButton;
        private System.Windows.Forms.Button RemoveButton;
        private Telerik.WinControls.UI.RadMenuItem PrintReportSimplifiedButton;
        private Telerik.WinControls.UI.RadMenuItem PrintReportNoPricesButton;
        private Telerik.WinControls.UI.RadSplitButton ExportSplitButton;
        private Telerik.WinControls.UI.RadMenuItem TruliteExportButton;
        private Telerik.WinControls.UI.RadMenuItem CsvExportButton;
        private System.Windows.Forms.Button ChangeMultipliersToolButton;
        private System.Windows.Forms.Button AddHardwareButton;
        private System.Windows.Forms.Button UpdateMasterPartsButton;
        private Telerik.WinControls.UI.RadMenuItem GtsExportButton;
        private System.Windows.Forms.CheckBox PriceByUnitsCheckbox;
        private System.Windows.Forms.CheckBox FactorInInventory;
        private Telerik.WinControls.UI.RadMenuItem YkkOrderExportButton;
        private System.Windows.Forms.Button EditPartButton;
    }
}
