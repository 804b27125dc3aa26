// Stand-in for CeVIO AI's remote-service assembly (CeVIO.Talk.RemoteService2), which ships only with
// the editor. It works as the CS7 stand-in beside it does, with its own host and casts.
using System;

namespace CeVIO.Talk.RemoteService2
{
	public enum HostStartResult { Succeeded }

	public enum HostCloseMode { Default }

	public static class ServiceControl2
	{
		public static bool IsHostStarted { get; private set; }
		public static HostStartResult StartHost(bool noWait) { IsHostStarted = true; return HostStartResult.Succeeded; }
		public static void CloseHost(HostCloseMode mode) { IsHostStarted = false; }
	}

	public static class TalkerAgent2
	{
		public static readonly String[] AvailableCasts = { "さとうささら", "小春六花", "IA", "ONE" };
	}

	public class SpeakingState2 : CeVIO.Talk.RemoteService.SpeakingState
	{
		internal SpeakingState2(TimeSpan length) : base(length) { }
	}

	public class Talker2 : CeVIO.Talk.RemoteService.Talker
	{
		public Talker2(String cast) : base(cast, TalkerAgent2.AvailableCasts) { }

		public new SpeakingState2 Speak(String text)
		{
			var state = new SpeakingState2(Length(text));
			speaking = state;
			return state;
		}
	}
}
