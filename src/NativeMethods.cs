/*
 * Declares the user32 window functions the editors call through P/Invoke, and a helper that
 * gathers window handles. WindowFinder.Listup passes EnumChildWindows a callback that records
 * every handle it is given. The result is a flat list of a parent's whole window tree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace RemoteTalkEditor
{
	/// <summary>
	/// The user32 calls the editor classes make.
	/// </summary>
	static class NativeMethods
	{
		/// <summary>
		/// Passed as the cmd of GetWindow, this asks for the window after the given one in Z order.
		/// </summary>
		public const uint GW_HWNDNEXT = 2;

		/// <summary>
		/// Returning false from this callback stops EnumWindows or EnumChildWindows early.
		/// </summary>
		public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
		/// <summary>
		/// With CharSet.Unicode, this overload passes lParam as a pointer to a UTF-16 copy of the
		/// string.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, String lParam);
		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
		[DllImport("user32.dll")]
		public static extern IntPtr GetWindow(IntPtr hWnd, uint cmd);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetWindowTextLength(IntPtr hWnd);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);
		[DllImport("user32.dll")]
		public static extern bool EnumWindows(EnumWindowsProc proc, IntPtr lParam);
		[DllImport("user32.dll")]
		public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc proc, IntPtr lParam);
		[DllImport("user32.dll")]
		public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
		[DllImport("user32.dll")]
		public static extern bool IsWindowVisible(IntPtr hWnd);
	}

	static class WindowFinder
	{
		/// <summary>
		/// Every descendant window of hWnd, in enumeration order.
		/// </summary>
		public static List<IntPtr> Listup(IntPtr hWnd)
		{
			var hWndList = new List<IntPtr>();
			// EnumChildWindows also descends into grandchildren. The callback always returns true,
			// so no handle is skipped, and a window with no children gives an empty list.
			NativeMethods.EnumChildWindows(hWnd, (hWndChild, lParam) => { hWndList.Add(hWndChild); return true; }, IntPtr.Zero);
			return hWndList;
		}
	}
}
