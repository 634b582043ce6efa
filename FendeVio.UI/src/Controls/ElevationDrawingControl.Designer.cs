namespace FendeVio.UI.Controls
{
    partial class ElevationDrawingControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.drawingToolStrip = new System.Windows.Forms.ToolStrip();
            this.vdScrollableContainer = new vdScrollableControl.vdScrollableControl();
            this.helpButton = new System.Windows.Forms.ToolStripButton();
            this.redrawButton = new System.Windows.Forms.ToolStripButton();
            this.previousElevationButton = new System.Windows.Forms.ToolStripButton();
            this.nextElevationButton = new System.Windows.Forms.ToolStripButton();
            this.elevationsToolStripMenu = new System.Windows.Forms.ToolStripSplitButton();
            this.deleteCurrentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createNewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyCurrentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomToFitButton = new System.Windows.Forms.ToolStripButton();
            this.zoomAreaButton = new System.Windows.Forms.ToolStripButton();
            this.zoomInButton = new System.Windows.Forms.ToolStripButton();
            this.zoomOutButton = new System.Windows.Forms.ToolStripButton();
            this.panButton = new System.Windows.Forms.ToolStripButton();
            this.measureButton = new System.Windows.Forms.ToolStripButton();
            this.printButton = new System.Windows.Forms.ToolStripButton();
            this.exitButton = new System.Windows.Forms.ToolStripButton();
            this.drawingToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // drawingToolStrip
            // 
            this.drawingToolStrip.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.drawingToolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.drawingToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.drawingToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpButton,
            this.redrawButton,
            this.previousElevationButton,
            this.nextElevationButton,
            this.elevationsToolStripMenu,
            this.zoomToFitButton,
            this.zoomAreaButton,
            this.zoomInButton,
            this.zoomOutButton,
            this.panButton,
            this.measureButton,
            this.printButton,
            this.exitButton});
            this.drawingToolStrip.Location = new System.Drawing.Point(0, 388);
            this.drawingToolStrip.Name = "drawingToolStrip";
            this.drawingToolStrip.Size = new System.Drawing.Size(854, 25);
            this.drawingToolStrip.TabIndex = 1;
            this.drawingToolStrip.Text = "toolStrip1";
            this.drawingToolStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.drawingToolStrip_ItemClicked);
            // 
            // vdScrollableContainer
            // 
            this.vdScrollableContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vdScrollableContainer.AutoSize = true;
            this.vdScrollableContainer.BackColor = System.Drawing.SystemColors.Control;
            this.vdScrollableContainer.Location = new System.Drawing.Point(0, 0);
            this.vdScrollableContainer.Name = "vdScrollableContainer";
            this.vdScrollableContainer.ShowLayoutPopupMenu = true;
            this.vdScrollableContainer.Size = new System.Drawing.Size(851, 385);
            this.vdScrollableContainer.TabIndex = 2;
            // 
            // helpButton
            // 
            this.helpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.helpButton.Image = global::FendeVio.UI.Properties.Resources.Help_Blue;
            this.helpButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(23, 22);
            this.helpButton.Text = "helpButton";
            this.helpButton.ToolTipText = "Go to the Elevation Quick Start Guide ";
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // redrawButton
            // 
            this.redrawButton.Image = global::FendeVio.UI.Properties.Resources.redraw_blue16;
            this.redrawButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.redrawButton.Name = "redrawButton";
            this.redrawButton.Size = new System.Drawing.Size(66, 22);
            this.redrawButton.Text = "Redraw";
            this.redrawButton.ToolTipText = "Refresh the Elevation Drawing";
            // 
            // previousElevationButton
            // 
            this.previousElevationButton.Image = global::FendeVio.UI.Properties.Resources.previous_blue16;
            this.previousElevationButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.previousElevationButton.Name = "previousElevationButton";
            this.previousElevationButton.Size = new System.Drawing.Size(72, 22);
            this.previousElevationButton.Text = "Previous";
            // 
            // nextElevationButton
            // 
            this.nextElevationButton.Image = global::FendeVio.UI.Properties.Resources.next_blue16;
            this.nextElevationButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.nextElevationButton.Name = "nextElevationButton";
            this.nextElevationButton.Size = new System.Drawing.Size(52, 22);
            this.nextElevationButton.Text = "Next";
            // 
            // elevationsToolStripMenu
            // 
            this.elevationsToolStripMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteCurrentToolStripMenuItem,
            this.createNewToolStripMenuItem,
            this.copyCurrentToolStripMenuItem});
            this.elevationsToolStripMenu.Image = global::FendeVio.UI.Properties.Resources.Elevations;
            this.elevationsToolStripMenu.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.elevationsToolStripMenu.Name = "elevationsToolStripMenu";
            this.elevationsToolStripMenu.Size = new System.Drawing.Size(87, 22);
            this.elevationsToolStripMenu.Text = "Elevation";
            // 
            // deleteCurrentToolStripMenuItem
            // 
            this.deleteCurrentToolStripMenuItem.Name = "deleteCurrentToolStripMenuItem";
            this.deleteCurrentToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.deleteCurrentToolStripMenuItem.Text = "Delete Current";
            this.deleteCurrentToolStripMenuItem.Click += new System.EventHandler(this.deleteCurrentToolStripMenuItem_Click);
            // 
            // createNewToolStripMenuItem
            // 
            this.createNewToolStripMenuItem.Name = "createNewToolStripMenuItem";
            this.createNewToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.createNewToolStripMenuItem.Text = "Create New...";
            this.createNewToolStripMenuItem.Click += new System.EventHandler(this.createNewToolStripMenuItem_Click);
            // 
            // copyCurrentToolStripMenuItem
            // 
            this.copyCurrentToolStripMenuItem.Name = "copyCurrentToolStripMenuItem";
            this.copyCurrentToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.copyCurrentToolStripMenuItem.Text = "Copy Current...";
            this.copyCurrentToolStripMenuItem.Click += new System.EventHandler(this.copyCurrentToolStripMenuItem_Click);
            // 
            // zoomToFitButton
            // 
            this.zoomToFitButton.Image = global::FendeVio.UI.Properties.Resources.fit_blue;
            this.zoomToFitButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.zoomToFitButton.Name = "zoomToFitButton";
            this.zoomToFitButton.Size = new System.Drawing.Size(89, 22);
            this.zoomToFitButton.Text = "Zoom to Fit";
            // 
            // zoomAreaButton
            // 
            this.zoomAreaButton.Image = global::FendeVio.UI.Properties.Resources.zoom_blue16;
            this.zoomAreaButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.zoomAreaButton.Name = "zoomAreaButton";
            this.zoomAreaButton.Size = new System.Drawing.Size(86, 22);
            this.zoomAreaButton.Text = "Zoom Area";
            // 
            // zoomInButton
            // 
            this.zoomInButton.Image = global::FendeVio.UI.Properties.Resources.zoonin_blue16;
            this.zoomInButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.zoomInButton.Name = "zoomInButton";
            this.zoomInButton.Size = new System.Drawing.Size(72, 22);
            this.zoomInButton.Text = "Zoom In";
            // 
            // zoomOutButton
            // 
            this.zoomOutButton.Image = global::FendeVio.UI.Properties.Resources.zoomout_blue16;
            this.zoomOutButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.zoomOutButton.Name = "zoomOutButton";
            this.zoomOutButton.Size = new System.Drawing.Size(82, 22);
            this.zoomOutButton.Text = "Zoom Out";
            // 
            // panButton
            // 
            this.panButton.Image = global::FendeVio.UI.Properties.Resources.pan_blue16;
            this.panButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.panButton.Name = "panButton";
            this.panButton.Size = new System.Drawing.Size(47, 22);
            this.panButton.Text = "Pan";
            // 
            // measureButton
            // 
            this.measureButton.Image = global::FendeVio.UI.Properties.Resources.ruler_blue16;
            this.measureButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.measureButton.Name = "measureButton";
            this.measureButton.Size = new System.Drawing.Size(72, 22);
            this.measureButton.Text = "Measure";
            // 
            // printButton
            // 
            this.printButton.Image = global::FendeVio.UI.Properties.Resources.print_blue;
            this.printButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.printButton.Name = "printButton";
            this.printButton.Size = new System.Drawing.Size(52, 22);
            this.printButton.Text = "Print";
            // 
            // exitButton
            // 
            this.exitButton.Image = global::FendeVio.UI.Properties.Resources.exit;
            this.exitButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(46, 20);
            this.exitButton.Text = "Exit";
            // 
            // ElevationDrawingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.vdScrollableContainer);
            this.Controls.Add(this.drawingToolStrip);
            this.Name = "ElevationDrawingControl";
            this.Size = new System.Drawing.Size(854, 413);
            this.drawingToolStrip.ResumeLayout(false);
            this.drawingToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip drawingToolStrip;
        private System.Windows.Forms.ToolStripButton redrawButton;
        private System.Windows.Forms.ToolStripButton previousElevationButton;
        private System.Windows.Forms.ToolStripButton nextElevationButton;
        private System.Windows.Forms.ToolStripButton panButton;
        private System.Windows.Forms.ToolStripButton measureButton;
        private System.Windows.Forms.ToolStripSplitButton elevationsToolStripMenu;
        private System.Windows.Forms.ToolStripButton printButton;
        private System.Windows.Forms.ToolStripButton exitButton;
        private System.Windows.Forms.ToolStripButton zoomOutButton;
        private System.Windows.Forms.ToolStripButton zoomInButton;
        private System.Windows.Forms.ToolStripMenuItem deleteCurrentToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem createNewToolStripMenuItem;
        private vdScrollableControl.vdScrollableControl vdScrollableContainer;
        private System.Windows.Forms.ToolStripButton zoomToFitButton;
        private System.Windows.Forms.ToolStripButton zoomAreaButton;
        private System.Windows.Forms.ToolStripMenuItem copyCurrentToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton helpButton;
    }
}
