/*
 * Runs one editor as a line-driven command host. The first argument picks the TalkEditor subclass,
 * and Setup is run once. Each input line then becomes one editor call, and its result is written
 * as a line. The process exits with 2 for an unknown editor, 1 when Setup does not succeed, and 0
 * once input ends, after any playback has finished.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace RemoteTalkEditor
{
	/// <summary>
	/// RemoteTalkEditor EDITOR: sets the editor up, then calls one TalkEditor member per input line.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The main thread runs in a single-threaded COM apartment.
		/// </summary>
		[STAThread]
		static int Main(String[] args)
		{
			return Start(args, Console.In, Console.Out);
		}

		public static int Start(String[] args, TextReader input, TextWriter output)
		{
			TalkEditor editor;
			// With no arguments the empty string falls to the usage message.
			switch ((0 < args.Length) ? args[0] : "")
			{
				case "AIVoiceEditor": editor = new TalkEditor_AIVoiceEditor(args[0]); break;
				case "BouyomiChan": editor = new TalkEditor_BouyomiChan(args[0]); break;
				case "CeVIO_AI": editor = new TalkEditor_CeVIOAI(args[0]); break;
				case "CeVIO_CS7": editor = new TalkEditor_CeVIOCreativeStudio(args[0]); break;
				default:
					output.WriteLine("usage: RemoteTalkEditor AIVoiceEditor|BouyomiChan|CeVIO_AI|CeVIO_CS7");
					return 2;
			}
			// The settings folder is the executable's folder, set before Setup and before any
			// command.
			SettingFileReader.setDirPath(AppDomain.CurrentDomain.BaseDirectory);
			ResultTalkEditorSetup result = editor.Setup();
			output.WriteLine(result);
			if (ResultTalkEditorSetup.SUCCEEDED != result)
				return 1;

			// Play runs in the background so that a later Stop can end it.
			Task play = Task.FromResult(0);
			String line;
			while (null != (line = input.ReadLine()))
			{
				// Only the first space splits, so "SaveAll out ／" gives arg "out ／", which then
				// splits into name "out" and delimiter "／". A bare "Save" leaves arg null, so its
				// guard fails and usage is printed.
				String[] words = line.Split(new[] { ' ' }, 2);
				String arg = (2 == words.Length) ? words[1] : null;
				String[] nameAndDelimiter = (arg ?? "").Split(new[] { ' ' }, 2);
				switch (words[0])
				{
					case "Text" when null != arg: output.WriteLine(editor.Text(arg)); break;
					// Play's result is never printed. Stop runs on this reading thread while the
					// playback task is running.
					case "Play": play = Task.Run(() => editor.Play()); break;
					case "Stop": editor.Stop(); break;
					case "Save" when null != arg: output.WriteLine(editor.Save(arg)); break;
					case "SaveAll" when 2 == nameAndDelimiter.Length: output.WriteLine(editor.SaveAll(nameAndDelimiter[0], nameAndDelimiter[1])); break;
					case "Exists": output.WriteLine(editor.Exists()); break;
					default: output.WriteLine("usage: Text preset＞words | Play | Stop | Save NAME | SaveAll NAME DELIMITER | Exists"); break;
				}
			}
			// The end of input waits for the last Play to finish before Dispose, so playback is
			// not cut short.
			play.Wait();
			editor.Dispose();
			return 0;
		}
	}
}
