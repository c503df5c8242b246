/*
 * Modal dialog that edits the lookup table attached to a CAD lookup action. The constructor builds
 * the designer controls, adds two TagLookupGrid instances to the grid panel and applies localized
 * text. It then loads one TagLookupTable from the action's ObjectId and gives it to both grids,
 * which are cross-linked with only the second marked as output. Add Properties appends columns
 * through a second dialog, and Audit validates without closing. Closing with OK validates again,
 * letting the user override, then saves the merged column order and the input row order. If the
 * save succeeds, it writes the window bounds and grid widths to the active profile's registry key,
 * which Load reads back.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.ComponentModel;
using System.Data;

using System.Windows.Forms;

using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.Internal;
using ZwSoft.ZwCAD.Internal.DatabaseServices;
using ZwSoft.ZwCAD.Internal.Geometry;
using ZwSoft.ZwCAD.Internal.Interop;
using ZwSoft.ZwCAD.Internal.LayerManager;
using ZwSoft.ZwCAD.Internal.UI;

namespace BeltaRex
{
	/// <summary>
	/// Controls are created in two stages: designer controls in InitializeComponent, then both
	/// lookup grids in InitCustomComponent, because the grids are not part of the designer layout.
	/// </summary>
	public class TLookupTableForm : Form
	{
		/// <summary>
		/// Last segment of the registry path built in both RestoreSettings and SaveSettings, so the
		/// two methods read and write the same key.
		/// </summary>
		private const string	msRegistryKeyName = "BLookupTableForm";
	
		private IContainer		components;
		private Label			label1;
		private TextBox			textBox_Name;
		private Button			button_AddProp;
		private Button			button_Check;
		private Button			button_OK;
		private Button			button_Cancel;
		private Button			button_Help;
		private Panel			panel_Grid;
		private Splitter		splitter_Grid;

		private TagLookupGrid	InputGrid;
		private TagLookupGrid 	OutputGrid;
		private Size			mLastGridPanelSize = Size.Empty;

		/// <summary>
		/// The single table both grids display. It is loaded in InitUI, extended by Add Properties,
		/// validated by Validate and saved in FormClosing.
		/// </summary>
		private TagLookupTable	mLookupTable;

		/// <summary>
		///  Constructor.
		/// </summary>
		/// 
		public TLookupTableForm(ObjectId lookupActionId)
		{
			// The order matters: panel_Grid must exist before the grids are added to it, and the
			// grids must exist before InitLanguageString sets their captions and InitUI links them
			// to the table.
			InitializeComponent();
			InitCustomComponent();
			InitLanguageString();
			InitUI(lookupActionId);
		}

        // 初始化字符串翻译
        private void InitLanguageString()
        {
            // Strings come from the resource class, so they follow whatever culture was last
            // assigned to its Culture property.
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

		//add codes for custom component
		private void InitCustomComponent()
		{
			// Layout values for both grids are read by name, such as "OutputGrid.Size", from the
			// resources of BLookupCustomRes; a missing entry makes the value-type cast throw.
			ComponentResourceManager resources = new ComponentResourceManager(typeof(BLookupCustomRes));
			this.OutputGrid = new TagLookupGrid();
			this.InputGrid = new TagLookupGrid();
			// Layout is suspended and both grids are put in init mode so the many property
			// assignments below apply as one batch; each call is matched by a ResumeLayout or
			// EndInit at the end of the method.
			this.panel_Grid.SuspendLayout();
			this.OutputGrid.BeginInit();
			this.InputGrid.BeginInit();
			this.SuspendLayout();
            
			this.panel_Grid.Controls.Add(this.InputGrid);
			this.panel_Grid.Controls.Add(this.OutputGrid);

            this.OutputGrid.Anchor = (AnchorStyles)resources.GetObject("OutputGrid.Anchor");
            this.OutputGrid.BackgroundColor = SystemColors.Window;
            // BuddyGrid, LookupTable and Output are placeholders here; InitUI assigns the real
            // links and sets Output to true on OutputGrid only.
            this.OutputGrid.BuddyGrid = null;
            this.OutputGrid.CaptionBackColor = SystemColors.Control;
            this.OutputGrid.CaptionForeColor = SystemColors.ControlText;
            this.OutputGrid.DataMember = "";
            this.OutputGrid.Dock = (DockStyle)resources.GetObject("OutputGrid.Dock");
            this.OutputGrid.Enabled = (bool)resources.GetObject("OutputGrid.Enabled");
            this.OutputGrid.HeaderForeColor = SystemColors.ControlText;
            this.OutputGrid.HorizScrollBarVisible = false;
            this.OutputGrid.IgnoreLayout = false;
            this.OutputGrid.IgnoreScroll = false;
            this.OutputGrid.ImeMode = (ImeMode)resources.GetObject("OutputGrid.ImeMode");
            this.OutputGrid.Location = (Point)resources.GetObject("OutputGrid.Location");
            this.OutputGrid.LookupTable = null;
            this.OutputGrid.Name = "OutputGrid";
            this.OutputGrid.Output = false;
            this.OutputGrid.PreferredColumnWidth = 100;
            this.OutputGrid.RightToLeft = (RightToLeft)resources.GetObject("OutputGrid.RightToLeft");
            // Row headers are hidden on OutputGrid only; InputGrid keeps its default.
            this.OutputGrid.RowHeadersVisible = false;
            this.OutputGrid.Size = (Size)resources.GetObject("OutputGrid.Size");
            this.OutputGrid.TabIndex = (int)resources.GetObject("OutputGrid.TabIndex");
            this.OutputGrid.Visible = (bool)resources.GetObject("OutputGrid.Visible");
            
            this.InputGrid.Anchor = (AnchorStyles)resources.GetObject("InputGrid.Anchor");
            this.InputGrid.BackgroundColor = SystemColors.Window;
            this.InputGrid.BuddyGrid = null;
            this.InputGrid.CaptionBackColor = SystemColors.Control;
            this.InputGrid.CaptionForeColor = SystemColors.ControlText;
            this.InputGrid.DataMember = "";
            this.InputGrid.Dock = (DockStyle)resources.GetObject("InputGrid.Dock");
            this.InputGrid.Enabled = (bool)resources.GetObject("InputGrid.Enabled");
            this.InputGrid.HeaderForeColor = SystemColors.ControlText;
            this.InputGrid.HorizScrollBarVisible = false;
            this.InputGrid.IgnoreLayout = false;
            this.InputGrid.IgnoreScroll = false;
            this.InputGrid.ImeMode = (ImeMode)resources.GetObject("InputGrid.ImeMode");
            this.InputGrid.Location = (Point)resources.GetObject("InputGrid.Location");
            this.InputGrid.LookupTable = null;
            this.InputGrid.Name = "InputGrid";
            this.InputGrid.Output = false;
            this.InputGrid.PreferredColumnWidth = 100;
            this.InputGrid.RightToLeft = (RightToLeft)resources.GetObject("InputGrid.RightToLeft");
            this.InputGrid.Size = (Size)resources.GetObject("InputGrid.Size");
            this.InputGrid.TabIndex = (int)resources.GetObject("InputGrid.TabIndex");
            this.InputGrid.Visible = (bool)resources.GetObject("InputGrid.Visible");
                        
            // Passing false resumes without forcing an immediate layout pass.
            this.panel_Grid.ResumeLayout(false);
            OutputGrid.EndInit();
            InputGrid.EndInit();
            this.ResumeLayout(false);            
		}

		private void InitUI(ObjectId lookupActionId)
		{
			// Initialize the lookup grids
			this.InputGrid.BuddyGrid = this.OutputGrid;
			// Each grid holds a reference to the other, and the Output flag is the only setting
			// that differs between them.
			this.OutputGrid.BuddyGrid = this.InputGrid;
			this.InputGrid.Output = false;
			this.OutputGrid.Output = true;

			// Load lookup table from database
			this.mLookupTable = new TagLookupTable(lookupActionId);
			// The table is loaded before it is handed to the grids, so they receive it already
			// populated.
			this.mLookupTable.Load();
			this.InputGrid.LookupTable = this.mLookupTable;
			this.OutputGrid.LookupTable = this.mLookupTable;

			// Set the lookup action name in the dialog
			using(Transaction trans = lookupActionId.Database.TransactionManager.StartTransaction()) 
			{
				// The action is opened read-only in its own transaction only to show its name; if
				// the id does not open as a TagLookupAction, the text box stays empty. The
				// transaction is disposed without Commit, so nothing is written.
				using(TagLookupAction lookupAction = lookupActionId.GetObject(OpenMode.ForRead) as TagLookupAction) 
				{
					if (lookupAction != null)
						this.textBox_Name.Text = lookupAction.Name;
				}
			}
		}

		#region Flat Shutdown

		/// <summary>
		/// Left empty because the designer gives this button DialogResult OK, which closes the
		/// form; validation and saving run in TLookupTableForm_FormClosing.
		/// </summary>
		private void button_OK_Click(object sender, EventArgs e)
		{

		}

		private void button_AddProp_Click(object sender, EventArgs e)
		{
			// Launch the add properties dialog
			using (TagAddPropForm form = new TagAddPropForm(this.mLookupTable))
			{
				// Add the properties to the lookup table
				if (DialogResult.OK == ZwSoft.ZwCAD.ApplicationServices.Application.ShowModalDialog(form))
				{
					// The table is extended first, then both grids are told to update their
					// columns. This only happens when the second dialog returns OK.
					this.mLookupTable.AddColumns(form.Columns);

					// Update the grids with new columns
					this.InputGrid.UpdateColumns();
					this.OutputGrid.UpdateColumns();
				}
			}
		}
		
		private void button_Check_Click(object sender, EventArgs e) {
			ValidationError error;
			// Passing false makes an error show an OK-only warning and keeps the dialog open. The
			// success message is shown here because Validate shows nothing on Success.
			Validate(false, out error);  // first param tells us to not close the dialog
			if (error == ValidationError.Success) MessageBox.Show(Properties.BeltaRex.AuditNoErrorsFound, HostApplicationServices.Current.Product);
		}

		private void TLookupTableForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// FormClosing runs for every close, but only an OK close validates and saves; Cancel
			// or the close box writes neither the table nor the settings.
			if (DialogResult == DialogResult.OK)
			{
				// Validate returns false when the user answers No to the warning, which cancels
				// the close and leaves the bad cell or rows selected.
				if (!Validate(true))
				{
					e.Cancel = true;
					return;
				}

				// Merge the column orders for both input and output grids
				ArrayList inputColumns = this.InputGrid.GetColumnOrder();
				ArrayList outputColumns = this.OutputGrid.GetColumnOrder();
				// AddRange changes the input grid's list in place, so the saved order is all input
				// columns followed by all output columns.
				inputColumns.AddRange(outputColumns);
				
				// Get the row order of the input grid only
				ArrayList rowOrder = this.InputGrid.GetRowOrder();

				// Save to database
				bool bResult = mLookupTable.Save(rowOrder, inputColumns);
								
				// Settings are written only when Save reports success, so a failed save leaves the
				// registry unchanged.
				if (bResult)
					SaveSettings();
			}
		}

		#endregion

		#region Profile Settings

		private void TLookupTableForm_Load(object sender, EventArgs e)
		{
			// Runs on the Load event, after the constructor has built the grids and columns, so
			// saved widths have columns to apply to.
			RestoreSettings();
		}

		private void RestoreSettings()
		{
			try 
			{
				// The path is the active profile's key, then RegistryKeys.Dialogs, then
				// BLookupTableForm; SaveSettings builds the same string.
				string regKey = Util.GetProfileKey() + "\\" + RegistryKeys.Dialogs + "\\" + msRegistryKeyName;
				using (Microsoft.Win32.RegistryKey profDialogKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey))
				{
					// OpenSubKey returns null when the key does not exist, for example before the
					// first successful save, and then nothing is restored.
					if (profDialogKey != null) 
					{
						// Restore Dialog Rectangle
						string strDlgRect = (string) profDialogKey.GetValue(RegistryKeys.DialogRectangle, "");
						if (strDlgRect != null && strDlgRect != "") 
						{
							// The value holds "left,top,width,height" as written by SaveSettings;
							// for example "100,80,737,463" becomes Rectangle(100, 80, 737, 463).
							// Any other number of parts is ignored, and a non-numeric part makes
							// Convert.ToInt32 throw.
							string[] dlgStr = strDlgRect.Split(new char[] {','});
							if (dlgStr.Length == 4) 
							{
								this.DesktopBounds = new Rectangle(Convert.ToInt32(dlgStr[0]), Convert.ToInt32(dlgStr[1]), Convert.ToInt32(dlgStr[2]), Convert.ToInt32(dlgStr[3]));
							}
						}

						// Restore Grid Width
						int inputGridWidth = (int) profDialogKey.GetValue(RegistryKeys.InputGridWidth, 0);
						// The width is checked against the form width already restored above and
						// is accepted only if positive and below 90% of it; for an 800-pixel form
						// it must be under 720.
						if (inputGridWidth > 0 && inputGridWidth < this.Width - this.Width * 0.1)
							this.InputGrid.Width = inputGridWidth;

						// Restore Grid Column Widths
						string colWidthString = (string) profDialogKey.GetValue(RegistryKeys.InputGridColumnWidths, "");
						// GetValue defaults to "", so a missing value gives an empty string rather
						// than null and the call is skipped.
						if (colWidthString.Length > 0)
						{
							InputGrid.SetColumnWidths(colWidthString);
						}
						colWidthString = (string) profDialogKey.GetValue(RegistryKeys.OutputGridColumnWidths, "");
						if (colWidthString.Length > 0)
						{
							OutputGrid.SetColumnWidths(colWidthString);
						}
					}
				}
			}
			catch (System.Security.SecurityException) 
			{
				// Catching and rethrowing leaves a SecurityException propagating as is; other
				// exceptions also propagate uncaught.
				throw;
			}
		}

		private void SaveSettings()
		{
			try 
			{
				string regKey = Util.GetProfileKey() + "\\" + RegistryKeys.Dialogs + "\\" + msRegistryKeyName;
				// CreateSubKey opens the key, creating it and any missing parent keys if needed.
				using (Microsoft.Win32.RegistryKey profDialogKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regKey))
				{
					// Save Dialog Rectangle
					string strDlgRect = String.Format("{0},{1},{2},{3}",
						this.DesktopBounds.Left,  this.DesktopBounds.Top,
						this.DesktopBounds.Width, this.DesktopBounds.Height);
					// Uses the same comma-separated order that RestoreSettings splits and parses.
					profDialogKey.SetValue(RegistryKeys.DialogRectangle, strDlgRect);

					// Save Grid Width
					profDialogKey.SetValue(RegistryKeys.InputGridWidth, this.InputGrid.Width);

					// Save Grid Column Widths
					profDialogKey.SetValue(RegistryKeys.InputGridColumnWidths, this.InputGrid.GetColumnWidths());
					// Each grid's width string is stored as returned by GetColumnWidths and passed
					// back unchanged to SetColumnWidths.
					profDialogKey.SetValue(RegistryKeys.OutputGridColumnWidths, this.OutputGrid.GetColumnWidths());
				}
			}
			catch(System.Security.SecurityException)
			{
				throw;
			}
		}

		#endregion

		#region Interface and Helper Functions

		/// <summary>
		/// Overload for callers that only need the yes/no outcome.
		/// </summary>
		private bool Validate(bool bClosing) {
			ValidationError error;
			return Validate(bClosing, out error);
		}
		/// <summary>
		/// Returns true when the table is valid, or when the user accepts the warning: Yes in the
		/// closing form, or the only button, OK, in the Audit form. The error code is returned
		/// through error either way.
		/// </summary>
		private bool Validate(bool bClosing, out ValidationError error)
		{
			// Validate datatable before closing
			ArrayList errorInfo;
			// The layout of errorInfo depends on the error: for null or invalid values, index 0 is
			// the DataRow and index 1 is the TagLookupColumn; for duplicates, every entry is a
			// DataRow.
			error = mLookupTable.Validate(out errorInfo);
			MessageBoxButtons buttons;
			String msg = "";

			switch (error)
			{
				case ValidationError.NoLookupParameter:
					MessageBox.Show(Properties.BeltaRex.AuditLookupParameterNotDefined, HostApplicationServices.Current.Product);
					// This case shows its own message and returns false at once, whatever bClosing
					// is, so a close attempt is always cancelled.
					return false;
	
				case ValidationError.NullsInInputOrOutput:
				case ValidationError.InvalidValueInInput:
					if (error == ValidationError.NullsInInputOrOutput) msg = Properties.BeltaRex.AuditErrorNullInInput;
					else msg = Properties.BeltaRex.AuditErrorInvalidValueInInput;
					TagLookupGrid grid;
					TagLookupColumn column = (TagLookupColumn)errorInfo[1];
					
					// The grid is chosen from the column's descriptor, and the offending cell is
					// selected and focused so it is visible behind the message box.
					if(column.TagLookupColumnDescriptor.IsOutputColumn)
					{
						grid = OutputGrid;
					}
					else
					{
						grid = InputGrid;
					}

					grid.SetCurrentCell((DataRow)errorInfo[0], column);
					grid.Focus();
					break;

				case ValidationError.DuplicateRowsInInput:
					msg = Properties.BeltaRex.AuditErrorDuplicateRowsInInput;
					DataRow[] rows = (DataRow[])errorInfo.ToArray(typeof(DataRow));
					InputGrid.SelectRows(rows);
					InputGrid.Focus();
					break;
	
				// Success and any other code fall through with an empty message.
				default:
					break;
			}

			// When closing, the prompt asking whether to close anyway is appended and Yes/No
			// buttons are used; with Button2 as the default, No is preselected.
			if (bClosing) 
			{
				msg += "\n" + Properties.BeltaRex.AuditErrorCloseDialog;
				buttons = MessageBoxButtons.YesNo;
			} 
			else 
			{
				buttons = MessageBoxButtons.OK;
			}
	
			if (error == ValidationError.Success)
			{
				return true;
			}
			else
			{
				DialogResult result = MessageBox.Show(msg, HostApplicationServices.Current.Product, buttons, MessageBoxIcon.Warning,  MessageBoxDefaultButton.Button2);
				// Yes continues the close, OK ends an Audit, and No returns false.
				if(result == DialogResult.OK || result == DialogResult.Yes)
				{
					return true;
				}
				else
				{
					return false;					
				}
			}
		}

		#endregion

		private void button_Help_Click(object sender, EventArgs e)
		{
			ZwSoft.ZwCAD.Internal.HelpCenter.InvokeHelp("BLOOKUPTABLE_DIA");

		}

		// Mono sends no WM_HELP for F1, so the key is turned into that message here. It also passes
		// the Escape that closes a grid's context menu on to the dialog, which would close as well.
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Keys other than F1 go to base processing. Escape is also reported handled while
			// either grid's context menu is open, which stops it there instead of letting it reach
			// the Cancel button.
			if (keyData != Keys.F1)
				return base.ProcessCmdKey(ref msg, keyData) ||
					(keyData == Keys.Escape && (InputGrid.ContextMenuShown || OutputGrid.ContextMenuShown));
			// F1 is turned into a help message with zero parameters and passed straight to
			// WndProc, so F1 and the system help request reach the same handler; F1 is always
			// reported handled.
			Message help = Message.Create(Handle, 0x0053, IntPtr.Zero, IntPtr.Zero);
			WndProc(ref help);
			return true;
		}

		#region Generated Code
		protected override void WndProc(ref Message m)
		{
	        switch(m.Msg)
			{
				// Opens the dialog's help topic and returns without calling base, so default
				// handling of this message is skipped.
				case 0x0053:
					ZwSoft.ZwCAD.Internal.HelpCenter.InvokeHelp("BLOOKUPTABLE_DIA");
					return;
            }

			base.WndProc(ref m);
		}
		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only designer components are disposed here; child controls, including both grids
			// inside panel_Grid, are disposed by the base Form.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.textBox_Name = new TextBox();
			this.button_AddProp = new Button();
			this.button_Check = new Button();
			this.button_OK = new Button();
			this.button_Cancel = new Button();
			this.button_Help = new Button();
			this.panel_Grid = new Panel();
			this.splitter_Grid = new Splitter();
			this.panel_Grid.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(8, 11);
			this.label1.Name = "label1";
			this.label1.Size = new Size(77, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "Action name:";
			// 
			// textBox_Name
			// 
			this.textBox_Name.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_Name.BorderStyle = BorderStyle.FixedSingle;
			this.textBox_Name.Location = new Point(10, 32);
			this.textBox_Name.Name = "textBox_Name";
			this.textBox_Name.ReadOnly = true;
			this.textBox_Name.Size = new Size(350, 21);
			this.textBox_Name.TabIndex = 1;
			this.textBox_Name.TabStop = false;
			// 
			// button_AddProp
			// 
			this.button_AddProp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.button_AddProp.Location = new Point(373, 30);
			this.button_AddProp.Name = "button_AddProp";
			this.button_AddProp.Size = new Size(110, 25);
			this.button_AddProp.TabIndex = 2;
			this.button_AddProp.Text = "&Add Properties ...";
			this.button_AddProp.UseVisualStyleBackColor = true;
			this.button_AddProp.Click += new EventHandler(this.button_AddProp_Click);
			// 
			// button_Check
			// 
			this.button_Check.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.button_Check.Location = new Point(634, 30);
			this.button_Check.Name = "button_Check";
			this.button_Check.Size = new Size(82, 25);
			this.button_Check.TabIndex = 3;
			this.button_Check.Text = "A&udit";
			this.button_Check.UseVisualStyleBackColor = true;
			this.button_Check.Click += new EventHandler(this.button_Check_Click);
			// 
			// button_OK
			// 
			this.button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new Point(428, 392);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new Size(91, 25);
			this.button_OK.TabIndex = 5;
			this.button_OK.Text = "OK";
			this.button_OK.UseVisualStyleBackColor = true;
			this.button_OK.Click += new EventHandler(this.button_OK_Click);
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.ImeMode = ImeMode.NoControl;
			this.button_Cancel.Location = new Point(525, 392);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new Size(91, 25);
			this.button_Cancel.TabIndex = 6;
			this.button_Cancel.Text = "Cancel";
			this.button_Cancel.UseVisualStyleBackColor = true;
			// 
			// button_Help
			// 
			this.button_Help.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.button_Help.ImeMode = ImeMode.NoControl;
			this.button_Help.Location = new Point(622, 392);
			this.button_Help.Name = "button_Help";
			this.button_Help.Size = new Size(91, 25);
			this.button_Help.TabIndex = 7;
			this.button_Help.Text = "&Help";
			this.button_Help.UseVisualStyleBackColor = true;
			this.button_Help.Click += new EventHandler(this.button_Help_Click);
			// 
			// panel_Grid
			// 
			this.panel_Grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.panel_Grid.Controls.Add(this.splitter_Grid);
			this.panel_Grid.Location = new Point(10, 74);
			this.panel_Grid.Name = "panel_Grid";
			this.panel_Grid.Size = new Size(703, 300);
			this.panel_Grid.TabIndex = 8;
			//
			// splitter_Grid
			//
			this.splitter_Grid.Dock = DockStyle.Right;
			this.splitter_Grid.Location = new Point(700,0);
			this.splitter_Grid.Name = "splitter_Grid";
			this.splitter_Grid.Size = new Size(3, 300);
			this.splitter_Grid.TabIndex = 0;
			this.splitter_Grid.TabStop = false;
			// 
			// TLookupTableForm
			//
			this.AcceptButton = this.button_OK;
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new Size(721, 425);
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
			this.MinimumSize = new Size(737, 463);
			this.Name = "TLookupTableForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Property Lookup Table";
			this.FormClosing += new FormClosingEventHandler(this.TLookupTableForm_FormClosing);
			this.Load += new EventHandler(this.TLookupTableForm_Load);
			this.panel_Grid.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		#endregion

	}
}
