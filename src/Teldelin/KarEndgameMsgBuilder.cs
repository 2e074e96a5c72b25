/*
 * Turns the story state at the end of a playthrough into the text shown in the endgame sequence.
 * Build reads gameplay variables and quest progress, maps their string values onto the
 * ESavedPerson and EFactions enums, and then composes a fadeout message, five CNewspaperInfo pages
 * and a survivor interview. Every piece of text comes through GetText, which looks up a tag in the
 * "ending" category and fills placeholders from the saved person and the blamed faction. The
 * mapping must therefore finish before any text is composed. BuildAndLog runs Build and prints the
 * result, and ApplyToGUI copies a page's strings onto named labels.
 */
using K;
using PM2;
using PM2.Char;
using PM2.Quest;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Teldelin {
	public class KarEndgameMsgBuilder {

		//Data structures
		public enum ESavedPerson { Borovik, Pogromski, Teldelin, Boyel, Barman, Player, SuspectUndecided, None }
		/// <summary>
		/// Postmortem is only a value of _RadioIsFaction, and None is only a value of
		/// _BlamedFaction, so each field uses one of the two as its fallback.
		/// </summary>
		public enum EFactions { Commonwealth, ProviSec, Preachers, EidsonIndustries, Postmortem, None }

		/// <summary>
		/// Five display strings for one newspaper page; each starts empty until Build fills it.
		/// </summary>
		public class CNewspaperInfo {
			public string _Date = string.Empty;
			public string _Title = string.Empty;
			public string _Body = string.Empty;
			public string _SideTitle1 = string.Empty;
			public string _SideTitle2 = string.Empty;

			public CNewspaperInfo() {}

			/// <summary>
			/// Labelled plain-text dump of all five strings, used by BuildAndLog for the log
			/// output.
			/// </summary>
			public string GetAll() {
				return "Date: " + _Date 
					+ "\nTitle: \n" + _Title
					+ "\n\nBody: \n" + _Body
					+ "\n\nSideTitle1: \n" + _SideTitle1
					+ "\n\nSideTitle2: \n" + _SideTitle2;

			}

			/// <summary>
			/// Finds the five child objects under inGui by their fixed names and fetches each
			/// dfLabel before writing any text, so the GUI prefab must contain children with
			/// exactly these names.
			/// </summary>
			public void ApplyToGUI(GameObject inGui) {
				dfLabel newspaperDate			= K.Unity.FindGameObjectChildRecursive(inGui, "_endgame_newspaper_date").GetComponent<dfLabel>();
				dfLabel newspaperTitle			= K.Unity.FindGameObjectChildRecursive(inGui, "_endgame_newspaper_title").GetComponent<dfLabel>();
				dfLabel newspaperBody			= K.Unity.FindGameObjectChildRecursive(inGui, "_endgame_newspaper_body").GetComponent<dfLabel>();
				dfLabel newspaperSideTitle1		= K.Unity.FindGameObjectChildRecursive(inGui, "_endgame_newspaper_sidetitle1").GetComponent<dfLabel>();
				dfLabel newspaperSideTitle2		= K.Unity.FindGameObjectChildRecursive(inGui, "_endgame_newspaper_sidetitle2").GetComponent<dfLabel>();

				newspaperDate.Text				= _Date;
				newspaperTitle.Text				= _Title;
				newspaperBody.Text				= _Body;
				newspaperSideTitle1.Text		= _SideTitle1;
				newspaperSideTitle2.Text		= _SideTitle2;
			}
		}


		/// <summary>
		/// Passed as the category to every lookup and tag-localizing call in GetText.
		/// </summary>
		protected const string sCat = "ending";

		//Generated text info. Saved in save game to display later
		[Header("Generated Text")]
		public List<string>			_FadeoutMessages	= new List<string>();

		/// <summary>
		/// Build replaces each of these with a new instance, so a reference taken before a rebuild
		/// still points to the old page.
		/// </summary>
		public CNewspaperInfo		_NewspaperFirst		= new CNewspaperInfo();
		public CNewspaperInfo		_NewspaperProviSec	= new CNewspaperInfo();
		public CNewspaperInfo		_NewspaperPreacher	= new CNewspaperInfo();
		public CNewspaperInfo		_NewspaperEidson	= new CNewspaperInfo();
		public CNewspaperInfo		_NewspaperAirflight	= new CNewspaperInfo();

		/// <summary>
		/// Filled by Build only for the four main survivors; stays empty when the Barman or no one
		/// was saved.
		/// </summary>
		public string				_SurvivorName		= string.Empty;
		public string				_SurvivorStatement	= string.Empty;

		public string				_AirshipFuture		= string.Empty;

		//Outcomes calculated!
		[Header("Calculated Outcomes")]
		public ESavedPerson			_SavedPerson		= ESavedPerson.None;
		public string				_SavedPersonCharID	= string.Empty;
		public ESavedPerson			_BlamedPerson		= ESavedPerson.None;
		public EFactions			_RadioIsFaction		= EFactions.Postmortem;
		public EFactions			_BlamedFaction		= EFactions.None;
		/// <summary>
		/// Only the Borovik, Pogromski, Teldelin and Boyel interview branches assign this, so any
		/// other saved person leaves the previous value (false on a new instance).
		/// </summary>
		public bool					_AirflightGreenlit;

		//Each average Joe
		public int					_PeopleDrunk;

		protected CMultiVarContainer		_GV;
		
		protected PM2QuestSystem			_Questy;

		public void Build() {


			// Both references come from the same scene logic call and are refreshed on every
			// Build.
			_GV			= PM2SceneLogicMain.Get(true).GameplayVars();
			_Questy		= PM2SceneLogicMain.Get(true).GetQuestManager();


			// The id is lowercased before the switch, so every case label is lowercase. "msboyel"
			// and "boyel" both mean Boyel, and an empty value means no one was saved. An unlisted
			// id is logged and leaves _SavedPerson unchanged, while _SavedPersonCharID keeps the
			// id for the character-state lookup further down.
			_SavedPersonCharID = K.Strings.UnwrapDoubleQuotes(_GV.GetStr("Quest.Main.PlayerGaveParachuteTo", string.Empty).ToLower());
			switch (_SavedPersonCharID)
			{
				case "borovik":		_SavedPerson	= ESavedPerson.Borovik; break;
				case "pogromski":	_SavedPerson	= ESavedPerson.Pogromski; break;
				case "teldelin":		_SavedPerson	= ESavedPerson.Teldelin; break;
				case "barman":		_SavedPerson	= ESavedPerson.Barman; break;
				case "msboyel":case "boyel":	
									_SavedPerson	= ESavedPerson.Boyel; break;
				case "":
									_SavedPerson	= ESavedPerson.None; break;
				default:
					K.Log.Error("EndgameMessageBuilder: unrecognized Saved person ID: " + _SavedPersonCharID);
					break;
			}

			//WhoDidIt
			if (_GV.GetBool("Story.SuspectIsPlayer", false))
			{
				_BlamedPerson = ESavedPerson.Player;
			}
			else
			{
				switch (_GV.GetStr("Story.SuspectChosen", string.Empty).ToLower())
				{
					case "borovik": _BlamedPerson = ESavedPerson.Borovik; break;
					case "pogromski": _BlamedPerson = ESavedPerson.Pogromski; break;
					case "teldelin": _BlamedPerson = ESavedPerson.Teldelin; break;
					case "msboyel":
					case "boyel": _BlamedPerson = ESavedPerson.Boyel; break;
					case "player": _BlamedPerson = ESavedPerson.Player; break;
					case "undecided": _BlamedPerson = ESavedPerson.SuspectUndecided;break;
					// "unknown", an empty value and any unlisted value all become None and are
					// logged. The first newspaper then gets no suspect sentence.
					case "unknown":
					default: 
						_BlamedPerson = ESavedPerson.None;
						K.Log.Error("EndgameBuilder: Blamed Person is NONE, wtf? GVar set to: "
							+ _GV.GetStr("Story.SuspectChosen", string.Empty));
						break;
				}
			}

			// Two spellings are accepted for the Commonwealth and for ProviSec. Anything else,
			// including "none", gives None, which GetText later renders as the
			// unknown-organization name.
			switch (_GV.GetStr("Story.PlayerBlamedOrganization", string.Empty).ToLower())
			{
				case "commonwealth":
				case "dunabe":		_BlamedFaction = EFactions.Commonwealth; break;
				case "provisec":
				case "provisek":	_BlamedFaction = EFactions.ProviSec; break;
				case "preachers":	_BlamedFaction = EFactions.Preachers; break;
				case "eidson":		_BlamedFaction = EFactions.EidsonIndustries; break;
				case "none":
				default:			_BlamedFaction = EFactions.None; break;
			}

			// Defaults to "postmortem" when the variable is unset. The accepted spellings here are
			// "dunabe", "provisek", "preachers", "eidson" and "postmortem", so any other value,
			// such as "provisec", is logged and treated as Postmortem.
			string radioIs = K.Strings.UnwrapDoubleQuotes(_GV.GetStr("Story.PlayerSuspectsRadioIsFaction", "postmortem").ToLower());
			switch (radioIs)
			{
				case "dunabe":		_RadioIsFaction = EFactions.Commonwealth; break;
				case "provisek":	_RadioIsFaction = EFactions.ProviSec; break;
				case "preachers":	_RadioIsFaction = EFactions.Preachers; break;
				case "eidson":		_RadioIsFaction = EFactions.EidsonIndustries; break;
				case "postmortem":	_RadioIsFaction = EFactions.Postmortem; break;

				default:
					K.Log.Error("EndgameMessageBuilder: Player suspects radio is invalid faction [" + radioIs + "], setting to default");
					_RadioIsFaction = EFactions.Postmortem;
					break;
			}

			//PEOPLE DRINKING
			foreach (PM2CharacterState state in PM2GameController.GetScenarioData()._CharacterStates)
			{
				// Any positive level counts as drunk. With levels 0, 2, 1 and 0, for example, two
				// people count.
				if (state._DrunknessLevel > 0)
					_PeopleDrunk++;
			}



			// Fadeout Messages

			
			_FadeoutMessages.Clear();
			// The list is cleared first so that a rebuild replaces the single message instead of
			// adding another one.
			_FadeoutMessages.Add(GetText("FadeoutMessage0"));
			

	
			// First Newspaper

			_NewspaperFirst = new CNewspaperInfo();

			_NewspaperFirst._Date = GetText("NewspaperFirst_date");
			_NewspaperFirst._Title = GetText("NewspaperFirst_title").ToUpper();
			_NewspaperFirst._Body = GetText("NewspaperFirst_opening");
			// The body is built from space-separated sentences: the opening, one explosives
			// sentence, an optional suspect sentence and the ending, in that order.
			if (_GV.GetBool("Quest.MediaMogul.ToldAboutExplosives", false))
				_NewspaperFirst._Body += " " + GetText("NewspaperFirst_explosivestold");
			else
				_NewspaperFirst._Body += " " + GetText("NewspaperFirst_explosivestoldnot");

			// No case matches None, so an unresolved suspect adds no sentence here.
			switch (_BlamedPerson) {
				case ESavedPerson.Borovik:		_NewspaperFirst._Body += " " + GetText("NewspaperFirst_suspect_borovik");	break;
				case ESavedPerson.Pogromski:	_NewspaperFirst._Body += " " + GetText("NewspaperFirst_suspect_pogromski");	break;
				case ESavedPerson.Teldelin:		_NewspaperFirst._Body += " " + GetText("NewspaperFirst_suspect_teldelin");	break;
				case ESavedPerson.Boyel:		_NewspaperFirst._Body += " " + GetText("NewspaperFirst_suspect_boyel");		break;
				case ESavedPerson.Player:		_NewspaperFirst._Body += " " + GetText("NewspaperFirst_suspect_player");	break;
				case ESavedPerson.SuspectUndecided:		_NewspaperFirst._Body += " " + GetText("NewspaperFirst_suspect_undecided");	break;
			}

			_NewspaperFirst._Body += " " + GetText("NewspaperFirst_ending");

			// side titles

			if (_PeopleDrunk >= 4)
				_NewspaperFirst._SideTitle1 = GetText("NewspaperFirst_sidetitle1_drunkmany");
			else if (_PeopleDrunk >= 2)
				_NewspaperFirst._SideTitle1 = GetText("NewspaperFirst_sidetitle1_drunkfew");
			else
				_NewspaperFirst._SideTitle1 = GetText("NewspaperFirst_sidetitle1_drunknone");

			// Any one of these is enough: the story flag, the whole FixTheShip quest being
			// finished either way, or only its 10_FixingTheShip stage being finished.
			if (_GV.GetBool("Story.ShipFixWasAttempted", false)
				|| _Questy.IsQuestCompletedOrFailed("FixTheShip")
				|| _Questy.IsQuestStageCompletedOrFailed("FixTheShip", "10_FixingTheShip"))
				_NewspaperFirst._SideTitle2 = GetText("NewspaperFirst_sidetitle2_fixattempted");
			else
				_NewspaperFirst._SideTitle2 = GetText("NewspaperFirst_sidetitle2_fixattemptednot");




			// Survivor's report (interview)

			_SurvivorStatement		= string.Empty;
			_SurvivorName			= string.Empty;

			PM2CharacterState s = null; //saved person character state

			// The tag prefix comes from the enum name, so Borovik gives "Interview_borovik_" and
			// Boyel gives "Interview_boyel_". Those localization tags must use the lowercase enum
			// names.
			string strInterviewNode = "Interview_" + _SavedPerson.ToString().ToLower() + "_";
			if (_SavedPerson != ESavedPerson.None)
			{
				// The state is looked up by the id as stored, not by the enum, and is read later
				// only in the Pogromski branch.
				s = PM2GameController.GetScenario().LibChars().GetCharacterStateOfID(_SavedPersonCharID);
				if (s == null)
					K.Log.Error("EndgameBuilder: Failed to find char state for saved person " + _SavedPerson);

				// The variable name also comes from the enum name, for example
				// "Char.Teldelin.PlayerIntroducedSelf". The "introduced" line is one shared tag,
				// while the "unknown" line is per person.
				if (_GV.GetBool("Char." + _SavedPerson + ".PlayerIntroducedSelf", false))
					_SurvivorStatement += GetText("Interview_savedby_player");
				else
					_SurvivorStatement += GetText(strInterviewNode + "savedby_unknown");

				_SurvivorStatement += "\n\n";

				// The Barman enters the enclosing block but matches none of these branches. His
				// interview is the greeting line, blank lines and the shared ending, with no
				// survivor name.
				if (_SavedPerson == ESavedPerson.Borovik)
				{
					

					_SurvivorName = GetText("ThaddeusBorovik");

					if (_GV.GetBool("Char.Borovik.InfluencedToPursueBeliefs", false))
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedA");
					else if (_GV.GetBool("Char.Borovik.InfluencedToAbandonBeliefs", false))
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedB");
					else
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedNone");

					_SurvivorStatement += "\n\n";

					// This asks the same quest manager that _Questy holds. The research counts as
					// done when the FavorBorovik quest has ended either way or when the air pump
					// flag is set.
					if (PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestCompletedOrFailed("FavorBorovik")
						|| _GV.GetBool("Quest.BorovikFavor.ActivatedAirPump", false))
					{
						// Airflight is greenlit only when the research is done and Borovik was
						// also influenced to abandon his beliefs. Every other combination leaves
						// it off.
						if (_GV.GetBool("Char.Borovik.InfluencedToAbandonBeliefs", false))
						{
							_AirflightGreenlit = true;
							_SurvivorStatement += GetText(strInterviewNode + "ResearchShowsAirshipGood");
						}
						else
						{
							_AirflightGreenlit = false;
							_SurvivorStatement += GetText(strInterviewNode + "ResearchShowsAirshipBad");
						}
					}
					else
					{
						_AirflightGreenlit = false;
						_SurvivorStatement += GetText(strInterviewNode + "ResearchIncomplete");
					}
				}
				else if (_SavedPerson == ESavedPerson.Pogromski)
				{
					_SurvivorName = GetText("EkenerPogromski");
					// The "pursue individual" flag is checked first, so it wins when both
					// influence flags are set.
					if (_GV.GetBool("Char.Pogromski.InfluencedToPursueIndividual", false))
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedA");
					else if (_GV.GetBool("Char.Pogromski.InfluencedToPursueSociety", false))
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedB");
					else
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedNone");

					_SurvivorStatement += "\n\n";

					// A missing state counts as a sober one, as a new state would be.
					if (s == null || s._DrunknessLevel <= 0)
					{
						_AirflightGreenlit = true;
						_SurvivorStatement += GetText(strInterviewNode + "DrunkNot");
					}
					else
					{
						_AirflightGreenlit = false;
						_SurvivorStatement += GetText(strInterviewNode + "Drunk");
					}
				}
				else if (_SavedPerson == ESavedPerson.Teldelin)
				{
					_SurvivorName = GetText("ArturTeldelin");
					// Teldelin starts greenlit, and only the case with no cargo flag at all turns
					// it off again.
					_AirflightGreenlit = true;

					if (_GV.GetBool("Char.Teldelin.PCargoIsDepression", false))
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedA");
					else if (_GV.GetBool("Char.Teldelin.PCargoIsStalker", false))
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedB");
					else if (_GV.GetBool("Char.Teldelin.PCargoIsHatePlayer", false))
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedC");
					else
					{
						_AirflightGreenlit = false;
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedNone");
					}

					_SurvivorStatement += "\n\n";

					// This reads the flag just set above, so the second paragraph always agrees
					// with the influence result.
					if (_AirflightGreenlit)
						_SurvivorStatement += GetText(strInterviewNode + "SupportsAirflight");
					else
						_SurvivorStatement += GetText(strInterviewNode + "SupportsAirflightNot");
				}
				else if (_SavedPerson == ESavedPerson.Boyel)
				{
					_SurvivorName = GetText("AleksandraBoyel");
					// Boyel is greenlit only through the "excitement" influence, and the "company"
					// flag takes precedence over it.
					_AirflightGreenlit = false;

					if (_GV.GetBool("Char.Boyel.InfluencedToPursueCompany", false))
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedA"); 
					else if (_GV.GetBool("Char.Boyel.InfluencedToPursueExcitement", false))
					{
						_AirflightGreenlit = true;
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedB"); 
					}
					else
						_SurvivorStatement += GetText(strInterviewNode + "InfluencedNone");

					_SurvivorStatement += "\n\n";

					if (_GV.GetBool("Char.Boyel.SmokedWithPlayer", false))
						_SurvivorStatement += GetText(strInterviewNode + "SmokedWithPlayer");
					else
						_SurvivorStatement += GetText(strInterviewNode + "SmokedWithPlayerNot");
				}
			}

			// This runs for every outcome. With no one saved, the statement is just two blank
			// lines followed by the shared ending text.
			_SurvivorStatement += "\n\n";
			_SurvivorStatement += GetText("Interview_ending");

			// Second Newspaper - Provisek Write-up

			_NewspaperProviSec = new CNewspaperInfo();

			// All five newspapers share the first paper's date tag.
			_NewspaperProviSec._Date = GetText("NewspaperFirst_date");

			_NewspaperProviSec._SideTitle1 = GetText("provisec_sidetitle1");
			_NewspaperProviSec._SideTitle2 = GetText("provisec_sidetitle2");

			// The first test that matches decides the page: Pogromski blamed, then the hijacking
			// cargo flag, then Pogromski saved, then the default. A blamed Pogromski gets the
			// suspect page even if he was also saved.
			if (_BlamedPerson == ESavedPerson.Pogromski)
			{
				_NewspaperProviSec._Title = GetText("provisec_pogromski_suspect_title");
				_NewspaperProviSec._Body = GetText("provisec_pogromski_suspect_body");
			}
			else if (_GV.GetBool("Char.Pogromski.PCargoIsHijacking", false))
			{
				_NewspaperProviSec._Title = GetText("provisec_pogromski_hijacking_title");
				_NewspaperProviSec._Body = GetText("provisec_pogromski_hijacking_body");
			}
			else if (_SavedPerson == ESavedPerson.Pogromski)
			{
				// This uses the same influence flag as Pogromski's interview, so the article and
				// the interview agree.
				if (_GV.GetBool("Char.Pogromski.InfluencedToPursueIndividual", false))
				{
					_NewspaperProviSec._Title = GetText("provisec_pogromski_abandon_title");
					_NewspaperProviSec._Body = GetText("provisec_pogromski_abandon_body");
				}
				else
				{
					_NewspaperProviSec._Title = GetText("provisec_pogromski_leader_title");
					_NewspaperProviSec._Body = GetText("provisec_pogromski_leader_body");
				}
			}
			else
			{
				_NewspaperProviSec._Title = GetText("provisec_default_title");
				_NewspaperProviSec._Body = GetText("provisec_default_body");
			}


			// Third Newspaper - Preacher's Write-up

			_NewspaperPreacher = new CNewspaperInfo();

			_NewspaperPreacher._Date = GetText("NewspaperFirst_date");

			_NewspaperPreacher._SideTitle1 = GetText("preachers_sidetitle1");
			_NewspaperPreacher._SideTitle2 = GetText("preachers_sidetitle2");

			// Same order as the ProviSec page, applied to Borovik with the revolutionary cargo
			// flag as the second test.
			if (_BlamedPerson == ESavedPerson.Borovik)
			{
				_NewspaperPreacher._Title = GetText("preachers_borovik_suspect_title");
				_NewspaperPreacher._Body = GetText("preachers_borovik_suspect_body");
			}
			else if (_GV.GetBool("Char.Borovik.PCargoIsRevolutionary", false))
			{
				_NewspaperPreacher._Title = GetText("preachers_borovik_guns_title");
				_NewspaperPreacher._Body = GetText("preachers_borovik_guns_body");
			}
			else if (_SavedPerson == ESavedPerson.Borovik)
			{
				// Keyed on the same "abandon beliefs" flag that decides Borovik's airflight
				// verdict in his interview.
				if (_GV.GetBool("Char.Borovik.InfluencedToAbandonBeliefs", false))
				{
					_NewspaperPreacher._Title = GetText("preachers_borovik_science_title");
					_NewspaperPreacher._Body = GetText("preachers_borovik_science_body");
				}
				else
				{
					_NewspaperPreacher._Title = GetText("preachers_borovik_preachers_title");
					_NewspaperPreacher._Body = GetText("preachers_borovik_preachers_body");
				}
			}
			else
			{
				_NewspaperPreacher._Title = GetText("preachers_default_title");
				_NewspaperPreacher._Body = GetText("preachers_default_body");
			}



			// Fourth Newspaper - Eidson's Write-up

			_NewspaperEidson = new CNewspaperInfo();

			_NewspaperEidson._Date = GetText("NewspaperFirst_date");

			_NewspaperEidson._SideTitle1 = GetText("eidson_sidetitle1");
			_NewspaperEidson._SideTitle2 = GetText("eidson_sidetitle2");

			// This page has no cargo-flag test; the order is Boyel blamed, then Boyel saved, then
			// the default.
			if (_BlamedPerson == ESavedPerson.Boyel)
			{
				_NewspaperEidson._Title = GetText("eidson_boyel_suspect_title");
				_NewspaperEidson._Body = GetText("eidson_boyel_suspect_body");
			}
			else if (_SavedPerson == ESavedPerson.Boyel)
			{
				if (_GV.GetBool("Char.Boyel.InfluencedToPursueCompany", false))
				{
					_NewspaperEidson._Title = GetText("eidson_boyel_company_title");
					_NewspaperEidson._Body = GetText("eidson_boyel_company_body");
				}
				else
				{
					_NewspaperEidson._Title = GetText("eidson_boyel_abandon_title");
					_NewspaperEidson._Body = GetText("eidson_boyel_abandon_body");
				}
			}
			else
			{
				_NewspaperEidson._Title = GetText("eidson_default_title");
				_NewspaperEidson._Body = GetText("eidson_default_body");
			}


			// Fifth Newspaper - Airflight Write-up
			_NewspaperAirflight = new CNewspaperInfo();

			_NewspaperAirflight._Date = GetText("NewspaperFirst_date");

			_NewspaperAirflight._SideTitle1 = GetText("airflight_sidetitle1");
			_NewspaperAirflight._SideTitle2 = GetText("airflight_sidetitle2");

			// Being blamed beats the research outcome, and the research outcome beats Teldelin
			// being rescued.
			if (_BlamedPerson == ESavedPerson.Teldelin)
			{
				_NewspaperAirflight._Title = GetText("airflight_teldelin_suspect_title");
				_NewspaperAirflight._Body = GetText("airflight_teldelin_suspect_body");
			}
			else if (_Questy.IsQuestCompletedOrFailed("FavorBorovik")
				|| _GV.GetBool("Quest.BorovikFavor.ActivatedAirPump", false))
			{
				_NewspaperAirflight._Title = GetText("airflight_borovik_research_title");
				_NewspaperAirflight._Body = GetText("airflight_borovik_research_body");
			}
			else if (_SavedPerson == ESavedPerson.Teldelin)
			{
				// A rescued Teldelin without the stalker flag gets the "crazy" page, whatever his
				// other cargo flags are.
				if (_GV.GetBool("Char.Teldelin.PCargoIsStalker", false))
				{
					_NewspaperAirflight._Title = GetText("airflight_teldelin_stalker_title");
					_NewspaperAirflight._Body = GetText("airflight_teldelin_stalker_body");
				}
				else
				{
					_NewspaperAirflight._Title = GetText("airflight_teldelin_crazy_title");
					_NewspaperAirflight._Body = GetText("airflight_teldelin_crazy_body");
				}
			}
			else if (_Questy.IsQuestCompletedOrFailed("FavorBorovik"))
			{
				_NewspaperAirflight._Title = GetText("airflight_borovik_research_title");
				_NewspaperAirflight._Body = GetText("airflight_borovik_research_body");
			}
			else
			{
				_NewspaperAirflight._Title = GetText("airflight_default_title");
				_NewspaperAirflight._Body = GetText("airflight_default_body");
			}

		}

		/// <summary>
		/// Build runs first, so the log always shows freshly built text. Only the first two
		/// newspapers get headings, and the survivor name is not included.
		/// </summary>
		public void BuildAndLog() {

			Build();
			
			string fullMessage = "Generated Endgame Text:\n";
			fullMessage += "Fadeout Messages: \n";

			foreach (string msg in _FadeoutMessages) {
				fullMessage += msg + "\n----------------------------------\n";
			}
			fullMessage += "\nFirst Newspaper :";
			fullMessage += "\n----------------------------------\n";
			fullMessage += _NewspaperFirst.GetAll();

			fullMessage += "\nSecond Newspaper :";
			fullMessage += "\n----------------------------------\n";
			fullMessage += _NewspaperProviSec.GetAll();

			fullMessage += "\n----------------------------------\n";
			fullMessage += _NewspaperPreacher.GetAll();

			fullMessage += "\n----------------------------------\n";
			fullMessage += _NewspaperEidson.GetAll();

			fullMessage += "\n----------------------------------\n";
			fullMessage += _NewspaperAirflight.GetAll();


			fullMessage += "\n----------------------------------\n";
			fullMessage += "\tSurvivor Report:";
			fullMessage += "\n----------------------------------\n";
			fullMessage += _SurvivorStatement;

			K.Log.Msg(fullMessage);
		}

		/// <summary>
		/// Looks up the tag, replaces the two placeholders when present, and then passes the result
		/// through LocalizeTags. The placeholders depend on _BlamedFaction and _SavedPerson, so
		/// Build maps those before it composes any text.
		/// </summary>
		protected string GetText(string inTag)
		{
			string str = K.Lang.GetStr(sCat, inTag);

			if (str.Contains("$BlamedOrganization$"))
			{
				string orgName = string.Empty;
				// Postmortem and None both fall to the default and become the unknown-organization
				// name.
				switch(_BlamedFaction)
				{
					case EFactions.Commonwealth:		orgName = K.Lang.GetStr(sCat, "Commonwealth");break;
					case EFactions.ProviSec:			orgName = K.Lang.GetStr(sCat, "ProviSec");	break;
					case EFactions.Preachers:			orgName = K.Lang.GetStr(sCat, "ThePreachers");break;
					case EFactions.EidsonIndustries:	orgName = K.Lang.GetStr(sCat, "EidsonIndustries");break;
					default:							orgName = K.Lang.GetStr(sCat, "UnknownOrganization"); break;//postmortem or none
				}

				str = str.Replace("$BlamedOrganization$", orgName);
			}

			if (str.Contains("$SavedPersonName$"))
			{
				// The literal "no one" is kept only when no name case matches, which also logs an
				// error. So text containing this placeholder should be used only when someone was
				// saved.
				string personName = "no one";
				switch (_SavedPerson)
				{
					// The names come from GetText itself, so each name string also gets
					// placeholder replacement and tag localization.
					case ESavedPerson.Borovik:	personName = GetText("ThaddeusBorovik"); break;
					case ESavedPerson.Pogromski:personName = GetText("EkenerPogromski"); break;
					case ESavedPerson.Teldelin:	personName = GetText("ArturTeldelin"); break;
					case ESavedPerson.Boyel:	personName = GetText("AleksandraBoyel"); break;
					case ESavedPerson.Barman:	personName = GetText("SallHaksli"); break;
					default:		K.Log.Error("EndgameMessage: Trying to parse $SavedPersonName$, but no one was saved!"); break;
				}
				str = str.Replace("$SavedPersonName$", personName);
			}
			
			str = PM2GameController.Get().LocalizeTags(str, sCat);

			return str;
		}

		/// <summary>
		/// Passes through the scene logic's answer and keeps no state here.
		/// </summary>
		public bool IsPlayerMale()
		{
			return PM2SceneLogicMain.Get(true).IsPlayerMale();
		}
	}
}
