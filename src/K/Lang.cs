using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

////////////////////////////////////////
namespace K
{
//========================================
//========================================
public static class Lang
{
	//the static localization manager (singleton)
	public static CLocalizationManager	sLocalizationManager = new CLocalizationManager();

	//you can get non-text, eg, string, paths, vector, etc, from cfg loaded from the game's GlobalSettings file
	//but you should get text from the localized strings
	//if the string is missing, it'll display the tag, and you should see an error in console telling you which tag is missing
	public static string	GetStr(string inCategory, string inTag)	{return sLocalizationManager.GetStr(inCategory, inTag);}
	/// <summary>
	/// Keys are built as lower-cased "category.tag", so lookups ignore the case of both parts.
	/// </summary>
	public static bool		HasStr(string inCategory, string inTag, bool inReportError = false)	{return sLocalizationManager.HasStr(inCategory, inTag, inReportError);}
	/// <summary>
	/// This overload compares the key exactly as given, so it must already be a lower-case
	/// "category.tag" to match stored entries.
	/// </summary>
	public static bool		HasStr(string inKey)	{return sLocalizationManager.HasStr(inKey); }
	
	//get current language
	public static string	GetCurrentLanguage() {return Globals.sCfg.GetStr("LOCALIZATION.Language", "english"); }
	/// <summary>
	/// The comparison ignores case, and "english" is also what is used when the setting is absent.
	/// </summary>
	public static bool		IsCurrentLanguageDefault() {return Globals.sCfg.GetStr("LOCALIZATION.Language", "english").ToLower() == "english"; }

	//this allow you to insert param value on the spot
	public static string GetStr(string inCategory, string inTag, params string[] inStrParams)
	{
		// If the entry is missing this is the tag itself, and the replacements below run on that
		// text.
		string str = sLocalizationManager.GetStr(inCategory, inTag);
		int index = 0;
		foreach (string sSub in inStrParams)
		{
			//each param(inStrParams) is substituted in locaiton based on its index-order
			//
			//eg, if the localization tag looks like this:
			/*
				##some_group_of_strings
				Hello there, $0$, you are a $1$.
			*/
			//you can call like this:
			/*
				Lang.GetStr("gui", "some_group_of_strings", "Player", "new gamer"); //notice the 1st and 2nd param passed in
				//gives you: "Hello there, Player, you are a new gamer."
			*/
			str = str.Replace("$"+index+"$",sSub);
			++index;
		}
		return str;
	}
	
	
	
	//inside your .ini for convesation, you can put things like this.
	/*
		//inside an .ini file that manages convo template
		param0=#localizedstrings@welcome_message@#;

		//#convo@welcome_message# is an example of this class
		//it says, go down one level to "convo" file, then one level down to look for tag called "welcome_message"
		text=Welcome to $Player.PlayerName$ = #convo@welcome_message#;
	*/
	[System.Serializable]
	public class LocalizedString
	{
		//this should be fixed, don't allow modification
		private const string sCategory = "localizedstrings";
		
		//leave this public
		[SerializeField]
		public string _Tag;
		
		//override the default so you can return the translated/localized version of the string
		public override string ToString()
		{
			// The category is fixed, so only tags from the "localizedstrings" category can be
			// reached through this class.
			return Lang.GetStr(sCategory, _Tag);
		}
	}
	

//------------------------------------------
//------------------------------------------
public class CLocalizationManager
{
	//------------------------------------------
	//can carve this out into another class
	
	protected List<string>	_AvailableLanguages;
	/// <summary>
	/// This is refreshed from the config on every LoadAll and is used in paths and log text.
	/// </summary>
	protected string			_CurrentLanguage = "english";
	protected string			_DirectoryPath = string.Empty;

	//the big hashtable, super fast
	public Hashtable _Data = new Hashtable();

	
	
	
	//------------------------------------------
	//------------------------------------------
	public CLocalizationManager()
	{
		// The first load runs here, and the static field initializer in Lang creates this manager,
		// so Globals.sCfg must be readable before Lang is first used.
		LoadAll();
	}
		
	//------------------------------------------
	//------------------------------------------
	public string GetStr(string inCategory, string inTag)
	{
		// Both parts are lower-cased to match how ParseTextData stores its keys.
		string key = inCategory.ToLower()+"."+inTag.ToLower();
		if (_Data.ContainsKey(key))
		{
			return _Data[key] as string;
		}
		// ErrorOnce reports each missing key a single time, however often it is asked for.
		Log.ErrorOnce("Localization: Failed to find Entry for: " + key);
		// Returning the tag shows readable text instead of null.
		return inTag;
	}

	//------------------------------------------
	//------------------------------------------
	public bool HasStr(string inCategory, string inTag, bool inReportError = false)
	{
		return HasStr(inCategory.ToLower()+"."+inTag.ToLower(), inReportError);
	}
	
