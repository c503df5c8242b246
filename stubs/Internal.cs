// Stand-in of the CAD host's API: plain, in-memory, for running the plug-in here.
// The help center: reports the topic asked for instead of opening help.

using System;

namespace ZwSoft.ZwCAD.Internal
{
	public static class HelpCenter
	{
		/// <summary>Writes "Help topic: topic" to Console.Out.</summary>
		public static void InvokeHelp(string topic)
		{
			Console.Out.WriteLine("Help topic: " + topic);
		}
	}
}
