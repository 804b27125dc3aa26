/*
 * Speaks text through the CeVIO Creative Studio remote service API, expecting a host with major
 * version 7. Setup refuses a running host of another version, then starts the host. Text resolves
 * a preset from the input, checks the cast against a fixed list and the available casts, then
 * builds a Talker with the preset's values. Play, Stop and Save act on that talker and on the text
 * that follows the preset. SaveAll reruns Text and Save for each delimited part.
 */
using System;
using System.Linq;

using CeVIO.Talk.RemoteService;

namespace RemoteTalkEditor
{
	public class TalkEditor_CeVIOCreativeStudio : TalkEditor
	{
		public TalkEditor_CeVIOCreativeStudio(String name) { this.EDITOR_NAME = name; }
		public String GetEditorName() { return this.EDITOR_NAME; }
		public ResultTalkEditorSetup Setup()
		{
			// The version is checked only when HostVersion returns one.
			Version ver = ServiceControl.HostVersion;
			if (null != ver)
			{
				if (7 != ver.Major)
				{
					UtilMethods.ErrorDialog("CeVIO CS7ではなく、CeVIO CS" + ver.Major + "が起動しています。\n非対応バージョンですので、CeVIO CS" + ver.Major + "閉じてください。");
					// The version is read again after the dialog, so setup continues if the other
					// version is gone by then.
					ver = ServiceControl.HostVersion;
					// アップデートを促したのに、CeVIO CS6が起動しているとき
					if ((null != ver) && (7 != ver.Major))
					{
						return ResultTalkEditorSetup.ERROR_CEVIO_VERSION_UNMATCHED;
					}
				}
			}

			// A failed start and a host that still is not running both give plain ERROR.
			HostStartResult ret = ServiceControl.StartHost(false);
			if (ret != HostStartResult.Succeeded)
				return ResultTalkEditorSetup.ERROR;

			if (!ServiceControl.IsHostStarted)
				return ResultTalkEditorSetup.ERROR;

			return ResultTalkEditorSetup.SUCCEEDED;
		}
		public void Dispose()
		{
			if (ServiceControl.IsHostStarted)
				ServiceControl.CloseHost(HostCloseMode.Default);
		}
		public Boolean Exists()
		{
			return ServiceControl.IsHostStarted;
		}
		public Boolean Text(String text)
		{
			originalText = text;

			TalkerParameter talkerParam;
			// The text-file preset is tried first, and the XML lookup, with source 0, only if that
			// fails.
			if (!ReadPresetCeVIO.GetTalkerFromTxt(originalText, out talkerParam, out talkText) &&
				!ReadPresetCeVIO.GetTalkerFromXML(0, originalText, out talkerParam, out talkText))
			{
				UtilMethods.ErrorDialog("指定したプリセット \"" + originalText.Split('＞')[0].Trim() + "\" が存在しません。");
				return false;
			}
			if (("IA" != talkerParam.Name) &&
				("ONE" != talkerParam.Name) && ("OИE" != talkerParam.Name) &&
				("小春六花" != talkerParam.Name) && ("さとうささら" != talkerParam.Name) &&
				("すずきつづみ" != talkerParam.Name) && ("タカハシ" != talkerParam.Name))
			{
				UtilMethods.ErrorDialog(talkerParam.Name + " はまだ非対応のキャラクターです。申し訳ありません。");
				return false;
			}

			// If the cast is not available, ONE and OИE are tried as each other's spelling: "OИE"
			// becomes "ONE" when only that one is listed.
			if (0 > Array.IndexOf(TalkerAgent.AvailableCasts, talkerParam.Name))
			{
				bool find = false;
				if (("ONE" == talkerParam.Name) && (0 <= Array.IndexOf(TalkerAgent.AvailableCasts, "OИE")))
				{
					find = true;
					talkerParam.Name = "OИE";
				}
				else if (("OИE" == talkerParam.Name) && (0 <= Array.IndexOf(TalkerAgent.AvailableCasts, "ONE")))
				{
					find = true;
					talkerParam.Name = "ONE";
				}

				if (!find)
				{
					UtilMethods.ErrorDialog(String.Format("指定されたキャラクター名\"{0}\"は存在しないか、ライセンス認証されていません。", talkerParam.Name));
					return false;
				}
			}

			this.talker = new Talker(talkerParam.Name);
			// An empty Cast fails without a dialog.
			if ("" == talker.Cast)
			{
				return false;
			}

			talker.Volume = talkerParam.Volume;
			talker.Speed = talkerParam.Speed;
			talker.Tone = talkerParam.Tone;
			talker.Alpha = talkerParam.Alpha;
			talker.ToneScale = talkerParam.ToneScale;
			for (int idx = 0; idx < talkerParam.ParamNames.Length; idx++)
			{
				// Names and values are paired by index, and a component whose Name differs from
				// the requested name counts as missing.
				if (talker.Components[talkerParam.ParamNames[idx]].Name != talkerParam.ParamNames[idx])
				{
					UtilMethods.ErrorDialog("指定したパラメータ \"" + talkerParam.ParamNames[idx] + "\" が存在しません。");
					return false;
				}
				talker.Components[talkerParam.ParamNames[idx]].Value = talkerParam.ParamValues[idx];
			}

			return true;
		}

		public void Play()
		{
			if (null == talker)
				return;

			speakingState = talker.Speak(talkText);
			// Blocks until speech finishes.
			speakingState.Wait();
		}

		public void Stop()
		{
			if (null != talker)
			{
				talker.Stop();
			}
		}

		public bool Save(String filename)
		{
			if (null == talker)
				return false;

			// ".wav" is added here, so SaveAll's "out-0" becomes "out-0.wav".
			if (!talker.OutputWaveToFile(talkText, filename + ".wav"))
			{
				UtilMethods.ErrorDialog("CeVIOは、記号や空白のみのテキストをWAV出力することができません。");
				return false;
			}
			return true;
		}

		public bool SaveAll(String filename, String delimiter)
		{
			// originalText is null until Text has run. Split is evaluated once, and Text then
			// overwrites originalText with each part.
			if (null == originalText)
				return false;

			int count = 0;
			foreach (var text in originalText.Split(new string[] { delimiter }, StringSplitOptions.None))
			{
				if (!this.Text(text) || !this.Save(filename + "-" + count)) return false;
				count++;
			}
			return true;
		}

		//--------------------------------
		private Talker talker;
		private String originalText;
		private String talkText;
		private SpeakingState speakingState;
		private readonly String EDITOR_NAME;
	}
}
