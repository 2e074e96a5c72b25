/*
 * Sets up this game's controller: in Awake it initialises the input system, GUI skin, default key
 * and axis bindings and the cursor. It also turns tag-bearing text into display text. LocalizeTags
 * first runs the base localizer, then fills player-gender tags, then resolves each remaining
 * $token$ from gameplay variables or the script evaluator, and last swaps [[Input.Name]] tags for
 * readable binding names. GetInputName, GetX360InputName and HumanizeInputName form that
 * binding-name chain. The achievement component is found lazily, cached in a static field, and
 * saved before every save and every return to the main menu.
 */
using UnityEngine;

using K;
using PM2.Quest;

namespace Teldelin
{
	public class KarGameController : PM2.PM2GameController
	{
		[Header("GUI")]
		public Texture2D _Cursor;
		public CursorMode _CursorMode = CursorMode.Auto;
		public Vector2 _CursorHotSpot = Vector2.zero;


		// GUI Related
		public GUISkin _cGuiSkin;
		/// <summary>
		/// Default background colour for cGUI windows, set in Awake.
		/// </summary>
		public Color _cGuiColor = new Color(0.09f,0.77f,1,1);

		[Header("Misc")]
            public string _TagLocalizationCategory = "localizedstrings";
		protected Teldelin.Gui.KarGuiScreenLogicPause _PauseMenu;

