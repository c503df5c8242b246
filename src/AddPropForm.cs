/*
 * A dialog that lists block parameter properties from the evaluation graph that owns a lookup
 * action, so the user can pick some of them and turn them into lookup table columns. The
 * constructor loads localized text, restores the last radio choice from the static mnLastSel and
 * fills the list. Switching radio buttons refills the list. On Load the window bounds and column
 * widths are read from the current user's registry. Closing with OK builds Columns from the
 * selected rows and saves the settings, so callers read Columns only after an OK result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.DatabaseServices.Filters;
using ZwSoft.ZwCAD.Internal;
using ZwSoft.ZwCAD.Internal.DatabaseServices;
using Microsoft.Win32;

namespace BeltaRex
{
	/// <summary>
	/// Summary description for AddPropForm.
	/// </summary>
	internal class AddPropForm : System.Windows.Forms.Form
	{
		// Defines data for a selected item.
		internal struct ItemDescription
		{
			/// <summary>
			/// The graph node id of the parameter; it becomes the column's node id and is what
			/// ContainsColumn is checked against.
			/// </summary>
			public uint mNodeId;
			public string msParamName;
			public BlockParameterPropertyDescriptor mPropDesc;
            public ObjectId mObjId;
		}

		/// <summary>
		/// The last part of the registry subkey path under the profile's Dialogs key.
		/// </summary>
		private const string msRegistryKeyName = "AddPropForm";

		// Member variables.
		private LookupColumnCollection mColumns;
		/// <summary>
		/// Set to true in the constructor and never changed, so the lookup-table branches are the
		/// ones that run.
		/// </summary>
		private readonly bool mForLookupTable;
		private ItemDescription[] mItems;
		private LookupTable mLookupTable;
		private TagLookupTable mTagLookupTable;
		/// <summary>
		/// Static, so it survives across dialog instances for the process: 1 means lookup
		/// properties were chosen at the last OK, 0 means input properties. Only SaveSettings
		/// writes it.
		/// </summary>
		private static int mnLastSel;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView listView_Param;
		private System.Windows.Forms.ColumnHeader columnHeader_Name;
		private System.Windows.Forms.ColumnHeader columnHeader_Type;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioButton_LookupProp;
		private System.Windows.Forms.RadioButton radioButton_InputProp;
		private System.Windows.Forms.Button button_OK;
		private System.Windows.Forms.Button button_Cancel;
		private System.Windows.Forms.Button button_Help;

        public AddPropForm(LookupTable lookupTable) : this(lookupTable, null)
        {
        }

        // A tag lookup table is listed and added to by the same code, through TagAddPropForm.
        protected AddPropForm(LookupTable lookupTable, TagLookupTable tagLookupTable)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Runs after InitializeComponent so the localized strings replace the designer's
            // default English text.
            InitLanguageString();

            mLookupTable = lookupTable;
            mTagLookupTable = tagLookupTable;
            mForLookupTable = true;
            // Setting Checked fires CheckedChanged, which refills the list, so both tables must
            // already be assigned above this line.
            if (mnLastSel != 0)
                radioButton_LookupProp.Checked = true;
            RefreshParameterList();
            button_OK.Enabled = listView_Param.SelectedItems.Count > 0;
        }

        private void InitLanguageString()
        {	
            //载入关键词字符串
            this.Text = BeltaRex.Properties.BeltaRex.ID_ADDPROP_CAPTION;
            label1.Text = BeltaRex.Properties.BeltaRex.ID_ADDPROP_LABEL1_TEXT;
            groupBox1.Text = BeltaRex.Properties.BeltaRex.ID_GROUPBOX1_TEXT;

            //载入button关键词
            radioButton_InputProp.Text = BeltaRex.Properties.BeltaRex.ID_RADIOBTN_INPUTPROP_TEXT;
            radioButton_LookupProp.Text = BeltaRex.Properties.BeltaRex.ID_RADIOBTN_LOOKUPPROP_TEXT;
            button_OK.Text = BeltaRex.Properties.BeltaRex.ID_OK_TEXT;
            button_Cancel.Text = BeltaRex.Properties.BeltaRex.ID_BTNCANCEL_TEXT;
            button_Help.Text = BeltaRex.Properties.BeltaRex.ID_HELP_TEXT;


            //载入ColHeader关键词
            columnHeader_Name.Text = BeltaRex.Properties.BeltaRex.ID_COLHEADER_NAME_TEXT;
            columnHeader_Type.Text = BeltaRex.Properties.BeltaRex.ID_COLHEADER_TYPE_TEXT;
        }


		/// <summary>
		/// Stays null until the dialog closes with OK and a selection; it holds a
		/// TagLookupColumnCollection when a tag table was given.
		/// </summary>
		public LookupColumnCollection Columns
		{
			get { return mColumns; }
		}

		private ObjectId LookupActionId
		{
			// Uses the tag table's action when a tag table was given, otherwise the plain table's
			// action.
			get { return mTagLookupTable != null ? mTagLookupTable.LookupActionId : mLookupTable.LookupActionId; }
		}

		private void RefreshParameterList()
		{
			if (mForLookupTable)
				RefreshParameterListForLookupTable();
		}

		/// <summary>
		/// Rebuilds the rows inside one read transaction. Every node of the action's graph is
		/// checked: only input parameters are kept. Lookup mode shows only BlockLookupParameter
		/// nodes that no other lookup action uses as a column. Input mode shows every other
		/// parameter type. Each property of a kept parameter becomes a row if it has a connection
		/// name, is not already a column and has one of four data types.
		/// </summary>
		private void RefreshParameterListForLookupTable()
		{
			listView_Param.Items.Clear();

			bool bLookupProp = radioButton_LookupProp.Checked;
			Type paramType = typeof(BlockLookupParameter);
			BlockLookupAction action = null;

			using(Transaction trans = LookupActionId.Database.TransactionManager.StartTransaction())
			{
				action = trans.GetObject(LookupActionId, OpenMode.ForRead) as BlockLookupAction;
				EvalGraph evalGraph = trans.GetObject(action.OwnerId, OpenMode.ForRead) as EvalGraph;

				Array nodeIds = evalGraph.GetAllNodes();
				foreach(uint nodeId in nodeIds)
				{
                    using (DBObject obj = evalGraph.GetNode(nodeId, OpenMode.ForRead, trans))
					{
						BlockParameter parameter = obj as BlockParameter;
						if(parameter == null)
							continue;
						if((EnhanceBlockUtil.GetBlockParameterType(parameter) & BlockParameterType.kInputParameter) != BlockParameterType.kInputParameter)
							continue;
                        // This compares exact types, so a class derived from BlockLookupParameter
                        // is treated as an input-mode parameter.
                        if ((bLookupProp && obj.GetType() != paramType) || (!bLookupProp && obj.GetType() == paramType))
							continue;
						if(bLookupProp)
						{
							bool childParameter = false;
							// An inner scan over all nodes for each lookup parameter, so the cost
							// grows with the square of the node count.
							foreach(uint nodeId2 in nodeIds)
							{
								if(nodeId == nodeId2)
									continue;
                                using (DBObject obj2 = evalGraph.GetNode(nodeId2, OpenMode.ForRead, trans))
								{
									if(obj2.Id == LookupActionId)
										continue;
									BlockLookupAction action2 = obj2 as BlockLookupAction;
									if(action2 ==null || obj2.Id == LookupActionId)
										continue;
									Array data = null;
									LookupColumnDescriptorCollection columns = null;
									action2.GetLookupTable(ref data, ref columns);
									foreach(LookupColumnDescriptor columnDesc in columns)
									{
										// A matching ConnectableId means this parameter already
										// feeds another lookup action's table, so it is hidden
										// from lookup mode.
										if(columnDesc.ConnectableId == nodeId)
										{
											childParameter = true;
											break;
										}
									}
								}
								if(childParameter)
									break;
							}
							if(childParameter)
								continue;
						}

						foreach(BlockParameterPropertyDescriptor propDesc in parameter.PropertyDescription)
						{
							string sPropName = parameter.GetPropertyConnectionName(propDesc.PropertyName);
							// Skips properties that are already columns of the table being edited,
							// so the same column cannot be offered twice.
							if(mTagLookupTable != null ? mTagLookupTable.ContainsColumn(nodeId, sPropName) : mLookupTable.ContainsColumn(nodeId, sPropName))
								continue;
							if(sPropName == "")
								continue;

                            DwgDataType dataType = (DwgDataType)EnhanceBlockUtil.EvalVariantTypeToDwgDataType(propDesc.PropertyType);
                            // Only 16- and 32-bit integers, doubles and text are offered; other
                            // property types are dropped.
                            if (dataType == DwgDataType.DwgInt16 || dataType == DwgDataType.DwgInt32 || dataType == DwgDataType.DwgDouble || dataType == DwgDataType.DwgText)
							{
								ItemDescription item;
								string sParamName = parameter.Name;
								if(sParamName =="")
									sParamName = "<ParamName>";
								// Shows the connection name when the property has no display name;
								// the sub-item added next holds the parameter name.
								ListViewItem listItem = new ListViewItem(propDesc.PropertyName != "" ? propDesc.PropertyName : sPropName);

                                listItem.SubItems.Add(sParamName);

								item.mNodeId = nodeId;
								item.msParamName = sParamName;
								item.mPropDesc = propDesc;
								item.mObjId = obj.Id;
								// The struct is boxed into Tag and unboxed in
								// AddPropForm_FormClosing to build the column.
								listItem.Tag = item;
								listView_Param.Items.Add(listItem);
							}
						}
					}

				}
				trans.Commit();
			}

			if(listView_Param.Items.Count > 0)
			{
				// Preselecting the first row lets OK be enabled right away whenever the list is
				// not empty.
				listView_Param.Items[0].Selected = true;
				listView_Param.Focus();
			}
			button_OK.Enabled = listView_Param.SelectedItems.Count > 0;
		}

		private void radioButton_InputProp_CheckedChanged(object sender, System.EventArgs e)
		{
			RefreshParameterList();
		}

		private void radioButton_LookupProp_CheckedChanged(object sender, System.EventArgs e)
		{
			RefreshParameterList();
		}

		private void AddPropForm_Load(object sender, System.EventArgs e)
		{
			RestoreSettings();
		}

		/// <summary>
		/// Also runs on Cancel and on closing the window; only an OK with at least one selection
		/// rebuilds Columns and writes the registry.
		/// </summary>
		private void AddPropForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// If OK, save selected items.
			if(DialogResult == DialogResult.OK &&
				listView_Param.SelectedItems.Count >= 1)
			{
				if(mForLookupTable)
				{
					// Save columns.
					bool bLookupProp = radioButton_LookupProp.Checked;
					// The radio state at close time applies to every selected column.
					mColumns = mTagLookupTable != null ? new TagLookupColumnCollection() : new LookupColumnCollection();
					foreach(ListViewItem listItem in listView_Param.SelectedItems)
					{
						ItemDescription itemDesc = (ItemDescription)listItem.Tag;
						LookupColumn column = mTagLookupTable != null ?
							new TagLookupColumn(itemDesc.mNodeId, itemDesc.mPropDesc, bLookupProp, LookupActionId) :
							new LookupColumn(
							itemDesc.mNodeId,
							itemDesc.mPropDesc,
							bLookupProp,
							LookupActionId
							);
						mColumns.Add(column);
					}
				}
				else
				{
					// Save items.
					mItems = new ItemDescription[listView_Param.SelectedIndices.Count];
					for(int ix = 0; ix < mItems.Length; ix++)
						mItems[ix] = (ItemDescription)listView_Param.SelectedItems[ix].Tag;
				}

				// Save the form settings to the registry.
				SaveSettings();
			}

		}

		/// <summary>
		/// Reads the rectangle as "left,top,width,height". For example, "100,200,438,500" places
		/// the window at (100,200) with size 438 by 500. A value that does not split into exactly
		/// four parts is ignored, and a missing key keeps the designer layout.
		/// </summary>
		private void RestoreSettings()
		{
			try
			{
				string sKey = Util.GetProfileKey() + "\\" + RegistryKeys.Dialogs + "\\" + msRegistryKeyName;
				using(RegistryKey settingsKey = Registry.CurrentUser.OpenSubKey(sKey))
				{
					if(settingsKey != null)
					{
						string sValue;
						// Load the dialog size/location.
						sValue = (string)settingsKey.GetValue(RegistryKeys.DialogRectangle, "");
						// This returns an empty result.  We want to use the default in this case.
						if(sValue != null &&
							sValue != "")
						{
							string[] sCoords = sValue.Split(new char[]{','});
							if(sCoords.Length == 4)
							{
								DesktopBounds = new Rectangle(
									Convert.ToInt32(sCoords[0]), 
									Convert.ToInt32(sCoords[1]), 
									Convert.ToInt32(sCoords[2]),
									Convert.ToInt32(sCoords[3]));
							}
						}

						// Load the column widths.
						sValue = (string)settingsKey.GetValue(RegistryKeys.ColumnWidths, "");
						if(sValue.Length > 0) 
						{
							SetColumnWidths(sValue);
						}
					}
				}
			}
			catch (System.Security.SecurityException)
			{
				throw;
			}
		}

		/// <summary>
		/// Writes the same two formats that RestoreSettings reads; CreateSubKey opens the key or
		/// creates it if absent.
		/// </summary>
		private void SaveSettings()
		{
			try
			{
				string sKey = Util.GetProfileKey() + "\\" + RegistryKeys.Dialogs + "\\" + msRegistryKeyName;
				using(RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(sKey))
				{
					// Save the position/size.
					string sValue = string.Format("{0},{1},{2},{3}", DesktopBounds.Left, DesktopBounds.Top, DesktopBounds.Width, DesktopBounds.Height);
					settingsKey.SetValue(RegistryKeys.DialogRectangle, sValue);
                    settingsKey.SetValue(RegistryKeys.ColumnWidths, GetColumnWidths());
					// Remembered in memory only, not in the registry, so the next dialog in this
					// process opens on the same radio choice.
					mnLastSel = radioButton_LookupProp.Checked ? 1 : 0;
				}
			}
			catch (System.Security.SecurityException)
			{
				throw;
			}
		}

		// Set the column widths based upon a comma-delimited
		// string of per-column widths. 
		public void SetColumnWidths(string sWidths)
		{
			// Applies widths in column order. With two columns, "120,,90" sets the first to 120,
			// leaves the second unchanged because its entry is empty, and ignores 90 because there
			// is no third column. A shorter string stops early.
			if(listView_Param.Columns.Count >= 1 &&
				sWidths.Length >= 1) 
			{
				string[] sColWidths = sWidths.Split(new char[]{','});
				int ix = 0;
				foreach(ColumnHeader column in listView_Param.Columns)
				{
					if(ix >= sColWidths.Length)
						return;
					string sWidth = sColWidths[ix++];
					if(sWidth.Length >= 1)
						column.Width = Convert.ToInt32(sWidth);
				}
			}
		}

		// Returns a comma-delimited string of column widths to
		// save to the registry.
		public string GetColumnWidths()
		{
			// Joins widths in column order; two columns of 140 give "140,140".
			if(listView_Param.Columns.Count < 1)
				return "";
			string sResult = "";
			foreach(ColumnHeader column in listView_Param.Columns)
			{
				if(sResult.Length > 0)
					sResult += ",";
				sResult += column.Width.ToString();
			}
			return sResult;
		}

		private void button_Help_Click(object sender, System.EventArgs e)
		{
            // Opens the help topic for this dialog by its topic key.
            ZwSoft.ZwCAD.Internal.HelpCenter.InvokeHelp("AddParameterPropertiesDialog");
		}

		private void listView_Param_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Keeps OK disabled whenever nothing is selected.
			button_OK.Enabled = listView_Param.SelectedItems.Count > 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a managed dispose releases the designer's component container.
			if( disposing )
			{
				if(components != null)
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
			this.label1 = new System.Windows.Forms.Label();
			this.listView_Param = new System.Windows.Forms.ListView();
			this.columnHeader_Name = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Type = new System.Windows.Forms.ColumnHeader();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButton_LookupProp = new System.Windows.Forms.RadioButton();
			this.radioButton_InputProp = new System.Windows.Forms.RadioButton();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.button_Help = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(131, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Parameter properties:";
			// 
			// listView_Param
			// 
			this.listView_Param.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listView_Param.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_Name,
            this.columnHeader_Type});
			this.listView_Param.Location = new System.Drawing.Point(12, 31);
			this.listView_Param.Name = "listView_Param";
			this.listView_Param.Size = new System.Drawing.Size(398, 276);
			this.listView_Param.TabIndex = 1;
			this.listView_Param.UseCompatibleStateImageBehavior = false;
			this.listView_Param.View = System.Windows.Forms.View.Details;
			this.listView_Param.SelectedIndexChanged += new System.EventHandler(this.listView_Param_SelectedIndexChanged);
			// 
			// columnHeader_Name
			// 
			this.columnHeader_Name.Text = "Name";
			this.columnHeader_Name.Width = 140;
			// 
			// columnHeader_Type
			// 
			this.columnHeader_Type.Text = "Type";
			this.columnHeader_Type.Width = 140;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.radioButton_LookupProp);
			this.groupBox1.Controls.Add(this.radioButton_InputProp);
			this.groupBox1.Location = new System.Drawing.Point(12, 315);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(398, 101);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Property type";
			// 
			// radioButton_LookupProp
			// 
			this.radioButton_LookupProp.AutoSize = true;
			this.radioButton_LookupProp.Location = new System.Drawing.Point(24, 63);
			this.radioButton_LookupProp.Name = "radioButton_LookupProp";
			this.radioButton_LookupProp.Size = new System.Drawing.Size(149, 16);
			this.radioButton_LookupProp.TabIndex = 1;
			this.radioButton_LookupProp.Text = "Add &lookup properties";
			this.radioButton_LookupProp.UseVisualStyleBackColor = true;
			this.radioButton_LookupProp.CheckedChanged += new System.EventHandler(this.radioButton_LookupProp_CheckedChanged);
			// 
			// radioButton_InputProp
			// 
			this.radioButton_InputProp.AutoSize = true;
			this.radioButton_InputProp.Checked = true;
			this.radioButton_InputProp.Location = new System.Drawing.Point(24, 32);
			this.radioButton_InputProp.Name = "radioButton_InputProp";
			this.radioButton_InputProp.Size = new System.Drawing.Size(143, 16);
			this.radioButton_InputProp.TabIndex = 0;
			this.radioButton_InputProp.TabStop = true;
			this.radioButton_InputProp.Text = "Add &input properties";
			this.radioButton_InputProp.UseVisualStyleBackColor = true;
			this.radioButton_InputProp.CheckedChanged += new System.EventHandler(this.radioButton_InputProp_CheckedChanged);
			// 
			// button_OK
			// 
			this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(151, 428);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(82, 24);
			this.button_OK.TabIndex = 3;
			this.button_OK.Text = "OK";
			this.button_OK.UseVisualStyleBackColor = true;
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(239, 428);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(82, 24);
			this.button_Cancel.TabIndex = 4;
			this.button_Cancel.Text = "Cancel";
			this.button_Cancel.UseVisualStyleBackColor = true;
			// 
			// button_Help
			// 
			this.button_Help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Help.Location = new System.Drawing.Point(327, 428);
			this.button_Help.Name = "button_Help";
			this.button_Help.Size = new System.Drawing.Size(82, 24);
			this.button_Help.TabIndex = 5;
			this.button_Help.Text = "&Help";
			this.button_Help.UseVisualStyleBackColor = true;
			this.button_Help.Click += new System.EventHandler(this.button_Help_Click);
			// 
			// AddPropForm
			// 
			this.AcceptButton = this.button_OK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new System.Drawing.Size(422, 462);
			this.Controls.Add(this.button_Help);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.listView_Param);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(438, 500);
			this.Name = "AddPropForm";
			this.Text = "Add Parameter Properties";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AddPropForm_FormClosing);
			this.Load += new System.EventHandler(this.AddPropForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }
		#endregion
    }
}
