/*
 * Declares gdi32 entry points for creating and deleting device contexts and for bit-block
 * transfers, along with the raster-operation codes passed as BitBlt's last argument.
 */
using System;
using System.Runtime.InteropServices;

namespace BeltaRex
{	
	internal sealed class WinGDI
	{
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateDC(
			string driverName,
			string deviceName,
			string output,
			IntPtr lpInitData);

		/// <summary>
		/// Releases a device context obtained from CreateDC.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr dc);

		public const int SRCCOPY = 0x00CC0020;
		public const int SRCPAINT = 0x00EE0086;
		public const int SRCAND = 0x008800C6;
		public const int SRCINVERT = 0x00660046;
		public const int SRCERASE = 0x00440328;

		public const int DSTINVERT = 0x00550009;

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdcDest,
			int nXDest, int nYDest, int nWidth, int nHeight,
			IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);
	}	
}
