// Stand-in of the CAD host's API: plain, in-memory, for running the plug-in here.
// Namespaces the plug-in imports but uses nothing from: each only needs to exist.

namespace ZwSoft.ZwCAD.DatabaseServices.Filters
{
	internal static class Placeholder
	{
	}
}

namespace ZwSoft.ZwCAD.Geometry
{
	internal static class Placeholder
	{
	}
}

namespace ZwSoft.ZwCAD.EditorInput
{
	internal static class Placeholder
	{
	}
}

namespace ZwSoft.ZwCAD.Internal.Geometry
{
	internal static class Placeholder
	{
	}
}

namespace ZwSoft.ZwCAD.Internal.Interop
{
	internal static class Placeholder
	{
	}
}

namespace ZwSoft.ZwCAD.Internal.LayerManager
{
	internal static class Placeholder
	{
	}
}

namespace ZwSoft.ZwCAD.Internal.UI
{
	internal static class Placeholder
	{
	}
}