	//------------------------------------------
	//------------------------------------------
	public bool HasStr(string inKey, bool inReportError = false)
	{
		bool hasit = _Data.ContainsKey(inKey);
		if (inReportError == true && hasit == false)
			Log.ErrorOnce("Localization: Failed to find Entry for: " + inKey);
		return hasit;
	}
	
	
	//------------------------------------------
	//------------------------------------------
	public List<string> GetAvailableLanguages()
	{
		//has cache
		if (_AvailableLanguages != null)
			return _AvailableLanguages;
		try
		{
			string localizationBaseDir = GetLocalizationBaseDir();
			// The list is cached after the first success; if this throws, null is returned and the
			// next call tries again.
			_AvailableLanguages = IO.GetFoldersInDir(localizationBaseDir);
			//build the list from file system for first time, then the list will be cache
		}
		catch (Exception e)
		{
			Log.Error("Localization: GetAvailableLanguages Error("+_CurrentLanguage+"): Unhandled Exception: " + e.ToString());
		}
		
		return _AvailableLanguages;
	}
	
	//------------------------------------------
	public void ChangeLanguage(string inLanguage)
	{
		// The name is normalised to lower case to match the folder names compared below.
		inLanguage = inLanguage.ToLower().Trim();
		
		// Returns early when the language is unchanged, so nothing is reloaded.
		if (Lang.GetCurrentLanguage().ToLower() == inLanguage)
			return; //already this language, no change
			
		//only allow language that are available 
		GetAvailableLanguages();	//fills the cache on first use
		for(int i=0; i<_AvailableLanguages.Count; ++i)	{if (_AvailableLanguages[i].ToLower() == inLanguage)	{
			//change the config
			Globals.sCfg.SetStr("LOCALIZATION.Language", inLanguage);
			// LoadAll reads the language from the config, so the config has to be written first,
			// as it is just above.
			LoadAll();	//reasonably OK to loadall while in-game
		}} 
	}

	//------------------------------------------
	// This is where the localization files should resieds
	protected string GetLocalizationBaseDir()
	{
	/*
		//when you load language, it has the following steps:
		1) check for localization folder, if exist read all file from locaiton folder
		2) if separate localization folder doesn't exist, try to load all language out of Resources folder in your Plugins folder, this is when you want the DB to be sealed into the assembly, via Resources subfolder
	 */
		string path = Globals.sCfg.GetStr("LOCALIZATION.FilePath", "Localization\\");
		// Backslash separators are assumed throughout; the resource path converts them to '/'
		// later.
		if (!path.EndsWith("\\"))	{path += "\\";}
			return Unity.GetExecutablePath() + path;
	}
		
	protected string GetLocalizationDir()
	{
		// The language name doubles as the folder name under the base directory.
		string path = GetLocalizationBaseDir() + Lang.GetCurrentLanguage();
		if (!path.EndsWith("\\"))	{path += "\\";}
		return path;
	}
	
	public string GetLocalizedConvoDir()	{return GetLocalizationDir() + "convo\\";	}
	
	//------------------------------------------
	// Reads localization data from all the file localized in certain directory
	// each .txt files represents a category
	// Each .txt file contains many localized strings for that exact category
	//------------------------------------------
	public bool LoadAll()
	{
		// Clearing first means a failed load leaves no strings, and every lookup then falls back
		// to its tag.
		_Data.Clear();
		
		try
		{
			//here we don't need a ConfigManager, because it is too early to setup. use a straightforward way.
			bool forceResource = Globals.sCfg.GetBool("LOCALIZATION.ForceLoadResource", false);
			
			_CurrentLanguage = Lang.GetCurrentLanguage();
			_DirectoryPath = GetLocalizationBaseDir();
			string path = GetLocalizationDir();
					
			// ForceLoadResource makes it skip the folder even when the folder exists.
			if ((forceResource == false) && (Directory.Exists(path)) )
			{
				//load via file path
				Log.MsgVerbose("K Localization: loading from physical files at: " + path);
				
				DirectoryInfo info = new DirectoryInfo(path);
				// Subfolders are searched too, and the category is the bare file name, so
				// same-named files in different subfolders share one category.
				FileInfo[] fileInfo = info.GetFiles("*.*", SearchOption.AllDirectories); //dump out all the files
				foreach (FileInfo fi in fileInfo)
				{
					// The extension check is case-sensitive, so ".TXT" is skipped.
					if (fi.Extension == ".txt" || fi.Extension == ".ini" || fi.Extension == ".cfg")
					{
						// All three accepted extensions are four characters including the dot, so
						// "gui.txt" becomes "gui".
						string categoryName = fi.Name.Substring(0, fi.Name.Length-4); //trim off ".txt" extension
						LoadFile(fi.FullName, categoryName);
					}
					
				}
			}
			else
			{
				//not physical exist? fail, load from Resources folder?
				if (forceResource == true)
				{
					Log.MsgVerbose("K Localization: loading from resources since it was forced via Config");
				}
				else
				{
					Log.MsgVerbose("K Localization: loading from resources since localization folder doesn't exist at: " + path);
				}
				
				//load via Resources folder
				string categories = Globals.sCfg.GetStr("Localization.Categories", "localizedstrings;notification;quests;vignettes;wallplaques;gui;convo");
				
				// With no folder to list, the categories have to be named in the config, and one
				// resource is loaded per entry.
				string[] catList = categories.Split(';');
				foreach(string cat in catList)
				{
					// Backslashes are turned into '/' for the Resources.Load path.
					LoadResource(_DirectoryPath.Replace("\\","/")+_CurrentLanguage+"/"+ cat, cat);
				}
			}
		}
		catch (Exception e)
		{
			Log.Error("Localization: Loading Error("+_CurrentLanguage+"): Unhandled Exception: " + e.ToString());
			return false;
		}
		
		return true;
	
	}
	
