/*
 * Drives Program.Start with scripted input for each editor. The tests check printed results, error
 * dialog messages, written WAV sizes and Play/Stop timing. They also test the CeVIO preset reader
 * and the settings reader directly. Each test gets a fresh temporary folder. The error dialog is
 * swapped for a list that collects the messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// The editors, the settings folder and the error dialog are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteTalkEditor.Tests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so dir and messages never carry over between
	/// tests.
	/// </summary>
	public class RemoteTalkEditorTests : IDisposable
	{
		const String USAGE = "usage: Text preset＞words | Play | Stop | Save NAME | SaveAll NAME DELIMITER | Exists";

		public RemoteTalkEditorTests()
		{
			Directory.CreateDirectory(dir);
			// Errors are recorded here instead of being shown, and tests assert on their count and
			// text.
			UtilMethods.ErrorDialog = messages.Add;
		}

		/// <summary>
		/// The recursive delete also removes any WAV files a test wrote.
		/// </summary>
		public void Dispose() { Directory.Delete(dir, true); }

		[Theory]
		[InlineData("CeVIO_AI", "六花", "OИE")]
		[InlineData("CeVIO_CS7", "つづみ", "ONE")]
		public void CeVIOJobsRunThroughTheStart(String editor, String xmlPreset, String otherOne)
		{
			String name = Path.Combine(dir, "voice");
			// The expected output is SUCCEEDED, then True for each of the six commands. Usage
			// follows twice: once for the empty line and once for Save with no name.
			String output = Run(editor, "Text ささら＞こんにちは", "Save " + name, "Text " + xmlPreset + "＞こんにちは",
				"Text " + otherOne + "＞一つ目／" + otherOne + "＞二つ目", "SaveAll " + name + " ／", "Exists", "", "Save");

			Assert.Equal(Lines("SUCCEEDED", "True", "True", "True", "True", "True", "True", USAGE, USAGE), output);
			Assert.Empty(messages);
			// Five characters at the preset's Speed 40 last 833 ms: 13328 samples at 16 kHz.
			Assert.Equal(44 + 2 * 13328, new FileInfo(name + ".wav").Length);
			// SaveAll splits on ／ into two three-character parts with the same preset, so the -0
			// and -1 files have equal lengths.
			Assert.Equal(new FileInfo(name + "-0.wav").Length, new FileInfo(name + "-1.wav").Length);
			// The end of input closes the host that Setup started.
			Assert.False(("CeVIO_AI" == editor) ? new TalkEditor_CeVIOAI(editor).Exists() : new TalkEditor_CeVIOCreativeStudio(editor).Exists());
		}

		[Theory]
		[InlineData("CeVIO_AI")]
		[InlineData("CeVIO_CS7")]
		public void PlayRunsInTheBackgroundUntilItEndsOrStopEndsIt(String editor)
		{
			// 20 characters at Speed 40 speak for 3.3 s.
			String text = "Text ささら＞" + new String('あ', 20);
			var watch = Stopwatch.StartNew();
			Assert.Equal(Lines("SUCCEEDED", "True"), Run(editor, text, "Play", "Stop"));
			// SlowReader makes four reads (three lines, then the end), about 800 ms, so under 2 s
			// shows Stop ended playback.
			Assert.InRange(watch.ElapsedMilliseconds, 0, 2000);

			watch.Restart();
			Assert.Equal(Lines("SUCCEEDED", "True"), Run(editor, text, "Play"));
			// Play starts at about 400 ms, and play.Wait then holds Start until the 3.3 s of
			// speech ends.
			Assert.InRange(watch.ElapsedMilliseconds, 3000, 10000);
		}

		[Theory]
		[InlineData("CeVIO_AI", "Text なし＞こんにちは\nPlay\nSave voice", "False\nFalse", "プリセット \"なし\" が存在しません")]
		[InlineData("CeVIO_CS7", "Text ささら\nPlay\nSave voice", "False\nFalse", "プリセット \"ささら\" が存在しません")]
		[InlineData("CeVIO_AI", "Text タカハシ＞こんにちは", "False", "タカハシ はまだ非対応")]
		[InlineData("CeVIO_CS7", "Text マキ＞こんにちは", "False", "弦巻マキ (日) はまだ非対応")]
		[InlineData("CeVIO_AI", "Text マキ＞こんにちは", "False", "\"弦巻マキ (日)\"は存在しないか")]
		[InlineData("CeVIO_CS7", "Text タカハシ＞こんにちは", "False", "\"タカハシ\"は存在しないか")]
		[InlineData("CeVIO_AI", "Text ささら未知＞こんにちは", "False", "パラメータ \"未知\" が存在しません")]
		[InlineData("CeVIO_CS7", "Text ささら未知＞こんにちは", "False", "パラメータ \"未知\" が存在しません")]
		[InlineData("CeVIO_AI", "Text ささら＞！？ 、\nSave voice", "True\nFalse", "記号や空白のみ")]
		[InlineData("CeVIO_CS7", "Text ささら＞！？ 、\nSave voice", "True\nFalse", "記号や空白のみ")]
		public void CeVIORefusesWithAMessage(String editor, String input, String output, String message)
		{
			// Lines turns each embedded \n into a newline. Exactly one dialog message is required
			// even when several commands in the input fail.
			Assert.Equal(Lines("SUCCEEDED", output), Run(editor, input));
			Assert.Contains(message, Assert.Single(messages));
		}

		[Theory]
		[InlineData("AIVoiceEditor", 1, "ERROR_NO_WINDOW")]
		[InlineData("BouyomiChan", 1, "ERROR_NO_WINDOW")]
		[InlineData("VOICEVOX", 2, "usage: RemoteTalkEditor AIVoiceEditor|BouyomiChan|CeVIO_AI|CeVIO_CS7")]
		public void StartEndsWhenTheEditorCannotBeSetUp(String editor, int exitCode, String output)
		{
			var writer = new StringWriter();
			// The Exists line is never read, because Start returns before its loop when Setup
			// fails or the name is unknown.
			Assert.Equal(exitCode, Program.Start(new[] { editor }, new StringReader("Exists"), writer));
			Assert.Equal(Lines(output), writer.ToString());
		}

		[Fact]
		public void BouyomiChanTakesTextWithoutTheSeparatorAsAPresetName()
		{
			// Linux has no user32: past the split, the first window message throws a TypeLoadException.
			var ex = Record.Exception(() => new TalkEditor_BouyomiChan("BouyomiChan").Text("こんにちは"));
			// On Windows no exception is expected, so either null or TypeLoadException passes.
			Assert.True(null == ex || ex is TypeLoadException, ex?.ToString());
		}

		[Fact]
		public void PresetsGiveTheirValuesAndFiftyForTheRest()
		{
			SettingFileReader.setDirPath(AppDomain.CurrentDomain.BaseDirectory);
			TalkerParameter param;
			String talkText;
			// Spaces around the preset name and the text are trimmed, and parameters the preset
			// does not set come back as 50.
			Assert.True(ReadPresetCeVIO.GetTalkerFromTxt(" ささら ＞ こんにちは ", out param, out talkText));
			Assert.Equal(new object[] { "さとうささら", 60u, 40u, 50u, 50u, 50u, "元気", 80u, "こんにちは" },
				new object[] { param.Name, param.Volume, param.Speed, param.Tone, param.Alpha, param.ToneScale, param.ParamNames[0], param.ParamValues[0], talkText });

			Assert.True(ReadPresetCeVIO.GetTalkerFromXML(1, "六花＞こんにちは", out param, out talkText));
			Assert.Equal(new object[] { "小春六花", 70u, 50u, "元気", 100u, "こんにちは" },
				new object[] { param.Name, param.Volume, param.Speed, param.ParamNames[0], param.ParamValues[0], talkText });

			// With 0 as the first argument the same text finds no preset. Text without ＞ is
			// refused too.
			Assert.False(ReadPresetCeVIO.GetTalkerFromXML(0, "六花＞こんにちは", out param, out talkText));
			Assert.False(ReadPresetCeVIO.GetTalkerFromXML(1, "六花", out param, out talkText));
		}

		[Fact]
		public void SettingFileReaderSkipsLinesAndReloadsOnANewWriteTime()
		{
			SettingFileReader.setDirPath(dir);
			String path = Path.Combine(dir, "settings.txt");
			// The comment line, the blank line, a line with two '=' and a line with none are all
			// dropped. The kept line is trimmed on both sides.
			File.WriteAllText(path, "# a = 0\n\n a = 声 \nb = 1 = 2\nc\n", Encoding.GetEncoding("Shift_JIS"));
			var writeTime = new DateTime(2026, 1, 1);
			File.SetLastWriteTime(path, writeTime);
			bool updated;
			Assert.Equal(new Dictionary<String, String> { { "a", "声" } }, SettingFileReader.Load("settings.txt", out updated));
			Assert.True(updated);

			File.WriteAllText(path, "a = 1\n");
			// The content changes but the write time is restored, so Load returns the cached map
			// and reports no update.
			File.SetLastWriteTime(path, writeTime);
			Assert.Equal("声", SettingFileReader.Load("settings.txt", out updated)["a"]);
			Assert.False(updated);

			// A newer write time alone makes Load read the file again.
			File.SetLastWriteTime(path, writeTime.AddMinutes(1));
			Assert.Equal("1", SettingFileReader.Load("settings.txt", out updated)["a"]);
			Assert.True(updated);
		}

		private String Run(String editor, params String[] lines)
		{
			var output = new StringWriter();
			// Every run through this helper must end with exit code 0.
			Assert.Equal(0, Program.Start(new[] { editor }, new SlowReader(String.Join("\n", lines)), output));
			return output.ToString();
		}

		private static String Lines(params String[] lines)
		{
			// Each line written by WriteLine ends in a newline, so a trailing one is added to
			// match.
			return String.Join(Environment.NewLine, lines).Replace("\n", Environment.NewLine) + Environment.NewLine;
		}

		/// <summary>
		/// Gives each line a moment later, as a person types, so that a Play has begun before a Stop.
		/// </summary>
		private class SlowReader : StringReader
		{
			public SlowReader(String text) : base(text) { }
			/// <summary>
			/// The wait also comes before the final read that returns null, so the end of input is
			/// delayed as well.
			/// </summary>
			public override String ReadLine() { Thread.Sleep(200); return base.ReadLine(); }
		}

		/// <summary>
		/// A random name gives each test instance its own folder.
		/// </summary>
		private readonly String dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly List<String> messages = new List<String>();
	}
}
