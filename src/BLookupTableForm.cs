/*
 * Modal dialog that edits the lookup table of one block lookup action. The constructor builds the
 * controls and applies localized strings, then loads a LookupTable from the action's ObjectId and
 * binds it to two LookupGrid controls: one shows the input columns, the other the output columns,
 * and each is set as the other's buddy. Add Properties merges new columns into the shared table
 * and refreshes both grids, and Audit runs the table's validation and reports the result. On an OK
 * close, validation runs again and can cancel the close. Otherwise the table is written back in
 * the grids' row and column order, and the window bounds and grid widths are stored under the
 * current user's registry profile, to be restored on the next Load.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using CommonException = ZwSoft.ZwCAD.Runtime.Exception;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Internal.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;

namespace BeltaRex
{
    /// <summary>
    /// Both grids share one LookupTable instance, so edits made through either grid, added columns
    /// and validation all act on the same rows.
    /// </summary>
    public class BLookupTableForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Disposed together with the form when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;

        System.Drawing.Size mLastGridPanelSize = System.Drawing.Size.Empty;

        /// <summary>
        /// Used both as the form's Name and as the last segment of the registry key path for saved
        /// settings, so renaming it leaves earlier saved sizes unread.
        /// </summary>
        const string msRegistryKeyName = "BLookupTableForm";

        //InputGrid is the dataset table that contains the entries for 
        //lookup table's permissible lookups.
        LookupGrid InputGrid;

        //OutputGrid is the dataset table that contains the translated values,
        //globally as well as for each of the lookups outlined in the inputgrid.
        LookupGrid OutputGrid;

        /// <summary>
        /// Created in InitUI from the action id; it holds the rows and columns both grids display
        /// and is what Save writes back to the action.
        /// </summary>
        LookupTable mLookupTable;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox_Name;
        private System.Windows.Forms.Button button_AddProp;
        private System.Windows.Forms.Button button_Check;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Panel panel_Grid;
        private System.Windows.Forms.Splitter splitter_Grid;
        private System.Windows.Forms.Button button_Help;


        /// <summary>
        /// The order matters: InitCustomComponent creates the grids that InitLanguageString sets
        /// captions on, and InitUI then attaches the loaded table to them.
        /// </summary>
        public BLookupTableForm(ObjectId lookupActionId)
        {
            InitializeComponent();

            InitCustomComponent();

            InitLanguageString();

            InitUI(lookupActionId);
        }

        /// <summary>
        /// Replaces the designer's default texts with resource strings; it must run after
        /// InitCustomComponent because it sets the captions of the two grids.
        /// </summary>
        private void InitLanguageString()
        {
            this.Text = Properties.BeltaRex.ID_BLOOKUP_CAPTION;
            label1.Text = Properties.BeltaRex.ID_LABEL1_TEXT;
            button_AddProp.Text = Properties.BeltaRex.ID_ADDPROP_TEXT;
            button_Check.Text = Properties.BeltaRex.ID_BTNCHECK_TEXT;
            button_OK.Text = Properties.BeltaRex.ID_OK_TEXT;
            button_Cancel.Text = Properties.BeltaRex.ID_BTNCANCEL_TEXT;
            button_Help.Text = Properties.BeltaRex.ID_HELP_TEXT;
            OutputGrid.CaptionText = Properties.BeltaRex.ID_OUTPUTGRID_CAPTION;
            InputGrid.CaptionText = Properties.BeltaRex.ID_INPUTGRID_CAPTION;
        }

        /// <summary>
        /// Initialize the input grid and the output grid.
        /// </summary>
        private void InitCustomComponent()
        {
            //Data grid controls care loaded from resources: some
            //of the controls are hidden (output grid) and can't be 
            //loaded from resource manager
            System.Resources.ResourceManager res = new System.Resources.ResourceManager(typeof(BLookupCustomRes));

            // The grids are created here rather than in InitializeComponent; layout is suspended
            // on the panel, on both grids and on the form so that the property assignments below
            // are applied as one batch.
            OutputGrid = new LookupGrid();
            InputGrid = new LookupGrid();
            panel_Grid.SuspendLayout();
            OutputGrid.BeginInit();
            InputGrid.BeginInit();
            this.SuspendLayout();

            //
            // panel_Grid.Controls
            //
            this.panel_Grid.Controls.Add(this.InputGrid);
            // Both grids are added to panel_Grid, which InitializeComponent has already given a
            // splitter docked to the right; their Dock, Location and Size values come from the
            // resource manager.
            this.panel_Grid.Controls.Add(this.OutputGrid);

            //
            // OutputGrid
            //
            this.OutputGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(res.GetObject("OutputGrid.Anchor")));
            this.OutputGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            // Buddy links, the lookup table and the Output flag stay empty here and are set in
            // InitUI once the table is loaded.
            this.OutputGrid.BuddyGrid = null;
            this.OutputGrid.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.OutputGrid.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.OutputGrid.DataMember = "";
            this.OutputGrid.Dock = ((System.Windows.Forms.DockStyle)(res.GetObject("OutputGrid.Dock")));
            this.OutputGrid.Enabled = ((bool)(res.GetObject("OutputGrid.Enabled")));
            this.OutputGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.OutputGrid.HorizScrollBarVisible = false;
            this.OutputGrid.IgnoreLayout = false;
            this.OutputGrid.IgnoreScroll = false;
            this.OutputGrid.ImeMode = ((System.Windows.Forms.ImeMode)(res.GetObject("OutputGrid.ImeMode")));
            this.OutputGrid.Location = ((System.Drawing.Point)(res.GetObject("OutputGrid.Location")));
            this.OutputGrid.LookupTable = null;
            this.OutputGrid.Name = "OutputGrid";
            this.OutputGrid.Output = false;
            this.OutputGrid.PreferredColumnWidth = 100;
            this.OutputGrid.RightToLeft = ((System.Windows.Forms.RightToLeft)(res.GetObject("OutputGrid.RightToLeft")));
            this.OutputGrid.RowHeadersVisible = false;
            this.OutputGrid.Size = ((System.Drawing.Size)(res.GetObject("OutputGrid.Size")));
            this.OutputGrid.TabIndex = ((int)(res.GetObject("OutputGrid.TabIndex")));
            this.OutputGrid.Visible = ((bool)(res.GetObject("OutputGrid.Visible")));

            //
            // InputGrid
            //
            this.InputGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(res.GetObject("InputGrid.Anchor")));
            this.InputGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            this.InputGrid.BuddyGrid = null;
            this.InputGrid.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.InputGrid.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.InputGrid.DataMember = "";
            this.InputGrid.Dock = ((System.Windows.Forms.DockStyle)(res.GetObject("InputGrid.Dock")));
            this.InputGrid.Enabled = ((bool)(res.GetObject("InputGrid.Enabled")));
            this.InputGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.InputGrid.HorizScrollBarVisible = false;
            this.InputGrid.IgnoreLayout = false;
            this.InputGrid.IgnoreScroll = false;
            this.InputGrid.ImeMode = ((System.Windows.Forms.ImeMode)(res.GetObject("InputGrid.ImeMode")));
            this.InputGrid.Location = ((System.Drawing.Point)(res.GetObject("InputGrid.Location")));
            this.InputGrid.LookupTable = null;
            this.InputGrid.Name = "InputGrid";
            this.InputGrid.Output = false;
            this.InputGrid.PreferredColumnWidth = 100;
            this.InputGrid.RightToLeft = ((System.Windows.Forms.RightToLeft)(res.GetObject("InputGrid.RightToLeft")));
            this.InputGrid.Size = ((System.Drawing.Size)(res.GetObject("InputGrid.Size")));
            this.InputGrid.TabIndex = ((int)(res.GetObject("InputGrid.TabIndex")));
            this.InputGrid.Visible = ((bool)(res.GetObject("InputGrid.Visible")));

            // Resumes layout without forcing an immediate pass; EndInit completes the grids'
            // deferred initialization started by BeginInit.
            panel_Grid.ResumeLayout(false);
            OutputGrid.EndInit();
            InputGrid.EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Initialize the User Interface
        /// </summary>
        private void InitUI(ObjectId lookupActionId)
        {
            // Each grid is given the other as its buddy; InputGrid shows the input columns and
            // OutputGrid, with Output set to true, the output columns of the same table.
            InputGrid.BuddyGrid = OutputGrid;
            OutputGrid.BuddyGrid = InputGrid;

            InputGrid.Output = false;
            OutputGrid.Output = true;

            // Load reads the rows and column descriptors from the action in its own transaction
            // and appends the default-new, unmatched and invertible special rows after the data
            // rows.
            mLookupTable = new LookupTable(lookupActionId);
            mLookupTable.Load();

            InputGrid.LookupTable = mLookupTable;
            OutputGrid.LookupTable = mLookupTable;

            // A separate read transaction fetches only the action's name for the read-only name
            // box; if the id does not open as a BlockLookupAction, the box stays empty.
            using (lookupActionId.Database.TransactionManager.StartTransaction())
            {
                using (BlockLookupAction action = (lookupActionId.GetObject(OpenMode.ForRead) as BlockLookupAction))
                {
                    if (action != null)
                    {
                        textBox_Name.Text = action.Name;
                    }
                }
            }
        }

        private void button_OK_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// AddPropForm receives the table; on OK the chosen columns are merged (names already
        /// present are skipped by AddColumns) and both grids rebuild their column sets.
        /// </summary>
        private void button_AddProp_Click(object sender, System.EventArgs e)
        {
            using (AddPropForm dlg = new AddPropForm(mLookupTable))
            {
                if (DialogResult.OK == ZwSoft.ZwCAD.ApplicationServices.Application.ShowModalDialog(dlg))
                {
                    mLookupTable.AddColumns(dlg.Columns);
                    InputGrid.UpdateColumns();
                    OutputGrid.UpdateColumns();
                }
            }
        }

        /// <summary>
        /// Runs the non-closing validation; when it fails, Validate has already shown the error
        /// with an OK button, so this handler only adds the message for the success case.
        /// </summary>
        private void button_Check_Click(object sender, System.EventArgs e)
        {
            ValidationError error;
            Validate(false, out error);
            if (error == ValidationError.Success)
            {
                MessageBox.Show(Properties.BeltaRex.AuditNoErrorsFound,
                                        HostApplicationServices.Current.Product);
            }
        }

        /// <summary>
        /// Only an OK close is validated and saved, so Cancel and the close box skip both. If
        /// validation fails and the user answers No, e.Cancel keeps the dialog open and nothing is
        /// saved; a Yes answer saves despite the error.
        /// </summary>
        void BLookupTableForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                if (!Validate(true))
                {
                    e.Cancel = true;
                    return;
                }
                // Input columns come first and output columns after them, giving Save the full
                // column order; the row order is taken from the input grid only.
                System.Collections.ArrayList inputColumns = InputGrid.GetColumnOrder();
                System.Collections.ArrayList outputColumns = OutputGrid.GetColumnOrder();
                inputColumns.AddRange(outputColumns);
                System.Collections.ArrayList rowOrderList = InputGrid.GetRowOrder();
                // Window and grid settings are stored only when Save reports success.
                if (mLookupTable.Save(rowOrderList, inputColumns))
                    SaveSettings();
            }
        }

        /// <summary>
        /// Settings are restored on Load, after the constructor has built the grids and their
        /// columns, so the saved column widths have columns to apply to.
        /// </summary>
        void BLookupTableForm_Load(object sender, System.EventArgs e)
        {
            RestoreSettings();
        }

        void RestoreSettings()
        {
            try
            {
                // The key is HKCU, the profile key, then UserInterfaceSettings and
                // BLookupTableForm; OpenSubKey returns null when nothing has been saved, and the
                // designer defaults then stay.
                string key = Util.GetProfileKey() + "\\" + RegistryKeys.Dialogs + "\\" + msRegistryKeyName; 
                using (Microsoft.Win32.RegistryKey cuKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key))
                {
                    if (cuKey != null)
                    {
                        // restore dialog size and position
                        string sRectangle = (string)cuKey.GetValue(RegistryKeys.DialogRectangle, "");
                        // Stored as "left,top,width,height", for example "100,80,737,463"; a value
                        // that splits into any other number of parts is ignored.
                        if (sRectangle != null && sRectangle != "")
                        {
                            string[] coords = sRectangle.Split(',');
                            if (coords.Length == 4)
                            {
                                this.DesktopBounds = new System.Drawing.Rectangle(Convert.ToInt32(coords[0]),
                                                                                  Convert.ToInt32(coords[1]),
                                                                                  Convert.ToInt32(coords[2]),
                                                                                  Convert.ToInt32(coords[3]));
                            }
                        }
                        // restore data grid widths
                        int iWidth = (int)cuKey.GetValue(RegistryKeys.InputGridWidth, 0);
                        // The saved input grid width is applied only if it is positive and below
                        // 90% of the form width: for a 737-pixel form the limit is 663.3, so a
                        // saved 700 is rejected and 500 is accepted.
                        if (iWidth > 0 && iWidth < (this.Width - (0.1 * this.Width)))
                            InputGrid.Width = iWidth;

                        // An empty string means no widths were saved; the format is whatever
                        // LookupGrid.GetColumnWidths produced in SaveSettings.
                        string columnWidths = (string)cuKey.GetValue(RegistryKeys.InputGridColumnWidths, "");
                        if (columnWidths.Length > 0)
                            InputGrid.SetColumnWidths(columnWidths);
                        columnWidths = (string)cuKey.GetValue(RegistryKeys.OutputGridColumnWidths, "");
                        if (columnWidths.Length > 0)
                            OutputGrid.SetColumnWidths(columnWidths);
                    }
                }
            }
            catch (System.Security.SecurityException)
            {
                // Security exceptions from registry access are passed on unchanged to the caller.
                throw;
            }
        }

        /// <summary>
        /// Counterpart of RestoreSettings; CreateSubKey opens the key or creates it if absent. It
        /// is called only after a successful Save on an OK close.
        /// </summary>
        void SaveSettings()
        {
            try
            {
                string key = Util.GetProfileKey() + "\\" + RegistryKeys.Dialogs + "\\" + msRegistryKeyName;
                using (Microsoft.Win32.RegistryKey cuKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
                {
                    // save dialog size and position
                    string dlgPos = string.Format("{0},{1},{2},{3}",
                                                  this.DesktopBounds.Left,this.DesktopBounds.Top,
                                                  this.DesktopBounds.Width,this.DesktopBounds.Height);
                    // Written in the same comma-separated order that RestoreSettings parses.
                    cuKey.SetValue(RegistryKeys.DialogRectangle, dlgPos);

                    // save data grid widths
                    cuKey.SetValue(RegistryKeys.InputGridWidth, InputGrid.Width);

                    cuKey.SetValue(RegistryKeys.InputGridColumnWidths, InputGrid.GetColumnWidths());
                    cuKey.SetValue(RegistryKeys.OutputGridColumnWidths, OutputGrid.GetColumnWidths());
                }
            }
            catch (System.Security.SecurityException)
            {
                throw;
            }
        }

        /// <summary>
        /// Overload for callers that need only pass or fail and not the error kind.
        /// </summary>
        private bool Validate(bool bClosing)
        {
            ValidationError error;
            return Validate(bClosing, out error);
        }

        /// <summary>
        /// Validate the UI data
        /// </summary>
        /// <param name="bClosing">Whether the dialog is closing.</param>
        /// <param name="error">The error</param>
        private bool Validate(bool bClosing, out ValidationError error)
        {
            // LookupTable.Validate fills errorInfo with a DataRow and a LookupColumn for null or
            // invalid cells, or with the two duplicate DataRows.
            System.Collections.ArrayList errorInfo;
            error = mLookupTable.Validate(out errorInfo);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // A table without output columns is reported on its own and fails even when closing,
            // without offering the close-anyway prompt.
            if (error == ValidationError.NoLookupParameter)
            {
                MessageBox.Show(Properties.BeltaRex.AuditLookupParameterNotDefined,
                                    HostApplicationServices.Current.Product);
                return false;
            }
            else if (error == ValidationError.NullsInInputOrOutput ||
                    error == ValidationError.InvalidValueInInput)
            {
                if (error == ValidationError.NullsInInputOrOutput)
                    sb.Append(Properties.BeltaRex.AuditErrorNullInInput);
                else
                    sb.Append(Properties.BeltaRex.AuditErrorInvalidValueInInput);
                // The column's output flag decides which grid holds the bad cell, so the current
                // cell is set in that grid.
                DataRow row = (DataRow)errorInfo[0];
                LookupColumn col = (LookupColumn)errorInfo[1];
                LookupGrid grid;
                if (col.LookupColumnDescriptor.IsOutputColumn == true)
                    grid = OutputGrid;
                else
                    grid = InputGrid;
                grid.SetCurrentCell(row, col);
                grid.Focus();
            }
            else if (error == ValidationError.DuplicateRowsInInput)
            {
                sb.Append(Properties.BeltaRex.AuditErrorDuplicateRowsInInput);
                // For duplicates, errorInfo holds the two rows whose inputs match, and both are
                // selected in the input grid.
                InputGrid.SelectRows((DataRow[])errorInfo.ToArray(typeof(DataRow)));
                InputGrid.Focus();
            }

            // When closing, the user gets Yes/No to close anyway; otherwise only OK. Button2 as
            // default makes No the default answer when closing.
            MessageBoxButtons buttons;
            if (bClosing == true)
            {
                sb.Append("\n" + Properties.BeltaRex.AuditErrorCloseDialog);
                buttons = MessageBoxButtons.YesNo;
            }
            else
                buttons = MessageBoxButtons.OK;

            // Checked after the message text is built; on success the method returns without
            // showing anything.
            if (error == ValidationError.Success)
                return true;

            DialogResult result = MessageBox.Show(sb.ToString(),
                                                  HostApplicationServices.Current.Product,
                                                  buttons,
                                                  MessageBoxIcon.Exclamation,
                                                  MessageBoxDefaultButton.Button2);
            // Pressing OK on the Audit message also returns true, so the return value means
            // failure only when closing and the user chose No; button_Check_Click therefore reads
            // the out error instead.
            switch (result)
            {
                case DialogResult.OK:
                case DialogResult.Yes:
                    // bClosing true && user pressed Yes (to OK closing)
                    // bClosing false && user pressed OK
                    return true;
            }
            return false;
        }

        private void button_Help_Click(object sender, System.EventArgs e)
        {
            ZwSoft.ZwCAD.Internal.HelpCenter.InvokeHelp("PropertyLookupTableDialog");     
        }

        // Mono passes the Escape that closes a grid's context menu on to the dialog, which would
        // close as well.
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Returning true marks the key as handled: Escape while either grid's context menu is
            // open is consumed, so the CancelButton does not fire.
            return base.ProcessCmdKey(ref msg, keyData) ||
                (keyData == Keys.Escape && (InputGrid.ContextMenuShown || OutputGrid.ContextMenuShown));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBox_Name = new System.Windows.Forms.TextBox();
            this.button_AddProp = new System.Windows.Forms.Button();
            this.button_Check = new System.Windows.Forms.Button();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.button_Help = new System.Windows.Forms.Button();
            this.panel_Grid = new System.Windows.Forms.Panel();
            this.splitter_Grid = new System.Windows.Forms.Splitter();
            this.panel_Grid.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "Action name:";
            // 
            // textBox_Name
            // 
            this.textBox_Name.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Name.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBox_Name.Location = new System.Drawing.Point(10, 32);
            this.textBox_Name.Name = "textBox_Name";
            this.textBox_Name.ReadOnly = true;
            this.textBox_Name.Size = new System.Drawing.Size(350, 21);
            this.textBox_Name.TabIndex = 1;
            this.textBox_Name.TabStop = false;
            // 
            // button_AddProp
            // 
            this.button_AddProp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_AddProp.Location = new System.Drawing.Point(373, 30);
            this.button_AddProp.Name = "button_AddProp";
            this.button_AddProp.Size = new System.Drawing.Size(110, 25);
            this.button_AddProp.TabIndex = 2;
            this.button_AddProp.Text = "&Add Properties ...";
            this.button_AddProp.UseVisualStyleBackColor = true;
            this.button_AddProp.Click += new System.EventHandler(this.button_AddProp_Click);
            // 
            // button_Check
            // 
            this.button_Check.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Check.Location = new System.Drawing.Point(634, 30);
            this.button_Check.Name = "button_Check";
            this.button_Check.Size = new System.Drawing.Size(82, 25);
            this.button_Check.TabIndex = 3;
            this.button_Check.Text = "A&udit";
            this.button_Check.UseVisualStyleBackColor = true;
            this.button_Check.Click += new System.EventHandler(this.button_Check_Click);
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(428, 392);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(91, 25);
            this.button_OK.TabIndex = 5;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button_Cancel.Location = new System.Drawing.Point(525, 392);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(91, 25);
            this.button_Cancel.TabIndex = 6;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // button_Help
            // 
            this.button_Help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Help.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button_Help.Location = new System.Drawing.Point(622, 392);
            this.button_Help.Name = "button_Help";
            this.button_Help.Size = new System.Drawing.Size(91, 25);
            this.button_Help.TabIndex = 7;
            this.button_Help.Text = "&Help";
            this.button_Help.UseVisualStyleBackColor = true;
            this.button_Help.Click += new System.EventHandler(this.button_Help_Click);
            // 
            // panel_Grid
            // 
            this.panel_Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_Grid.Controls.Add(this.splitter_Grid);
            this.panel_Grid.Location = new System.Drawing.Point(10, 74);
            this.panel_Grid.Name = "panel_Grid";
            this.panel_Grid.Size = new System.Drawing.Size(703, 300);
            this.panel_Grid.TabIndex = 8;
            // 
            // splitter_Grid
            // 
            this.splitter_Grid.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter_Grid.Location = new System.Drawing.Point(700, 0);
            this.splitter_Grid.Name = "splitter_Grid";
            this.splitter_Grid.Size = new System.Drawing.Size(3, 300);
            this.splitter_Grid.TabIndex = 0;
            this.splitter_Grid.TabStop = false;
            // 
            // BLookupTableForm
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(721, 425);
            this.Controls.Add(this.panel_Grid);
            this.Controls.Add(this.button_Help);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Check);
            this.Controls.Add(this.button_AddProp);
            this.Controls.Add(this.textBox_Name);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(737, 463);
            this.Name = msRegistryKeyName;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Property Lookup Table";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BLookupTableForm_FormClosing);
            this.Load += new System.EventHandler(this.BLookupTableForm_Load);
            this.panel_Grid.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