	// Loads and adopts data from a single language file that is placed
	// in the directory at startup 
	//------------------------------------------
	protected bool LoadFile(string inFileName, string inCategory)
	{
		try
		{
            if (Globals.sCfg.GetBool("DEBUG.LogLocalizationLoading", false) == true)
            {
                Log.Msg("KLocalization: Loading (" + _CurrentLanguage + "), file (" + inFileName + ") in Category (" + inCategory + ")");
            }

			//read the data in the file
			StreamReader sr = new StreamReader(inFileName);
			string data = sr.ReadToEnd();
			sr.Close();

			if (String.IsNullOrEmpty(data) == false)
			{
				ParseTextData(data, inCategory);
				return true;
			}
			
			// Throwing here routes an empty file to the shared catch, so it is logged as an error.
			throw new Exception("KLocalization: ERROR: File failed to read: " + inFileName);
		}
		catch(Exception e)
        {
			Log.Error("KLocalization: Loading Error("+_CurrentLanguage+"), file ("+inFileName + "): Unhandled Exception: " + e.ToString());
        }
        return false;
	}
	
	//------------------------------------------
	//------------------------------------------
	protected bool LoadResource(string inFileName, string inCategory)
	{
		try
		{
			//read the data in the file from the Resource folder
			TextAsset theresource = Resources.Load(inFileName) as TextAsset;
			
			// Resources.Load returns null for a missing asset rather than throwing.
			if (theresource == null)
				throw new Exception("KLocalization: ERROR: Resources failed to open: " + inFileName);
            
			//parse it
			return ParseTextData(theresource.text, inCategory);
		}
		catch(Exception e)
        {
			Log.Error("KLocalization: Loading Error("+_CurrentLanguage+"), resource ("+inFileName + "): Unhandled Exception: " + e.ToString());
        }
        return false;
	}
	
	//------------------------------------------
	//------------------------------------------
	protected bool ParseTextData(string inData, string inCategory)
	{
		int line=0;
		try
		{
			// The category is lower-cased here and tags are lower-cased when read, so stored keys
			// are entirely lower case.
			inCategory = inCategory.ToLower();
			
			//setup file parse
			char[] trimChars = new char[]{' ', '"'};
			string strx, key="", str="";

			StringReader sr = new StringReader(inData);
			// A "##--" header starts a comment block that lasts until a line containing "--##" or
			// the end of input.
			bool commenting = false;
			while (true)
			{
				strx = sr.ReadLine();
				if (commenting)
				{
					// Leaving the block resets the key and text, so nothing inside it becomes an
					// entry.
					if (strx == null || strx.Contains("--##")) {commenting = false; key=""; str="";}
					continue;
				}
				
				// A new "##" header or the end of input closes the entry collected so far.
				if (strx == null || strx.StartsWith("##")) //new token or end of file
				{
					//end a token
					if (key != "")
					{
						str = str.TrimEnd(trimChars);
						if (String.IsNullOrEmpty(str))
							Log.WarnOnce("KLocalization: ERROR: Empty tag [" + key + "] in Category " + inCategory);
						
						// Hashtable.Add throws on a duplicate key, which sends control to the
						// catch and drops the rest of this category.
						_Data.Add(inCategory+"."+key.ToLower(), str);
						
						key="";	str="";
					}
				}
				
				if (strx == null)
					break;
					
				//trim this line down for easy comparison
				strx = strx.Trim();
				
				
				if ( strx.StartsWith("##") ) //new token
				{
					// The tag is the rest of the header line, and the text lines after it form its
					// value.
					key = strx.Substring("##".Length).ToLower();
					if (key.StartsWith("--")) //multi-line start
						commenting = true;
				}
				else
				{
					//multiline support: if the build-up string is not empty, insert new line
					if (!String.IsNullOrEmpty(str))				{str += Environment.NewLine;}
					
					//then insert the line
					str += strx;
				}
				
				++line;
			}
			return true;
		}
		catch(Exception e)
        {
			// line counts the lines handled so far, which locates the failure.
			Log.Error("KLocalization: Parsing Error("+_CurrentLanguage+"), Category ["+inCategory+"["+line.ToString()+"]: Unhandled Exception: " + e.ToString());
        }
        return false;
	}


}




}
}
