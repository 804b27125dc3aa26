using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace RemoteTalkEditor
{
	static class UtilMethods
	{
		/// <summary>
		/// Shows an error to the user in a message box; tests put their own in its place.
		/// </summary>
		public static Action<String> ErrorDialog = (message) =>
			MessageBox.Show(message, "RemoteTalkEditor", MessageBoxButtons.OK, MessageBoxIcon.Error);

		/// <summary>
		/// Calls func until it returns true or the time is up; returns whether it did.
		/// </summary>
		public static bool AutoRetry(int milliseconds, Func<bool> func)
		{
			var watch = Stopwatch.StartNew();
			while (!func())
			{
				if (watch.ElapsedMilliseconds >= milliseconds) { return false; }
				Thread.Sleep(10);
			}
			return true;
		}
	}
}