		public override void Awake()
		{
			// The base Awake runs first, and cInput.Init must run before any SetKey or SetAxis
			// call below registers bindings.
			base.Awake();

			cInput.Init();

			cGUI.cSkin = _cGuiSkin;
			cGUI.bgColor = _cGuiColor;
			cGUI.windowMaxSize = new Vector2(1024,600);


			// Setup default input config
			cInput.SetKey("LookLeft",			"Joy1 Axis 4-");
			cInput.SetKey("LookRight",			"Joy1 Axis 4+");
			cInput.SetKey("LookUp",				"Joy1 Axis 5+");
			cInput.SetKey("LookDown",			"Joy1 Axis 5-");
			// Each look axis is built from two of the keys above. Its sensitivity, gravity and
			// deadzone come from config, falling back to 3, 100 and 0.01.
			cInput.SetAxis("LookHorizontal",	"LookLeft",		"LookRight",K.Globals.sCfg.GetFloat("INPUT.LookJoySensitivty",3.0f)
				,K.Globals.sCfg.GetFloat("INPUT.LookJoyAxisGravity",100.0f)
				,K.Globals.sCfg.GetFloat("INPUT.LookJoyDeadzone",0.01f));
			cInput.SetAxis("LookVertical",		"LookUp",		"LookDown",K.Globals.sCfg.GetFloat("INPUT.LookJoySensitivty",3.0f)
				,K.Globals.sCfg.GetFloat("INPUT.LookJoyAxisGravity",100.0f)
				,K.Globals.sCfg.GetFloat("INPUT.LookJoyDeadzone",0.01f));

			cInput.SetKey("MoveLeft",			"A",			"Joy1 Axis 1-");
			cInput.SetKey("MoveRight",			"D",			"Joy1 Axis 1+");
			cInput.SetKey("MoveForward",		"W",			"Joy1 Axis 2-");
			cInput.SetKey("MoveBackward",		"S",			"Joy1 Axis 2+");

			// The movement axes combine the keyboard and left-stick keys. Their defaults are 10, 3
			// and 0.001 unless config overrides them.
			cInput.SetAxis("MoveHorizontal",	"MoveLeft",		"MoveRight",K.Globals.sCfg.GetFloat("INPUT.MoveAxisSensitivty",10.0f)
				,K.Globals.sCfg.GetFloat("INPUT.MoveAxisGravity",3.0f)
				,K.Globals.sCfg.GetFloat("INPUT.MoveAxisDeadzone",0.001f));
			cInput.SetAxis("MoveVertical",		"MoveForward",	"MoveBackward",K.Globals.sCfg.GetFloat("INPUT.MoveAxisSensitivty",10.0f)
				,K.Globals.sCfg.GetFloat("INPUT.MoveAxisGravity",3.0f)
				,K.Globals.sCfg.GetFloat("INPUT.MoveAxisDeadzone",0.001f));

			cInput.SetKey("Escape",		"Escape",	"Joystick1Button7");	// For skipping dialogue and stopping walk cycles
			cInput.SetKey("Cancel",		"Mouse1",			"Joystick1Button1");
			cInput.SetKey("Interact",	"Mouse0",			"Joystick1Button0");
			cInput.SetKey("Jump",		"Space",			"Joystick1Button3");
			// Sprint Key
			cInput.SetKey("Sprint",	"LeftShift",			"Joy1 Axis 10+");
			cInput.SetKey("Crouch",	"LeftControl",		    "Joy1 Axis 9+");
			cInput.SetKey("CrouchToggle","C",					"Joystick1Button8");
			cInput.SetKey("LeanLeft",	"Q",				"Joystick1Button4");
			cInput.SetKey("LeanRight",	"E",				"Joystick1Button5");
			cInput.SetKey("Zoom",		"Mouse2",			"Joystick1Button9");
			cInput.SetKey("ShowQuestLog", "J",				"Joystick1Button6");
			cInput.SetKey("ShowInvestigationLog", "K");
			cInput.SetKey("ShowInventory", "I");
			cInput.SetKey("ShowMaps", "M");
			cInput.SetKey("ShowCluesLog", "L");
			cInput.SetKey("Unequip","Mouse1",	"Joy1 Axis 7-");
			cInput.SetKey("EquipNext","Mouse Wheel Up","Joy1 Axis 6+");
			cInput.SetKey("EquipPrevious","Mouse Wheel Down","Joy1 Axis 6-");
			cInput.SetKey("EquipGyro", "X",				"Joy1 Axis 7+");

			cInput.SetKey("Select1",	"Alpha1");
			cInput.SetKey("Select2",	"Alpha2");
			cInput.SetKey("Select3",	"Alpha3");
			cInput.SetKey("Select4",	"Alpha4");
			cInput.SetKey("Select5",	"Alpha5");
			cInput.SetKey("Select6",	"Alpha6");
			cInput.SetKey("Select7",	"Alpha7");
			cInput.SetKey("Select8",	"Alpha8");
			cInput.SetKey("Select9",	"Alpha9");
			cInput.SetKey("Select0",	"Alpha0");

			cInput.SetKey("TakeScreenshot", "F10");
			cInput.SetKey("ShowConsole","BackQuote");

			// Binding defaults are set first, so ResetInputs can return every input to them when
			// the config flag asks for it on load.
			if(K.Globals.sCfg.GetBool("INPUT.ResetOnLoad",false)) cInput.ResetInputs();


			if(_Cursor)
			{
				Cursor.SetCursor(_Cursor, _CursorHotSpot, _CursorMode);
			}

		}

		public override void Update()
		{

			base.Update ();

		}

