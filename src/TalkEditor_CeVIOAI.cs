/*
 * Speaks text through the CeVIO AI remote service API instead of UI automation. Text resolves a
 * preset from the input, checks the cast against a fixed list and the available casts, then builds
 * a Talker2 with the preset's values. Play, Stop and Save act on that talker and on the text that
 * follows the preset. SaveAll reruns Text and Save for each delimited part of the last input.
 */
using System;
using System.Linq;

using CeVIO.Talk.RemoteService2;

namespace RemoteTalkEditor
{
	public class TalkEditor_CeVIOAI : TalkEditor
	{
		public TalkEditor_CeVIOAI(String name) { this.EDITOR_NAME = name; }
		public String GetEditorName() { return this.EDITOR_NAME; }
		public ResultTalkEditorSetup Setup()
		{
			HostStartResult ret = ServiceControl2.StartHost(false);
			if (ret != HostStartResult.Succeeded)
				return ResultTalkEditorSetup.ERROR;

			if (!ServiceControl2.IsHostStarted)
				return ResultTalkEditorSetup.ERROR;

			return ResultTalkEditorSetup.SUCCEEDED;
		}
		public void Dispose()
		{
			if (ServiceControl2.IsHostStarted)
				ServiceControl2.CloseHost(HostCloseMode.Default);
		}
		public Boolean Exists()
		{
			return ServiceControl2.IsHostStarted;
		}
		public Boolean Text(String text)
		{
			originalText = text;

			TalkerParameter talkerParam;
			// The text-file preset is tried first, and the XML lookup, with source 1, only if that
			// fails.
			if (!ReadPresetCeVIO.GetTalkerFromTxt(originalText, out talkerParam, out talkText) &&
				!ReadPresetCeVIO.GetTalkerFromXML(1, originalText, out talkerParam, out talkText))
			{
				// The name shown is the part before the first ＞.
				UtilMethods.ErrorDialog("指定したプリセット \"" + originalText.Split('＞')[0].Trim() + "\" が存在しません。");
				return false;
			}
			if (("IA" != talkerParam.Name) &&
				("ONE" != talkerParam.Name) && ("OИE" != talkerParam.Name) &&
				("小春六花" != talkerParam.Name) && ("さとうささら" != talkerParam.Name) &&
				("弦巻マキ (日)" != talkerParam.Name))
			{
				UtilMethods.ErrorDialog(talkerParam.Name + " はまだ非対応のキャラクターです。申し訳ありません。");
				return false;
			}

			// If the cast is not available, ONE and OИE are tried as each other's spelling: "ONE"
			// becomes "OИE" when only that one is listed.
			if (0 > Array.IndexOf(TalkerAgent2.AvailableCasts, talkerParam.Name))
			{
				bool find = false;
				if (("ONE" == talkerParam.Name) && (0 <= Array.IndexOf(TalkerAgent2.AvailableCasts, "OИE")))
				{
					find = true;
					talkerParam.Name = "OИE";
				}
				else if (("OИE" == talkerParam.Name) && (0 <= Array.IndexOf(TalkerAgent2.AvailableCasts, "ONE")))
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

			this.talker = new Talker2(talkerParam.Name);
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

			if (!talker.OutputWaveToFile(talkText, filename + ".wav"))
			{
				UtilMethods.ErrorDialog("CeVIOは、記号や空白のみのテキストをWAV出力することができません。");
				return false;
			}
			return true;
		}

		public bool SaveAll(String filename, String delimiter)
		{
			// originalText is null until Text has run. Split is evaluated once, and each part,
			// untrimmed, is passed back to Text, which then overwrites originalText.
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
		private Talker2 talker;
		private String originalText;
		private String talkText;
		private SpeakingState2 speakingState;
		private readonly String EDITOR_NAME;
	}
}
