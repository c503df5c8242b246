/*
 * Extends the WinForms DataGrid to show a TagLookupTable through a single table style, holding
 * either the table's output columns or its other ones, as Output chooses. A second grid can be set
 * as BuddyGrid, and many actions are copied onto it by row index: row selection, vertical
 * scrolling, row heights, horizontal scroll bar visibility, ending cell edits and Tab moves. Both
 * grids must therefore list the same rows in the same order. A context menu, rebuilt at each popup
 * from the clicked cell or header, runs row and column commands on the table and then restores the
 * selection. Column headers can be dragged to reorder columns. The last column is widened to fill
 * the control, and its unexpanded width is kept for GetColumnWidths.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security;
using System.Windows.Forms;
using BeltaRex.Properties;

namespace BeltaRex
{
    class TagLookupGrid : DataGrid
    {
        #region Member variables
        /// <summary>
        /// Pixels of the control's border: taken off the drag image's height and off the horizontal
        /// scroll bar's position and size.
        /// </summary>
        private const int BORDERWIDTH = 2;
        /// <summary>
        /// Padding added to the measured caption text height in GetCaptionHeight.
        /// </summary>
        private const int CaptionHeightOffset = 6;
        private const int ColumnHeaderHeightOffset = 8;
        /// <summary>
        /// Set by the context menu's Popup and cleared by its Collapse; read through
        /// ContextMenuShown.
        /// </summary>
        private bool mbContextMenuShown = false;
        private bool mbDraggingColumn = false;
        private bool mbDraggingRow = false;
        /// <summary>
        /// Set when the context menu pops up, so that OnClick skips the click that comes with it,
        /// and cleared by that next OnClick.
        /// </summary>
        private bool mbIgnoreClick = false;
        /// <summary>
        /// Raised by ScrollToRow while it scrolls this grid for the buddy, so that
        /// LookupGrid_Scroll does not scroll the buddy back in turn.
        /// </summary>
        private bool mbIgnoreScroll = false;
        /// <summary>
        /// Chooses which lookup columns UpdateColumns adds, and lets Delete column and Clear cell
        /// contents follow output-grid rules in ContextMenu_Popup.
        /// </summary>
        private bool mbOutput = false;
        private bool mbResizingCol = false;
        private bool mbResizingRow = false;
        private bool mbSortAscending = true;
        /// <summary>
        /// Re-entry guard for UpdateScrollbars: showing or hiding a scroll bar raises
        /// VisibleChanged, whose handler calls UpdateScrollbars again.
        /// </summary>
        private bool mbUpdatingScrollbars = false;
        /// <summary>
        /// Column and row under the cursor when the context menu last popped up, or -1 when it was
        /// over neither. The menu item handlers act on these.
        /// </summary>
        private int mnContextMenuColumn = -1;
        private int mnContextMenuRow = -1;
        /// <summary>
        /// Column index where the current header drag began, or -1 when no drag is running.
        /// </summary>
        private int mnDraggingColumn = -1;
        /// <summary>
        /// Nesting counter behind IgnoreLayout. Each true adds one and each false takes one away,
        /// so layout handling only resumes once every nested true has been matched.
        /// </summary>
        private int mnIgnoreLayout = 0;
        /// <summary>
        /// Width the last column had before ExpandLastColumnWidth stretched it, or -1 when it has
        /// not been stretched. mLastColumn holds the column it belongs to.
        /// </summary>
        private int mnLastColumnWidth = -1;
        private int mnResizingRow = -1;
        /// <summary>
        /// Device contexts for a header drag. The buffer one belongs to mDragImage and holds the
        /// screen pixels under the drag image; the display one draws straight onto the screen. Both
        /// exist only from OnMouseDown on a header until OnMouseUp.
        /// </summary>
        private IntPtr mpBufferDC;
        private IntPtr mpDisplayDC;
        private MenuItem[] mCellMenuItems;
        private MenuItem[] mColumnHeaderMenuItems;
        private MenuItem mMenuItemClearCellContents;
        private MenuItem mMenuItemDeleteColumn;
        private MenuItem mMenuItemDeleteRow;
        private MenuItem mMenuItemInsertRow;
        private MenuItem mMenuItemMoveRowDown;
        private MenuItem mMenuItemMoveRowUp;
        private MenuItem mMenuItemSizeColumnsEqually;
        private Bitmap mDragImage = null;
        private ContextMenu mContextMenu;
        private DataGridColumnStyle mLastColumn = null;
        private Graphics mBufferGraphics = null;
        private Graphics mDisplayGraphics = null;
        private Point mDragImagePos;
        /// <summary>
        /// X is half the dragged column's width, which centres the drag image on the cursor. Y is
        /// the caption height, or 0 when the caption is hidden.
        /// </summary>
        private Point mMouseDelta;
        /// <summary>
        /// Created on first use by GetRowHeight or SetRowHeight.
        /// </summary>
        private RowHeightSetter mRowHeightSetter;
        private Size mDragImageSize;
        /// <summary>
        /// The paired grid that selection, scrolling, row heights and scroll bar visibility are
        /// copied to. Null when the grid stands alone.
        /// </summary>
        private TagLookupGrid mBuddyGrid = null;
        private TagLookupTable mLookupTable = null;
        private DataGridColumnStyle mDraggingColumnStyle = null;
        private static int mnInvertibleRowHeight = new CheckBox().Height + 1;
        /// <summary>
        /// Column last sorted through Sort, with mbSortAscending as its direction. A second sort on
        /// the same column flips the direction.
        /// </summary>
        private string msSortColumn = "";
        /// <summary>
        /// Standard Win32 message numbers for a key press, a typed character and a key press with
        /// Alt, as compared with Message.Msg.
        /// </summary>
        private const int WM_KEYDOWN = 256;
        private const int WM_CHAR = 258;
        private const int WM_SYSKEYDOWN = 260;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Wires the layout, scroll and scroll bar events that keep the last column's width and the
        /// buddy grid in step, and sets up the context menu. Its items are made once in
        /// CreateMenuItems and added afresh at each popup.
        /// </summary>
        public TagLookupGrid()
        {
            // This call is required by the Windows.Forms Designer.
            this.InitializeComponent();
            // Rows are sorted through the column menu only, as the table style says.
            this.AllowSorting = false;

            // Either grid's horizontal bar appearing or going re-runs the rule that both grids
            // show it if either one needs it.
            this.HorizScrollBar.VisibleChanged += new EventHandler(HorizScrollBar_VisibleChanged);
            this.Layout += new LayoutEventHandler(LookupGrid_Layout);
            this.Scroll += new EventHandler(LookupGrid_Scroll);
            // Mono's grid raises no Scroll; whether keys, the wheel or the bar move its rows, its
            // scroll bar's value follows them. An unbound grid has no rows to pass on.
            this.VertScrollBar.ValueChanged += delegate { if (base.DataSource != null) this.OnScroll(EventArgs.Empty); };

            // Create Context menu
            this.mContextMenu = new ContextMenu();

            // Popup fills the menu for whatever lies under the cursor. Collapse only clears the
            // shown flag, so the stored row and column stay valid for the item handlers that run
            // after it.
            this.mContextMenu.Popup += new EventHandler(this.ContextMenu_Popup);
            this.mContextMenu.Collapse += delegate { this.mbContextMenuShown = false; };
            this.ContextMenu = this.mContextMenu;

            // Create Menu objects
            this.CreateMenuItems();
        }
        #endregion

        /// <summary>
        /// True only when the row under the context menu is a data row or a new row. Clicks outside
        /// the rows leave -1, which gives false.
        /// </summary>
        protected bool CanInsertRow()
        {

            if (this.mnContextMenuRow < 0)
            {
                return false;
            }

            return this.IsDataRow(this.mnContextMenuRow) || this.IsNewRow(this.mnContextMenuRow);
        }

        /// <summary>
        /// nFlag 1 asks about moving up and 2 about moving down; any other value gives false. The
        /// selection is trimmed to data and new rows first. Without such rows, the row under the
        /// context menu stands in for them.
        /// </summary>
        protected bool CanMoveRows(int nFlag)
        {
            int nRow;
            ArrayList arraySelected = this.GetSelectedRows();
            this.RemoveNonDataRows(arraySelected);
            if (nFlag == 1)
            {
                int nIndex;
                if (arraySelected.Count > 0)
                {
                    // Moving up depends on the topmost selected row. For example, a selection at
                    // indices 0 and 1 gives 0 - 1 = -1, so it cannot move.
                    nIndex = this.GetIndex((DataRow)arraySelected[0]);
                }
                else
                {
                    nIndex = this.mnContextMenuRow;
                }
                if (nIndex < 0)
                {
                    return false;
                }

                if (!this.IsDataRow(nIndex))
                {
                    if (!this.IsNewRow(nIndex))
                    {
                        return false;
                    }
                }

                // If we can move the selected row/rows upward
                nIndex--;
                return nIndex >= 0;
            }
            else
            {
                if (nFlag != 2)
                {
                    return false;
                }
                else
                {
                    if (arraySelected.Count > 0)
                    {
                        // Moving down depends on the bottommost selected row. The row below it
                        // must itself be a data row or a new row. With rows at 3 and 4 selected,
                        // row 5 decides.
                        nRow = this.GetIndex((DataRow)arraySelected[arraySelected.Count - 1]);
                    }
                    else
                    {
                        nRow = this.mnContextMenuRow;
                    }
                    if (nRow < 0)
                    {
                        return false;
                    }
                    else
                    {
                        if (!this.IsDataRow(nRow))
                        {
                            if (!this.IsNewRow(nRow))
                            {
                                return false;
                            }
                        }

                        // If we can move the selected row/rows down
                        nRow++;
                        return this.IsDataRow(nRow) || this.IsNewRow(nRow);
                    }
                }
            }
        }

        /// <summary>
        /// The menu's items are cleared and the stored row and column reset at every popup, so
        /// nothing carries over from an earlier click. mbIgnoreClick swallows the click that
        /// follows.
        /// </summary>
        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            this.mbContextMenuShown = true;
            this.mContextMenu.MenuItems.Clear();
            this.mnContextMenuRow = -1;
            this.mnContextMenuColumn = -1;
            this.mbIgnoreClick = true;

            DataGrid.HitTestInfo info = this.HitTest(this.PointToClient(Cursor.Position));
            // Every command of both menus changes cells, rows or columns.
            this.EndCellEdit(true);
            // A header gets the column menu. For a header hit the stored row is whatever HitTest
            // gives for it, and only the column is used by the column commands.
            if (info.Type == DataGrid.HitTestType.ColumnHeader)
            {
                this.mnContextMenuRow = info.Row;
                this.mnContextMenuColumn = info.Column;

                if (this.mbOutput)
                {
                    // In an output grid, Delete column is offered only while more than one output
                    // column is left.
                    this.mMenuItemDeleteColumn.Enabled = this.mLookupTable.GetOutputColumnCount() > 1;
                }

                // Sizing columns equally only makes sense with two or more columns.
                this.mMenuItemSizeColumnsEqually.Enabled = this.ColumnCount > 1;

                this.mContextMenu.MenuItems.AddRange(this.mColumnHeaderMenuItems);
            }
            else
            {
                if (info.Type == DataGrid.HitTestType.Cell || info.Type == DataGrid.HitTestType.RowHeader)
                {
                    this.mnContextMenuRow = info.Row;
                    this.mnContextMenuColumn = info.Column;

                    bool bClearCell = false;
                    bool bDeleteRow = false;
                    ArrayList selectedRows = this.GetSelectedRowIndices();

                    // With rows selected, each flag turns on if any one selected row allows it.
                    // For example, a selection of a data row and the default new row enables both
                    // Clear and Delete because of the data row.
                    if (selectedRows.Count > 0)
                    {
                        // If anything other than the DefaultNew row or Invertible row is selected, 
                        // enable the Delete or Clear cells menu items
                        foreach (int nRow in selectedRows)
                        {
                            bool bDefaultNewRow = this.IsDefaultNewRow(nRow);
                            bool bUnmatchedRow = this.IsUnmatchedRow(nRow);
                            bool bInvertibleRow = this.IsInvertibleRow(nRow);
                            if ((!bDefaultNewRow) && (!bInvertibleRow))
                            {
                                bClearCell = true;
                            }
                            if ((!bDefaultNewRow) && (!bUnmatchedRow) && (!bInvertibleRow))
                            {
                                bDeleteRow = true;
                            }
                        }
                    }
                    else
                    {
                        // With whole columns selected and no rows, Clear and Delete both stay off
                        // here. The column commands cover that case.
                        ArrayList selectedColumns = this.GetSelectedColumnIndices();
                        if (selectedColumns.Count < 1)
                        {
                            bool bDefaultNewRow = this.IsDefaultNewRow(info.Row);
                            bool bUnmatchedRow = this.IsUnmatchedRow(info.Row);
                            bool bInvertibleRow = this.IsInvertibleRow(info.Row);
                            if ((!bDefaultNewRow) && (!bInvertibleRow))
                            {
                                // A lone unmatched row can be cleared only in an output grid; it
                                // is never deleted.
                                if (this.mbOutput || (!bUnmatchedRow))
                                {
                                    bClearCell = true;
                                }
                            }
                            if ((!bDefaultNewRow) && (!bUnmatchedRow) && (!bInvertibleRow))
                            {
                                bDeleteRow = true;
                            }
                        }
                    }

                    this.mMenuItemDeleteRow.Enabled = bDeleteRow;
                    this.mMenuItemInsertRow.Enabled = this.CanInsertRow();
                    this.mMenuItemMoveRowUp.Enabled = this.CanMoveRows(1);
                    this.mMenuItemMoveRowDown.Enabled = this.CanMoveRows(2);
                    this.mMenuItemClearCellContents.Enabled = bClearCell;

                    this.mContextMenu.MenuItems.AddRange(this.mCellMenuItems);
                }
            }
        }

        /// <summary>
        /// Opens a device context for the whole display and wraps it in a Graphics, so that the
        /// drag image can be drawn anywhere on screen. Released by DisposeDisplayDC.
        /// </summary>
        private void CreateDisplayDC()
        {
            this.mpDisplayDC = WinGDI.CreateDC("DISPLAY", null, null, IntPtr.Zero);
            this.mDisplayGraphics = Graphics.FromHdc(this.mpDisplayDC);
        }

        /// <summary>
        /// Items whose Enabled state changes per popup are kept in fields. ContextMenu_Popup
        /// toggles them and then adds the shared arrays, so every popup reuses the same MenuItem
        /// objects.
        /// </summary>
        private void CreateMenuItems()
        {
            this.mMenuItemDeleteColumn = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemDeleteColumn, new EventHandler(this.MenuItem_DeleteColumn));
            this.mMenuItemSizeColumnsEqually = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemSizeColumnsEqually, new EventHandler(this.MenuItem_SizeColumnsEqually));

            this.mColumnHeaderMenuItems = new MenuItem[] {
                new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemSort, new EventHandler(this.MenuItem_Sort)), 
                new MenuItem("-"), 
                new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemMaximizeHeadings, new EventHandler(this.MenuItem_MaximizeHeadings)), 
                new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemMaximizeCells, new EventHandler(this.MenuItem_MaximizeCells)), 
                this.mMenuItemSizeColumnsEqually, 
                new MenuItem("-"), 
                this.mMenuItemDeleteColumn, 
                new MenuItem("-"), 
                new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemDeleteColumnContents, new EventHandler(this.MenuItem_DeleteColumnContents))
            };

            this.mMenuItemDeleteRow = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemDeleteRow, new EventHandler(this.MenuItem_DeleteRow));
            this.mMenuItemClearCellContents = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemDeleteCellContents, new EventHandler(this.MenuItem_DeleteCellContents));
            this.mMenuItemInsertRow = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemInsertRow, new EventHandler(this.MenuItem_InsertRow));
            this.mMenuItemMoveRowUp = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemMoveRowUp, new EventHandler(this.MenuItem_MoveRowUp));
            this.mMenuItemMoveRowDown = new MenuItem(BeltaRex.Properties.BeltaRex.MenuItemMoveRowDown, new EventHandler(this.MenuItem_MoveRowDown));

            this.mCellMenuItems = new MenuItem[] {
                this.mMenuItemInsertRow, 
                this.mMenuItemDeleteRow, 
                this.mMenuItemClearCellContents, 
                new MenuItem("-"), 
                this.mMenuItemMoveRowUp, 
                this.mMenuItemMoveRowDown 
            };
        }

        /// <summary>
        /// Copies the grid's own colours, fonts and sizes into a new table style, so that columns
        /// added through it look the same as the grid. Sorting stays off here too.
        /// </summary>
        private DataGridTableStyle CreateTableStyle()
        {
            return new DataGridTableStyle
            {
                AllowSorting = false,
                AlternatingBackColor = AlternatingBackColor,
                BackColor = BackColor,
                ColumnHeadersVisible = ColumnHeadersVisible,
                ForeColor = ForeColor,
                GridLineColor = GridLineColor,
                GridLineStyle = GridLineStyle,
                HeaderBackColor = HeaderBackColor,
                HeaderFont = HeaderFont,
                HeaderForeColor = HeaderForeColor,
                LinkColor = LinkColor,
                PreferredColumnWidth = PreferredColumnWidth,
                PreferredRowHeight = PreferredRowHeight,
                ReadOnly = ReadOnly,
                RowHeadersVisible = RowHeadersVisible,
                RowHeaderWidth = RowHeaderWidth,
                SelectionBackColor = SelectionBackColor,
                SelectionForeColor = SelectionForeColor
            };
        }

        /// <summary>
        /// Order matters here. The last column's stretch is undone first, because the deleted
        /// column may be the stretched one. Layout handling is held off while the table and the
        /// styles change. After that, the new last column is stretched again.
        /// </summary>
        protected void DeleteColumn(int nCol)
        {
            if (nCol >= 0)
            {
                this.ResetLastColumnWidth();
                this.IgnoreLayout = true;
                DataGridTableStyle tableStyle = this.TableStyles[0];
                TagLookupGridColumn myStyle = (TagLookupGridColumn)tableStyle.GridColumnStyles[nCol];
                myStyle.Reset();
                DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
                // The view's sort is cleared while the table drops the column, then set back to
                // RowWeight, the order these grids show rows in.
                dv.Sort = "";
                this.mLookupTable.DeleteColumn(myStyle.MappingName);
                dv.Sort = string.Format("{0}", ColumnName.RowWeight);
                // The view's reset opens the current cell's editor again, and Mono's grid keeps the
                // current cell's column number: the current cell moves to the first column, which
                // stays in range, with no editor left open.
                this.EndCellEdit(false);
                this.CurrentCell = new DataGridCell(CurrentCell.RowNumber, 0);
                this.EndCellEdit(false);
                tableStyle.GridColumnStyles.Remove(myStyle);
                this.IgnoreLayout = false;
                this.ExpandLastColumnWidth();
                this.SetInvertibleRowHeight();
            }
        }

        /// <summary>
        /// The default new, unmatched and invertible rows are at most one each here, because
        /// GetIndex(RowType) returns only the first match. They are taken out of the selection
        /// before a Delete key acts, and the buddy then gets the trimmed selection.
        /// </summary>
        private void DeselectDefaultRows()
        {
            int nDefaultNewRow = this.GetIndex(RowType.DefaultNew);
            int nUnmatchedRow = this.GetIndex(RowType.Unmatched);
            int nInvertibleRow = this.GetIndex(RowType.Invertible);
            if ((nDefaultNewRow >= 0) && this.IsSelected(nDefaultNewRow))
            {
                this.UnSelect(nDefaultNewRow);
            }
            if ((nUnmatchedRow >= 0) && this.IsSelected(nUnmatchedRow))
            {
                this.UnSelect(nUnmatchedRow);
            }
            if ((nInvertibleRow >= 0) && this.IsSelected(nInvertibleRow))
            {
                this.UnSelect(nInvertibleRow);
            }
            this.SynchronizeSelection();
        }

        /// <summary>
        /// Ends a header drag's buffer. The DC goes back to its Graphics before that Graphics and
        /// the bitmap are disposed. Only valid after OnMouseDown set up the drag.
        /// </summary>
        private void DisposeBufferDC()
        {
            this.mBufferGraphics.ReleaseHdc(this.mpBufferDC);
            this.mBufferGraphics.Dispose();
            this.mDragImage.Dispose();
            this.mDragImage = null;
        }

        /// <summary>
        /// Disposes the Graphics before deleting the display DC it wraps.
        /// </summary>
        private void DisposeDisplayDC()
        {
            this.mDisplayGraphics.Dispose();
            WinGDI.DeleteDC(this.mpDisplayDC);
        }

        /// <summary>
        /// Draws a half-transparent steel-blue box with a black outline, holding the dragged
        /// column's header text aligned like the column. bEnabled is not read. A SecurityException
        /// while drawing only leaves the image undrawn.
        /// </summary>
        private void DrawDragImage(Graphics g, int x, int y, bool bEnabled)
        {
            try
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Rectangle dragRect = new Rectangle(x, y, this.mDragImageSize.Width, this.mDragImageSize.Height);
                using (Pen blackPen = new Pen(Color.Black))
                {
                    using (Brush skyBlueFillBrush = new SolidBrush(Color.FromArgb(0x7f, Color.LightSteelBlue)))
                    {
                        using (Brush blackBrush = new SolidBrush(Color.Black))
                        {
                            g.FillRectangle(skyBlueFillBrush, dragRect.Left + 1, dragRect.Top + 1, dragRect.Width - 2, dragRect.Height - 2);
                            g.DrawRectangle(blackPen, dragRect.Left, dragRect.Top, dragRect.Width - 1, dragRect.Height - 1);
                            using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
                            {
                                sf.LineAlignment = StringAlignment.Center;
                                if (this.mDraggingColumnStyle.Alignment == HorizontalAlignment.Center)
                                {
                                    sf.Alignment = StringAlignment.Center;
                                }
                                else if (this.mDraggingColumnStyle.Alignment == HorizontalAlignment.Left)
                                {
                                    sf.Alignment = StringAlignment.Near;
                                }
                                else if (this.mDraggingColumnStyle.Alignment == HorizontalAlignment.Right)
                                {
                                    sf.Alignment = StringAlignment.Far;
                                }
                                g.DrawString(this.mDraggingColumnStyle.HeaderText, this.HeaderFont, blackBrush, dragRect, sf);
                            }
                        }
                    }
                }
            }
            catch (SecurityException)
            {
            }
        }

        /// <summary>
        /// Ends the cell edit in progress here and, with bInBuddy, in the buddy grid. Mono's grid
        /// keeps its editor open while rows or columns change under it, and the editor would then
        /// show, and write back, the old value in the cell that took the edited one's place.
        /// </summary>
        private void EndCellEdit(bool bInBuddy)
        {
            // Every column's combo box is hidden before the edit ends, so that no open combo box
            // is left on the cell being closed.
            if (this.ColumnCount > 0)
            {
                foreach (TagLookupGridColumn cs in this.TableStyles[0].GridColumnStyles)
                {
                    cs.HideCombobox();
                }
                this.EndEdit(this.TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber], CurrentCell.RowNumber, false);
                // The row holds the value as a pending edit until the grid leaves the row.
                ((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).EndCurrentEdit();
            }
            // The buddy is called with false so that it does not call back into this grid.
            if (bInBuddy && (this.mBuddyGrid != null))
            {
                this.mBuddyGrid.EndCellEdit(false);
            }
        }

        /// <summary>
        /// Stretches the last column so that the columns, the row header and a visible vertical
        /// scroll bar fill the control. For example, a 400-wide control with columns totalling 250,
        /// a 35-wide row header and no vertical bar gives 285. A last column 80 wide then becomes
        /// max(400 - 285 + 80 - 5, 80) = 190.
        /// </summary>
        private void ExpandLastColumnWidth()
        {
            if (this.TableStyles.Count >= 1)
            {
                if (this.TableStyles[0].GridColumnStyles.Count >= 1)
                {
                    // Undoing an earlier stretch first makes the total below the sum of unexpanded
                    // widths, so repeated layouts do not keep widening the column.
                    this.ResetLastColumnWidth();
                    int nWidth = this.GetTotalColumnWidth();
                    if (nWidth != 0)
                    {
                        this.IgnoreLayout = true;
                        if (this.RowHeadersVisible)
                        {
                            nWidth += this.RowHeaderWidth;
                        }
                        if (this.VertScrollBar.Visible)
                        {
                            nWidth += this.VertScrollBar.Width;
                        }
                        if (nWidth < base.Width)
                        {
                            DataGridColumnStyle lastCs = this.LastColumnStyle;
                            int nOldWidth = lastCs.Width;
                            // Less the 4 pixels of the border and 1 more: Mono's grid scrolls to
                            // a last column that reaches the edge of its cells.
                            int nNewWidth = Math.Max((base.Width - nWidth) + nOldWidth - 5, nOldWidth);
                            // When the buddy needs a horizontal bar, 10 more pixels are added
                            // here. The example above then becomes 200.
                            if ((this.mBuddyGrid != null) && this.mBuddyGrid.IsHorizScrollRequired())
                            {
                                nNewWidth += 10;
                            }
                            if (lastCs.Width != nNewWidth)
                            {
                                lastCs.Width = nNewWidth;
                            }
                            // The unexpanded width is recorded once, so GetColumnWidths and
                            // IsHorizScrollRequired can report the width before the stretch.
                            if (this.mnLastColumnWidth < 0)
                            {
                                this.mLastColumn = lastCs;
                                this.mnLastColumnWidth = nOldWidth;
                            }
                        }
                        this.IgnoreLayout = false;
                    }
                }
            }
        }

        /// <summary>
        /// Height of the caption text in the caption font plus CaptionHeightOffset. Gives 0 if
        /// measuring raises a SecurityException.
        /// </summary>
        private int GetCaptionHeight()
        {
            try
            {
                using (Graphics g = Graphics.FromHwnd(this.Handle))
                {
                    SizeF theSize = g.MeasureString(this.CaptionText, this.CaptionFont);
                    System.Drawing.Size size = theSize.ToSize();
                    return size.Height + CaptionHeightOffset;
                }
            }
            catch (SecurityException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the lookup columns in the grid's present display order, which can differ from
        /// the table's order after header drags. Empty before a table style exists.
        /// </summary>
        public ArrayList GetColumnOrder()
        {
            ArrayList list = new ArrayList();
            if (this.TableStyles.Count >= 1)
            {
                foreach (DataGridColumnStyle cs in this.TableStyles[0].GridColumnStyles)
                {
                    list.Add(this.mLookupTable.LookupColumns[cs.MappingName]);
                }
            }
            return list;
        }

        /// <summary>
        /// Rejects negative indices with ArgumentOutOfRangeException before indexing the style
        /// collection.
        /// </summary>
        private DataGridColumnStyle GetColumnStyle(int columnIndex)
        {
            DataGridTableStyle tableStyle = this.TableStyles[0];
            if ((columnIndex < 0) || (columnIndex > tableStyle.GridColumnStyles.Count))
            {
                throw new ArgumentOutOfRangeException("columnIndex");
            }
            return tableStyle.GridColumnStyles[columnIndex];
        }

        private int GetColumnWidth(int columnIndex)
        {
            DataGridTableStyle tableStyle = this.TableStyles[0];
            if ((columnIndex < 0) || (columnIndex > tableStyle.GridColumnStyles.Count))
            {
                throw new ArgumentOutOfRangeException("columnIndex");
            }
            return tableStyle.GridColumnStyles[columnIndex].Width;
        }

        /// <summary>
        /// Looks a column up by mapping name, and throws ArgumentException when no style has that
        /// name.
        /// </summary>
        private int GetColumnWidth(string columnName)
        {
            DataGridTableStyle tableStyle = this.TableStyles[0];
            if (!tableStyle.GridColumnStyles.Contains(columnName))
            {
                throw new ArgumentException("Column Name - " + columnName + " does not exists.", "columnName");
            }
            return tableStyle.GridColumnStyles[columnName].Width;
        }

        /// <summary>
        /// Saves widths as a comma-separated list in display order, such as "80,120,95". The last
        /// column is given at its unexpanded width, so a stretch made only to fill the control is
        /// not saved. SetColumnWidths reads this format back.
        /// </summary>
        public string GetColumnWidths()
        {
            if (this.TableStyles.Count < 1)
            {
                return "";
            }
            else
            {
                string columnWidths = "";
                foreach (DataGridColumnStyle cs in this.TableStyles[0].GridColumnStyles)
                {
                    if (columnWidths.Length > 0)
                    {
                        columnWidths += ",";
                    }
                    if ((this.mnLastColumnWidth >= 0) && (cs == this.mLastColumn))
                    {
                        columnWidths += this.mnLastColumnWidth.ToString();
                    }
                    else
                    {
                        columnWidths += cs.Width.ToString();
                    }
                }
                return columnWidths;
            }
        }

        /// <summary>
        /// Scans the view from the top and returns the first selected row, or null when none is
        /// selected. GetLastSelectedRow scans from the bottom.
        /// </summary>
        private DataRow GetFirstSelectedRow()
        {
            DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
            for (int i = 0; i < dv.Count; i++)
            {
                if (this.IsSelected(i))
                {
                    return dv[i].Row;
                }
            }
            return null;
        }

        /// <summary>
        /// The GetIndex overloads are linear scans that return a position or -1. Column lookups
        /// follow the display order of the styles; row lookups follow the sorted view, not the
        /// table.
        /// </summary>
        private int GetIndex(TagLookupColumn lc)
        {
            if (this.TableStyles.Count >= 1)
            {
                int ndx = 0;
                foreach (TagLookupGridColumn cs in this.TableStyles[0].GridColumnStyles)
                {
                    if (cs.LookupColumn == lc)
                    {
                        return ndx;
                    }
                    ndx++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first view row of the given type, or -1 when there is none or no data source
        /// is bound.
        /// </summary>
        private int GetIndex(RowType rowType)
        {
            if (base.DataSource != null)
            {
                DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
                int ndx = 0;
                foreach (DataRowView drv in dv)
                {
                    if (((RowType)drv.Row[ColumnName.RowType]) == rowType)
                    {
                        return ndx;
                    }
                    ndx++;
                }
            }
            return -1;
        }

        private int GetIndex(DataColumn dc)
        {
            if (this.TableStyles.Count >= 1)
            {
                int ndx = 0;
                foreach (DataGridColumnStyle cs in this.TableStyles[0].GridColumnStyles)
                {
                    if (this.mLookupTable.Columns[cs.MappingName] == dc)
                    {
                        return ndx;
                    }
                    ndx++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of a DataRow in the sorted view. Used to turn remembered rows back into indices
        /// after the view has changed.
        /// </summary>
        private int GetIndex(DataRow dr)
        {
            DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
            int ndx = 0;
            foreach (DataRowView drv in dv)
            {
                if (drv.Row == dr)
                {
                    return ndx;
                }
                ndx++;
            }
            return -1;
        }

        /// <summary>
        /// The unexpanded width while the last column is stretched, otherwise its present width, or
        /// 0 when there are no columns.
        /// </summary>
        public int GetLastColumnWidth()
        {
            if ((this.mnLastColumnWidth >= 0) && (this.mLastColumn != null))
            {
                return this.mnLastColumnWidth;
            }
            DataGridColumnStyle cs = this.LastColumnStyle;
            if (cs != null)
            {
                return cs.Width;
            }
            return 0;
        }

        private DataRow GetLastSelectedRow()
        {
            DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
            for (int i = dv.Count - 1; i >= 0; i--)
            {
                if (this.IsSelected(i))
                {
                    return dv[i].Row;
                }
            }
            return null;
        }

        /// <summary>
        /// The result is the widest text plus 10 pixels of padding. For cell text it is never under
        /// 20, for example text 57 wide gives 67. Headers are measured in the header font.
        /// </summary>
        private int GetMaximumWidth(int nColIndex, bool bCellText)
        {
            // nMax starts at 10, so cell widths never fall under 10 + 10. For headers it is
            // overwritten, and a short header can give less than 20.
            int nMax = 10;
            string text = "";
            using (Graphics g = CreateGraphics())
            {
                DataGridColumnStyle cs = this.TableStyles[0].GridColumnStyles[nColIndex];
                string sColName = cs.MappingName;
                int nPadding = 10;
                if (bCellText)
                {
                    // Measures every row of the lookup table, including rows of any type, in the
                    // grid font.
                    foreach (DataRow dr in this.mLookupTable.Rows)
                    {
                        text = dr[sColName].ToString();
                        int nW = Convert.ToInt32(Math.Ceiling(g.MeasureString(text, Font).Width));
                        if (nW > nMax)
                        {
                            nMax = nW;
                        }
                    }
                }
                else
                {
                    nMax = Convert.ToInt32(Math.Ceiling(g.MeasureString(cs.HeaderText, HeaderFont).Width));
                }
                return (nMax + nPadding);
            }
        }

        /// <summary>
        /// Gives null for an index outside the view. MoveOrDeleteRows relies on this when it moves
        /// rows to the bottom.
        /// </summary>
        private DataRow GetRow(int nIndex)
        {
            DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
            return ((nIndex < 0) || (nIndex >= dv.Count)) ? null : dv[nIndex].Row;
        }

        /// <summary>
        /// Row heights go through RowHeightSetter, created on the first get or set.
        /// </summary>
        private int GetRowHeight(int nRow)
        {
            if (this.mRowHeightSetter == null)
            {
                this.mRowHeightSetter = new RowHeightSetter(this);
            }
            return this.mRowHeightSetter[nRow];
        }

        /// <summary>
        /// The rows as the view orders them, for saving or comparing. Empty before a table style
        /// exists.
        /// </summary>
        public ArrayList GetRowOrder()
        {
            ArrayList list = new ArrayList();
            if (this.TableStyles.Count >= 1)
            {
                DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
                foreach (DataRowView drv in dv)
                {
                    list.Add(drv.Row);
                }
            }
            return list;
        }

        /// <summary>
        /// Reads the row-type column of the view row at that index. The index must be inside the
        /// view.
        /// </summary>
        private RowType GetRowType(int nRow)
        {
            DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
            return ((RowType)dv[nRow].Row[ColumnName.RowType]);
        }

        private System.Collections.ArrayList GetSelectedColumnIndices()
        {
            System.Collections.ArrayList indices = new ArrayList();
            if (this.TableStyles.Count >= 1)
            {
                int nSize = this.TableStyles[0].GridColumnStyles.Count;
                for (int i = 0; i < nSize; i++)
                {
                    if (((TagLookupGridColumn)this.TableStyles[0].GridColumnStyles[i]).Selected)
                    {
                        indices.Add(i);
                    }
                }
            }
            return indices;
        }

        /// <summary>
        /// Indices of the selected rows in view order. The selection is kept by position, so these
        /// are only meaningful until rows move.
        /// </summary>
        private System.Collections.ArrayList GetSelectedRowIndices()
        {
            System.Collections.ArrayList indices = new ArrayList();
            int nCount = ((DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List).Count;
            for (int i = 0; i < nCount; i++)
            {
                if (this.IsSelected(i))
                {
                    indices.Add(i);
                }
            }
            return indices;
        }

        /// <summary>
        /// Same scan as GetSelectedRowIndices, but collects the DataRow objects. These stay valid
        /// across moves and inserts, so the selection can be put back by row.
        /// </summary>
        private System.Collections.ArrayList GetSelectedRows()
        {
            System.Collections.ArrayList rows = new ArrayList();
            int nIndex = 0;
            foreach (DataRowView drv in (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List)
            {
                if (this.IsSelected(nIndex++))
                {
                    rows.Add(drv.Row);
                }
            }
            return rows;
        }

        public int GetTotalColumnWidth()
        {
            return this.GetTotalColumnWidth(false);
        }

        /// <summary>
        /// With true, the stretched last column counts at its unexpanded width. The total then
        /// tells whether the columns really need more room than the control has.
        /// </summary>
        public int GetTotalColumnWidth(bool bUnexpandedLastColumn)
        {
            if ((this.TableStyles.Count >= 1) && (this.TableStyles[0].GridColumnStyles.Count >= 1))
            {
                int nWidth = 0;
                foreach (DataGridColumnStyle cs in this.TableStyles[0].GridColumnStyles)
                {
                    if (((bUnexpandedLastColumn && (this.mnLastColumnWidth >= 0)) && (this.mLastColumn != null)) && (this.mLastColumn == cs))
                    {
                        nWidth += this.mnLastColumnWidth;
                    }
                    else
                    {
                        nWidth += cs.Width;
                    }
                }
                return nWidth;
            }
            return 0;
        }

        private void HorizScrollBar_VisibleChanged(object sender, EventArgs e)
        {
            this.UpdateScrollbars();
        }

        protected bool IsDataRow(DataRow dr)
        {
            return (((RowType)dr[ColumnName.RowType]) == RowType.Data);
        }

        protected bool IsDataRow(int nRow)
        {
            return (this.GetRowType(nRow) == RowType.Data);
        }

        protected bool IsDefaultNewRow(DataRow dr)
        {
            return (((RowType)dr[ColumnName.RowType]) == RowType.DefaultNew);
        }

        protected bool IsDefaultNewRow(int nRow)
        {
            return (this.GetRowType(nRow) == RowType.DefaultNew);
        }

        /// <summary>
        /// Compares the unexpanded column total, plus the row header and a visible vertical bar,
        /// with the control width. For example, columns totalling 420 with a 35-wide header in a
        /// 400-wide control need a horizontal bar. No columns means no bar.
        /// </summary>
        private bool IsHorizScrollRequired()
        {
            int nWidth = this.GetTotalColumnWidth(true);
            if (nWidth == 0)
            {
                return false;
            }
            if (this.RowHeadersVisible)
            {
                nWidth += this.RowHeaderWidth;
            }
            if (this.VertScrollBar.Visible)
            {
                nWidth += this.VertScrollBar.Width;
            }
            return (nWidth > base.Width);
        }

        protected bool IsInvertibleRow(DataRow dr)
        {
            return (((RowType)dr[ColumnName.RowType]) == RowType.Invertible);
        }

        protected bool IsInvertibleRow(int nRow)
        {
            return (this.GetRowType(nRow) == RowType.Invertible);
        }

        protected bool IsNewRow(DataRow dr)
        {
            return (((RowType)dr[ColumnName.RowType]) == RowType.New);
        }

        protected bool IsNewRow(int nRow)
        {
            return (this.GetRowType(nRow) == RowType.New);
        }

        protected bool IsUnmatchedRow(DataRow dr)
        {
            return (((RowType)dr[ColumnName.RowType]) == RowType.Unmatched);
        }

        protected bool IsUnmatchedRow(int nRow)
        {
            return (this.GetRowType(nRow) == RowType.Unmatched);
        }

        /// <summary>
        /// Every layout re-stretches the last column and re-balances both grids' horizontal bars,
        /// unless a width change made here is raising the layout.
        /// </summary>
        private void LookupGrid_Layout(object sender, LayoutEventArgs e)
        {
            if (!this.IgnoreLayout)
            {
                this.ExpandLastColumnWidth();
                this.UpdateScrollbars();
            }
        }

        /// <summary>
        /// The value comparison and mbIgnoreScroll together stop a loop, in which each grid's
        /// scroll would scroll the other again.
        /// </summary>
        protected void LookupGrid_Scroll(object sender, EventArgs e)
        {
            if (!(this.mbIgnoreScroll || (this.mBuddyGrid == null)))
            {
                ScrollBar scrollBar = ((TagLookupGrid)sender).VertScrollBar;
                if (this.VertScrollBar.Value != this.mBuddyGrid.VertScrollBar.Value)
                {
                    this.mBuddyGrid.ScrollToRow(scrollBar.Value);
                }
            }
        }

        /// <summary>
        /// Clears in order of precedence: the selected rows if any, otherwise every selected
        /// column, otherwise only the cell under the context menu. The combo box shown in a cleared
        /// column has its selection cleared too.
        /// </summary>
        protected void MenuItem_DeleteCellContents(object sender, EventArgs e)
        {
            ArrayList rows = this.GetSelectedRows();
            if (rows.Count > 0)
            {
                this.mLookupTable.DeleteContents(rows);
                // The combo box selection is cleared only when the current row was among those
                // cleared and its column index is in range.
                if (this.IsSelected(CurrentRowIndex) && (ColumnCount > 0)
                    && (CurrentCell.ColumnNumber >= 0) && (CurrentCell.ColumnNumber < ColumnCount))
                {
                    ((TagLookupGridColumn)this.TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber]).ClearComboboxSelection();
                }
            }
            else
            {
                bool bDeleted = false;
                foreach (TagLookupGridColumn cs in this.TableStyles[0].GridColumnStyles)
                {
                    if (cs.Selected)
                    {
                        this.mLookupTable.DeleteContents(cs.MappingName);
                        cs.ClearComboboxSelection();
                        bDeleted = true;
                    }
                }
                if (!bDeleted && (this.mnContextMenuColumn >= 0) && (this.mnContextMenuRow >= 0))
                {
                    DataView view = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
                    TagLookupGridColumn tlgc = (TagLookupGridColumn)this.TableStyles[0].GridColumnStyles[this.mnContextMenuColumn];
                    view[this.mnContextMenuRow].Row[tlgc.MappingName] = null;
                    tlgc.ClearComboboxSelection();
                }
            }
        }

        /// <summary>
        /// Acts on the column under the context menu. DeleteColumn also handles the last column's
        /// stretch and the open editor.
        /// </summary>
        protected void MenuItem_DeleteColumn(object sender, EventArgs e)
        {
            if (this.mnContextMenuColumn >= 0)
            {
                this.DeleteColumn(this.mnContextMenuColumn);
            }
        }

        protected void MenuItem_DeleteColumnContents(object sender, EventArgs e)
        {
            if (this.mnContextMenuColumn >= 0)
            {
                TagLookupGridColumn tlgc = (TagLookupGridColumn)this.TableStyles[0].GridColumnStyles[this.mnContextMenuColumn];
                this.mLookupTable.DeleteContents(tlgc.MappingName);
                tlgc.ClearComboboxSelection();
            }
        }

        protected void MenuItem_DeleteRow(object sender, EventArgs e)
        {
            this.MoveOrDeleteRows(3);
        }

        /// <summary>
        /// The new row goes in relative to the row under the context menu. The selection is
        /// restored afterwards by DataRow, since the insert shifts the indices it was held at, and
        /// the buddy is then made to match.
        /// </summary>
        protected void MenuItem_InsertRow(object sender, EventArgs e)
        {
            if (this.mnContextMenuRow >= 0)
            {
                ArrayList rowsSelected = this.GetSelectedRows();
                DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
                DataRow drNextRow = dv[this.mnContextMenuRow].Row;
                this.mLookupTable.InsertNewRow(drNextRow);

                if (rowsSelected.Count > 0)
                {
                    this.SelectRows(rowsSelected);
                    this.SynchronizeSelection();
                }
            }
        }

        /// <summary>
        /// Both Maximize commands size every column, not only the one clicked. A -1 column, from a
        /// popup outside the headers, does nothing.
        /// </summary>
        protected void MenuItem_MaximizeCells(object sender, EventArgs e)
        {
            if (this.mnContextMenuColumn >= 0)
            {
                this.SizeColumnToFit(true);
            }
        }

        protected void MenuItem_MaximizeHeadings(object sender, EventArgs e)
        {
            if (this.mnContextMenuColumn >= 0)
            {
                this.SizeColumnToFit(false);
            }
        }

        protected void MenuItem_MoveRowDown(object sender, EventArgs e)
        {
            this.MoveOrDeleteRows(2);
        }

        protected void MenuItem_MoveRowUp(object sender, EventArgs e)
        {
            this.MoveOrDeleteRows(1);
        }

        protected void MenuItem_RangeSyntax(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Splits the control width less the row header evenly. For example, 500 less a 40-wide
        /// header over 4 columns gives 115 each; the remainder of integer division is left over.
        /// </summary>
        protected void MenuItem_SizeColumnsEqually(object sender, EventArgs e)
        {
            int nWidth;
            if (this.ColumnCount >= 2)
            {
                // The equal widths replace the last column's remembered unexpanded width.
                this.ResetLastColumnWidth();
                nWidth = (this.Width - (this.RowHeadersVisible ? this.RowHeaderWidth : 0)) / this.ColumnCount;
                foreach (DataGridColumnStyle gridColumnStyle in this.TableStyles[0].GridColumnStyles)
                {
                    gridColumnStyle.Width = nWidth;
                }
            }
        }

        /// <summary>
        /// Sorts by the clicked column. Sort flips the direction when the same column is chosen
        /// twice in a row.
        /// </summary>
        protected void MenuItem_Sort(object sender, EventArgs e)
        {
            if (this.mnContextMenuColumn >= 0)
            {
                DataGridColumnStyle cs = this.TableStyles[0].GridColumnStyles[this.mnContextMenuColumn];
                this.Sort(cs.MappingName);
            }
        }

        /// <summary>
        /// Rebuilds the style list so that the moved column ends at index toColumn. With columns A
        /// B C D, moving 0 to 2 gives B C A D, and moving 3 to 1 gives A D B C. The edit is ended
        /// in both grids first, because the styles are cleared and added again.
        /// </summary>
        public void MoveColumn(int fromColumn, int toColumn)
        {
            if (fromColumn != toColumn)
            {
                this.EndCellEdit(true);
                DataGridTableStyle dgTableStyle = this.TableStyles[0];
                ArrayList styleList = new ArrayList();
                for (int i = 0; i < dgTableStyle.GridColumnStyles.Count; i++)
                {
                    if ((i != fromColumn) && (fromColumn < toColumn))
                    {
                        styleList.Add(dgTableStyle.GridColumnStyles[i]);
                    }
                    if (i == toColumn)
                    {
                        styleList.Add(dgTableStyle.GridColumnStyles[fromColumn]);
                    }
                    if ((i != fromColumn) && (fromColumn > toColumn))
                    {
                        styleList.Add(dgTableStyle.GridColumnStyles[i]);
                    }
                }
                dgTableStyle.GridColumnStyles.Clear();
                dgTableStyle.GridColumnStyles.AddRange((DataGridColumnStyle[])styleList.ToArray(typeof(DataGridColumnStyle)));

                // Mono's grid painted the old order as the edit ended; opening the current cell's
                // editor again, in the column now shown there, repaints it in the new order.
                this.CurrentCell = this.CurrentCell;
            }
        }

        /// <summary>
        /// nFlag 1 moves rows up, 2 moves them down and 3 deletes them. Only data and new rows from
        /// the selection take part. With no such rows, the row under the context menu is used, and
        /// then the selection is not restored afterwards.
        /// </summary>
        protected void MoveOrDeleteRows(int nFlag)
        {
            bool bMultiple;
            ArrayList arraySelected = this.GetSelectedRows();
            this.RemoveNonDataRows(arraySelected);
            bMultiple = arraySelected.Count > 0;
            if ((arraySelected.Count < 1) && (this.mnContextMenuRow >= 0))
            {
                DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
                arraySelected.Add(dv[this.mnContextMenuRow].Row);
            }

            if (arraySelected.Count >= 1)
            {
                if (this.TableStyles.Count > 0)
                {
                    foreach (TagLookupGridColumn columnStyle in this.TableStyles[0].GridColumnStyles)
                    {
                        columnStyle.HideCombobox();
                    }
                }

                // Move up
                if (nFlag == 1)
                {

                    // Moving up targets the row above the first selected one. With rows 3 and 4
                    // selected, the target is row 2, and indices 2 and 3 are selected afterwards.
                    int nIndex = GetIndex((DataRow)arraySelected[0]) - 1;
                    if (nIndex >= 0)
                    {
                        DataRow dr = this.GetRow(nIndex);
                        this.mLookupTable.MoveRows(arraySelected, dr);
                        if (bMultiple)
                        {
                            int nStart = nIndex;
                            int nEnd = nStart + arraySelected.Count;
                            for (int idx = nStart; idx < nEnd; idx++)
                            {
                                this.Select(idx);
                            }
                            this.SynchronizeSelection();
                        }
                    }
                }
                // Move down
                else
                {
                    if (nFlag == 2)
                    {
                        // The row at nIndex - 1 is the last selected row itself. The check matters
                        // when that row is the context menu row, which was not filtered.
                        int nIndex = GetIndex((DataRow)arraySelected[arraySelected.Count - 1]) + 1;

                        if (this.IsDataRow(nIndex - 1) || this.IsNewRow(nIndex - 1))
                        {
                            // The target is the row two below the last selected one, or null past
                            // the end. With rows 3 and 4 selected, the target is row 6, and
                            // indices 5 and 4 are selected afterwards.
                            nIndex++;
                            DataRow dr = this.GetRow(nIndex);
                            this.mLookupTable.MoveRows(arraySelected, dr);
                            if (bMultiple)
                            {
                                int nEnd = nIndex - 1;
                                int nStart = nEnd - arraySelected.Count;
                                for (int idx = nEnd; idx > nStart; idx--)
                                {
                                    this.Select(idx);
                                }
                                this.SynchronizeSelection();
                            }
                        }
                    }
                    else if (nFlag == 3)
                    {
                        this.mLookupTable.DeleteRows(arraySelected);
                    }
                }
            }
        }

        /// <summary>
        /// A click ending a column resize, or the click after a context menu, is dropped once. A
        /// plain click on a header selects that column alone, clearing the row selections in both
        /// grids.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (this.mbResizingCol || this.mbIgnoreClick)
            {
                this.mbIgnoreClick = false;
                return;
            }
            DataGrid.HitTestInfo info = this.HitTest(this.PointToClient(Cursor.Position));
            if (info.Type == DataGrid.HitTestType.ColumnHeader)
            {
                this.SelectColumn(info.Column, true);
            }
        }

        // Binding the grid again, as Sort and a new entry row do, scrolls it back to its first row.
        protected override void OnDataSourceChanged(EventArgs e)
        {
            // Once the grid is bound again, it is scrolled to where the buddy stands, so that both
            // grids show the same rows.
            base.OnDataSourceChanged(e);
            if ((base.DataSource != null) && (this.mBuddyGrid != null))
            {
                this.ScrollToRow(this.mBuddyGrid.VertScrollBar.Value);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only single clicks reset the drag and resize state, so a double click does not end a
            // state that its first click began.
            if (e.Clicks <= 1)
            {
                this.mbResizingRow = false;
                this.mnResizingRow = -1;
                this.mbResizingCol = false;
                this.mbDraggingRow = false;
                this.mbDraggingColumn = false;
                // The buddy's selection is made to match this grid's before the press changes it.
                // OnMouseMove and OnMouseUp copy it again while rows are dragged.
                this.SynchronizeSelection();
                DataGrid.HitTestInfo info = this.HitTest(new Point(e.X, e.Y));
                if (info.Type == DataGrid.HitTestType.RowResize)
                {
                    this.mbResizingRow = true;
                    this.mnResizingRow = info.Row;
                }
                else
                {
                    if (info.Type == DataGrid.HitTestType.ColumnResize)
                    {
                        this.mbResizingCol = true;
                    }
                    else if ((info.Type == DataGrid.HitTestType.RowHeader) && (e.Button == MouseButtons.Left))
                    {
                        this.ResetColumnSelection();
                        this.mbDraggingRow = true;
                    }
                    else if ((info.Type == DataGrid.HitTestType.ColumnHeader) && (e.Button == MouseButtons.Left))
                    {
                        this.ResetColumnSelection();
                        this.mbDraggingColumn = true;
                        this.mnDraggingColumn = info.Column;

                        // e.X - (e.X - w / 2) is just w / 2. For example, a 120-wide column gives
                        // 60, which places the drag image's centre under the cursor.
                        this.mMouseDelta = new Point(e.X - (e.X - (this.GetColumnWidth(info.Column) / 2)), this.CaptionVisible ? this.GetCaptionHeight() : 0);

                        // The drag image's screen Y is fixed at the top of the header row, just
                        // under any caption. Only its X follows the mouse.
                        Point gridPoint = this.PointToScreen(new Point(e.X, this.mMouseDelta.Y));
                        Point screenPoint = this.PointToScreen(new Point(e.X, e.Y));

                        screenPoint.X -= this.mMouseDelta.X;
                        screenPoint.Y = gridPoint.Y;

                        this.mDraggingColumnStyle = this.GetColumnStyle(info.Column);

                        this.CreateDisplayDC();
                        this.mDragImageSize = new Size(this.mDraggingColumnStyle.Width, this.ColumnHeaderHeight - BORDERWIDTH);
                        // The bitmap is the full header height, while the box drawn on it is
                        // BORDERWIDTH shorter.
                        this.mDragImage = new Bitmap(this.mDraggingColumnStyle.Width, this.ColumnHeaderHeight);
                        this.mBufferGraphics = Graphics.FromImage(this.mDragImage);
                        this.mpBufferDC = this.mBufferGraphics.GetHdc();
                        // Copies the screen area under the header into the buffer bitmap before
                        // anything is drawn, so each later move or release can restore it.
                        WinGDI.BitBlt(this.mpBufferDC, 0, 0, this.mDragImage.Width, this.mDragImage.Height, this.mpDisplayDC, screenPoint.X, screenPoint.Y, WinGDI.SRCCOPY);
                        // Screen position where the saved pixels came from, used later to put them
                        // back.
                        this.mDragImagePos = new Point(screenPoint.X, screenPoint.Y);
                    }
                    else if (e.Button == MouseButtons.Left)
                    {
                        this.ResetColumnSelection();
                    }
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.mbDraggingRow && ((e.Button & MouseButtons.Left) == MouseButtons.Left))
            {
                this.SynchronizeSelection();
            }
            else
            {
                if (this.mbDraggingColumn)
                {
                    // Outside any column the drag image stays where it was.
                    DataGrid.HitTestInfo hti = this.HitTest(e.X, e.Y);
                    int nToColumn = hti.Column;
                    if (nToColumn >= 0)
                    {
                        Point screenPoint = this.PointToScreen(new Point(e.X, e.Y));

                        screenPoint.X -= this.mMouseDelta.X;
                        screenPoint.Y = this.mDragImagePos.Y;

                        // First puts the saved pixels back at the old position. Then it saves the
                        // pixels at the new position, and only after that draws the image there.
                        // Any other order would leave traces on screen.
                        WinGDI.BitBlt(this.mpDisplayDC, this.mDragImagePos.X, this.mDragImagePos.Y, this.mDragImage.Width, this.mDragImage.Height,
                            this.mpBufferDC, 0, 0, WinGDI.SRCCOPY);
                        WinGDI.BitBlt(this.mpBufferDC, 0, 0, this.mDragImage.Width, this.mDragImage.Height, this.mpDisplayDC, screenPoint.X,
                            screenPoint.Y, WinGDI.SRCCOPY);
                        this.mDragImagePos = new Point(screenPoint.X, screenPoint.Y);
                        this.DrawDragImage(this.mDisplayGraphics, screenPoint.X, screenPoint.Y, true);
                    }
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.mbResizingRow)
            {
                // The buddy's row is given the height this grid's row has after the resize, so
                // that rows line up across the pair.
                this.HitTest(new Point(e.X, e.Y));
                if (this.mBuddyGrid != null)
                {
                    int h = this.GetRowHeight(this.mnResizingRow);
                    this.mBuddyGrid.SetRowHeight(this.mnResizingRow, h);
                }
                this.mbResizingRow = false;
                this.mnResizingRow = -1;
            }
            if (this.mbDraggingRow && ((e.Button & MouseButtons.Left) == MouseButtons.Left))
            {
                this.SynchronizeSelection();
            }
            if (this.mbDraggingColumn && ((e.Button & MouseButtons.Left) == MouseButtons.Left))
            {
                DataGrid.HitTestInfo info = this.HitTest(e.X, e.Y);
                // The screen under the drag image is restored before the columns move and repaint.
                WinGDI.BitBlt(this.mpDisplayDC, this.mDragImagePos.X, this.mDragImagePos.Y, this.mDragImage.Width, this.mDragImage.Height, this.mpBufferDC, 0, 0, WinGDI.SRCCOPY);
                if ((info.Column >= 0) && (this.mnDraggingColumn != info.Column))
                {
                    this.MoveColumn(this.mnDraggingColumn, info.Column);
                }

                // The drag's DCs and bitmap exist only during the drag and are released at its
                // end.
                this.mDraggingColumnStyle = null;
                this.DisposeDisplayDC();
                this.DisposeBufferDC();
            }
            // These are reset after every mouse release, whichever button it was.
            this.mbDraggingRow = false;
            this.mbDraggingColumn = false;
            this.mnDraggingColumn = -1;
            this.mbResizingCol = false;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keys)
        {
            // Delete, or Alt+Delete sent as a system key, deletes the selected data and new rows.
            // With no selected rows left, the key goes on to the base grid.
            if ((keys & Keys.KeyCode) == Keys.Delete)
            {
                if ((msg.Msg == WM_KEYDOWN) || ((msg.Msg == WM_SYSKEYDOWN) && (ModifierKeys == Keys.Alt)))
                {
                    this.DeselectDefaultRows();

                    // The selected rows go as Delete row deletes them; Mono's grid removes them one
                    // index after another, so each later index points past its row.
                    DataRow drFirst = this.GetFirstSelectedRow();
                    if (drFirst != null)
                    {
                        // Mono's grids repaint as a row above the current one goes, before they drop
                        // it, so the current row moves up to the first row that goes.
                        ((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).Position = this.GetIndex(drFirst);
                        this.MoveOrDeleteRows(3);
                        return true;
                    }
                }
            }
            else
            {
                // Tab is taken over only when a buddy exists and this grid has columns. Otherwise
                // it goes on to the base grid.
                if ((((keys & Keys.KeyCode) == Keys.Tab) && (this.mBuddyGrid != null)) && ((this.TableStyles.Count > 0) && (this.TableStyles[0].GridColumnStyles.Count > 0)))
                {
                    // A Tab on the last column moves the current cell and the focus to the first
                    // column of the buddy grid on the same row, so Tab continues across both grids.
                    if ((CurrentCell.ColumnNumber == (this.TableStyles[0].GridColumnStyles.Count - 1)) && (this.mBuddyGrid.ColumnCount > 0))
                    {
                        // The buddy takes the focus first, or its focus leaves the cell's editor.
                        this.mBuddyGrid.Focus();
                        this.mBuddyGrid.SetCurrentCell(CurrentCell.RowNumber, 0);
                        return true;
                    }
                }
            }
            return base.ProcessCmdKey(ref msg, keys);
        }

        // Mono hands the Tab key's character to the cell editor that the key has just left; taken
        // as typing, it would write that editor's old text over the next row edited in its column.
        protected override bool ProcessKeyPreview(ref Message m)
        {
            if ((m.Msg == WM_CHAR) && ((int)m.WParam == (int)Keys.Tab))
            {
                return true;
            }
            return base.ProcessKeyPreview(ref m);
        }

        /// <summary>
        /// The index steps back after each removal, so the element that slides into the gap is
        /// checked too.
        /// </summary>
        protected void RemoveNonDataRows(ArrayList rows)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                DataRow dr = (DataRow)rows[i];
                if (!(this.IsDataRow(dr) || this.IsNewRow(dr)))
                {
                    rows.RemoveAt(i--);
                }
            }
        }

        private void ResetColumnSelection()
        {
            this.ResetColumnSelection(true);
        }

        /// <summary>
        /// Clears the column selection here and, unless called from the buddy, in the buddy too,
        /// then repaints so that the highlight goes.
        /// </summary>
        private void ResetColumnSelection(bool bResetInBuddy)
        {
            if (this.TableStyles.Count >= 1)
            {
                foreach (TagLookupGridColumn cs in this.TableStyles[0].GridColumnStyles)
                {
                    cs.Selected = false;
                }
                if (bResetInBuddy && (this.mBuddyGrid != null))
                {
                    this.mBuddyGrid.ResetColumnSelection(false);
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Puts the last column back to its recorded width under IgnoreLayout, so that the width
        /// change does not set off a new stretch. Then it forgets the record. Callers that set
        /// widths themselves call it first.
        /// </summary>
        private void ResetLastColumnWidth()
        {
            if ((this.mnLastColumnWidth >= 0) && (this.mLastColumn != null))
            {
                this.IgnoreLayout = true;
                this.mLastColumn.Width = this.mnLastColumnWidth;
                this.IgnoreLayout = false;
            }
            this.mLastColumn = null;
            this.mnLastColumnWidth = -1;
        }

        /// <summary>
        /// Clears column selection in both grids and row selection here. The buddy's rows are
        /// cleared as well.
        /// </summary>
        private void ResetRowAndColumnSelection()
        {
            this.ResetColumnSelection();
            this.ResetSelection();
            if (this.mBuddyGrid != null)
            {
                this.mBuddyGrid.ResetSelection();
            }
        }

        // Mono's grid scrolls a row below the rows it shows only into the row shown in part at
        // their foot, so both grids scroll on here until the row is shown whole.
        public void ScrollRowIntoView(int theRow)
        {
            // For example, with 10 rows visible, bringing row 15 into view needs a first row of 15
            // + 2 - 10 = 7. Nothing scrolls when the grid is already at 7 or further down.
            int nFirstRow = theRow + 2 - this.VisibleRowCount;
            if (this.VertScrollBar.Value < nFirstRow)
            {
                this.ScrollToRow(nFirstRow);
                if (this.mBuddyGrid != null)
                {
                    this.mBuddyGrid.ScrollToRow(nFirstRow);
                }
            }
        }

        public void ScrollToRow(int theRow)
        {
            if (base.DataSource != null)
            {
                // The scroll is marked as one made for the buddy, so that LookupGrid_Scroll does
                // not send it back.
                this.mbIgnoreScroll = true;
                this.GridVScrolled(this, new ScrollEventArgs(ScrollEventType.LargeIncrement, theRow));
                // Mono's handler leaves the scroll bar where it was.
                this.VertScrollBar.Value = theRow;
                this.mbIgnoreScroll = false;
            }
        }

        /// <summary>
        /// Any existing row and column selection in both grids is cleared first, so at most one
        /// column ends up selected. A negative index or false clears only.
        /// </summary>
        private void SelectColumn(int nColIndex, bool bSelect)
        {
            if (this.TableStyles.Count >= 1)
            {
                this.ResetRowAndColumnSelection();
                if ((nColIndex >= 0) && bSelect)
                {
                    ((TagLookupGridColumn)this.TableStyles[0].GridColumnStyles[nColIndex]).Selected = bSelect;
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Rows not found in the view are skipped. Selection is added to, and nothing selected
        /// before is cleared.
        /// </summary>
        public void SelectRows(DataRow[] rows)
        {
            foreach (DataRow dr in rows)
            {
                int nIndex = GetIndex(dr);
                if (nIndex >= 0)
                {
                    this.Select(nIndex);
                }
            }
        }

        public void SelectRows(ArrayList rows)
        {
            foreach (DataRow dr in rows)
            {
                int nIndex = GetIndex(dr);
                if (nIndex >= 0)
                {
                    this.Select(nIndex);
                }
            }
        }

        /// <summary>
        /// Reads the format written by GetColumnWidths. Empty entries keep a column's width,
        /// columns past the list keep theirs, and extra entries are ignored. An entry that is not
        /// an integer makes Convert.ToInt32 throw.
        /// </summary>
        public void SetColumnWidths(string sWidths)
        {
            if ((this.TableStyles.Count >= 1) && (sWidths.Length >= 1))
            {
                // The restored widths replace the last column's remembered unexpanded width.
                this.ResetLastColumnWidth();
                string[] arrayWidths = sWidths.Split(new char[] { ',' });

                int i = 0;
                foreach (DataGridColumnStyle cs in this.TableStyles[0].GridColumnStyles)
                {
                    if (i >= arrayWidths.Length)
                    {
                        break;
                    }
                    string sOneWidth = arrayWidths[i++];
                    if (sOneWidth.Length >= 1)
                    {
                        cs.Width = Convert.ToInt32(sOneWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Throws when either the row or the column is not shown in this grid.
        /// </summary>
        public void SetCurrentCell(DataRow dr, TagLookupColumn dc)
        {
            int nRow = this.GetIndex(dr);
            int nCol = this.GetIndex(dc);
            if ((nRow < 0) || (nCol < 0))
            {
                throw new ArgumentException("Invalid row or column");
            }
            this.CurrentCell = new DataGridCell(nRow, nCol);
        }

        /// <summary>
        /// Ignores column numbers past the last column. This lets Tab land on a buddy whose columns
        /// may have changed.
        /// </summary>
        public void SetCurrentCell(int nRow, int nCol)
        {
            if (nCol < this.ColumnCount)
            {
                this.CurrentCell = new DataGridCell(nRow, nCol);
            }
        }

        public void SetInvertibleRowHeight()
        {
            SetInvertibleRowHeight(true);
        }

        private void SetInvertibleRowHeight(bool bSetInBuddy)
        {
        }

        private void SetRowHeight(int nRow, int nRowHeight)
        {
            if (this.mRowHeightSetter == null)
            {
                this.mRowHeightSetter = new RowHeightSetter(this);
            }
            this.mRowHeightSetter[nRow] = nRowHeight;
        }

        /// <summary>
        /// Sizes every column in turn, to its widest cell text or to its header text.
        /// </summary>
        protected void SizeColumnToFit(bool bCellText)
        {
            for (int i = 0; i < this.TableStyles[0].GridColumnStyles.Count; i++)
            {
                this.SizeColumnToFit(i, bCellText);
            }
        }

        protected void SizeColumnToFit(int nColIndex, bool bCellText)
        {
            this.TableStyles[0].GridColumnStyles[nColIndex].Width = this.GetMaximumWidth(nColIndex, bCellText);
        }

        /// <summary>
        /// The data source is detached while the table sorts and then bound again.
        /// OnDataSourceChanged then puts the scroll back in line with the buddy. The column and
        /// direction are stored only after the sort has run.
        /// </summary>
        private void Sort(string sSortColumn)
        {
            if (sSortColumn.Length >= 0)
            {
                bool bAscending = true;
                if ((this.msSortColumn != null) && (this.msSortColumn == sSortColumn))
                {
                    bAscending = !this.mbSortAscending;
                }
                this.DataSource = null;
                this.mLookupTable.Sort(sSortColumn, bAscending);
                this.DataSource = this.mLookupTable;
                this.msSortColumn = sSortColumn;
                this.mbSortAscending = bAscending;
            }
        }

        /// <summary>
        /// Copies selection by index. The buddy is cleared first, and then each index selected here
        /// is selected there.
        /// </summary>
        private void SynchronizeSelection()
        {
            if (this.mBuddyGrid != null)
            {
                this.mBuddyGrid.ResetSelection();
                CurrencyManager cm = (CurrencyManager)base.BindingContext[base.DataSource, base.DataMember];
                for (int i = 0; i < cm.Count; i++)
                {
                    if (this.IsSelected(i))
                    {
                        this.mBuddyGrid.Select(i);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a style for each visible lookup column whose output flag matches Output; columns
        /// already styled are left alone. Without a table style, a new one copying the grid's look
        /// is made.
        /// </summary>
        public void UpdateColumns()
        {
            bool bNewTableStyle = false;
            DataGridTableStyle ts = null;
            if (this.TableStyles.Count > 0)
            {
                ts = this.TableStyles[0];
            }
            else
            {
                this.TableStyles.Clear();
                ts = this.CreateTableStyle();
                bNewTableStyle = true;
            }
            foreach (TagLookupColumn lc in this.mLookupTable.LookupColumns)
            {
                if (lc.Visible)
                {
                    if (!this.mbOutput || lc.TagLookupColumnDescriptor.IsOutputColumn)
                    {
                        if (this.mbOutput || !lc.TagLookupColumnDescriptor.IsOutputColumn)
                        {
                            if (!ts.GridColumnStyles.Contains(lc.ColumnName))
                            {
                                TagLookupGridColumn cs = new TagLookupGridColumn(lc)
                                {
                                    HeaderText = lc.ColumnDisplayName,
                                    MappingName = lc.ColumnName,
                                    NullText = ""
                                };
                                ts.GridColumnStyles.Add(cs);
                            }
                        }
                    }
                }
            }
            // A table style binds its columns when it is added, so one in use is added again to
            // bind the new columns.
            if (!bNewTableStyle)
            {
                this.TableStyles.Remove(ts);
            }
            this.TableStyles.Add(ts);
            this.SetInvertibleRowHeight();
        }

        /// <summary>
        /// Both grids show the horizontal bar if either needs one, and neither does otherwise, so
        /// their columns scroll together. The guard is cleared on both paths.
        /// </summary>
        private void UpdateScrollbars()
        {
            if ((this.mBuddyGrid != null) && !this.mbUpdatingScrollbars)
            {
                this.mbUpdatingScrollbars = true;
                if (!(this.IsHorizScrollRequired() || mBuddyGrid.IsHorizScrollRequired()))
                {

                    this.HorizScrollBarVisible = false;
                    mBuddyGrid.HorizScrollBarVisible = false;
                    this.mbUpdatingScrollbars = false;
                    return;
                }

                this.HorizScrollBarVisible = true;
                mBuddyGrid.HorizScrollBarVisible = true;
                this.mbUpdatingScrollbars = false;
            }
        }

        public TagLookupGrid BuddyGrid
        {
            get
            {
                return this.mBuddyGrid;
            }
            set
            {
                this.mBuddyGrid = value;
            }
        }

        /// <summary>
        /// Number of column styles shown, or 0 before a table style exists.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return (this.TableStyles.Count < 1) ? 0 : this.TableStyles[0].GridColumnStyles.Count;
            }
        }

        public int ColumnHeaderHeight
        {
            get
            {
                // Measures the control's Name only to get a line height in the header font, then
                // adds ColumnHeaderHeightOffset for padding.
                using (Graphics g = Graphics.FromHwnd(this.Handle))
                    return ((g.MeasureString(this.Name, this.HeaderFont).ToSize().Height + ColumnHeaderHeightOffset));
            }
        }

        /// <summary>
        /// True from the context menu's popup until it closes.
        /// </summary>
        public bool ContextMenuShown
        {
            get
            {
                return this.mbContextMenuShown;
            }
        }

        /// <summary>
        /// When shown, the bar is placed along the bottom edge inside the border, and shortened by
        /// the vertical bar's width when that is visible.
        /// </summary>
        public bool HorizScrollBarVisible
        {
            get
            {
                return this.HorizScrollBar.Visible;
            }
            set
            {
                if (value != this.HorizScrollBar.Visible)
                {
                    if (value)
                    {
                        int nHeight = this.HorizScrollBar.Height;
                        this.HorizScrollBar.Location = new System.Drawing.Point(0, this.ClientRectangle.Height - nHeight - BORDERWIDTH);
                        int nVertScrollBarWidth = 0;
                        if (this.VertScrollBar.Visible)
                        {
                            nVertScrollBarWidth = this.VertScrollBar.Width;
                        }
                        HorizScrollBar.Size = new System.Drawing.Size(ClientRectangle.Width - nVertScrollBarWidth - BORDERWIDTH, nHeight);
                        this.HorizScrollBar.Show();
                    }
                    else
                    {
                        this.HorizScrollBar.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Read by LookupGrid_Layout; while true, layouts do not stretch the last column or touch
        /// the scroll bars.
        /// </summary>
        public bool IgnoreLayout
        {
            get
            {
                return (this.mnIgnoreLayout > 0);
            }
            set
            {
                this.mnIgnoreLayout += value ? 1 : -1;
                // An unmatched false is clamped at zero rather than going negative.
                if (this.mnIgnoreLayout < 0)
                {
                    this.mnIgnoreLayout = 0;
                }
            }
        }

        public bool IgnoreScroll
        {
            get
            {
                return this.mbIgnoreScroll;
            }
            set
            {
                this.mbIgnoreScroll = value;
            }
        }

        public DataGridColumnStyle LastColumnStyle
        {
            get
            {
                if ((this.TableStyles.Count >= 1) && (this.TableStyles[0].GridColumnStyles.Count >= 1))
                {
                    return this.TableStyles[0].GridColumnStyles[this.TableStyles[0].GridColumnStyles.Count - 1];
                }
                return null;
            }
        }

        /// <summary>
        /// The columns are built before the grid is bound, so the table style is in place when the
        /// binding is made. Then the view is set to add no rows of its own and to order rows by
        /// RowWeight.
        /// </summary>
        public TagLookupTable LookupTable
        {
            get
            {
                return this.mLookupTable;
            }
            set
            {
                this.mLookupTable = value;
                if (this.mLookupTable != null)
                {
                    this.UpdateColumns();

                    this.DataSource = value;
                    DataView dv = (DataView)((CurrencyManager)base.BindingContext[base.DataSource, base.DataMember]).List;
                    dv.AllowNew = false;
                    dv.Sort = string.Format("{0}", ColumnName.RowWeight);
                    // Mono's grid repaints no row that only moves in the view, as rows do when
                    // inserted, moved or sorted, so the grid is repainted on every change.
                    dv.ListChanged += delegate { this.Invalidate(); };

                    this.SetInvertibleRowHeight();
                }
            }
        }

        public bool Output
        {
            get
            {
                return this.mbOutput;
            }
            // Set this before LookupTable, since UpdateColumns reads it when the table is
            // assigned.
            set
            {
                this.mbOutput = value;
            }
        }

        /// <summary>
        /// Disposes the designer container, then lets the base grid release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