		/// <summary>
		/// Maps a raw cInput joystick name to either a sprite tag or a readable Xbox 360 label,
		/// depending on inIcon. Both trigger directions give the same result. Any name not in the
		/// switch, such as a keyboard key, comes back unchanged, so the next step in the chain can
		/// still handle it.
		/// </summary>
		protected string GetX360InputName(string inTag,bool inIcon)
		{
			switch(inTag)
			{
				case "Joy1 Axis 4-"			: return inIcon ? "[sprite \"360_Right_Stick_Left\"]"	: "X360 Right Stick (Left)";
				case "Joy1 Axis 4+"			: return inIcon ? "[sprite \"360_Right_Stick_Right\"]"	: "X360 Right Stick (Right)";
				case "Joy1 Axis 5-"			: return inIcon ? "[sprite \"360_Right_Stick_Up\"]"		: "X360 Right Stick (Up)";
				case "Joy1 Axis 5+"			: return inIcon ? "[sprite \"360_Right_Stick_Down\"]"	: "X360 Right Stick (Down)";

				case "Joy1 Axis 1-"			: return inIcon ? "[sprite \"360_Left_Stick_Left\"]"	: "X360 Left Stick (Left)";
				case "Joy1 Axis 1+"			: return inIcon ? "[sprite \"360_Left_Stick_Right\"]"	: "X360 Left Stick (Right)";
				case "Joy1 Axis 2-"			: return inIcon ? "[sprite \"360_Left_Stick_Up\"]"		: "X360 Left Stick (Up)";
				case "Joy1 Axis 2+"			: return inIcon ? "[sprite \"360_Left_Stick_Down\"]"	: "X360 Left Stick (Down)";

				case "Joystick1Button8"		: return inIcon ? "[sprite \"360_Left_Stick\"]"		: "X360 Left Stick Pressed";
				case "Joystick1Button9"		: return inIcon ? "[sprite \"360_Right_Stick\"]"		: "X360 Righ Stick Pressed";

				case "Joy1 Axis 7+"			: return inIcon ? "[sprite \"360_Dpad_Up\"]"			: "X360 D-Pad Up";
				case "Joy1 Axis 7-"			: return inIcon ? "[sprite \"360_Dpad_Down\"]"		: "X360 D-Pad Down";
				case "Joy1 Axis 6-"			: return inIcon ? "[sprite \"360_Dpad_Left\"]"		: "X360 D-Pad Left";
				case "Joy1 Axis 6+"			: return inIcon ? "[sprite \"360_Dpad_Right\"]"		: "X360 D-Pad Right";

				case "Joystick1Button0"		: return inIcon ? "[sprite \"360_A\"]"				: "X360 A";
				case "Joystick1Button1"		: return inIcon ? "[sprite \"360_B\"]"				: "X360 B";
				case "Joystick1Button2"		: return inIcon ? "[sprite \"360_X\"]"				: "X360 X";
				case "Joystick1Button3"		: return inIcon ? "[sprite \"360_Y\"]"				: "X360 Y";

				case "Joystick1Button6"		: return inIcon ? "[sprite \"360_Back\"]"			: "X360 Back";
				case "Joystick1Button7"		: return inIcon ? "[sprite \"360_Start\"]"			: "X360 Start";

				case "Joystick1Button4"		: return inIcon ? "[sprite \"360_LB\"]"			: "X360 Left Bumper";
				case "Joystick1Button5"		: return inIcon ? "[sprite \"360_RB\"]"			: "X360 Right Bumper";

				case "Joy1 Axis 9-"			: return inIcon ? "[sprite \"360_LT\"]"	: "X360 Left Trigger";
				case "Joy1 Axis 9+"			: return inIcon ? "[sprite \"360_LT\"]"	: "X360 Left Trigger";

				case "Joy1 Axis 10-"			: return inIcon ? "[sprite \"360_RT\"]"	: "X360 Right Trigger";
				case "Joy1 Axis 10+"			: return inIcon ? "[sprite \"360_RT\"]"	: "X360 Right Trigger";
			}

			return inTag;
		}

		/// <summary>
		/// Turns an input name into display text. With icons on, a fixed set of mouse and modifier
		/// keys, matched case-insensitively, become sprite tags and return straight away.
		/// Otherwise, when localization is enabled, the trimmed lower-case name is looked up in the
		/// "input" table. A name with no entry is returned as given, and an error is logged once
		/// only if the debug flag is set.
		/// </summary>
		protected string HumanizeInputName(string inStr,bool inIcon)
		{
			if(inIcon)
			{
				switch(inStr.ToLower())
				{
					case "mouse0"		: return "[sprite \"Mouse_White_Left\"]";
					case "mouse1"		: return "[sprite \"Mouse_White_Right\"]";
					case "mouse2"		: return "[sprite \"Mouse_White_Middle\"]";
					case "leftcontrol"	: return "[sprite \"Keyboard_White_Ctrl\"]";
					case "rightcontrol"	: return "[sprite \"Keyboard_White_Ctrl\"]";
					case "leftshift"	: return "[sprite \"Keyboard_White_Shift\"]";
					case "rightshift"	: return "[sprite \"Keyboard_White_Shift\"]";
					case "leftalt"		: return "[sprite \"Keyboard_White_Alt\"]";
					case "rightalt"		: return "[sprite \"Keyboard_White_Alt\"]";
					case "space"		: return "[sprite \"Keyboard_White_Space\"]";
					case "return"		: return "[sprite \"Keyboard_White_Enter_Alt\"]";
					case "escape"		: return "[sprite \"Keyboard_White_Esc\"]";
				}
			}

			if(K.Globals.sCfg.GetBool("LOCALIZATION.ShouldLocalizeInput",true))
			{
				// Humanize the output of the localizer, so that it's never "n/a" or "unknown"
				string inputLower = inStr.ToLower().Trim();
				if(K.Lang.sLocalizationManager.HasStr("input",inputLower))
					return K.Lang.sLocalizationManager.GetStr("input",inputLower);
				else if ( K.Globals.sCfg.GetBool("DEBUG.LogInputLocalizationErrors",false) )
					K.Log.ErrorOnce("Localization: No translation for Input: "+inStr);
			}

			return inStr;
		}

