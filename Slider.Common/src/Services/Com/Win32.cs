/*
 * Tells whether a window handle is the current foreground window, using user32's
 * GetForegroundWindow.
 */
using System;
using System.Runtime.InteropServices;

namespace Slider.Common.Services.Com
{
	public static class Win32
	{
		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		public static bool IsWindowActive(int hwnd)
		{
			// Converts the int handle to IntPtr and defers to the IntPtr overload.
			return IsWindowActive((System.IntPtr)hwnd);
		}

		public static bool IsWindowActive(IntPtr hwnd)
		{
			var active = GetForegroundWindow();
			return active == hwnd;
		}
	}
}
