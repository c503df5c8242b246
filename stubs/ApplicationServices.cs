// Stand-in of the CAD host's API: plain, in-memory, for running the plug-in here.
// The application object: system variables and modal dialogs.

using System.Windows.Forms;

namespace ZwSoft.ZwCAD.ApplicationServices
{
	public static class Application
	{
		/// <summary>The profile the stand-in reports as current.</summary>
		public const string ProfileName = "<<Unnamed Profile>>";

		/// <summary>Answers CPROFILE (the current profile name); null for any other name.</summary>
		public static object GetSystemVariable(string name)
		{
			if (name != null && string.Equals(name, "CPROFILE", System.StringComparison.OrdinalIgnoreCase))
			{
				return ProfileName;
			}
			return null;
		}

		public static DialogResult ShowModalDialog(Form formToShow)
		{
			return formToShow.ShowDialog();
		}
	}
}
