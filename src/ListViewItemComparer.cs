/*
 * Orders ListView items by the text of the subitem at ColumnIndex, using culture-sensitive
 * string.Compare and swapping the arguments for any SortOrder other than Ascending.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace BeltaRex
{
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    internal class ListViewItemComparer : IComparer 
    {
        /// <summary>
        /// Stays -1 until set; any index outside an item's subitems, -1 included, makes that item
        /// compare as an empty string.
        /// </summary>
        private int _column = -1;
        /// <summary>
        /// Defaults to SortOrder.None, which Compare treats like Descending.
        /// </summary>
        private SortOrder _order;
        public int Compare(object x, object y) 
        {
            ListViewItem item1 = ( ListViewItem )x;
            string str1 = ( ( _column >= 0 ) && ( _column < item1.SubItems.Count ) ) ? item1.SubItems[ _column ].Text : string.Empty;
            item1 = ( ListViewItem )y;
            string str2 = ( ( _column >= 0 ) && ( _column < item1.SubItems.Count ) ) ? item1.SubItems[ _column ].Text : string.Empty;
            if ( _order == SortOrder.Ascending )
                return string.Compare(str1, str2 );
            else
                return string.Compare(str2, str1);
	    }
                
        public int ColumnIndex 
        {
            set { _column = value; }
            get { return _column; }
        }
        
        public SortOrder SortOrder
        {
            set { _order = value; }
            get { return _order; }
        }
    }
}