		// Returns an input name from an input, but also includes the x360 names and hardware specific hack names.
		// from external interface, use these instead of actually requesting cInput from other pieces of code.
		protected string GetInputName(string inStr,bool inSwapForIcons = true)
		{
			// Each icon choice is on only when the caller asks for icons and its config switch,
			// which defaults to true, allows it.
			bool bIconForHardwareInput = inSwapForIcons ? Globals.sCfg.GetBool("GUI.SwapInputNameForIcons",true) : false;
			bool bIconForControllerInput = inSwapForIcons ? Globals.sCfg.GetBool("GUI.SwapControllerInputNameFor360Icons",true) : false;

			// Untouched mouse etc names
			string[] inputNames = new string[] { cInput.GetText(inStr,1),
												 cInput.GetText(inStr,2) };
			string result = string.Empty;

			for(int i=0;i<2;i++)
			{
				string iino = inputNames[i];
				// Unbound slots read "none" and are skipped, so an input with no bindings yields
				// an empty string.
				if(iino.ToLower() != "none")
				{
					if(result.Length>0)
						result += " / ";

					// The controller mapping runs first, and its output then goes to the
					// hardware/localization step. For example, with icons on, MoveLeft bound to
					// "A" and "Joy1 Axis 1-" gives "{A} / [sprite \"360_Left_Stick_Left\"]",
					// unless the input table translates those names.
					var x = HumanizeInputName(GetX360InputName(iino,bIconForControllerInput),bIconForHardwareInput);
					// Plain text is wrapped in braces, while sprite tags are left bare.
					if( !x.Contains("[sprite") )
						x = "{" + x + "}" ;
					result += x;
				}
			}
			return result;
		}

