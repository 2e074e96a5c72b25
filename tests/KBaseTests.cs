/*
 * Checks localisation, settings and string maps without playing the game. The assembly attribute
 * turns off parallel runs for every test class, because tests share static game state such as
 * Globals.sCfg, the localisation manager and files on disk.
 */
using System.IO;
using K;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Teldelin.Tests
{
	public class KBaseTests
	{
		[Fact]
		public void LangReadsTagsMultiLineCommentsAndParams()
		{
			string dir = Unity.GetExecutablePath() + "Localization/english/";
			// ##tag starts an entry, ##-- and --## bracket a comment whose tags are never loaded,
			// and $0$ and $1$ are filled from the extra arguments; lookups ignore case in both
			// category and tag.
			File.WriteAllText(dir + "testcat.txt",
				"##greeting\nHello there, $0$, you are a $1$.\n##--\n##hidden\nnever seen\n--##\n##poem\nline one\nline two\n");
			try
			{
				Globals.sCfg.SetStr("LOCALIZATION.Categories", "testcat");
				Assert.True(Lang.sLocalizationManager.LoadAll());
				Assert.Equal("Hello there, Player, you are a new gamer.", Lang.GetStr("TestCat", "GREETING", "Player", "new gamer"));
				// The lines of one entry are joined with Environment.NewLine.
				Assert.Equal("line one" + System.Environment.NewLine + "line two", Lang.GetStr("testcat", "poem"));
				Assert.False(Lang.HasStr("testcat", "hidden"));
				// An unknown tag returns the tag text itself.
				Assert.Equal("no_such_tag", Lang.GetStr("testcat", "no_such_tag"));
			}
			finally
			{
				// Reloads the settings and languages so later tests no longer see testcat.
				Globals.sCfg = CConfig.Load();
				File.Delete(dir + "testcat.txt");
				Lang.sLocalizationManager.LoadAll();
			}
		}

		[Fact]
		public void SettingsDefaultSaveReloadAndCaseInsensitiveKeys()
		{
			// Save writes to the real settings file, so its text is kept here and written back
			// afterwards.
			string path = CConfig.GetFilePath(), original = File.ReadAllText(path);
			try
			{
				CConfig cfg = CConfig.Load();
				Assert.Equal(7.5f, cfg.GetFloat("AUDIO.NoSuchKey", 7.5f));
				cfg.SetFloat("AUDIO.MusicVolume", 0.25f);
				cfg.SetBool("GAME.SaveAnywhere", true);
				Assert.True(cfg.Save());
				CConfig again = CConfig.Load();
				Assert.Equal(0.25f, again.GetFloat("audio.musicvolume", 1f));
				Assert.True(again.GetBool("Game.SaveAnywhere", false));
				// ToggleBool returns the new value, so true becomes false.
				Assert.False(again.ToggleBool("GAME.SaveAnywhere", false));
				Assert.False(again.GetBool("GAME.SaveAnywhere", true));
			}
			finally { File.WriteAllText(path, original); }
		}

		[Fact]
		public void MapCountsAndFindsPairsPutInItsListDirectly()
		{
			CIStrStrMap map = new CIStrStrMap();
			// The pairs are put straight into KeyValuePairs, and Count and the indexer must still
			// see them; CIStrStrMap matches keys without case, while CStrStrMap needs an exact
			// match.
			map.KeyValuePairs.Add(new CIStrStrKVP { Key = "Vig", Value = "vig_map_decka" });
			map.KeyValuePairs.Add(new CIStrStrKVP { Key = "other", Value = "x" });
			Assert.Equal(2, map.Count);
			Assert.Equal("vig_map_decka", map["VIG"]);
			CStrStrMap exact = new CStrStrMap();
			exact.KeyValuePairs.Add(new CStrStrKVP { Key = "Vig", Value = "v" });
			Assert.False(exact.ContainsKey("vig"));
		}
	}
}
