namespace BeltaRex.Properties
{
    /// <summary>
    ///   Strongly typed access to the dialogs' texts in BeltaRex.resx; Culture picks the language.
    /// </summary>
    internal class BeltaRex
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("BeltaRex.Properties.BeltaRex", typeof(BeltaRex).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string InputUnmatched
        {
            get { return ResourceManager.GetString("InputUnmatched", resourceCulture); }
        }

        internal static string OutputInvertible
        {
            get { return ResourceManager.GetString("OutputInvertible", resourceCulture); }
        }

        internal static string OutputNotInvertible
        {
            get { return ResourceManager.GetString("OutputNotInvertible", resourceCulture); }
        }

        internal static string OutputUnmatched
        {
            get { return ResourceManager.GetString("OutputUnmatched", resourceCulture); }
        }

        internal static string MenuItemSort
        {
            get { return ResourceManager.GetString("MenuItemSort", resourceCulture); }
        }

        internal static string MenuItemMaximizeHeadings
        {
            get { return ResourceManager.GetString("MenuItemMaximizeHeadings", resourceCulture); }
        }

        internal static string MenuItemMaximizeCells
        {
            get { return ResourceManager.GetString("MenuItemMaximizeCells", resourceCulture); }
        }

        internal static string MenuItemSizeColumnsEqually
        {
            get { return ResourceManager.GetString("MenuItemSizeColumnsEqually", resourceCulture); }
        }

        internal static string MenuItemDeleteColumn
        {
            get { return ResourceManager.GetString("MenuItemDeleteColumn", resourceCulture); }
        }

        internal static string MenuItemDeleteColumnContents
        {
            get { return ResourceManager.GetString("MenuItemDeleteColumnContents", resourceCulture); }
        }

        internal static string MenuItemInsertRow
        {
            get { return ResourceManager.GetString("MenuItemInsertRow", resourceCulture); }
        }

        internal static string MenuItemDeleteRow
        {
            get { return ResourceManager.GetString("MenuItemDeleteRow", resourceCulture); }
        }

        internal static string MenuItemDeleteCellContents
        {
            get { return ResourceManager.GetString("MenuItemDeleteCellContents", resourceCulture); }
        }

        internal static string MenuItemMoveRowUp
        {
            get { return ResourceManager.GetString("MenuItemMoveRowUp", resourceCulture); }
        }

        internal static string MenuItemMoveRowDown
        {
            get { return ResourceManager.GetString("MenuItemMoveRowDown", resourceCulture); }
        }

        internal static string ID_ADDPROP_CAPTION
        {
            get { return ResourceManager.GetString("ID_ADDPROP_CAPTION", resourceCulture); }
        }

        internal static string ID_ADDPROP_LABEL1_TEXT
        {
            get { return ResourceManager.GetString("ID_ADDPROP_LABEL1_TEXT", resourceCulture); }
        }

        internal static string ID_GROUPBOX1_TEXT
        {
            get { return ResourceManager.GetString("ID_GROUPBOX1_TEXT", resourceCulture); }
        }

        internal static string ID_RADIOBTN_INPUTPROP_TEXT
        {
            get { return ResourceManager.GetString("ID_RADIOBTN_INPUTPROP_TEXT", resourceCulture); }
        }

        internal static string ID_RADIOBTN_LOOKUPPROP_TEXT
        {
            get { return ResourceManager.GetString("ID_RADIOBTN_LOOKUPPROP_TEXT", resourceCulture); }
        }

        internal static string ID_COLHEADER_NAME_TEXT
        {
            get { return ResourceManager.GetString("ID_COLHEADER_NAME_TEXT", resourceCulture); }
        }

        internal static string ID_COLHEADER_TYPE_TEXT
        {
            get { return ResourceManager.GetString("ID_COLHEADER_TYPE_TEXT", resourceCulture); }
        }

        internal static string ID_OK_TEXT
        {
            get { return ResourceManager.GetString("ID_OK_TEXT", resourceCulture); }
        }

        internal static string ID_BTNCANCEL_TEXT
        {
            get { return ResourceManager.GetString("ID_BTNCANCEL_TEXT", resourceCulture); }
        }

        internal static string ID_HELP_TEXT
        {
            get { return ResourceManager.GetString("ID_HELP_TEXT", resourceCulture); }
        }

        internal static string ID_BLOOKUP_CAPTION
        {
            get { return ResourceManager.GetString("ID_BLOOKUP_CAPTION", resourceCulture); }
        }

        internal static string ID_LABEL1_TEXT
        {
            get { return ResourceManager.GetString("ID_LABEL1_TEXT", resourceCulture); }
        }

        internal static string ID_ADDPROP_TEXT
        {
            get { return ResourceManager.GetString("ID_ADDPROP_TEXT", resourceCulture); }
        }

        internal static string ID_BTNCHECK_TEXT
        {
            get { return ResourceManager.GetString("ID_BTNCHECK_TEXT", resourceCulture); }
        }

        internal static string ID_INPUTGRID_CAPTION
        {
            get { return ResourceManager.GetString("ID_INPUTGRID_CAPTION", resourceCulture); }
        }

        internal static string ID_OUTPUTGRID_CAPTION
        {
            get { return ResourceManager.GetString("ID_OUTPUTGRID_CAPTION", resourceCulture); }
        }

        internal static string AuditNoErrorsFound
        {
            get { return ResourceManager.GetString("AuditNoErrorsFound", resourceCulture); }
        }

        internal static string AuditLookupParameterNotDefined
        {
            get { return ResourceManager.GetString("AuditLookupParameterNotDefined", resourceCulture); }
        }

        internal static string AuditErrorNullInInput
        {
            get { return ResourceManager.GetString("AuditErrorNullInInput", resourceCulture); }
        }

        internal static string AuditErrorInvalidValueInInput
        {
            get { return ResourceManager.GetString("AuditErrorInvalidValueInInput", resourceCulture); }
        }

        internal static string AuditErrorDuplicateRowsInInput
        {
            get { return ResourceManager.GetString("AuditErrorDuplicateRowsInInput", resourceCulture); }
        }

        internal static string AuditErrorCloseDialog
        {
            get { return ResourceManager.GetString("AuditErrorCloseDialog", resourceCulture); }
        }
    }
}
