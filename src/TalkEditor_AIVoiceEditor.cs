/*
 * Drives a running WPF voice editor through Codeer Friendly. Setup attaches to the first process
 * with the given name and brings its main window to the top. It then finds the message box and the
 * play and stop buttons by fixed logical-tree index paths, and the other methods use the fields it
 * sets. Text, Play and Stop act on those controls. Save and SaveAll start the hook, open the save
 * flow and let SaveImpl fill in the captured settings window.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows;

using Codeer.Friendly;
using Codeer.Friendly.Windows;
using Codeer.Friendly.Windows.Grasp;
using RM.Friendly.WPFStandardControls;
using WPF = RM.Friendly.WPFStandardControls;

namespace RemoteTalkEditor
{
	public class TalkEditor_AIVoiceEditor : TalkEditor
	{
		/// <summary>
		/// name is the process name handed to GetProcessesByName.
		/// </summary>
		public TalkEditor_AIVoiceEditor(String name) { this.EDITOR_NAME = name; }
		public String GetEditorName() { return this.EDITOR_NAME; }
		public ResultTalkEditorSetup Setup()
		{
			try
			{
				Process[] processes = Process.GetProcessesByName(EDITOR_NAME);
				if (processes.Length == 0)
					return ResultTalkEditorSetup.ERROR_NO_WINDOW;
				// Only the first matching process is used.
				hWnd = processes[0].MainWindowHandle;
				app = new WindowsAppFriend(processes[0]);

				mainWindow = WindowControl.FromZTop(app);
				// Windows above the main window in Z order are closed one at a time until the main
				// window is the topmost one.
				while (mainWindow.Handle != hWnd)
				{
					mainWindow.Close();
					mainWindow = WindowControl.FromZTop(app);
				}

				// These index paths are positions in the editor's logical tree; if the layout
				// differs, identification fails and ends in the catch below as ERROR.
				this.txtMessage = new WPFTextBox(mainWindow.IdentifyFromLogicalTreeIndex(0, 4, 3, 6, 3, 0, 0, 0, 1, 2));
				this.btnPlay = new WPFButtonBase(mainWindow.IdentifyFromLogicalTreeIndex(0, 4, 3, 6, 3, 0, 0, 0, 1, 3, 0));
				this.btnStop = new WPFButtonBase(mainWindow.IdentifyFromLogicalTreeIndex(0, 4, 3, 6, 3, 0, 0, 0, 1, 3, 1));

				this.hook = new Remote_VoiceroidEditor(hWnd);

				return ResultTalkEditorSetup.SUCCEEDED;
			}
			catch (FriendlyOperationException ex)
			{
				// A platform mismatch is recognised by its exception text in either language and
				// is returned without a dialog.
				if ((0 <= ex.ToString().IndexOf("Platform targets differ between the test target and test process. Please ensure they are the same.")) ||
					(0 <= ex.ToString().IndexOf("プラットフォームターゲットがテスト対象とテストプロセスで異なります。合わせてください。")))
					return ResultTalkEditorSetup.ERROR_PLATFORM_UNMATCHED;
				UtilMethods.ErrorDialog(ex.ToString());
				return ResultTalkEditorSetup.ERROR;
			}
			catch (Exception ex)
			{
				UtilMethods.ErrorDialog(ex.ToString());
				return ResultTalkEditorSetup.ERROR;
			}
		}
		public void Dispose()
		{
			// hook and app are assigned only by a successful Setup.
			this.hook.Dispose();
			this.app.Dispose();
		}
		public Boolean Exists()
		{
			// A process with that name that has no main window does not count.
			foreach (Process process in System.Diagnostics.Process.GetProcessesByName(EDITOR_NAME))
			{
				if (IntPtr.Zero != process.MainWindowHandle)
				{
					return true;
				}
			}
			return false;
		}

		public Boolean Text(String text)
		{
			// Text always reports true; a failed remote call surfaces as an exception.
			this.txtMessage.EmulateChangeText("");
			this.txtMessage.EmulateChangeText(text);

			return true;
		}

		public void Play()
		{
			btnPlay.EmulateClick();
			// Polls every 10 ms with no timeout, so Play blocks until the third logical ancestor
			// of the play button is Visible again.
			do
			{
				Thread.Sleep(10);
			}
			//エディター側のIsEnabledの値に、ボタン本体のEnabledプロパティは連動してくれないため、
			//Visibility値を見るようにした。
			while ((Visibility)btnPlay.LogicalTree(TreeRunDirection.Ancestors)[2]["Visibility"]().Core != Visibility.Visible);
		}

		public void Stop()
		{
			// Stop waits on the same play-button ancestor as Play.
			btnStop.EmulateClick();
			do
			{
				Thread.Sleep(10);
			}
			while ((Visibility)btnPlay.LogicalTree(TreeRunDirection.Ancestors)[2]["Visibility"]().Core != Visibility.Visible);
		}

		public bool Save(String filename)
		{
			// The hook must stay active for the whole save so the save window and file name can be
			// captured; it is ended however SaveImpl ends.
			hook.StartHookDll(filename);
			try { return SaveImpl(filename, null); }
			finally { hook.EndHookDll(); }
		}

		public bool SaveAll(String filename, String delimiter)
		{
			// Same as Save, but the delimiter makes SaveImpl choose split output.
			hook.StartHookDll(filename);
			try { return SaveImpl(filename, delimiter); }
			finally { hook.EndHookDll(); }
		}

		public bool SaveImpl(String filename, String delimiter)
		{
			// The start-save click runs asynchronously so this thread can drive the dialogs it
			// opens; it is awaited only at the very end.
			var async = new Async();
			var btnStartSave = new WPFButtonBase(mainWindow.IdentifyFromLogicalTreeIndex(0, 4, 3, 6, 3, 0, 0, 0, 1, 3, 6));
			btnStartSave.EmulateClick(async);

			// Waits, through AutoRetry with a 2000 limit, for the hook to report the captured
			// settings window.
			var result = UtilMethods.AutoRetry(2000, () => { return IntPtr.Zero != hook.GetWindow(); });
			// With no settings window, some other modal opened instead. Its button titled "キャンセル"
			// is clicked to close it, and the user is asked to enable showing the settings on
			// every save.
			if (!result)
			{
				var hWndList = WindowFinder.Listup(mainWindow.WaitForNextModal().Handle);
				foreach (var hWnd in hWndList)
				{
					if (GetWindowTitle(hWnd).Equals("キャンセル"))
					{
						NativeMethods.SendMessage(hWnd, /*BM_CLICK*/0x00F5, 0, 0);
						break;
					}
				}
				UtilMethods.ErrorDialog("「音声保存時に毎回設定を表示する」をONにしてください。\nメインウインドウのメニュー「ツール＞環境設定」を選び、「音声保存」グループにチェックボックスがあります。");
				return false;
			}

			var saveWindow = new WindowControl(this.app, hook.GetWindow());
			var saveSetting = new Async();
			// A delimiter selects the option at index 6 and types the delimiter into the box
			// beside it; null selects the option at index 4.
			if (delimiter != null)
			{
				var btnDelimiter = new WPFButtonBase(saveWindow.IdentifyFromLogicalTreeIndex(0, 0, 0, 2, 0, 7, 1, 3, 6));
				btnDelimiter.EmulateClick(saveSetting);
				// The option click finishes before the delimiter box is edited.
				saveSetting.WaitForCompletion();

				var txtDelimiter = new WPFTextBox(saveWindow.IdentifyFromLogicalTreeIndex(0, 0, 0, 2, 0, 7, 1, 3, 7, 1));
				txtDelimiter.EmulateChangeText(delimiter);
			}
			else
			{
				var btnMultiFile = new WPFButtonBase(saveWindow.IdentifyFromLogicalTreeIndex(0, 0, 0, 2, 0, 7, 1, 3, 4));
				btnMultiFile.EmulateClick(saveSetting);
			}
			var checkboxSpaceAsRest = new WPFToggleButton(saveWindow.IdentifyFromLogicalTreeIndex(0, 0, 0, 2, 0, 9, 1, 3));
			// This toggle is forced on for every save.
			checkboxSpaceAsRest.EmulateCheck(true);

			Async asyncSaveWin = new Async();
			new WPFButtonBase(saveWindow.IdentifyFromLogicalTreeIndex(0, 1, 0)).EmulateClick(asyncSaveWin);

			Async asyncInfoDlg = new Async();
			// The background task marks asyncInfoDlg complete once the confirm click finishes.
			// That makes the wait for a "情報" window give up then instead of hanging; if the window
			// does appear, its OK button is clicked.
			Task.Run(() =>
			{
				while (!asyncSaveWin.IsCompleted) { Thread.Sleep(1); }
				asyncInfoDlg.SetCompleted();
				return 0;
			});
			var infoDlg = WindowControl.WaitForIdentifyFromWindowText(app, "情報", asyncInfoDlg);
			if (infoDlg != null)
			{
				new Codeer.Friendly.Windows.NativeStandardControls.NativeButton(infoDlg.IdentifyFromWindowText("OK")).EmulateClick();
			}

			asyncSaveWin.WaitForCompletion();
			async.WaitForCompletion();

			// Success is judged only by the file: with filename "out", a delimiter expects
			// "out-0.wav", and null expects "out.wav".
			return (null != delimiter && File.Exists(filename + "-0.wav"))
				|| (null == delimiter && File.Exists(filename + ".wav"));
		}

		private String GetWindowTitle(IntPtr hWnd)
		{
			// The extra 1 leaves room for the terminating null.
			StringBuilder sb = new StringBuilder(NativeMethods.GetWindowTextLength(hWnd) + 1);
			NativeMethods.GetWindowText(hWnd, sb, sb.Capacity);
			return sb.ToString();
		}

		private String GetClassName(IntPtr hWnd)
		{
			StringBuilder sb = new StringBuilder(1024);
			NativeMethods.GetClassName(hWnd, sb, sb.Capacity);
			return sb.ToString();
		}

		/// <summary>
		/// An exact class-name match wins; otherwise the first class name containing name is
		/// returned, and IntPtr.Zero if none does.
		/// </summary>
		private IntPtr FindClassName(List<IntPtr> hWndList, String name)
		{
			foreach (IntPtr hWnd in hWndList)
			{
				if (GetClassName(hWnd).Equals(name))
				{
					return hWnd;
				}
			}

			foreach (IntPtr hWnd in hWndList)
			{
				if (0 <= GetClassName(hWnd).IndexOf(name))
				{
					return hWnd;
				}
			}

			return IntPtr.Zero;
		}

		private const int SW_HIDE = 0;
		private const int SW_SHOWNOACTIVATE = 4;
		private const int SW_SHOW = 5;
		private const int SW_MINIMIZE = 6;
		private const int SW_RESTORE = 9;
		private const int SWP_NOSIZE = 0x0001;
		private const int SWP_NOMOVE = 0x0002;
		private const int SWP_NOZORDER = 0x0004;
		private const int SWP_SHOWWINDOW = 0x0040;
		private const int SWP_HIDEWINDOW = 0x0080;
		private const int SWP_NOACTIVATE = 0x0010;

		private readonly String EDITOR_NAME;
		/// <summary>
		/// Main window handle from Setup, used to decide which windows to close and to create the
		/// hook.
		/// </summary>
		private IntPtr hWnd = IntPtr.Zero;
		//--------------------

		private WindowsAppFriend app;
		private WindowControl mainWindow;

		private WPFTextBox txtMessage;
		private WPFButtonBase btnPlay;
		private WPFButtonBase btnStop;
		//--------------------

		private Remote_VoiceroidEditor hook;
	}
}
