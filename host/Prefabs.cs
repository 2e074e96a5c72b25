// The prefabs the Unity editor holds: the game controller, the scenario with its libraries' Inspector data, the
// player, and the GUI screens with their named controls and editor bindings. Art is left blank.
using System.Collections.Generic;
using K;
using K.Gui;
using PM2;
using PM2.Char;
using PM2.Inventory;
using PM2.Quest;
using PM2.Vignette;
using Teldelin.Gui;
using Teldelin.Webstats;
using UnityEngine;
using static Teldelin.Host.Build;
using EAction = Teldelin.Gui.KarGuiButtonAction.EAction;

namespace Teldelin.Host
{
	/// <summary>
	/// Static holder for every prefab the game needs. Make fills the fields, and scenes and other
	/// helpers read them afterwards, so any field that is not initialised on its own line stays
	/// null until Make has run.
	/// </summary>
	public static class Prefabs
	{
		public static GameObject GameController, Scenario, ScenarioData, PlayerAvatar;
		/// <summary>
		/// One shared material instance. The metal entry of the material-sounds library lists this
		/// exact object among its materials to match, so a floor wanting metal footsteps must use
		/// this instance, not another material with the same name.
		/// </summary>
		public static Material MetalFloor = new Material { name = "metal_floor" };
		public static GameObject QuestLog, InvestigationLog, CluesLog, Maps, VignetteViewer;
		/// <summary>
		/// Make clears this list and refills it through Data.Vignettes. Other code looks vignettes
		/// up by name with Find, which yields null when no vignette has that name.
		/// </summary>
		public static List<GameObject> Vignettes = new List<GameObject>();
		public static GameObject EndgameMessages, Options, Credits, CreditsStatic, Achievements, BugReport, TopNav;
		public static GameObject MainMenu, Eula, Hud, PauseMenu, SaveDialog, SaveLoad, Inventory, PlayerName, DevConsole, Convo, GuardIcons;
		/// <summary>
		/// Keyed by conversation file name. Conversation writes through the indexer, so making the
		/// same file twice replaces the entry instead of throwing.
		/// </summary>
		public static Dictionary<string, K.Convo.KConversation> Conversations = new Dictionary<string, K.Convo.KConversation>();

		/// <summary>
		/// Builds a prefab named "convo_" plus the file, whose KConversation has _ConvoFile set to
		/// that file. It stores the component in Conversations and returns it; for example "barman"
		/// gives the prefab "convo_barman".
		/// </summary>
		static K.Convo.KConversation Conversation(string file)
		{
			return Conversations[file] = Player.Prefab("convo_" + file, go => go.Add<K.Convo.KConversation>(c => c._ConvoFile = file)).GetComponent<K.Convo.KConversation>();
		}

		// The demo build differs from the full one only in its controller's values.
		public static bool DemoBuild;

