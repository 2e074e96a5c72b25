/*
 * The settings are loaded once, when Globals is first used, into one shared CConfig that other
 * code reads through Globals.sCfg. Save rewrites the file from the values currently held.
 */
using System;
using System.IO;
using System.Text;

namespace K
{
	/// <summary>
	/// The game's settings, read from the GlobalSettings file beside the executable: one "SECTION.Key=value" per
	/// line, '#' or "//" starting a comment.
	/// </summary>
	public class CConfig : CMultiVarContainer
	{
		public const string sFileName = "GlobalSettings.ini";

		public static string GetFilePath() { return Unity.GetExecutablePath() + sFileName; }

		public static CConfig Load()
		{
			CConfig cfg = new CConfig();
			string path = GetFilePath();
			if (File.Exists(path))
			{
				foreach (string raw in File.ReadAllLines(path))
				{
					string line = raw.Trim();
					int eq = line.IndexOf('=');
					// Lines with no '=', or starting with '=' (eq is 0), are skipped; a repeated
					// key keeps its last value because SetStr replaces it.
					if (line.StartsWith("#") || line.StartsWith("//") || eq <= 0)
						continue;
					cfg.SetStr(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
				}
			}
			return cfg;
		}

		public bool Save()
		{
			try
			{
				// Only key=value lines are written, so comments in the file read at Load are lost.
				File.WriteAllText(GetFilePath(), GetVarListStr());
				return true;
			}
			catch (Exception e)
			{
				Log.Error("Config: failed to save " + GetFilePath() + ": " + e.Message);
				return false;
			}
		}

		public bool ToggleBool(string inKey, bool inDefault)
		{
			// Toggling a missing key flips inDefault, so with inDefault true the key is stored as
			// false.
			bool v = !GetBool(inKey, inDefault);
			SetBool(inKey, v);
			return v;
		}
	}

	public static class Globals
	{
		public static CConfig sCfg = CConfig.Load();
	}
}
