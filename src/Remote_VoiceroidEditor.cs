using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace RemoteTalkEditor
{
	/// <summary>
	/// Watches the editor process's top-level windows while a save runs: the first new window that is
	/// not a file dialog is the save settings window, and the next file dialog after it gets the file
	/// name entered and is confirmed.
	/// </summary>
	class Remote_VoiceroidEditor
	{
		public Remote_VoiceroidEditor(IntPtr hWnd)
		{
			NativeMethods.GetWindowThreadProcessId(hWnd, out processId);
		}

		public void StartHookDll(String filename) { StartHook(filename, true); }

		/// <summary>
		/// The file dialog part alone: the next file dialog gets the name.
		/// </summary>
		public void StartExHookDll(String filename) { StartHook(filename, false); }

		public IntPtr GetWindow() { return saveWindow; }

		public void EndHookDll()
		{
			if (null == watcher) { return; }
			watching = false;
			watcher.Join();
			watcher = null;
		}

		public void Dispose() { EndHookDll(); }

		private void StartHook(String filename, bool waitSaveWindow)
		{
			EndHookDll();
			saveWindow = IntPtr.Zero;
			// A window counts as new once it is visible, so a hidden window shown again is caught too.
			var known = new HashSet<IntPtr>(ListupVisibleWindows());
			bool fileDialogDone = false;
			watching = true;
			watcher = new Thread(() =>
			{
				while (watching)
				{
					foreach (IntPtr hWnd in ListupVisibleWindows().Where(known.Add))
					{
						IntPtr hWndFileName = FindFileNameEdit(hWnd);
						if (IntPtr.Zero == hWndFileName)
						{
							if (waitSaveWindow && IntPtr.Zero == saveWindow) { saveWindow = hWnd; }
						}
						else if (!fileDialogDone && (!waitSaveWindow || IntPtr.Zero != saveWindow))
						{
							NativeMethods.SendMessage(hWndFileName, WM_SETTEXT, 0, filename);
							NativeMethods.PostMessage(hWnd, WM_COMMAND, IDOK, 0);
							fileDialogDone = true;
						}
					}
					Thread.Sleep(10);
				}
			});
			watcher.IsBackground = true;
			watcher.Start();
		}

		private List<IntPtr> ListupVisibleWindows()
		{
			var hWndList = new List<IntPtr>();
			NativeMethods.EnumWindows((hWnd, lParam) =>
			{
				uint id;
				NativeMethods.GetWindowThreadProcessId(hWnd, out id);
				if (processId == id && NativeMethods.IsWindowVisible(hWnd)) { hWndList.Add(hWnd); }
				return true;
			}, IntPtr.Zero);
			return hWndList;
		}

		/// <summary>
		/// A file dialog is a dialog box holding an edit box for the file name.
		/// </summary>
		private IntPtr FindFileNameEdit(IntPtr hWnd)
		{
			if (!"#32770".Equals(GetClassName(hWnd))) { return IntPtr.Zero; }
			return WindowFinder.Listup(hWnd).FirstOrDefault(hWndChild => "Edit".Equals(GetClassName(hWndChild)));
		}

		private String GetClassName(IntPtr hWnd)
		{
			StringBuilder sb = new StringBuilder(1024);
			NativeMethods.GetClassName(hWnd, sb, sb.Capacity);
			return sb.ToString();
		}

		private const int WM_SETTEXT = 0x000C;
		private const int WM_COMMAND = 0x0111;
		private const int IDOK = 1;

		private readonly uint processId;
		private volatile bool watching;
		private volatile IntPtr saveWindow = IntPtr.Zero;
		private Thread watcher;
	}
}
