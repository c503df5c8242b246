using System.Windows.Forms;



namespace BeltaRex
{
	/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupComboBox"]/doc/*' />
	internal class LookupComboBox : System.Windows.Forms.ComboBox
	{		
		private const int WM_KEYUP = 0x101;

		protected override void WndProc(ref Message m)
		{
			// WM_KEYUP is dropped before the base handler runs, so the combo box never applies its
			// own key-up selection.
			if (m.Msg != WM_KEYUP)
			{
				// ComboBox doesn't select the closest match on a keyup
				// stroke, so ignore it.
				base.WndProc(ref m);
			}
		}
	}
}
