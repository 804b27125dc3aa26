using System;

namespace RemoteTalkEditor
{
	/// <summary>
	/// One text-to-speech editor driven from outside; a class per editor.
	/// </summary>
	public interface TalkEditor
	{
		String GetEditorName();
		ResultTalkEditorSetup Setup();
		void Dispose();
		Boolean Exists();
		Boolean Text(String text);
		void Play();
		void Stop();
		bool Save(String filename);
		bool SaveAll(String filename, String delimiter);
	}

	public enum ResultTalkEditorSetup
	{
		SUCCEEDED,
		ERROR,
		ERROR_NO_WINDOW,
		ERROR_PLATFORM_UNMATCHED,
		ERROR_CEVIO_VERSION_UNMATCHED,
	}
}
