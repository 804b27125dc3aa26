// Stand-in for Codeer.Friendly, Codeer.Friendly.Windows, Codeer.Friendly.Windows.Grasp,
// Codeer.Friendly.Windows.NativeStandardControls and RM.Friendly.WPFStandardControls, which the
// package registry here does not serve; only the members the A.I.VOICE editor class calls. It attaches
// to no process: controls keep what the code sets and clicks in memory. On Windows the real packages
// take its place.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Codeer.Friendly;
using Codeer.Friendly.Windows;
using Codeer.Friendly.Windows.Grasp;

namespace Codeer.Friendly
{
	public delegate AppVar FriendlyOperation(params object[] args);

	public class AppVar
	{
		public AppVar(object core) { Core = core; }

		public object Core { get; private set; }

		/// <summary>Reads a property that the code has set on this control.</summary>
		public FriendlyOperation this[String name]
		{
			get { return args => new AppVar(Properties.ContainsKey(name) ? Properties[name] : null); }
		}

		internal AppVar Parent;
		internal readonly Dictionary<String, object> Properties = new Dictionary<String, object>();
	}

	public class Async
	{
		public bool IsCompleted { get; private set; }
		public void SetCompleted() { IsCompleted = true; }
		public void WaitForCompletion() { while (!IsCompleted) { Thread.Sleep(1); } }
	}

	public class FriendlyOperationException : Exception { }
}

namespace Codeer.Friendly.Windows
{
	public class WindowsAppFriend : IDisposable
	{
		public WindowsAppFriend(Process process) { MainWindowHandle = process.MainWindowHandle; }
		internal IntPtr MainWindowHandle { get; private set; }
		public void Dispose() { }
	}
}

namespace Codeer.Friendly.Windows.Grasp
{
	public enum TreeRunDirection { Ancestors }

	public class WindowControl
	{
		public WindowControl(WindowsAppFriend app, IntPtr handle) { this.app = app; Handle = handle; }

		public IntPtr Handle { get; private set; }

		public static WindowControl FromZTop(WindowsAppFriend app) { return new WindowControl(app, app.MainWindowHandle); }

		public void Close() { }

		/// <summary>Makes the control at that path, with each step of the path as its ancestors.</summary>
		public AppVar IdentifyFromLogicalTreeIndex(params int[] indices)
		{
			var element = new AppVar(this);
			foreach (int index in indices) { element = new AppVar(index) { Parent = element }; }
			return element;
		}

		/// <summary>No other window exists in memory: these find none.</summary>
		public WindowControl WaitForNextModal() { return new WindowControl(app, IntPtr.Zero); }
		public WindowControl IdentifyFromWindowText(String text) { return null; }
		public static WindowControl WaitForIdentifyFromWindowText(WindowsAppFriend app, String text, Async async)
		{
			async.WaitForCompletion();
			return null;
		}

		private readonly WindowsAppFriend app;
	}
}

namespace Codeer.Friendly.Windows.NativeStandardControls
{
	public class NativeButton
	{
		public NativeButton(WindowControl window) { }
		public void EmulateClick() { }
	}
}

namespace RM.Friendly.WPFStandardControls
{
	public class WPFTextBox
	{
		public WPFTextBox(AppVar appVar) { this.appVar = appVar; }
		public void EmulateChangeText(String text) { appVar.Properties["Text"] = text; }
		private readonly AppVar appVar;
	}

	public class WPFButtonBase
	{
		public WPFButtonBase(AppVar appVar) { this.appVar = appVar; }

		public void EmulateClick() { EmulateClick(new Async()); }

		public void EmulateClick(Async async)
		{
			appVar.Properties["Clicks"] = (appVar.Properties.ContainsKey("Clicks") ? (int)appVar.Properties["Clicks"] : 0) + 1;
			async.SetCompleted();
		}

		public List<AppVar> LogicalTree(TreeRunDirection direction)
		{
			var ancestors = new List<AppVar>();
			for (var element = appVar.Parent; null != element; element = element.Parent) { ancestors.Add(element); }
			return ancestors;
		}

		private readonly AppVar appVar;
	}

	public class WPFToggleButton
	{
		public WPFToggleButton(AppVar appVar) { this.appVar = appVar; }
		public void EmulateCheck(bool? isChecked) { appVar.Properties["IsChecked"] = isChecked; }
		private readonly AppVar appVar;
	}
}