		public override string LocalizeTags(string inStr, string inScriptContext = "")
		{
			// Override the default tag locator to use our localized strings instead.
			string tagDomain = _TagLocalizationCategory;

			// Gameplay variables exist only while a gameplay scene logic is present. Without one,
			// the gender tags and variable lookups are skipped and every token falls through to
			// the script evaluator.
			K.CMultiVarContainer gameVars = PM2.PM2SceneLogicMain.Exists() ? PM2.PM2SceneLogicMain.Get().GameplayVars() : null;

			// The base localizer is given only the input string, not inScriptContext.
			string text = base.LocalizeTags(inStr);

			// Now run the tags through the default translator
			if(gameVars != null)
			{
				bool isPlayerMale = gameVars.GetBool("Player.IsMale");
				// These gender tags are replaced before the general $token$ pass, so they never
				// reach the variable or script lookup.
				text = text.Replace("$Player.HeOrShe$",		isPlayerMale ? K.Lang.GetStr(tagDomain,"He") : K.Lang.GetStr(tagDomain,"She"));
				text = text.Replace("$Player.ManOrWoman$",	isPlayerMale ? K.Lang.GetStr(tagDomain,"Man") : K.Lang.GetStr(tagDomain,"Woman"));
				text = text.Replace("$Player.MrOrMrs$",		isPlayerMale ? K.Lang.GetStr(tagDomain,"Mr.") : K.Lang.GetStr(tagDomain,"Mrs."));
			}

			// Use the script engine to allow more complex variables
			// in our text localization.

			// Regex to find anything inside of $$
			string tokenSearch = @"\$(.*?)\$";

			// The lazy pattern pairs each $ with the next $. For example, "Hi $Player.Name$!"
			// gives group 0 "$Player.Name$" and group 1 "Player.Name".
			System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(text,tokenSearch);

			foreach(System.Text.RegularExpressions.Match match in matches)
			{
				// Should just be a single match, anything else is an error.
				if(match.Groups.Count!=2)
				{
					Log.Error("GameController LocalizeTags for script tokens did not contain 2 matches! Text to localize: "+inStr);
					continue;
				}

				string originalToken = match.Groups[0].Value;
				string searchToken = match.Groups[1].Value;

				// Query the governing scene first, to see if we can find the token there.
				if(gameVars!=null && gameVars.HasKey(searchToken))
				{
					// A gameplay variable with the token's name wins over script evaluation.
					// Replace substitutes every occurrence of that token in the text.
					searchToken = gameVars.GetStr(searchToken);
					text = text.Replace(originalToken,searchToken);
				}
				else
				{
					if(PM2.PM2GameController.GetScripty() != null)
					{
						K.KScriptEvaluator.CParamList outparams;
						// Script evaluation runs in the caller's context, and its first output
						// parameter replaces the token. With no output, an error is logged and the
						// token stays as it is.
						PM2.PM2GameController.GetScripty().Evaluate(inScriptContext,searchToken,out outparams,false);
						if(outparams != null && outparams.Count>0)
							text = text.Replace(originalToken,outparams[0]);
						else
							Log.Error("GameController LocalizeTags failed to parse script token "+originalToken+" in string: "+inStr);
					}
				}
			}

			// Replace known inputs with localized, human-readable input names,
			// we do this here becuase we can't control [[]] !
			for(int i=0;i<cInput.length;++i)
			{
				// Index 0 gives the name the input was registered under, such as "Interact", so
				// "[[Input.Interact]]" becomes that input's display string with icons.
				string inputName = cInput.GetText(i,0);
				text = text.Replace("[[Input."+inputName+"]]",GetInputName(inputName,true));
			}

			return text;
		}

		/// <summary>
		/// Replaces every "zl" in the string with a currency sprite tag preceded by a space. The
		/// black variant is used when inBlack is set. The config switch can turn the swap off, and
		/// the input is then returned untouched.
		/// </summary>
		public static string SwapMoneySymbol(string inStr,bool inBlack = false)
		{
			if(!Globals.sCfg.GetBool("GUI.ShouldSwapMoneySymbol",true))
				return inStr;

			// A space before the icon, and the sprite tag closed as every other one is
			return inStr.Replace("zl"," [sprite \"" + (inBlack?"icon_currency_black":"icon_currency") + "\"]");
		}
		/// Teldelin Achievements
		protected static KarAchievementController sKarAchievementController;

		/// <summary>
		/// Persists achievement state before the base class leaves the game, when an achievement
		/// component exists.
		/// </summary>
		public override void ReturnToMainMenu()
		{
			if(GetAchievements())
				GetAchievements().SavePersistentAchievementState();
			base.ReturnToMainMenu();
		}

		/// <summary>
		/// Achievement state is written alongside every save, including autosaves.
		/// </summary>
		public override void SaveGame(bool inIsAutoSave = false)
		{
			if(GetAchievements())
				GetAchievements().SavePersistentAchievementState();
			base.SaveGame(inIsAutoSave);
		}

		/// Call in Awake, on this, achievemnts will set us up and store standard ref
		public static KarAchievementController GetAchievements()
		{
			// The lookup is cached only once it succeeds. While the component is missing, each
			// call searches the game controller again and returns null.
			if(sKarAchievementController == null)
			{
				sKarAchievementController = PM2.PM2GameController.Get().GetComponent<KarAchievementController>();
			}
			return sKarAchievementController;
		}
	}
}
