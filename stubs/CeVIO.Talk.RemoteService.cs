// Stand-in for CeVIO CS7's remote-service assembly (CeVIO.Talk.RemoteService), which ships only with
// the editor. The host "starts" inside this process; a talker keeps its values in memory, speaks by
// waiting as long as its text takes, and writes that length of tone as a PCM WAV file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace CeVIO.Talk.RemoteService
{
	public enum HostStartResult { Succeeded }

	public enum HostCloseMode { Default }

	public static class ServiceControl
	{
		public static bool IsHostStarted { get; private set; }
		public static Version HostVersion { get { return IsHostStarted ? new Version(7, 0) : null; } }
		public static HostStartResult StartHost(bool noWait) { IsHostStarted = true; return HostStartResult.Succeeded; }
		public static void CloseHost(HostCloseMode mode) { IsHostStarted = false; }
	}

	public static class TalkerAgent
	{
		public static readonly String[] AvailableCasts = { "さとうささら", "すずきつづみ", "IA", "OИE" };
	}

	public class SpeakingState
	{
		internal SpeakingState(TimeSpan length) { end = DateTime.Now + length; }
		public void Wait() { stopped.WaitOne(TimeSpan.FromTicks(Math.Max(0, (end - DateTime.Now).Ticks))); }
		internal void Stop() { stopped.Set(); }

		private readonly DateTime end;
		private readonly ManualResetEvent stopped = new ManualResetEvent(false);
	}

	public class TalkerComponent
	{
		public String Name { get; internal set; }
		public uint Value { get; set; }
	}

	public class TalkerComponentCollection
	{
		/// <summary>An unknown name gives a component with no name.</summary>
		public TalkerComponent this[String name]
		{
			get { return components.FirstOrDefault(c => name == c.Name) ?? new TalkerComponent { Name = "" }; }
		}

		private readonly List<TalkerComponent> components =
			new[] { "普通", "元気", "怒り", "哀しみ" }.Select(name => new TalkerComponent { Name = name }).ToList();
	}

	public class Talker
	{
		public Talker(String cast) : this(cast, TalkerAgent.AvailableCasts) { }

		protected Talker(String cast, String[] availableCasts)
		{
			Cast = availableCasts.Contains(cast) ? cast : "";
		}

		public String Cast { get; private set; }
		public uint Volume { get; set; }
		public uint Speed { get; set; }
		public uint Tone { get; set; }
		public uint Alpha { get; set; }
		public uint ToneScale { get; set; }
		public TalkerComponentCollection Components { get; } = new TalkerComponentCollection();

		public SpeakingState Speak(String text) { return speaking = new SpeakingState(Length(text)); }

		public void Stop() { speaking?.Stop(); }

		/// <summary>Returns false for a text of only symbols or white space.</summary>
		public bool OutputWaveToFile(String text, String path)
		{
			if (!text.Any(char.IsLetterOrDigit))
				return false;

			const int rate = 16000;
			int samples = (int)(Length(text).TotalSeconds * rate);
			using (var writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write("RIFF".ToCharArray());
				writer.Write(36 + samples * 2);
				writer.Write("WAVEfmt ".ToCharArray());
				writer.Write(16);
				writer.Write((short)1);		// PCM
				writer.Write((short)1);		// mono
				writer.Write(rate);
				writer.Write(rate * 2);
				writer.Write((short)2);
				writer.Write((short)16);
				writer.Write("data".ToCharArray());
				writer.Write(samples * 2);
				for (int i = 0; i < samples; i++)
					writer.Write((short)(Volume * 200 * Math.Sin(2 * Math.PI * (110 + 4 * Tone) * i / rate)));
			}
			return true;
		}

		/// <summary>150 ms a character at Speed 50, shorter as Speed rises.</summary>
		protected TimeSpan Length(String text) { return TimeSpan.FromMilliseconds(150.0 * text.Length * 100 / (50 + Speed)); }

		protected SpeakingState speaking;
	}
}