		/// <summary>
		/// Order matters because references are copied at build time. Items must exist before the
		/// vignette link, the inventory library and the player's starting item. Vignettes must
		/// exist before the screens search them. Every screen an ActionButton pushes must be built
		/// before that button, or the button stores null. ScenarioData comes before Scenario, and
		/// Scenario before GameController.
		/// </summary>
		public static void Make()
		{
			Items.Make();
			// Without this, a second call to Make would append a second set of vignettes to the
			// list.
			Vignettes.Clear();
			Data.Vignettes(Vignettes);
			// Needs both the item prefabs in Items.ById and the vignettes just loaded, so it
			// cannot move above either line.
			Items.LinkVignettes(Vignettes);
			// Ten conversation prefabs, one per file name, each reachable afterwards through
			// Conversations.
			foreach (string c in new[] { "barman", "guard", "passenger", "ticketmaster", "quartermaster", "sinclair", "borovik", "msboyel", "pogromski", "teldelin" })
				Conversation(c);
			// Built first because the scenario below keeps a reference to it in
			// _ScenarioGameDataPrefab.
			ScenarioData = Player.Prefab("PM2ScenarioData", go =>
			{
				go.AddComponent<PM2GameData>();
				go.AddComponent<KarGameData>();
				go.AddComponent<PrefabIdentifier>();
			});
			Scenario = Player.Prefab("TeldelinScenario", go =>
			{
				go.Add<PM2Scenario>(s =>
				{
					s._ScenarioName = "Teldelin";
					s._ScenarioShortName = "Tel";
					// The credits screen shows its own "0.7" literal, so the two strings are
					// separate and must be changed together by hand.
					s._ScenarioVersion = "0.7";
					s._StartingScene = "EngySmall";
					s._ScenarioGameDataPrefab = ScenarioData;
				});
				// Takes every prefab Items.Make registered, in the dictionary's enumeration order.
				go.Add<PM2Library_InventoryItems>(l => l._ItemPrefabs.AddRange(Items.ById.Values));
				go.Add<PM2Library_Characters>(l => Data.Characters(l._Characters));
				go.Add<PM2Library_GameplayVars>(l => Data.GameplayVars(l._GameplayVars));
				go.Add<PM2Library_Quests>(l => Data.Quests(l._Quests));
				go.Add<PM2Library_Vignettes>(l => l._Vignettes.AddRange(Vignettes));
				// The generic entry has only a footstep clip. The metal entry adds a fall clip and
				// matches MetalFloor. All clips here are empty AudioClips with a name and a
				// length.
				go.Add<PM2Library_MaterialSounds>(l =>
				{
					l._Generic = new PM2Library_MaterialSounds.CEntry { _Name = "generic", _FootstepsSound = new AudioClip { name = "step_generic", length = 0.5f } };
					PM2Library_MaterialSounds.CEntry metal = new PM2Library_MaterialSounds.CEntry { _Name = "metal", _FootstepsSound = new AudioClip { name = "step_metal", length = 0.5f }, _FallSound = new AudioClip { name = "fall_metal", length = 1 } };
					metal._MaterialsToMatch.Add(MetalFloor);
					l._Entries.Add(metal);
				});
			});
			PlayerAvatar = Player.Prefab("Player", go =>
			{
				go.tag = "Player";
				go.layer = LayerMask.NameToLayer("Player");
				go.Add<CharacterController>(c => { c.height = 1.8f; c.radius = 0.4f; });
				go.AddComponent<KPlayerFPSController>();
				go.AddComponent<KPlayerFPSViewController>();
				go.AddComponent<KPlayerFPSZoomer>();
				// The player starts carrying one battery. This reads Items.ById, so it throws if
				// Items.Make has not run.
				go.Add<PM2InventoryHandler>(h => h._StartingItemsPrefabs.Add(Items.ById["item_battery0"]));
				go.AddComponent<PM2CharPlayerSpotterTracker>();
				go.AddComponent<PM2.Player.PM2PlayerNoiseLevel>();
				go.Add<PM2.Player.PM2PlayerMovementSFX>(m => m._FootstepsSound = new AudioClip { name = "step_generic", length = 0.5f });
				// The camera is a child placed 0.7 above the controller's origin and tagged
				// MainCamera.
				Obj("Camera", go, 0, 0.7f, 0).Tagged("MainCamera").AddComponent<Camera>();
			});

			// Here btnYes gets no event binding, while btnNo and btnClose only pop this screen off
			// the stack.
			SaveDialog = Screen<KarGuiScreenLogicSaveSingle>("guiKarSaveGame", (go, logic) =>
			{
				Label(go, "lblQuestion", "#gui@SaveQuestion#");
				Label(go, "lblProgress");
				Label(go, "lblSaveName");
				Button(go, "btnYes", "#gui@Yes#");
				ActionButton(go, "btnNo", "#gui@No#", EAction.PopTop);
				ActionButton(go, "btnClose", "#gui@Close#", EAction.PopTop);
			});
			SaveLoad = Screen<KarGuiScreenLogicSaveLoad>("guiKarSaveLoad", (go, logic) =>
			{
				// Scroll input from a controller changes the listbox's selected index instead of
				// scrolling its view.
				Control<dfListbox>(go, "SaveGameListbox").gameObject.Add<KarGuiScrollWithController>(c => c._ChangeIndexInstead = true);
				Button(go, "btnSave", "#gui@SaveNew#");
				Button(go, "btnLoad", "#gui@MenuLoad#");
				Button(go, "btnErase", "#gui@Erase#");
				ActionButton(go, "btnBack", "#gui@Back#", EAction.PopTop);
			});
			Inventory = Screen<KarGuiScreenLogicInventory>("guiKarInventory", (go, logic) =>
			{
				// The header panel and the item button live inside the scroll panel as named
				// templates, alongside the item-info panel.
				GameObject list = Control<dfScrollPanel>(go, "_pnlItemlist").gameObject;
				GameObject header = Panel(list, "templateHeader").gameObject;
				Label(header, "Title");
				Control<dfTextureSprite>(header, "Icon");
				Control<dfButton>(list, "templateItem");
				GameObject info = Panel(go, "pnlItemInfo").gameObject;
				Control<dfTextureSprite>(info, "txtItemImage");
				Label(info, "lblItemDescription");
				// A one-way binding: the label's Text follows the logic's _DisplayLootAmount
				// member.
				BindText(Label(go, "lblLoot"), logic, "_DisplayLootAmount");
				ActionButton(go, "btnClose", "#gui@Close#", EAction.PopTop);
			});
			PlayerName = Screen<KarGuiScreenLogicPlayerName>("guiKarPlayerName", (go, logic) =>
			{
				Label(go, "lblSignHere", "#gui@SignHere#");
				Control<dfTextbox>(go, "txtboxFirstName");
				Control<dfTextbox>(go, "txtboxLastName");
				Button(go, "btnSign", "#gui@Sign#");
			});
			DevConsole = Screen<KarGuiScreenLogicDevConsole>("guiKarDevConsole", (go, logic) =>
			{
				GameObject main = Panel(go, "pnlMain").gameObject;
				// Input is capped at 200 characters.
				dfTextbox cmd = Control<dfTextbox>(main, "txtCommand", t => t.MaxLength = 200);
				// Two-way, so text typed into the box is written back to _CmdText, and not only
				// shown from it.
				BindText(cmd, logic, "_CmdText", true);
				// Submitting the text box runs ExecuteCommand, while the Go button calls
				// OnGoClick. These are two separate routes into the logic.
				Bind(cmd, "TextSubmitted", logic, "ExecuteCommand");
				Button(main, "btnGo", "Go", logic, "OnGoClick");
				Button(main, "btnHistoryPrev", "<", logic, "OnHistoryPrevClick");
				// "Next history" is a checkbox, so its CheckChanged event, not a click, calls
				// OnHistoryNextClick, and it fires on each toggle.
				Bind(Control<dfCheckbox>(main, "chkHistoryNext"), "CheckChanged", logic, "OnHistoryNextClick");
				BindText(Label(main, "lblOutput"), logic, "_ConsoleOutput");
				ActionButton(main, "btnClose", "#gui@Close#", EAction.PopTop);
			});
			Convo = Screen<KarGuiScreenLogicConvo>("guiKarConvo", (go, logic) =>
			{
				// The conversation screen does not pause the game while it is open.
				logic._ShouldPauseGame = false;
				Label(go, "guiconvo_thread");
				GameObject panel = Panel(go, "guiconvo_responsepanel").gameObject;
				// Six response buttons, named guiconvo_response0 to guiconvo_response5, all bound
				// to the same PickResponse method.
				for (int i = 0; i < 6; i++)
					Button(panel, "guiconvo_response" + i, "", logic, "PickResponse");
				Label(go, "lblSuspicionIncreased");
			});
			// Uses a Unity UI Canvas and Images instead of dfGUI, and is built with Player.Prefab
			// rather than Screen, so it gets no dfGUIManager.
			GuardIcons = Player.Prefab("GuardIcons", go =>
			{
				go.AddComponent<Canvas>();
				foreach (string n in new[] { "SpottingIcon", "ChaseIcon", "InvestigatingIcon", "BribedIcon" })
					Obj(n, go).AddComponent<UnityEngine.UI.Image>();
				go.AddComponent<PM2CharIconManager>();
			});
			QuestLog = Screen<KarGuiScreenLogicQuestLog>("guiKarQuestLog", (go, logic) =>
			{
				Control<dfRichTextLabel>(go, "main_quest_info");
				Control<dfRichTextLabel>(go, "quest_info");
				Label(go, "lblGameTime");
				Control<dfSprite>(go, "txtSuspicionGaugeArrow");
				Button(go, "btnInventory", "#gui@Inventory#", logic, "OnInventoryClick");
				ActionButton(go, "btnClose", "#gui@Close#", EAction.PopTop);
			});
			InvestigationLog = Screen<KarGuiScreenLogicInvestigationLog>("guiKarInvestigationLog", (go, logic) =>
			{
				// Four suspect panels, each with a header, info label, portrait and three vignette
				// buttons. That gives twelve buttons, all bound to OnVignetteBtnClick.
				foreach (string who in new[] { "Pogromski", "Teldelin", "Borovik", "Boyel" })
				{
					GameObject pnl = Panel(go, "pnl" + who).gameObject;
					Label(pnl, "header");
					Label(pnl, "quest_info");
					Control<dfTextureSprite>(pnl, "portrait" + who);
					GameObject vigs = Panel(pnl, "pnlVignettes").gameObject;
					for (int i = 0; i < 3; i++)
						Button(vigs, "item" + i, "", logic, "OnVignetteBtnClick");
				}
				// Sorted by a case-sensitive substring of the vignette name, so a name containing
				// both "borovik" and "boyel" would land in both lists.
				logic._BorovikVignettes = Vignettes.FindAll(v => v.name.Contains("borovik"));
				logic._BoyelVignettes = Vignettes.FindAll(v => v.name.Contains("boyel"));
				logic._PogromskiVignettes = Vignettes.FindAll(v => v.name.Contains("pogromski"));
				logic._TeldelinVignettes = Vignettes.FindAll(v => v.name.Contains("teldelin"));
				logic._UnknownPortraitText = new Texture2D { name = "portrait_unknown" };
				Button(go, "btnInventory", "#gui@Inventory#", logic, "OnInventoryClick");
				ActionButton(go, "btnClose", "#gui@Close#", EAction.PopTop);
			});
			CluesLog = Screen<KarGuiScreenLogicCluesLog>("guiKarCluesLog", (go, logic) =>
			{
				foreach (string cat in new[] { "background", "newspaper", "clue" })
				{
					GameObject pnl = Panel(go, "pnl_" + cat).gameObject;
					Control<dfButton>(pnl, "btnTemplate");
					// Maps each panel's name to its category; for example "pnl_clue" maps to
					// "clue".
					logic._PanelCategoryMapping.Add("pnl_" + cat, cat);
				}
				ActionButton(go, "btnClose", "#gui@Close#", EAction.PopTop);
			});
			Maps = Screen<KarGuiScreenLogicMaps>("guiKarMaps", (go, logic) =>
			{
				Panel(go, "pnlMap");
				Label(Panel(go, "pnlUnknownMap").gameObject, "lblUnknownMap", "#gui@UnknownMap#");
				// Creates btnDeckA, btnDeckB, btnCrewDeck and btnCargoDeck, with text tags such as
				// "#gui@MapDeckA#". None gets a binding here.
				foreach (string deck in new[] { "DeckA", "DeckB", "CrewDeck", "CargoDeck" })
					Button(go, "btn" + deck, "#gui@Map" + deck + "#");
				// The exact names "vig_map_" plus a deck id must match the names
				// Items.LinkVignettes looks for; otherwise these fields are null.
				logic._MapDeckA = Vignettes.Find(v => v.name == "vig_map_decka");
				logic._MapDeckB = Vignettes.Find(v => v.name == "vig_map_deckb");
				logic._MapCrewDeck = Vignettes.Find(v => v.name == "vig_map_crew");
				logic._MapCargoDeck = Vignettes.Find(v => v.name == "vig_map_cargo");
				ActionButton(go, "btnClose", "#gui@Close#", EAction.PopTop);
			});
			VignetteViewer = Screen<KarGuiScreenLogicVignetteViewer>("guiKarVignetteViewer", (go, logic) =>
			{
				logic._ShouldPauseGame = false;
				GameObject ind = Panel(go, "pnlCategoryIndicators").gameObject;
				// Four category indicator panels, named by category.
				foreach (string cat in new[] { "map", "clue", "background", "newspaper" })
					Panel(ind, cat);
				Panel(go, "pnlFront");
			});
			Options = Screen<KarGuiScreenOptions>("guiKarOptions", (go, logic) =>
			{
				Label(go, "lblTitle", "#gui@MenuOptions#");
				// The slider runs from 0 to 100, while the config variable it drives runs from 0
				// to 1 and is shown as a percent.
				dfSlider music = Control<dfSlider>(go, "sldMusicVolume", sl => { sl.MinValue = 0; sl.MaxValue = 100; });
				Label(music.gameObject, "Value");
				music.gameObject.Add<KarGuiConfigControl>(c => { c._VarName = "AUDIO.MusicVolume"; c._VarDefaultValue = "1"; c._VarType = KarGuiConfigControl.EType.Float; c._VarMin = 0; c._VarMax = 1; c._DisplayAs = KarGuiConfigControl.EDisplayValueType.Percent; });
				Control<dfCheckbox>(go, "chkQuestNotifications").gameObject.Add<KarGuiConfigControl>(c => { c._VarName = "GAME.ShowQuestUpdateNotifications"; c._VarDefaultValue = "true"; c._VarType = KarGuiConfigControl.EType.Bool; });
				// A string config variable with no default value set here.
				Control<dfTextbox>(go, "txtBugReportURL").gameObject.Add<KarGuiConfigControl>(c => { c._VarName = "DEBUG.BugReportURL"; c._VarType = KarGuiConfigControl.EType.String; });
				Control<dfDropdown>(go, "_dropdownLanguage");
				Button(go, "btnControls", "#gui@Controls#");
				ActionButton(go, "btnBack", "#gui@Back#", EAction.PopTop);
			});
			// the finale keeps running beneath it, to take it down once its messages are shown
			EndgameMessages = Screen<KarGuiScreenLogicEndgameMessages>("guiKarEndgameMessages", (go, logic) =>
			{
				logic._ShouldPauseGame = false;
				// The background sprite is fully opaque.
				Control<dfSprite>(go, "Background", s => s.Opacity = 1);
				Label(go, "lblText");
				Label(go, "lblSkipMsg", "#gui@EndgameSkip#");
			});
			Credits = Screen<KarGuiScreenLogicCredits>("guiKarCredits", (go, logic) =>
			{
				// The credits scroll at speed 60 inside a 600 by 300 panel. The label is 600 wide
				// to match the panel and grows in height with its text.
				logic._ScrollSpeed = 60;
				dfScrollPanel panel = Control<dfScrollPanel>(go, "CreditsScrollPanel", p => p.Size = new Vector2(600, 300));
				Control<dfRichTextLabel>(panel.gameObject, "lblCredits", l => { l.AutoHeight = true; l.FontSize = 20; l.Width = 600; });
				// This close button has no binding here, unlike the ones that pop the screen.
				Button(go, "btnClose", "#gui@Close#");
			});
			CreditsStatic = Screen<KarGuiScreenLogicGenericMenu>("guiKarCreditsStatic", (go, logic) =>
			{
				go.AddComponent<KarCreditsLocalizer>();
				Label(go, "Title");
				Label(go, "Lead");
				Label(go, "lblTeam", "##credits_thanks");
				// A literal that repeats the scenario's _ScenarioVersion.
				Label(go, "_lblVersion", "0.7");
				Button(go, "btnCloseMe", "#gui@Close#", logic, "OnCloseMeClick");
			});
			Achievements = Screen<KarGuiScreenLogicAchievements>("guiKarAchievements", (go, logic) =>
			{
				GameObject list = Control<dfScrollPanel>(go, "pnlAchievements").gameObject;
				// Template row, 50 high, holding title, description, icon and a 200-wide progress
				// control.
				GameObject row = Control<dfPanel>(list, "pnlAchievementTemplate", p => p.Height = 50).gameObject;
				Label(row, "AchievementTitle");
				Label(row, "AchievementDescription");
				Control<dfTextureSprite>(row, "AchievementIcon");
				Control<dfControl>(row, "AchievementProgress", c => c.Width = 200);
				Button(go, "btnSave", "Save");
				Button(go, "btnClear", "Clear");
				Button(go, "btnLoad", "Load");
				ActionButton(go, "btnBack", "#gui@Back#", EAction.PopTop);
			});
			BugReport = Screen<KarGuiScreenLogicBugReport>("guiKarBugReport", (go, logic) =>
			{
				GameObject main = Panel(go, "pnlMain").gameObject;
				Obj("utxtSubject", main).AddComponent<dfMultiTextBox>();
				Obj("utxtDescription", main).AddComponent<dfMultiTextBox>();
				Button(main, "btnSend", "#gui@Send#");
				GameObject status = Panel(go, "pnlSendStatus").gameObject;
				Label(status, "lblSendStatus");
				ActionButton(go, "btnSendCancel", "#gui@Cancel#", EAction.PopTop);
			});
			// Built after Options, Achievements and BugReport because its PopAndPush buttons store
			// those prefabs, so each replaces the current screen rather than stacking on it.
			TopNav = Player.Prefab("pnlTopNav", go =>
			{
				go.AddComponent<dfPanel>();
				ActionButton(go, "btnNavOptions", "#gui@MenuOptions#", EAction.PopAndPush, Options);
				ActionButton(go, "btnNavAchievements", "#gui@MenuAchievements#", EAction.PopAndPush, Achievements);
				ActionButton(go, "btnNavBugReport", "#gui@BugReport#", EAction.PopAndPush, BugReport);
			});
			// Options, Achievements and BugReport exist before TopNav, so the link back is added
			// afterwards. Each gets a KarGuiTopNavAdder naming TopNav and its own button; for
			// example Options is paired with "btnNavOptions".
			foreach (var pair in new[] { (Options, "btnNavOptions"), (Achievements, "btnNavAchievements"), (BugReport, "btnNavBugReport") })
				pair.Item1.Add<KarGuiTopNavAdder>(t => { t._MenuPrefab = TopNav; t._CurrentButtonName = pair.Item2; });
			Eula = Screen<KarGuiScreenLogicGenericMenu>("guiKarEula", (go, logic) =>
			{
				Label(go, "lblEulaTitle", "#gui@EulaTitle#");
				Label(go, "lblEulaText", "#gui@EulaText#");
				Button(go, "btnCloseMe", "#gui@EulaAgree#", logic, "OnCloseMeClick");
				// Agreeing calls OnCloseMeClick on the generic menu logic, while declining quits
				// straight to the desktop.
				ActionButton(go, "btnDecline", "#gui@EulaDecline#", EAction.QuitToDesktop);
			});
			MainMenu = Screen<KarGuiScreenMainMenu>("guiKarMainMenu", (go, logic) =>
			{
				// The load screen is given to the logic as a prefab, and the btnLoad button below
				// has no binding of its own.
				logic._ShouldPauseGame = false;
				logic._LoadScreenPrefab = SaveLoad;
				Label(go, "_lblVersion");
				Button(go, "btnStart", "#gui@MenuStart#", logic, "OnStartClick");
				Button(go, "btnLoad", "#gui@MenuLoad#");
				ActionButton(go, "btnOptions", "#gui@MenuOptions#", EAction.PushScreen, Options);
				ActionButton(go, "btnCredits", "#gui@MenuCredits#", EAction.PushScreen, Credits);
				ActionButton(go, "btnAchievements", "#gui@MenuAchievements#", EAction.PushScreen, Achievements);
				ActionButton(go, "btnAbout", "#gui@About#", EAction.PushScreen, CreditsStatic);
				Button(go, "btnExit", "#gui@MenuExit#", logic, "OnExitClick");
				Panel(go, "courtain_left");
				// The right curtain is placed 640 along x, while the left curtain keeps its
				// default position.
				Panel(go, "courtain_right").RelativePosition = new Vector3(640, 0, 0);
				Panel(go, "fade");
				Label(go, "_lblDemo", "#gui@DemoLogo#");
				GameObject info = Panel(go, "_DemoInfo").gameObject;
				Label(info, "lblDemoText", "#gui@DemoInfo#");
				Label(info, "_lblDemoURL");
				Button(info, "btnBuyFullGame", "#gui@DemoBuy#", logic, "OnBuyFullGameClick");
				Label(go, "lblConnectToSteam", "#gui@ConnectToSteam#");
			});

			// Three labels are one-way bound to HUD members. The remaining controls are only named
			// objects.
			Hud = Screen<KarGuiScreenHUD>("guiKarHUD", (go, hud) =>
			{
				hud._ShouldPauseGame = false;
				BindText(Label(go, "lblNotifications"), hud, "_ActivePlayerNotifications");
				BindText(Label(go, "lblFPS"), hud, "_CurrentGameFPS");
				BindText(Label(go, "lblDevLog"), hud, "_ActiveConsoleLogMessages");
				Label(go, "lblTutorialMessage");
				Label(go, "lblEquippedItem");
				Control<dfTextureSprite>(go, "sprOverlay");
				Control<dfTextureSprite>(go, "sprOverlayChase");
				GameObject cross = Panel(go, "pnlCrosshairs").gameObject;
				// Five crosshair sprites, named normal, interact, view, take and talk.
				foreach (string n in new[] { "normal", "interact", "view", "take", "talk" })
					Control<dfSprite>(cross, n);
				GameObject ach = Panel(go, "pnlAchievement").gameObject;
				Label(ach, "lblAchievementName");
				Control<dfTextureSprite>(ach, "texAchievementIcon");
				Label(go, "lblDemo", "#gui@DemoLogo#");
			});
			// Built late because its buttons push SaveDialog, SaveLoad, Options, Achievements and
			// BugReport, which must already exist.
			PauseMenu = Screen<KarGuiScreenLogicPause>("guiKarPause", (go, logic) =>
			{
				GameObject main = Panel(go, "pnlMainButtons").gameObject;
				Button(main, "btnResume", "#gui@PauseResume#", logic, "ClickResume");
				ActionButton(main, "btnSave", "#gui@PauseSave#", EAction.PushScreen, SaveDialog);
				ActionButton(main, "btnLoad", "#gui@MenuLoad#", EAction.PushScreen, SaveLoad);
				ActionButton(main, "btnOptions", "#gui@MenuOptions#", EAction.PushScreen, Options);
				ActionButton(main, "btnAchievements", "#gui@MenuAchievements#", EAction.PushScreen, Achievements);
				ActionButton(main, "btnBugReport", "#gui@BugReport#", EAction.PushScreen, BugReport);
				Button(main, "btnQuit", "#gui@PauseQuit#", logic, "ClickQuit");
				GameObject confirm = Panel(go, "pnlQuitConfirm").gameObject;
				Label(confirm, "lblQuitConfirm", "#gui@PauseQuitConfirm#");
				Button(confirm, "btnYes", "#gui@Yes#", logic, "ClickQuitConfirmYes");
				Button(confirm, "btnNo", "#gui@No#", logic, "ClickQuitConfirmNo");
			});

			// Built last because it references Scenario. It also reads DemoBuild when Make runs,
			// so DemoBuild must be set before Make.
			GameController = Player.Prefab("GameController", go =>
			{
				go.tag = "GameController";
				go.Add<KarGameController>(gc =>
				{
					gc._ScenarioPrefab = Scenario;
					gc._MainMenuSceneName = "MainMenu";
					gc._IsDemoBuild = DemoBuild;
				});
				go.AddComponent<KGuiManager>();
				go.AddComponent<KarScriptEvaluator>();
				go.AddComponent<PM2.Audio.PM2AudioController>();
				// The achievement list is filled by Data.Achievements into the controller's own
				// list.
				go.Add<KarAchievementController>(a => Data.Achievements(a._Achievements));
				// Four plot-point ids are handed to the webstats controller.
				go.Add<KarWebstatsController>(w => w._MainPlotPoints.AddRange(new[] { "10_20_GoToCrewDeck", "10_40_GoToDeckB", "20_50_TheMeeting", "30_60_LeapOfFaith" }));
				go.AddComponent<KUnityFPSCounter>();
			});
		}
	}
}
