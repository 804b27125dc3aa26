/*
 * Parses key=value settings files read as Shift_JIS from the directory set by setDirPath. Results
 * are cached per full path together with the file's last-write time. Load re-reads a file only
 * when that time changes, and reports through updated whether it did.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace RemoteTalkEditor
{
	class SettingFileReader
	{
		public static Dictionary<string, string> Load(String filename, out bool updated)
		{
			// m_dirpath already ends in a separator or is empty, so plain concatenation works; the
			// full path is the cache key, so different relative spellings share one entry.
			filename = m_dirpath + filename;
			filename = Path.GetFullPath(filename);

			System.DateTime updatetime = File.GetLastWriteTime(filename);

			if ((m_updateTimes.ContainsKey(filename)) &&
				(updatetime == m_updateTimes[filename]))
			{
				updated = false;
				return m_params[filename];
			}

			var dict = new Dictionary<string, string>();
			using (StreamReader reader = new StreamReader(filename, Encoding.GetEncoding("Shift_JIS")))
			{
				String line;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();

					if (0 >= line.Length || '#' == line[0]) { continue; }

					// Only lines with exactly one '=' are kept: "a=b=c" splits into 3 items and is
					// skipped.
					String[] items = line.Split('=');
					if (2 != items.Length) { continue; }

					// A repeated key makes Add throw, and the cache is then left unchanged.
					dict.Add(items[0].Trim(), items[1].Trim());
				}
			}

			m_updateTimes[filename] = updatetime;
			m_params[filename] = new Dictionary<string, string>(dict);
			updated = true;
			return dict;
		}

		public static void setDirPath(string path)
		{
			// A non-empty path gets a trailing backslash unless it already ends in one or in '/':
			// "conf" becomes "conf\".
			if (0 < path.Count() &&
				'\\' != path[path.Count() - 1] &&
				'/' != path[path.Count() - 1])
			{
				path += '\\';
			}
			m_dirpath = path;
		}

		public static String getDirPath() { return m_dirpath; }

		static String m_dirpath = "";
		static Dictionary<string, DateTime> m_updateTimes = new Dictionary<string, DateTime>();
		static Dictionary<string, Dictionary<string, string>> m_params = new Dictionary<string, Dictionary<string, string>>();
	}
}
