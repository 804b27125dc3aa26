using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RemoteTalkEditor
{
	/// <summary>
	/// A CeVIO cast with the values a preset gives it; a value the preset leaves out is 50.
	/// </summary>
	class TalkerParameter
	{
		public String Name;
		public uint Volume = 50;
		public uint Speed = 50;
		public uint Tone = 50;
		public uint Alpha = 50;
		public uint ToneScale = 50;
		public String[] ParamNames;
		public uint[] ParamValues;
	}

	/// <summary>
	/// Finds the preset of "preset＞words" in presets.txt ("name = key:value, key:value") or in the XML
	/// preset file of a CeVIO version (a Preset element with a name attribute and one attribute a key).
	/// </summary>
	class ReadPresetCeVIO
	{
		public static bool GetTalkerFromTxt(String text, out TalkerParameter talkerParam, out String talkText)
		{
			talkerParam = null;
			String preset = SplitPreset(text, out talkText);
			bool updated;
			String settings;
			if ((null == preset) || !SettingFileReader.Load("presets.txt", out updated).TryGetValue(preset, out settings))
				return false;

			talkerParam = ToTalkerParameter(settings.Split(',').Select(setting => setting.Split(':'))
				.Where(valueSets => 2 == valueSets.Length)
				.Select(valueSets => Tuple.Create(valueSets[0].Trim(), valueSets[1].Trim())));
			return true;
		}

		/// <param name="type">0: CeVIO CS7, 1: CeVIO AI</param>
		public static bool GetTalkerFromXML(int type, String text, out TalkerParameter talkerParam, out String talkText)
		{
			talkerParam = null;
			String preset = SplitPreset(text, out talkText);
			if (null == preset)
				return false;

			var element = XDocument.Load(Path.GetFullPath(SettingFileReader.getDirPath() + XML_FILES[type])).Root
				.Elements("Preset").FirstOrDefault(e => preset == (String)e.Attribute("name"));
			if (null == element)
				return false;

			talkerParam = ToTalkerParameter(element.Attributes().Where(a => "name" != a.Name.LocalName)
				.Select(a => Tuple.Create(a.Name.LocalName, a.Value.Trim())));
			return true;
		}

		/// <summary>
		/// Returns the preset name before the full-width ＞, or null when there is none.
		/// </summary>
		private static String SplitPreset(String text, out String talkText)
		{
			int pos = text.IndexOf('＞');
			talkText = (0 > pos) ? null : text.Substring(pos + 1).Trim();
			return (0 > pos) ? null : text.Substring(0, pos).Trim();
		}

		private static TalkerParameter ToTalkerParameter(IEnumerable<Tuple<String, String>> settings)
		{
			var talkerParam = new TalkerParameter();
			var names = new List<String>();
			var values = new List<uint>();
			foreach (var setting in settings)
			{
				switch (setting.Item1)
				{
					case "声": talkerParam.Name = setting.Item2; break;
					case "音量": talkerParam.Volume = uint.Parse(setting.Item2); break;
					case "速度": talkerParam.Speed = uint.Parse(setting.Item2); break;
					case "音程": talkerParam.Tone = uint.Parse(setting.Item2); break;
					case "声質": talkerParam.Alpha = uint.Parse(setting.Item2); break;
					case "抑揚": talkerParam.ToneScale = uint.Parse(setting.Item2); break;
					default:
						// Any other key is a component of the cast, such as 元気.
						names.Add(setting.Item1);
						values.Add(uint.Parse(setting.Item2));
						break;
				}
			}
			talkerParam.ParamNames = names.ToArray();
			talkerParam.ParamValues = values.ToArray();
			return talkerParam;
		}

		private static readonly String[] XML_FILES = { "presets_CeVIO_CS7.xml", "presets_CeVIO_AI.xml" };
	}
}
