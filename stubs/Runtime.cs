// Stand-in of the CAD host's API: plain, in-memory, for running the plug-in here.
// The error type the CAD host throws, and its (empty) runtime class.

namespace ZwSoft.ZwCAD.Runtime
{
	/// <summary>The error the CAD host reports its failures with.</summary>
	public class Exception : System.Exception
	{
		public Exception(string message)
			: base(message)
		{
		}
	}

	/// <summary>Runtime class information; nothing of it is used.</summary>
	public class RXClass
	{
	}
}
