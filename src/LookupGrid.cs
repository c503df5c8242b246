/*
 * Shows a LookupTable's rows in a WinForms DataGrid through a DataView in RowWeight order, and can
 * be paired with a second LookupGrid, its buddy, with the Output flag splitting the columns
 * between them. The pair mirror each other's vertical scroll position, row selection, resized row
 * heights, horizontal scroll bar and pending cell edits, and Tab on the last column crosses into
 * the buddy. A right-click menu, rebuilt at each popup from the spot clicked, passes column and
 * row commands to the LookupTable. Column headers can be dragged to reorder columns, and the last
 * column is widened to fill spare width while its unexpanded width is remembered.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;

namespace BeltaRex
{
	/// <summary>
	/// Summary description for LookupGrid.
	/// </summary>
	[DesignTimeVisibleAttribute(true)] 
	[System.ComponentModel.ToolboxItemAttribute(true)]
	internal class LookupGrid : System.Windows.Forms.DataGrid
	{
        /// <summary>
        /// Pixels of the control's border, kept clear when the horizontal scroll bar is placed and
        /// taken off the drag image's height.
        /// </summary>
        private const int BORDERWIDTH                           = 2;
        /// <summary>
        /// Pixels added to the caption text's measured height in GetCaptionHeight.
        /// </summary>
        private const int CaptionHeightOffset                   = 6;
        /// <summary>
        /// Pixels added to the measured header text height in ColumnHeaderHeight.
        /// </summary>
        private const int ColumnHeaderHeightOffset              = 8;
        /// <summary>
        /// Win32 message numbers for a key press, a typed character and a key press with Alt held,
        /// compared with Message.Msg in the key overrides.
        /// </summary>
        private const int WM_KEYDOWN                            = 0x0100;
        private const int WM_CHAR                               = 0x0102;
        private const int WM_SYSKEYDOWN                         = 0x0104;
        /// <summary>
        /// BitBlt raster operation that copies the source pixels unchanged.
        /// </summary>
        private const int SRCCOPY                               = 0x00CC0020;
        private bool mbContextMenuShown                         = false;
        private bool mbDraggingColumn                           = false;
        private bool mbDraggingRow                              = false;
		/// <summary>
		/// Set when the context menu pops up so that OnClick skips the next click once and selects
		/// no column with it.
		/// </summary>
		private bool mbIgnoreClick                              = false;
		/// <summary>
		/// True while ScrollToRow moves this grid, so that LookupGrid_Scroll does not pass the move
		/// back to the buddy.
		/// </summary>
		private bool mbIgnoreScroll                             = false;
		/// <summary>
		/// Chooses the columns UpdateColumns shows, output columns when true and the rest when
		/// false, and whether the column menu checks Delete column against the output column count.
		/// </summary>
		private bool mbOutput                                   = false;
		private bool mbResizingCol                              = false;
		private bool mbResizingRow                              = false;
		/// <summary>
		/// Direction of the last sort on msSortColumn; sorting the same column again flips it.
		/// </summary>
		private bool mbSortAscending                            = true;
		/// <summary>
		/// Guards UpdateScrollbars against being entered again while it shows or hides the bars.
		/// </summary>
		private bool mbUpdatingScrollbars                       = false;
        /// <summary>
        /// Grid column and row under the cursor when the menu popped up, or -1 when the spot was no
        /// cell, row header or column header; the menu handlers act on them.
        /// </summary>
        private int mnContextMenuColumn                         = -1;
        private int mnContextMenuRow                            = -1;
		private int mnDraggingColumn							= -1;
		/// <summary>
		/// Count of open IgnoreLayout requests; the Layout handler does nothing while it is above
		/// zero.
		/// </summary>
		private int mnIgnoreLayout                              = 0;
		/// <summary>
		/// Width the last column had before ExpandLastColumnWidth widened it, or -1 when none is
		/// remembered; mLastColumn holds that column.
		/// </summary>
		private int mnLastColumnWidth							= -1;
		/// <summary>
		/// Row whose height is being dragged, from OnMouseDown until OnMouseUp copies its height to
		/// the buddy.
		/// </summary>
		private int mnResizingRow								= -1;
		/// <summary>
		/// The paired grid; every call that mirrors into it checks for null first.
		/// </summary>
		private LookupGrid mBuddyGrid							= null;
		private LookupTable mLookupTable						= null;
		/// <summary>
		/// Shared item arrays, added to the context menu at each popup after it is emptied.
		/// </summary>
		private MenuItem[] mCellMenuItems						= null;
        private MenuItem[] mColumnHeaderMenuItems				= null;
        private MenuItem mMenuItemDeleteColumn					= null;
        private MenuItem mMenuItemSizeColumnsEqually            = null;
        private String msSortColumn                             = "";
        private System.ComponentModel.Container components      = null;
        /// <summary>
        /// Holds the screen pixels under the drag image so each move can put them back before the
        /// image is drawn elsewhere; mBufferGraphics and mpBufferDC give its device context.
        /// </summary>
        private System.Drawing.Bitmap mDragImage                = null;
        private System.Drawing.Graphics mBufferGraphics			= null;
        private ContextMenu mContextMenu                        = null;
        private DataGridColumnStyle mLastColumn                 = null;
        private DataGridColumnStyle mDraggingColumnStyle		= null;
        private MenuItem mMenuItemClearCellContents				= null;
        private MenuItem mMenuItemDeleteRow						= null;
        private MenuItem mMenuItemInsertRow						= null;
        private MenuItem mMenuItemMoveRowDown                   = null;
        private MenuItem mMenuItemMoveRowUp						= null;
        /// <summary>
        /// Screen position where the drag image was last drawn, and so where the saved pixels go
        /// back.
        /// </summary>
        private Point mDragImagePos                             = new Point();
        /// <summary>
        /// X is the offset from the cursor to the drag image's left edge; Y is the caption height,
        /// the top of the column headers.
        /// </summary>
        private Point mMouseDelta								= new Point();
        /// <summary>
        /// Created on first use by GetRowHeight or SetRowHeight.
        /// </summary>
        private RowHeightSetter mRowHeightSetter				= null;
        private Graphics mDisplayGraphics						= null;
        private Size mDragImageSize                             = new Size();
        /// <summary>
        /// Raw device contexts of the buffer bitmap and of the whole display, alive only during a
        /// column drag.
        /// </summary>
        private nint mpBufferDC;
        private nint mpDisplayDC;
		/// <summary>
		/// Height of a default CheckBox plus one pixel, worked out once for the whole type.
		/// </summary>
		private static int mnInvertibleRowHeight				= new CheckBox().Height + 1;

        public LookupGrid()
        {
            InitializeComponent();
            // Rows are sorted through the column menu only, as the table style says.
            AllowSorting                    = false;

            HorizScrollBar.VisibleChanged   += new System.EventHandler(HorizScrollBar_VisibleChanged);
            Layout                          += new System.Windows.Forms.LayoutEventHandler(LookupGrid_Layout);
            Scroll                          += new EventHandler(LookupGrid_Scroll);
            // Mono's grid raises no Scroll; whether keys, the wheel or the bar move its rows, its
            // scroll bar's value follows them. An unbound grid has no rows to pass on.
            VertScrollBar.ValueChanged      += delegate { if(DataSource != null) OnScroll(EventArgs.Empty); };

            // The menu starts empty; ContextMenu_Popup fills it from mColumnHeaderMenuItems or
            // mCellMenuItems each time it opens.
            mContextMenu                    = new ContextMenu();
            mContextMenu.Popup              += new EventHandler(ContextMenu_Popup);
            // Closing the menu ends the span that ContextMenuShown reports.
            mContextMenu.Collapse           += delegate { mbContextMenuShown = false; };

            ContextMenu                     = mContextMenu;

            CreateMenuItems();
        }

        /// <summary>
        /// True only when the menu opened over a row and that row is a data row or a new row;
        /// default new, unmatched and invertible rows take no insert.
        /// </summary>
        protected bool CanInsertRow()
        {
            if(mnContextMenuRow < 0)
				return false;
			return(IsDataRow(mnContextMenuRow) || IsNewRow(mnContextMenuRow));
        }
        
        /// <summary>
        /// Flag 1 asks about moving up and 2 about moving down; any other value gives false. The
        /// selected data and new rows are used, or the menu's row when none is selected. For
        /// example, with rows 2 and 3 selected, up is allowed because row 1 exists, and down only
        /// if row 4 is a data or new row; with row 0 first, up gives -1 and false.
        /// </summary>
        protected bool CanMoveRows(int nFlag)
        {
			ArrayList theRows	= GetSelectedRows();
			RemoveNonDataRows(theRows);
			switch(nFlag)
			{
				case 1: // MoveRowUp.
				{
					int nDestRow = theRows.Count > 0 ? GetIndex((DataRow)theRows[0]) : mnContextMenuRow;
					if(nDestRow < 0)
						return false;
					if(!IsDataRow(nDestRow) && !IsNewRow(nDestRow))
						return false;
					nDestRow--;
					return (nDestRow < 0 ? false : true);
				}
			
				case 2: // MoveRowsDown.
				{
					int nLastRow = theRows.Count > 0 ? GetIndex((DataRow)theRows[theRows.Count - 1]) : mnContextMenuRow;
					if(nLastRow < 0)
						return false;
					if(!IsDataRow(nLastRow) && !IsNewRow(nLastRow))
						return false;
					nLastRow++;

                    return IsDataRow(nLastRow) || IsNewRow(nLastRow);
				}
				default:
					return false;
			}
        }
        
        /// <summary>
        /// The menu is emptied and the menu's row and column set to -1 at each opening, so a spot
        /// off cells, row headers and column headers gives an empty menu and the handlers see -1.
        /// </summary>
        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            mbContextMenuShown = true;
            mContextMenu.MenuItems.Clear();
            mnContextMenuRow            = -1;
            mnContextMenuColumn         = -1;
            // The click that arrives with the menu would otherwise select a column in OnClick.
            mbIgnoreClick = true;

			HitTestInfo theInfo         = HitTest(PointToClient(Cursor.Position));
            // Every command of both menus changes cells, rows or columns.
            EndCellEdit(true);

			if(theInfo.Type == System.Windows.Forms.DataGrid.HitTestType.ColumnHeader)
			{
				mnContextMenuRow        = theInfo.Row;
				mnContextMenuColumn     = theInfo.Column;

				// In the output grid Delete column is enabled only while more than one output
				// column is left; in the other grid its state is left untouched.
				if(mbOutput)
					mMenuItemDeleteColumn.Enabled = (mLookupTable.GetOutputColumnCount() > 1);

				mMenuItemSizeColumnsEqually.Enabled = (ColumnCount > 1);

				mContextMenu.MenuItems.AddRange(mColumnHeaderMenuItems);
			}

			else if(theInfo.Type == System.Windows.Forms.DataGrid.HitTestType.Cell || theInfo.Type == System.Windows.Forms.DataGrid.HitTestType.RowHeader)
			{
				mnContextMenuRow        = theInfo.Row;
                mnContextMenuColumn     = theInfo.Column;

				bool theSelectedItemClearable	= false;
				bool theSelectedItemDeletable	= false;

                // With rows selected, each one is judged: an unmatched row may be cleared but not
                // deleted, and default new and invertible rows may be neither.
                ArrayList theIndices = GetSelectedRowIndices();

                if(theIndices.Count > 0)
                {
                    foreach(int i in theIndices)
                    {
                        bool theRowIsDefaultNew	= IsDefaultNewRow(i);
                        bool theRowIsUnmatched	= IsUnmatchedRow(i);
                        bool theRowIsInvertible	= IsInvertibleRow(i);

                        if(!theRowIsDefaultNew && !theRowIsInvertible)
                            theSelectedItemClearable = true;

                        if(!theRowIsDefaultNew && !theRowIsUnmatched && !theRowIsInvertible)
                            theSelectedItemDeletable = true;
                    }
                }
                else if(GetSelectedColumnIndices().Count < 1)
                {
                    bool theRowIsDefaultNew	= IsDefaultNewRow(theInfo.Row);
                    bool theRowIsUnmatched	= IsUnmatchedRow(theInfo.Row);
                    bool theRowIsInvertible	= IsInvertibleRow(theInfo.Row);

                    if(!theRowIsDefaultNew && !theRowIsInvertible)
                    {
                        if(mbOutput || !theRowIsUnmatched)
                            theSelectedItemClearable = true;
                    }

                    if(!theRowIsDefaultNew && !theRowIsUnmatched && !theRowIsInvertible)
                        theSelectedItemDeletable = true;
                }

                mMenuItemDeleteRow.Enabled          = theSelectedItemDeletable;
                mMenuItemInsertRow.Enabled          = CanInsertRow();
                mMenuItemMoveRowUp.Enabled          = CanMoveRows(1);
                mMenuItemMoveRowDown.Enabled        = CanMoveRows(2);
                mMenuItemClearCellContents.Enabled  = theSelectedItemClearable;

				mContextMenu.MenuItems.AddRange(mCellMenuItems);
			}
        }
        
        /// <summary>
        /// Opens a device context on the whole display, so the drag image can be drawn over any
        /// window; DisposeDisplayDC frees it, which OnMouseUp does at the end of a column drag.
        /// </summary>
        private void CreateDisplayDC()
        {
			mpDisplayDC = WinGDI.CreateDC("DISPLAY", null, null, IntPtr.Zero);
            mDisplayGraphics = Graphics.FromHdc(mpDisplayDC);
        }

		/// <summary>
		/// The items are made once; those whose Enabled state changes per popup are kept in fields,
		/// and a caption of "-" gives a separator.
		/// </summary>
		private void CreateMenuItems()
		{
			mMenuItemDeleteColumn           = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemDeleteColumn, new EventHandler(this.MenuItem_DeleteColumn));
			mMenuItemSizeColumnsEqually     = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemSizeColumnsEqually, new EventHandler(this.MenuItem_SizeColumnsEqually));

			mColumnHeaderMenuItems          = new MenuItem[] {
                                                                new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemSort, new EventHandler(this.MenuItem_Sort)),
                                                                new MenuItem("-"),
                                                                new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemMaximizeHeadings, new EventHandler(this.MenuItem_MaximizeHeadings)),
                                                                new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemMaximizeCells, new EventHandler(this.MenuItem_MaximizeCells)),
                                                                mMenuItemSizeColumnsEqually,
                                                                new MenuItem("-"),
                                                                mMenuItemDeleteColumn,
                                                                new MenuItem("-"),
                                                                new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemDeleteColumnContents, new EventHandler(this.MenuItem_DeleteColumnContents))
																 };

			mMenuItemDeleteRow              = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemDeleteRow, new EventHandler(this.MenuItem_DeleteRow));
			mMenuItemClearCellContents      = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemDeleteCellContents, new EventHandler(this.MenuItem_DeleteCellContents));
			mMenuItemInsertRow              = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemInsertRow, new EventHandler(this.MenuItem_InsertRow));
			mMenuItemMoveRowUp              = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemMoveRowUp, new EventHandler(this.MenuItem_MoveRowUp));
			mMenuItemMoveRowDown            = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemMoveRowDown, new EventHandler(this.MenuItem_MoveRowDown));

			mCellMenuItems                  = new MenuItem[] {
                                                                mMenuItemInsertRow,
                                                                mMenuItemDeleteRow,
                                                                mMenuItemClearCellContents,
                                                                new MenuItem("-"),
                                                                mMenuItemMoveRowUp,
                                                                mMenuItemMoveRowDown
															 };
        }
        
        /// <summary>
        /// Copies the grid's current colours, fonts, header settings and sizes into a new table
        /// style, so columns added to it look like the grid's own; its sorting is off.
        /// </summary>
        private DataGridTableStyle CreateTableStyle()
        {
            return new DataGridTableStyle  {
				AllowSorting				= false,
				AlternatingBackColor		= AlternatingBackColor,
				BackColor					= BackColor,
				ColumnHeadersVisible		= ColumnHeadersVisible,
				ForeColor					= ForeColor,
				GridLineColor				= GridLineColor,
				GridLineStyle				= GridLineStyle,
				HeaderBackColor				= HeaderBackColor,
                HeaderFont					= HeaderFont,
                HeaderForeColor				= HeaderForeColor,
				LinkColor					= LinkColor,
                PreferredColumnWidth		= PreferredColumnWidth,
				PreferredRowHeight			= PreferredRowHeight,
				ReadOnly					= ReadOnly,
				RowHeadersVisible			= RowHeadersVisible,
				RowHeaderWidth				= RowHeaderWidth,
				SelectionBackColor			= SelectionBackColor,
				SelectionForeColor			= SelectionForeColor
			};
        }
        
        /// <summary>
        /// A negative column does nothing. The last column's remembered width goes back first, the
        /// table column and grid column go while layout is ignored, and afterwards the last column
        /// is widened again to fill the width.
        /// </summary>
        protected void DeleteColumn(int nCol)
        {
			if(nCol >= 0)
			{
				ResetLastColumnWidth();

				IgnoreLayout = true;

				DataGridTableStyle		style       = TableStyles[0];
				LookupGridColumn        gridColumn  = (LookupGridColumn)style.GridColumnStyles[nCol];
				gridColumn.Reset();

				DataView	view		= (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;
				// The view's sort is cleared while the table column is removed and set back to
				// RowWeight order once it has gone.
				view.Sort				= "";
				mLookupTable.DeleteColumn(gridColumn.MappingName);
				view.Sort				= String.Format("{0}", ColumnName.RowWeight);

				// The view's reset opens the current cell's editor again, and Mono's grid keeps the
				// current cell's column number: the current cell moves to the first column, which
				// stays in range, with no editor left open.
				EndCellEdit(false);
				CurrentCell = new DataGridCell(CurrentCell.RowNumber, 0);
				EndCellEdit(false);

				style.GridColumnStyles.Remove(gridColumn);

				IgnoreLayout = false;

				ExpandLastColumnWidth();

				SetInvertibleRowHeight();
			}
		}
        
        /// <summary>
        /// Ensure that the "Default" row is not selected.
        /// </summary>
        private void DeselectDefaultRows()
        {
            int theIndex;
            
            // GetIndex finds only the first row of each type, so one row of each of the three
            // types is unselected at most; the buddy's selection is then made to match.
            theIndex = GetIndex(RowType.DefaultNew);
            if(theIndex >= 0 && IsSelected(theIndex))
                UnSelect(theIndex);
            
            theIndex = GetIndex(RowType.Unmatched);
            if(theIndex >= 0 && IsSelected(theIndex))
                UnSelect(theIndex);
            
            theIndex = GetIndex(RowType.Invertible);
            if(theIndex >= 0 && IsSelected(theIndex))
                UnSelect(theIndex);
                
            SynchronizeSelection();
        }
        
        /// <summary>
        /// The HDC is released before its Graphics and the bitmap are disposed, and mDragImage goes
        /// back to null; it expects OnMouseDown to have made all three.
        /// </summary>
        private void DisposeBufferDC()
        {
            mBufferGraphics.ReleaseHdc(mpBufferDC);
            mBufferGraphics.Dispose();
            mDragImage.Dispose();
            mDragImage = null;
        }

        private void DisposeDisplayDC()
        {
            mDisplayGraphics.Dispose();
            WinGDI.DeleteDC(mpDisplayDC);
        }

        /// <summary>
        /// Draws, at (x, y) on g, a half-transparent light steel blue box with a black border and
        /// the dragged column's header text aligned as the column is; a SecurityException while
        /// drawing leaves the rest undrawn.
        /// </summary>
        private void DrawDragImage(Graphics g, int x, int y, bool bEnabled)
        {
            try
			{
                g.SmoothingMode = SmoothingMode.AntiAlias;
                
				Rectangle rect = new Rectangle(x, y, mDragImageSize.Width, mDragImageSize.Height);

				using(Pen pen = new Pen(Color.Black))
				{
					using(Brush brush = new SolidBrush(Color.FromArgb(127, Color.LightSteelBlue)))
					{
						using(Brush brush2 = new SolidBrush(Color.Black))
						{
							// The fill sits one pixel inside the rectangle and the border on its
							// outer pixels, since DrawRectangle with width - 1 and height - 1
							// covers exactly width by height pixels.
							g.FillRectangle(brush, (rect.Left + 1), (rect.Top + 1), (rect.Width - 2), (rect.Height - 2));
							g.DrawRectangle(pen, rect.Left, rect.Top, (rect.Width - 1), (rect.Height - 1));

							using(StringFormat theStringFormat = new StringFormat(StringFormatFlags.NoWrap))
							{
								theStringFormat.LineAlignment	= StringAlignment.Center;

								if(mDraggingColumnStyle.Alignment == HorizontalAlignment.Center)	{ theStringFormat.Alignment = StringAlignment.Center; }
								else if(mDraggingColumnStyle.Alignment == HorizontalAlignment.Left)	{ theStringFormat.Alignment = StringAlignment.Near; }
								else if(mDraggingColumnStyle.Alignment == HorizontalAlignment.Right){ theStringFormat.Alignment = StringAlignment.Far; }

								g.DrawString(mDraggingColumnStyle.HeaderText, HeaderFont, brush2, rect, theStringFormat);
							}
						}
					}
				}
			}
			catch(System.Security.SecurityException)
			{
				return;
			}
        }

        /// <summary>
        /// Ends the cell edit in progress here and, with bInBuddy, in the buddy grid. Mono's grid
        /// keeps its editor open while rows or columns change under it, and the editor would then
        /// show, and write back, the old value in the cell that took the edited one's place.
        /// </summary>
        private void EndCellEdit(bool bInBuddy)
        {
            // With no columns there is no current column to end, so only the buddy is handled.
            if(ColumnCount > 0)
            {
                foreach(LookupGridColumn theStyle in TableStyles[0].GridColumnStyles)
                    theStyle.HideCombobox();

                EndEdit(TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber], CurrentCell.RowNumber, false);
                // The row holds the value as a pending edit until the grid leaves the row.
                ((CurrencyManager)this.BindingContext[DataSource, DataMember]).EndCurrentEdit();
            }

            if(bInBuddy && mBuddyGrid != null)
                mBuddyGrid.EndCellEdit(false);
        }

		/// <summary>
		/// Puts the remembered width back first, so each call starts from the unexpanded last
		/// column, then adds the row headers and the vertical bar to the column total. Nothing is
		/// done with no columns, a zero total or a total already as wide as the grid.
		/// </summary>
		private void ExpandLastColumnWidth()
		{
            if(TableStyles.Count >= 1 && TableStyles[0].GridColumnStyles.Count >= 1)
            {
				ResetLastColumnWidth();

                int nTotalWidth = GetTotalColumnWidth();

                if(nTotalWidth != 0)
                {
					IgnoreLayout = true;

					if(RowHeadersVisible)
                        nTotalWidth += RowHeaderWidth;

                    if(VertScrollBar.Visible)
                        nTotalWidth += VertScrollBar.Width;

                    if(nTotalWidth < Width)
                    {
                        DataGridColumnStyle c   = LastColumnStyle;
						int nLastColumnWidth    = c.Width;
                        // Widens the last column to fill the leftover width, less the 4 pixels of
                        // the border and 1 more (Mono's grid scrolls to a last column that reaches
                        // the edge of its cells), and never narrows it. For example, with Width
                        // 500, total 420 and last column 100, it becomes 175.
                        int nNewColumnWidth		= Math.Max(Width - nTotalWidth + nLastColumnWidth - 5, nLastColumnWidth);

						// When the buddy needs a horizontal scroll bar, the column gets 10 more
						// pixels.
						if(mBuddyGrid != null && mBuddyGrid.IsHorizScrollRequired())
							nNewColumnWidth += 10;

						if(c.Width != nNewColumnWidth)
							c.Width = nNewColumnWidth;

						// Only the width from before the first widening is kept;
						// ResetLastColumnWidth clears it.
						if(mnLastColumnWidth < 0)
						{
							mLastColumn			= c;
							mnLastColumnWidth	= nLastColumnWidth;
						}
                    }

					IgnoreLayout = false;
                }
            }
        }

        /// <summary>
        /// Height of the caption text measured in CaptionFont, plus CaptionHeightOffset; a
        /// SecurityException gives 0.
        /// </summary>
        private int GetCaptionHeight()
        {
            try
			{
                using(Graphics theGraphics = Graphics.FromHwnd(Handle))
                {
                    SizeF theSize   = theGraphics.MeasureString(CaptionText, CaptionFont);
                    Size sz         = theSize.ToSize();
                    return sz.Height + CaptionHeightOffset;
                }
            }
			catch(System.Security.SecurityException)
			{
				return 0;
			}
        }

        /// <summary>
        /// The LookupColumn of each grid column in display order, looked up by mapping name; empty
        /// when there is no table style.
        /// </summary>
        public ArrayList GetColumnOrder()
        {
            ArrayList theOrder = new ArrayList();

            if(TableStyles.Count >= 1)
            {
                foreach(DataGridColumnStyle gc in TableStyles[0].GridColumnStyles)
                    theOrder.Add(mLookupTable.LookupColumns[gc.MappingName]);
            }

            return theOrder;
        }

        /// <summary>
        /// A negative index throws ArgumentOutOfRangeException.
        /// </summary>
        private DataGridColumnStyle GetColumnStyle(int columnIndex)
        {
            DataGridTableStyle table = TableStyles[0];

            if(columnIndex < 0 || columnIndex > table.GridColumnStyles.Count)
                throw new ArgumentOutOfRangeException("columnIndex");

            return table.GridColumnStyles[columnIndex];
        }

        private int GetColumnWidth(int columnIndex)
        {
            DataGridTableStyle table = TableStyles[0];

            if(columnIndex < 0 || columnIndex > table.GridColumnStyles.Count)
                throw new ArgumentOutOfRangeException("columnIndex");

            return table.GridColumnStyles[columnIndex].Width;
        }

        /// <summary>
        /// Throws ArgumentException when no column style has that mapping name.
        /// </summary>
        private int GetColumnWidth(string columnName)
        {
            DataGridTableStyle table = TableStyles[0];

            if(!table.GridColumnStyles.Contains(columnName))
                throw new ArgumentException("Column Name - " + columnName + " does not exists.", "columnName");

            return table.GridColumnStyles[columnName].Width;
        }

        /// <summary>
        /// Builds the comma list SetColumnWidths reads, in display order, giving the widened last
        /// column its unexpanded width. For example, columns of 80 and 120 and a last column
        /// widened from 100 to 175 give "80,120,100".
        /// </summary>
        public string GetColumnWidths()
        {
            if(TableStyles.Count < 1)
                return "";

            string theWidths = "";

            foreach(DataGridColumnStyle gc in TableStyles[0].GridColumnStyles)
            {
                if(theWidths.Length > 0)
                    theWidths += ",";
                    
                if(mnLastColumnWidth >= 0 && gc == mLastColumn)
					theWidths += mnLastColumnWidth.ToString();
				else
					theWidths += gc.Width.ToString();
            }

            return theWidths;
        }

        /// <summary>
        /// The selected row with the lowest view index, or null when no row is selected.
        /// </summary>
        private DataRow GetFirstSelectedRow()
        {
            DataView	theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;

            for(int i = 0; i < theView.Count; i++)
            {
                if(IsSelected(i))
                    return theView[i].Row;
            }

            return null;
        }

        /// <summary>
        /// Display position of the grid column that shows lc, compared by reference; -1 when none
        /// does or there is no table style.
        /// </summary>
        private int GetIndex(LookupColumn lc)
        {
            if(TableStyles.Count >= 1)
            {
                int i = 0;

                foreach(DataGridColumnStyle gc in TableStyles[0].GridColumnStyles)
                {
                    if(((LookupGridColumn)gc).LookupColumn == lc)
                        return i;

                    i++;
                }
            }

            return -1;
        }

        /// <summary>
        /// View index of the first row of that type in RowWeight order; -1 when there is none or
        /// the grid is unbound.
        /// </summary>
        private int GetIndex(RowType rowType)
        {
            if(DataSource != null)
            {
				DataView	theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;

                int i = 0;

                foreach(DataRowView drv in theView)
                {
                    if((RowType)drv.Row[ColumnName.RowType] == rowType)
                        return i;

                    i++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Matches the table column through each grid column's mapping name; -1 when none matches.
        /// </summary>
        private int GetIndex(DataColumn dc)
        {
            if(TableStyles.Count >= 1)
            {
                int i = 0;

                foreach(DataGridColumnStyle theStyle in TableStyles[0].GridColumnStyles)
                {
                    if(mLookupTable.Columns[theStyle.MappingName] == dc)
                        return i;

                    i++;
                }
            }

            return -1;
        }

        /// <summary>
        /// View index of dr by scanning the view; -1 when the row is not in it.
        /// </summary>
        private int GetIndex(DataRow dr)
        {
            DataView	theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;

            int i = 0;

            foreach(DataRowView drv in theView)
            {
                if(drv.Row == dr)
                    return i;

                i++;
            }

            return -1;
        }

        /// <summary>
        /// The remembered unexpanded width when the last column was widened, else its current
        /// width, and 0 with no columns.
        /// </summary>
        public int GetLastColumnWidth()
        {
			if(mnLastColumnWidth >= 0 && mLastColumn != null)
				return mnLastColumnWidth;

			DataGridColumnStyle theStyle = LastColumnStyle;
			return (theStyle != null ? theStyle.Width : 0);
        }

        /// <summary>
        /// The selected row with the highest view index, or null when no row is selected.
        /// </summary>
        private DataRow GetLastSelectedRow()
        {
            DataView	theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;

            for(int i = theView.Count - 1; i >= 0; i--)
            {
                if(IsSelected(i))
                    return theView[i].Row;
            }

            return null;
        }

        /// <summary>
        /// With bCellText, the widest cell text in Font over every row of the table, at least 10;
        /// otherwise the header text in HeaderFont, with no minimum. 10 is added to either. For
        /// example, a longest cell measuring 57.3 rounds up to 58 and gives 68.
        /// </summary>
        private int GetMaximumWidth(int nColIndex, bool bCellText)
        {
			int nDefaultMinimumWidth	= 10;

			int nArbitraryAdjustment	= 10;

			using(Graphics theGraphics = CreateGraphics())
			{
				string theString			= "";

				int theCellTextWidth		= nDefaultMinimumWidth;
				
				DataGridColumnStyle theStyle = TableStyles[0].GridColumnStyles[nColIndex];
				string theMappingName		= theStyle.MappingName;

				if(bCellText)
				{
					foreach(DataRow theRow in mLookupTable.Rows)
					{
						theString               = theRow[theMappingName].ToString();
						int theCurrentCellWidth	= Convert.ToInt32(Math.Ceiling(theGraphics.MeasureString(theString, Font).Width));

						if(theCurrentCellWidth > theCellTextWidth)
							theCellTextWidth	= theCurrentCellWidth;
					}
				}
				else
					theCellTextWidth			= Convert.ToInt32(Math.Ceiling(theGraphics.MeasureString(theStyle.HeaderText, HeaderFont).Width));

				return theCellTextWidth + nArbitraryAdjustment;
			}
        }

        /// <summary>
        /// Returns null for an index outside the view, which MoveOrDeleteRows passes on when the
        /// move reaches the view's end.
        /// </summary>
        private DataRow GetRow(int nIndex)
        {
            DataView theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;
            
            if(nIndex >= 0 && nIndex < theView.Count)
                return theView[nIndex].Row;
                
            return null;
        }

        private int GetRowHeight(int nRow)
        {
            if(mRowHeightSetter == null)
                mRowHeightSetter = new RowHeightSetter(this);

            return mRowHeightSetter[nRow];
        }
        
        /// <summary>
        /// The view's rows in display order; empty when there is no table style.
        /// </summary>
        public ArrayList GetRowOrder()
        {
            ArrayList theOrder = new ArrayList();

            if(TableStyles.Count >= 1)
            {
                DataView	theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;

                foreach(DataRowView drv in theView)
                    theOrder.Add(drv.Row);
            }

            return theOrder;
        }

        /// <summary>
        /// nRow has to lie within the view; every Is...Row overload taking an index goes through
        /// here.
        /// </summary>
        private RowType GetRowType(int nRow)
        {
            DataView	theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;
			return (RowType)theView[nRow].Row[ColumnName.RowType];
        }

		/// <summary>
		/// Column selection lives on each LookupGridColumn's Selected flag, apart from the grid's
		/// row selection.
		/// </summary>
		private ArrayList GetSelectedColumnIndices()
        {
            ArrayList theIndices = new ArrayList();
            
            if(TableStyles.Count >= 1)
            {
				int theLength = TableStyles[0].GridColumnStyles.Count;

				for(int i = 0; i < theLength; i++)
				{
					if(((LookupGridColumn)TableStyles[0].GridColumnStyles[i]).Selected)
						theIndices.Add(i);
				}
            }

            return theIndices;
        }
        
        private ArrayList GetSelectedRowIndices()
        {
            ArrayList theIndices = new ArrayList();

			int theLength = ((DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List).Count;

			for(int i = 0; i < theLength; i++)
			{
				if(IsSelected(i))
                    theIndices.Add(i);
			}

            return theIndices;
        }

        /// <summary>
        /// Rows are returned as DataRows rather than indices, so they still name the same rows
        /// after the view reorders them.
        /// </summary>
        private ArrayList GetSelectedRows()
        {
            ArrayList theRows  = new ArrayList();
            DataView	theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;

            int thePosition = 0;

            foreach(DataRowView theDRV in theView)
            {
                if(IsSelected(thePosition++))
                    theRows.Add(theDRV.Row);
            }

            return theRows;
        }

        public int GetTotalColumnWidth()
        {
            return GetTotalColumnWidth(false);
        }

        /// <summary>
        /// With bUnexpandedLastColumn the widened last column counts at its remembered width. For
        /// example, columns of 100 and a last column widened from 150 to 230 sum to 330, or 250
        /// with the flag.
        /// </summary>
        public int GetTotalColumnWidth(bool bUnexpandedLastColumn)
        {
            if(TableStyles.Count < 1 || TableStyles[0].GridColumnStyles.Count < 1)
                return 0;

            int theWidth = 0;
            
            foreach(DataGridColumnStyle gc in TableStyles[0].GridColumnStyles)
            {
                if(bUnexpandedLastColumn && mnLastColumnWidth >= 0 && mLastColumn != null && mLastColumn == gc)
					theWidth += mnLastColumnWidth;
				else
					theWidth += gc.Width;
			}

            return theWidth;
        }

		/// <summary>
		/// Keeps both grids' bars in step whenever this bar is shown or hidden.
		/// </summary>
		private void HorizScrollBar_VisibleChanged(object sender, System.EventArgs e)
		{
			UpdateScrollbars();
		}
		
		/// <summary>
		/// These tests read the row's RowType column; the overloads taking an index go through the
		/// view by GetRowType.
		/// </summary>
		protected bool IsDataRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.Data);
		}
		
		protected bool IsDataRow(int nRow)
		{
			return (GetRowType(nRow) == RowType.Data);
		}

		protected bool IsDefaultNewRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.DefaultNew);
		}
		
		protected bool IsDefaultNewRow(int nRow)
		{
			return (GetRowType(nRow) == RowType.DefaultNew);
		}

        /// <summary>
        /// Check to see if the DataGrid needs the horizontal scrollbar.
        /// </summary>
        private bool IsHorizScrollRequired()
        {
            // The unexpanded width is used, so widening the last column never on its own calls for
            // the bar.
            int theTotalColumnWidth = GetTotalColumnWidth(true);
            if(theTotalColumnWidth == 0)
                return false;
                
            if(RowHeadersVisible)
                theTotalColumnWidth += RowHeaderWidth;
                
            if(VertScrollBar.Visible)
                theTotalColumnWidth += VertScrollBar.Width;
                
            return theTotalColumnWidth > Width;
        }

		protected bool IsInvertibleRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.Invertible);
		}
		
		protected bool IsInvertibleRow(int nRow)
		{
			return (GetRowType(nRow) == RowType.Invertible);
		}
		
		protected bool IsNewRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.New);
		}
		
		protected bool IsNewRow(int nRow)
		{
			return (GetRowType(nRow) == RowType.New);
		}

		protected bool IsUnmatchedRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.Unmatched);
		}
		
		protected bool IsUnmatchedRow(int nRow)
		{
			return (GetRowType(nRow) == RowType.Unmatched);
		}
		
        /// <summary>
        /// Skipped while IgnoreLayout is set, so width changes made by this class do not widen the
        /// column again midway.
        /// </summary>
        private void LookupGrid_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
        {
			if(!IgnoreLayout)
			{
				ExpandLastColumnWidth();
				UpdateScrollbars();
            }
        }

        /// <summary>
        /// Copies this grid's scroll position into the buddy; ScrollToRow sets the buddy's
        /// mbIgnoreScroll, so the buddy's Scroll does not come back here.
        /// </summary>
        protected void LookupGrid_Scroll(object sender, EventArgs e)
        {
			if(!mbIgnoreScroll && mBuddyGrid != null)
			{
				if(VertScrollBar.Value != mBuddyGrid.VertScrollBar.Value)
					mBuddyGrid.ScrollToRow(((LookupGrid)sender).VertScrollBar.Value);
			}
        }

        /// <summary>
        /// Selected rows are cleared when there are any; otherwise every selected column is
        /// cleared; otherwise only the cell under the menu is emptied.
        /// </summary>
        protected void MenuItem_DeleteCellContents(object sender, EventArgs e)
		{
			ArrayList theRows		= GetSelectedRows();

			if(theRows.Count > 0)
			{
				mLookupTable.DeleteContents(theRows);

				// The combobox selection is cleared only when the current row is among those
				// cleared and its column number is a valid one.
				if(IsSelected(CurrentRowIndex) && ColumnCount > 0 && CurrentCell.ColumnNumber >= 0 && CurrentCell.ColumnNumber < ColumnCount)
					((LookupGridColumn)TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber]).ClearComboboxSelection();
			}

			else
			{
				bool theCleaned = false;

				foreach(LookupGridColumn theGridColumn in TableStyles[0].GridColumnStyles)
				{
					if(theGridColumn.Selected)
					{
						mLookupTable.DeleteContents(theGridColumn.MappingName);
						theGridColumn.ClearComboboxSelection();
						theCleaned = true;
					}
				}

				if(!theCleaned && mnContextMenuColumn >= 0 && mnContextMenuRow >= 0)
				{
					DataView					theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;
					LookupGridColumn  theStyle	= (LookupGridColumn)TableStyles[0].GridColumnStyles[mnContextMenuColumn];
					theView[mnContextMenuRow].Row[theStyle.MappingName] = null;
					theStyle.ClearComboboxSelection();
				}
			}
		}
		
		protected void MenuItem_DeleteColumn(object sender, EventArgs e)
		{
			if(mnContextMenuColumn >= 0)
				DeleteColumn(mnContextMenuColumn);
		}

		protected void MenuItem_DeleteColumnContents(object sender, EventArgs e)
		{
			if(mnContextMenuColumn >= 0)
			{
				LookupGridColumn theStyle = (LookupGridColumn)TableStyles[0].GridColumnStyles[mnContextMenuColumn];
				mLookupTable.DeleteContents(theStyle.MappingName);
				theStyle.ClearComboboxSelection();
			}
		}

		protected void MenuItem_DeleteRow(object sender, System.EventArgs e)
		{
			MoveOrDeleteRows(3);
		}

		/// <summary>
		/// Inserts a row at the menu's row; the earlier selection is selected again by DataRow,
		/// since the insert shifts the indices of the rows below it.
		/// </summary>
		protected void MenuItem_InsertRow(object sender, EventArgs e)
		{
            if(mnContextMenuRow >= 0)
            {
				ArrayList           theRowsList = GetSelectedRows();
				
				DataView			theView		= (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;
				DataRow             theRow		= theView[mnContextMenuRow].Row;

                mLookupTable.InsertNewRow(theRow);
				
				if(theRowsList.Count > 0)
				{
					SelectRows(theRowsList);
					SynchronizeSelection();
				}
            }
        }

        /// <summary>
        /// Widens every column, not just the clicked one, to its widest cell text; the next handler
        /// does the same for header text.
        /// </summary>
        protected void MenuItem_MaximizeCells(object sender, EventArgs e)
        {
            if(mnContextMenuColumn >= 0)
				SizeColumnToFit(true);
        }

        protected void MenuItem_MaximizeHeadings(object sender, EventArgs e)
        {
            if(mnContextMenuColumn >= 0)
				SizeColumnToFit(false);
        }

        protected void MenuItem_MoveRowDown(object sender, System.EventArgs e)
		{
			MoveOrDeleteRows(2);
		}

		protected void MenuItem_MoveRowUp(object sender, System.EventArgs e)
		{
			MoveOrDeleteRows(1);
		}

		protected void MenuItem_RangeSyntax(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// Splits the width left of the row headers evenly, dropping the remainder. For example,
		/// width 600, row headers 40 and 4 columns give 140 each.
		/// </summary>
		protected void MenuItem_SizeColumnsEqually(object sender, EventArgs e)
		{
			if(ColumnCount >= 2)
			{
				// The equal widths replace the last column's remembered unexpanded width.
				ResetLastColumnWidth();
				int nWidth = (Width - (RowHeadersVisible ? RowHeaderWidth : 0))/ ColumnCount;

				foreach(DataGridColumnStyle theStyle in TableStyles[0].GridColumnStyles)
					theStyle.Width = nWidth;
			}
		}

		protected void MenuItem_Sort(object sender, System.EventArgs e)
		{
			if(mnContextMenuColumn >= 0)
			{
				DataGridColumnStyle dataGridColumnStyle = TableStyles[0].GridColumnStyles[mnContextMenuColumn];
				Sort(dataGridColumnStyle.MappingName);
			}
		}

        /// <summary>
        /// Builds the new order in one pass; moving forward puts the column after toColumn and
        /// moving back before it. For example, with five columns, 1 to 3 gives 0, 2, 3, 1, 4 and 3
        /// to 1 gives 0, 3, 1, 2, 4.
        /// </summary>
        public void MoveColumn(int fromColumn, int toColumn)
        {
            if(fromColumn != toColumn)
            {
                EndCellEdit(true);
                DataGridTableStyle table    = TableStyles[0];

				ArrayList styles            = new ArrayList();

                for(int i = 0; i < table.GridColumnStyles.Count; i++)
                {
                    if(i != fromColumn && fromColumn < toColumn)
                        styles.Add(table.GridColumnStyles[i]);

                    if(i == toColumn)
                        styles.Add(table.GridColumnStyles[fromColumn]);

                    if(i != fromColumn && fromColumn > toColumn)
                        styles.Add(table.GridColumnStyles[i]);
                }

                table.GridColumnStyles.Clear();
                // The grid's current cell is set to itself after the new order is in place.
                table.GridColumnStyles.AddRange((DataGridColumnStyle[])styles.ToArray(typeof(DataGridColumnStyle)));

                // Mono's grid painted the old order as the edit ended; opening the current cell's
                // editor again, in the column now shown there, repaints it in the new order.
                CurrentCell = CurrentCell;
            }
        }
        
		/// <summary>
		/// Flag 1 moves up, 2 moves down and 3 deletes. The selected data and new rows are used, or
		/// the menu's row whatever its type when none is selected, and only selected rows are
		/// selected again after a move.
		/// </summary>
		protected void MoveOrDeleteRows(int nFlag)
		{
			ArrayList theRows	= GetSelectedRows();
			RemoveNonDataRows(theRows);

            bool theRowsSelected = (theRows.Count > 0);
            
            if(theRows.Count < 1 && mnContextMenuRow >= 0)
            {
                DataView theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;
                theRows.Add(theView[mnContextMenuRow].Row);
            }
            
			if(theRows.Count >= 1)
			{
                if(TableStyles.Count > 0)
                {
                    foreach(LookupGridColumn theStyle in TableStyles[0].GridColumnStyles)
                        theStyle.HideCombobox();
                }
                
				switch(nFlag)
				{
					case 1: // MoveRowUp.
					{
						// For example, rows 3 and 4 give destination 2, GetRow(2) goes to
						// MoveRows, and rows 2 and 3 are then selected.
						int nDestRow = GetIndex((DataRow)theRows[0]) - 1;

						if(nDestRow >= 0)
						{
							DataRow insertAfter	= GetRow(nDestRow);
                            mLookupTable.MoveRows(theRows, insertAfter);

                            if(theRowsSelected)
                            {
                                int nSelectedRow = nDestRow;
                                
                                for(int i = nSelectedRow; i < (nSelectedRow + theRows.Count); i++)
                                    Select(i);
                                
                                SynchronizeSelection();
                            }
						}

						break;
					}
					
					case 2: // MoveRowDown.
					{
						// For example, rows 3 and 4 give 5, then 6 for GetRow, null past the
						// view's end, and rows 5 and 4 are then selected.
						int nDestRow = GetIndex((DataRow)theRows[theRows.Count - 1]) + 1;

                        if(IsDataRow(nDestRow - 1) || IsNewRow(nDestRow - 1))
                        {
							nDestRow++;
							DataRow insertAfter	= GetRow(nDestRow);
                            mLookupTable.MoveRows(theRows, insertAfter);

                            if(theRowsSelected)
                            {
                                int nSelectedRow = (nDestRow - 1);
                                
                                for(int i = nSelectedRow; i > (nSelectedRow - theRows.Count); i--)
                                    Select(i);
                                
                                SynchronizeSelection();
                            }
                        }

						break;
					}

                    // Deleting selects nothing afterwards.
                    case 3: // Delete.
                        mLookupTable.DeleteRows(theRows);
                        break;
				}
			}
		}

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            
            // A click ending a column resize or coming with the context menu is dropped, and the
            // flag is cleared for the next one.
            if(mbResizingCol || mbIgnoreClick)
            {
				mbIgnoreClick = false;
                return;
            }
            
            HitTestInfo theInfo = HitTest(PointToClient(Cursor.Position));

            // A click on a column header selects that column, clearing row and column selection in
            // both grids.
            if(theInfo.Type == HitTestType.ColumnHeader)
                SelectColumn(theInfo.Column, true);
        }

        // Binding the grid again, as Sort and a new entry row do, scrolls it back to its first row.
        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            if(DataSource != null && mBuddyGrid != null)
                ScrollToRow(mBuddyGrid.VertScrollBar.Value);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Clicks of 2 or more leave the drag and resize state alone. A single press starts a
            // row resize, column resize, row drag or column drag that OnMouseUp ends.
            if(e.Clicks <= 1)
            {
                mbResizingRow		= false;
                mnResizingRow		= -1;
                mbResizingCol		= false;
                mbDraggingRow       = false;
                mbDraggingColumn    = false;

                SynchronizeSelection();

                HitTestInfo theInfo = HitTest(new Point(e.X, e.Y));

                if(theInfo.Type == HitTestType.RowResize)
                {
                    mbResizingRow		= true;
                    mnResizingRow		= theInfo.Row;
                }

                else if(theInfo.Type == HitTestType.ColumnResize)
                    mbResizingCol		= true;

                else if(theInfo.Type == HitTestType.RowHeader && e.Button == MouseButtons.Left)
                {
                    ResetColumnSelection();
                    mbDraggingRow = true;
                }

                else if(theInfo.Type == HitTestType.ColumnHeader && e.Button == MouseButtons.Left)
                {
                    ResetColumnSelection();

                    mbDraggingColumn   = true;
                    mnDraggingColumn   = theInfo.Column;
                    
                    // The X offset works out to half the column width, 60 for a 120 pixel column,
                    // so the image sits centred on the cursor; Y is the caption height, 0 when
                    // hidden.
                    mMouseDelta = new Point(e.X - (e.X - GetColumnWidth(theInfo.Column) / 2), ((CaptionVisible == true) ? GetCaptionHeight() : 0));
                    Point pt1   = PointToScreen(new Point(e.X, mMouseDelta.Y));
                    Point pt2   = PointToScreen(new Point(e.X, e.Y));
                    
                    pt2.X -= mMouseDelta.X;
                    pt2.Y = pt1.Y;

                    mDraggingColumnStyle    = GetColumnStyle(theInfo.Column);

                    CreateDisplayDC();

                    mDragImageSize      = new Size(mDraggingColumnStyle.Width, ColumnHeaderHeight - BORDERWIDTH);
                    mDragImage          = new Bitmap(mDraggingColumnStyle.Width, ColumnHeaderHeight);
                    mBufferGraphics     = Graphics.FromImage(mDragImage);
                    mpBufferDC			= mBufferGraphics.GetHdc();
                    
					// The screen pixels under the image's first place are saved before anything is
					// drawn, so OnMouseMove and OnMouseUp can put them back.
					WinGDI.BitBlt(mpBufferDC, 0, 0, mDragImage.Width, mDragImage.Height, mpDisplayDC, pt2.X, pt2.Y, SRCCOPY);

					mDragImagePos		= new Point(pt2.X, pt2.Y);
                }
                
                else if(e.Button == MouseButtons.Left)
                    ResetColumnSelection();
            }
        }
        
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            // During a row drag the growing selection is copied to the buddy on each move.
            if(mbDraggingRow && ((e.Button & MouseButtons.Left) == MouseButtons.Left))
            {
                SynchronizeSelection();
            }

            else if(mbDraggingColumn)
            {
                HitTestInfo theInfo = HitTest(e.X, e.Y);

                // The old spot's pixels go back, the new spot's are saved, and the image is then
                // drawn there; over no column the image stays where it is.
                if(theInfo.Column >= 0)
                {
                    Point thePoint = this.PointToScreen(new Point(e.X, e.Y));
                    thePoint.X -= mMouseDelta.X;
                    thePoint.Y = mDragImagePos.Y;

                    WinGDI.BitBlt(mpDisplayDC, mDragImagePos.X, mDragImagePos.Y, mDragImage.Width, mDragImage.Height, mpBufferDC, 0, 0, SRCCOPY);
                    WinGDI.BitBlt(mpBufferDC, 0, 0, mDragImage.Width, mDragImage.Height, mpDisplayDC, thePoint.X, thePoint.Y, SRCCOPY);

                    mDragImagePos = new Point(thePoint.X, thePoint.Y);
                    DrawDragImage(mDisplayGraphics, thePoint.X, thePoint.Y, true);
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
			base.OnMouseUp(e);

            if(mbResizingRow)
            {
                HitTest(new Point(e.X, e.Y));

                if(mBuddyGrid != null)
                {
                    // The resized row's new height goes to the same row index in the buddy.
                    int nRowHeight = GetRowHeight(mnResizingRow);
                    mBuddyGrid.SetRowHeight(mnResizingRow, nRowHeight);
                }

                mbResizingRow		= false;
                mnResizingRow		= -1;
            }

            if(mbDraggingRow && ((e.Button & MouseButtons.Left) == MouseButtons.Left))
            {
                SynchronizeSelection();
            }

            if(mbDraggingColumn && ((e.Button & MouseButtons.Left) == MouseButtons.Left))
            {
                HitTestInfo theInfo = HitTest(e.X, e.Y);

                // The saved pixels go back before the move, so no image is left on screen.
                WinGDI.BitBlt(mpDisplayDC, mDragImagePos.X, mDragImagePos.Y, mDragImage.Width, mDragImage.Height, mpBufferDC, 0, 0, SRCCOPY);

                if(theInfo.Column >= 0 && mnDraggingColumn != theInfo.Column)
                    MoveColumn(mnDraggingColumn, theInfo.Column);

                mDraggingColumnStyle = null;

                DisposeDisplayDC();
                DisposeBufferDC();
            }
            
            // All drag and resize flags clear on any button's release.
            mbDraggingRow       = false;
            mbDraggingColumn    = false;
            mnDraggingColumn    = -1;
            mbResizingCol       = false;
        }

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keys)
        {
			// Delete is handled on a plain key down, or a system key down with Alt held; with no
			// row selected it goes on to the base grid.
			if((keys & Keys.KeyCode) == Keys.Delete)
			{
				if(msg.Msg == WM_KEYDOWN || (msg.Msg == WM_SYSKEYDOWN && Control.ModifierKeys == Keys.Alt))
				{
					// If the user hits the DEL key, then we need to ensure that
					// the "Default" row is not selected.
					DeselectDefaultRows();

					// The selected rows go as Delete row deletes them; Mono's grid removes them one
					// index after another, so each later index points past its row.
					DataRow theFirstRow = GetFirstSelectedRow();
					if(theFirstRow != null)
					{
						// Mono's grids repaint as a row above the current one goes, before they drop
						// it, so the current row moves up to the first row that goes.
						((CurrencyManager)this.BindingContext[DataSource, DataMember]).Position = GetIndex(theFirstRow);
						MoveOrDeleteRows(3);
						// Returning true keeps the base grid from deleting rows as well.
						return true;
					}
				}
			}

			else if((keys & Keys.KeyCode) == Keys.Tab)
			{
				// Needs a buddy and at least one column here; the move goes to the same row in the
				// buddy's first column.
				if(mBuddyGrid != null && TableStyles.Count > 0 && TableStyles[0].GridColumnStyles.Count > 0)
				{
					// If the user is on the last column, then hitting tab
					// should take him to the first column of the "buddy" grid.
					if(CurrentCell.ColumnNumber == (TableStyles[0].GridColumnStyles.Count - 1) && mBuddyGrid.ColumnCount > 0)
					{
						// The buddy takes the focus first, or its focus leaves the cell's editor.
						mBuddyGrid.Focus();
						mBuddyGrid.SetCurrentCell(CurrentCell.RowNumber, 0);
						return true;
					}
				}
			}

			return base.ProcessCmdKey(ref msg, keys);
        }

        // Mono hands the Tab key's character to the cell editor that the key has just left; taken
        // as typing, it would write that editor's old text over the next row edited in its column.
        protected override bool ProcessKeyPreview(ref System.Windows.Forms.Message m)
        {
			if(m.Msg == WM_CHAR && (int)m.WParam == (int)Keys.Tab)
				return true;

			return base.ProcessKeyPreview(ref m);
        }

		/// <summary>
		/// Keeps only data rows and new rows; the index steps back after each removal so the row
		/// that slid into place is checked too.
		/// </summary>
		protected void RemoveNonDataRows(ArrayList rows)
		{
			for(int i = 0; i < rows.Count; i++)
			{
				DataRow theRow = (DataRow)rows[i];

				if(!IsDataRow(theRow) && !IsNewRow(theRow))
					rows.RemoveAt(i--);
			}
		}
        
        private void ResetColumnSelection()
        {
            ResetColumnSelection(true);
        }
        
        /// <summary>
        /// The buddy is called with false, so the two grids do not call each other back and forth.
        /// </summary>
        private void ResetColumnSelection(bool bResetInBuddy)
        {
            if(TableStyles.Count >= 1)
            {
                foreach(LookupGridColumn theStyle in TableStyles[0].GridColumnStyles)
                    theStyle.Selected = false;

                if(bResetInBuddy && mBuddyGrid != null)
                    mBuddyGrid.ResetColumnSelection(false);

				Invalidate();
            }
        }
        
        /// <summary>
        /// Puts the last column's unexpanded width back, with layout ignored so it is not widened
        /// again at once, and forgets the remembered width.
        /// </summary>
        private void ResetLastColumnWidth()
        {
			if(mnLastColumnWidth >= 0 && mLastColumn != null)
			{
				IgnoreLayout = true;

				mLastColumn.Width   = mnLastColumnWidth;

				IgnoreLayout = false;
			}

			mLastColumn			= null;
			mnLastColumnWidth	= -1;
        }
        
        /// <summary>
        /// Clears column selection in both grids and row selection in both.
        /// </summary>
        private void ResetRowAndColumnSelection()
        {
            ResetColumnSelection();
            ResetSelection();
            
            if(mBuddyGrid != null)
                mBuddyGrid.ResetSelection();
        }

        // Mono's grid scrolls a row below the rows it shows only into the row shown in part at
        // their foot, so both grids scroll on here until the row is shown whole.
        public void ScrollRowIntoView(int theRow)
        {
            // For example, with 10 rows visible, row 15 gives a first row of 7, so both grids
            // scroll when the bar stands below 7.
            int nFirstRow = theRow + 2 - VisibleRowCount;
            if(VertScrollBar.Value < nFirstRow)
            {
                ScrollToRow(nFirstRow);
                if(mBuddyGrid != null)
                    mBuddyGrid.ScrollToRow(nFirstRow);
            }
        }

        public void ScrollToRow(int theRow)
        {
            // An unbound grid does nothing; mbIgnoreScroll stays set while the rows move, so the
            // move is not passed back to the buddy.
            if(DataSource != null)
            {
				mbIgnoreScroll = true;
				GridVScrolled(this, new System.Windows.Forms.ScrollEventArgs(System.Windows.Forms.ScrollEventType.LargeIncrement, theRow));
				// Mono's handler leaves the scroll bar where it was.
				VertScrollBar.Value = theRow;
				mbIgnoreScroll = false;
            }
        }
        
        /// <summary>
        /// Clears every row and column selection in both grids, then selects the column when
        /// nColIndex is 0 or more and bSelect is true.
        /// </summary>
        private void SelectColumn(int nColIndex, bool bSelect)
        {
            if(TableStyles.Count >= 1)
            {
                // If we're selecting a column, then we need to unselect all
                // of the rows...
                ResetRowAndColumnSelection();
                
                if(nColIndex >= 0 & bSelect)
                    ((LookupGridColumn)TableStyles[0].GridColumnStyles[nColIndex]).Selected = bSelect;

				Invalidate();
            }
        }

        /// <summary>
        /// Selects each row that the view holds and skips the rest; the overload below does the
        /// same for an ArrayList.
        /// </summary>
        public void SelectRows(DataRow[] rows)
        {
            foreach(DataRow theRow in rows)
            {
                int nRowIndex = GetIndex(theRow);
                
                if(nRowIndex >= 0)
                    Select(nRowIndex);
            }
        }

        public void SelectRows(ArrayList rows)
        {
            foreach(DataRow theRow in rows)
            {
                int theIndex = GetIndex(theRow);

                if(theIndex >= 0)
                    Select(theIndex);
            }
        }
        
        /// <summary>
        /// Each entry sets the column at its position; an empty entry leaves that column as it is,
        /// extra entries are ignored, and a non-numeric entry throws FormatException. For example,
        /// "80,,100" sets the first and third columns.
        /// </summary>
        public void SetColumnWidths(string sWidths)
        {
            if(TableStyles.Count >= 1 && sWidths.Length >= 1)
            {
                // The restored widths replace the last column's remembered unexpanded width.
                ResetLastColumnWidth();
                string[] theWidths = sWidths.Split(',');

                int i = 0;

                foreach(DataGridColumnStyle dataGridColumnStyle in TableStyles[0].GridColumnStyles)
                {
                    if(i >= theWidths.Length)
                        return;

                    string theWidth = theWidths[i++];
                    
                    if(theWidth.Length >= 1)
                        dataGridColumnStyle.Width = Convert.ToInt32(theWidth);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException when the row is not in the view or the column is not shown.
        /// </summary>
        public void SetCurrentCell(DataRow dr, LookupColumn dc)
        {
            int nRow = GetIndex(dr);
            int nCol = GetIndex(dc);

            if(nRow < 0 || nCol < 0)
                throw new ArgumentException("Invalid row or column");

            CurrentCell = new DataGridCell(nRow, nCol);
        }

        public void SetCurrentCell(int nRow, int nCol)
        {
			// A column past the last is ignored; the row is passed on unchecked.
			if(nCol < ColumnCount)
				CurrentCell = new DataGridCell(nRow, nCol);
        }

        public void SetInvertibleRowHeight()
        {
            SetInvertibleRowHeight(true);
        }
        
        private void SetInvertibleRowHeight(bool bSetInBuddy)
        {
        }

        /// <summary>
        /// Sets a row's height, creating the RowHeightSetter on first use.
        /// </summary>
        private void SetRowHeight(int nRow, int nRowHeight)
        {
            if(mRowHeightSetter == null)
                mRowHeightSetter = new RowHeightSetter(this);

            mRowHeightSetter[nRow] = nRowHeight;
        }
        
        protected void SizeColumnToFit(bool bCellText)
		{
			for(int i = 0; i < TableStyles[0].GridColumnStyles.Count; i++)
				SizeColumnToFit(i, bCellText);
		}
		
		/// <summary>
		/// Sets the column to GetMaximumWidth for cell text or header text.
		/// </summary>
		protected void SizeColumnToFit(int nColIndex, bool bCellText)
		{
			TableStyles[0].GridColumnStyles[nColIndex].Width = GetMaximumWidth(nColIndex, bCellText);
		}
		
		private void Sort(string sSortColumn)
		{
			if(sSortColumn.Length >= 0)
			{
				// The same column sorts the other way each time; a different column starts
				// ascending. For example, sorting A twice gives ascending then descending, and B
				// after that gives ascending.
				bool bAscending = true;

				if(msSortColumn != null && msSortColumn == sSortColumn)
					bAscending = !mbSortAscending;

				// The grid is unbound while the table sorts and bound again afterwards.
				DataSource = null;
				mLookupTable.Sort(sSortColumn, bAscending);
				DataSource = mLookupTable;

				msSortColumn = sSortColumn;
				mbSortAscending = bAscending;
			}
        }

		/// <summary>
		/// The buddy's selection is replaced by this grid's, index by index, so it matches row for
		/// row only where both grids list the same rows in the same order.
		/// </summary>
		private void SynchronizeSelection()
		{
			if(mBuddyGrid != null)
			{
				mBuddyGrid.ResetSelection();

				CurrencyManager theCM = (CurrencyManager)this.BindingContext[DataSource, DataMember];

				for(int i = 0; i < theCM.Count; i++)
				{
					if(IsSelected(i))
						mBuddyGrid.Select(i);
				}
			}
		}

        /// <summary>
        /// Reuses the existing table style or makes one from the grid's appearance, and adds grid
        /// columns for visible lookup columns not yet shown; none are removed here.
        /// </summary>
        public void UpdateColumns()
        {
			bool bNewTableStyle = false;
			DataGridTableStyle theTableStyle = null;

			if(TableStyles.Count > 0)
			{
				theTableStyle = TableStyles[0];
			}

			else
			{
				TableStyles.Clear();
				theTableStyle = CreateTableStyle();
				bNewTableStyle = true;
			}

			foreach(LookupColumn theLC in mLookupTable.LookupColumns)
			{
				if(theLC.Visible)
				{
					// Together the two tests keep a column only when its IsOutputColumn equals
					// Output.
					if(!mbOutput || theLC.LookupColumnDescriptor.IsOutputColumn)
					{
						if(mbOutput || !theLC.LookupColumnDescriptor.IsOutputColumn)
						{
							if(!theTableStyle.GridColumnStyles.Contains(theLC.ColumnName))
							{
								LookupGridColumn theColumn  = new LookupGridColumn(theLC);

								theColumn.HeaderText        = theLC.ColumnDisplayName;
								theColumn.MappingName       = theLC.ColumnName;
								theColumn.NullText          = "";

								theTableStyle.GridColumnStyles.Add(theColumn);
							}
						}
					}
				}
			}

			// A table style binds its columns when it is added, so one in use is added again
			// to bind the new columns.
			if(!bNewTableStyle)
				TableStyles.Remove(theTableStyle);
			TableStyles.Add(theTableStyle);

			SetInvertibleRowHeight();
        }
        
        private void UpdateScrollbars()
        {
			// Both bars are shown when either grid's columns, at unexpanded width, are wider than
			// that grid, and both hidden otherwise; without a buddy nothing changes.
			if(mBuddyGrid != null)
			{
				if(!mbUpdatingScrollbars)
				{
					// Showing or hiding a bar raises VisibleChanged, which calls back in here; the
					// flag keeps this grid from entering again meanwhile.
					mbUpdatingScrollbars = true;

					if(IsHorizScrollRequired() || mBuddyGrid.IsHorizScrollRequired())
					{
						HorizScrollBarVisible			= true;
						mBuddyGrid.HorizScrollBarVisible	= true;
					}

					else
					{
						HorizScrollBarVisible			= false;
						mBuddyGrid.HorizScrollBarVisible	= false;
					}

					// The guard is lifted once both bars are shown or hidden.
					mbUpdatingScrollbars = false;
				}
			}
		}

        public LookupGrid BuddyGrid
        {
			get { return mBuddyGrid; }
			set { mBuddyGrid = value; }
        }

        public int ColumnCount
        {
			// Columns of the first table style, 0 without one.
			get { return (TableStyles.Count >= 1 ? TableStyles[0].GridColumnStyles.Count : 0); }
        }

        public int ColumnHeaderHeight
        {
			get
			{
				// Measures the control's Name in HeaderFont and adds ColumnHeaderHeightOffset, so
				// it follows the header font's size; it needs the window handle.
				using(Graphics theGraphics = Graphics.FromHwnd(Handle))
					return theGraphics.MeasureString(Name, HeaderFont).ToSize().Height + ColumnHeaderHeightOffset;
			}
        }

        public bool ContextMenuShown
        {
			// True from the context menu's popup until it closes.
			get { return mbContextMenuShown; }
        }

		public bool HorizScrollBarVisible
		{
			get { return HorizScrollBar.Visible; }

			set
			{
				// Showing places the bar at the foot, above the border, and as wide as the client
				// area less the vertical bar and border. For example, client 400 by 300, bar
				// height 17 and a 17 pixel vertical bar give (0, 281) and 381 by 17.
				if(value != HorizScrollBar.Visible)
				{
					if(value == true)
					{
                        int scrollBarHeight     = HorizScrollBar.Height;

                        HorizScrollBar.Location = new System.Drawing.Point(0, (ClientRectangle.Height - scrollBarHeight - BORDERWIDTH));

                        int nVertScrollBarWidth = 0;

                        if(VertScrollBar.Visible)
                            nVertScrollBarWidth = VertScrollBar.Width;

                        HorizScrollBar.Size = new System.Drawing.Size((ClientRectangle.Width - nVertScrollBarWidth - BORDERWIDTH), scrollBarHeight);
						HorizScrollBar.Show();
					}
					else
						HorizScrollBar.Hide();
				}
			}
		}

        public bool IgnoreLayout
        {
            get { return (mnIgnoreLayout > 0); }

            set
            {
                // Each true adds one request and each false drops one, never below zero; for
                // example, true twice then false once still ignores layout.
                mnIgnoreLayout += (value == true ? 1 : -1);

                if(mnIgnoreLayout < 0)
                    mnIgnoreLayout = 0;
            }
        }
        
        public bool IgnoreScroll
        {
            get { return mbIgnoreScroll; }
            set { mbIgnoreScroll = value; }
        }
        
        public DataGridColumnStyle LastColumnStyle
        {
			// The last grid column of the first table style, null without one.
			get { return ((TableStyles.Count < 1 || TableStyles[0].GridColumnStyles.Count < 1) ? null : TableStyles[0].GridColumnStyles[TableStyles[0].GridColumnStyles.Count - 1]); }
        }

		public LookupTable LookupTable
		{
			get { return mLookupTable; }
			set
			{
				// The columns are built before the grid is bound, so the table style is in place
				// when binding starts; a null table just clears the field.
				mLookupTable = value;

				if(mLookupTable != null)
				{
					UpdateColumns();

					DataSource		= value;

					DataView	theView = (DataView)((CurrencyManager)this.BindingContext[DataSource, DataMember]).List;
					// The grid shows no entry row of its own, and rows are listed by RowWeight.
					theView.AllowNew= false;
					theView.Sort	= String.Format("{0}", ColumnName.RowWeight);
					// Mono's grid repaints no row that only moves in the view, as rows do when
					// inserted, moved or sorted, so the grid is repainted on every change.
					theView.ListChanged += delegate { Invalidate(); };

					SetInvertibleRowHeight();
				}
			}
		}

		/// <summary>
		/// Read by UpdateColumns, so it is set before LookupTable for the column filter to apply
		/// when the grid is bound.
		/// </summary>
		public bool Output
		{
			get { return mbOutput; }
			set { mbOutput = value; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the component container is disposed here; the base grid disposes the rest.
			if(disposing == true && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
	}
}
