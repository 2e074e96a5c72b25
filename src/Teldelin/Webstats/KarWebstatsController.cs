/*
 * Sends game-state snapshots to the web stats service, on demand and automatically when the main
 * quest enters a listed stage. Start hooks HandleRequestCompleted to the base RequestCompleted
 * event and lower-cases the stage list. Update watches the current stage of _AutoSendMainQuest and
 * calls SendWebStatEvent. That method gathers version, player, inventory, game variable, quest,
 * character and vignette data into key-value pairs and submits them as one TeldelinGameState
 * request.
 */
using K;
using K.WebStats;
using Teldelin;
using PM2;
using PM2.Char;
using PM2.Inventory;
using PM2.Quest;
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

namespace Teldelin.Webstats
{
	public class KarWebstatsController : K.WebStats.KWebStatsController
	{
		protected bool _AddedGameStartPlotPoint = false;
		protected bool _VerifiedAutoPlotPoints = false;
		
		[Header("Auto Send At Plot Points")]
		public bool _AutoSendEnabled = true;
		public string _AutoSendMainQuest = "MainPlot";
		public List< string > _MainPlotPoints = new List<string>();
		
		/// <summary>
		/// Lower-cased stage IDs already reported. Each stage is sent at most once while this
		/// controller lives.
		/// </summary>
		protected List< string > _SentPlotPoints = new List< string >();
		
		public override void Start (){
			
			base.Start();
			
			RequestCompleted += HandleRequestCompleted;
			
			// ensure all plot points are lower case
			for( int a = 0; a < _MainPlotPoints.Count; ++a ){
				// Matches the lower-casing of the current stage in Update, so the comparison
				// ignores case.
				_MainPlotPoints[ a ] = _MainPlotPoints[ a ].ToLower();
			}
		}
		
		public override void Update()
		{
			base.Update();
			
			if( !IsStatsEnabled() ){
				return;
			}
			
			// check if we should autosend webstates
			if( _AutoSendEnabled &&
				Globals.sCfg.GetBool( "WEBSTATS.AutoSendAtPlotPoints", true ) &&
				PM2GameController.IsGameplayReady() &&
				PM2SceneLogicMain.Exists() &&
				PM2SceneLogicMain.Get().ShouldGameplayUpdate() )
			{
				// get quest manager
				// check if current plot point have changed
				PM2.Quest.PM2QuestSystem lQs = PM2SceneLogicMain.Get().GetQuestManager();
				if( lQs != null ){
					
					// verify
					if( !_VerifiedAutoPlotPoints ){
						// Set before checking, so the listed stages are verified against the quest
						// only once, on the first eligible update.
						_VerifiedAutoPlotPoints = true;
						
						foreach( string lPlotPoint in _MainPlotPoints ){
							
							if( !lQs.HasQuestStageTask( _AutoSendMainQuest, lPlotPoint, null ) ){
								
								LogErrorOnce( "Incorrect Quest Stage: " + _AutoSendMainQuest + "." + lPlotPoint );
							}
						}
					}
					
					string lCurrentPP = lQs.GetQuestCurrentStageID( _AutoSendMainQuest );
					if( !string.IsNullOrEmpty( lCurrentPP ) )
					{
						lCurrentPP = lCurrentPP.ToLower();
						
						// The first stage seen is only recorded, not sent, so the stage the
						// session starts in is never reported. Example: with 20_40_reportback
						// listed, a later change to 20_40_ReportBack sends
						// plotpoint_20_40_reportback.
						if( !_AddedGameStartPlotPoint )
						{
							_SentPlotPoints.Add( lCurrentPP );
							_AddedGameStartPlotPoint = true;
						}
						else if( _MainPlotPoints.Contains( lCurrentPP ) &&  !_SentPlotPoints.Contains( lCurrentPP ) )
						{
							// construct webstates message
							_SentPlotPoints.Add( lCurrentPP );
							
							Log( "AUTO Sending PlotPoint: " + lCurrentPP );
							SendWebStatEvent( "plotpoint_" + lCurrentPP );
						}
					}
				}
			}
		}
		
		protected void Log( string inMsg ){
			
			// Informational lines print unless WEBSTATS.LogTeldelinRequests is set false.
			if( Globals.sCfg.GetBool( "WEBSTATS.LogTeldelinRequests", true ) ){
				K.Log.Msg( "WEBSTATS: Teldelin " + inMsg );
			}
		}
		
		protected void LogError( string inMsg ){
			
			// Errors print when request logging is on, or when the error switch is set; that
			// switch is on by default.
			if( Globals.sCfg.GetBool( "WEBSTATS.LogTeldelinRequests", false ) ||
				Globals.sCfg.GetBool( "WEBSTATS.LogTeldelinRequestErrors", true ) )
			{
				K.Log.Error( "WEBSTATS: Teldelin " + inMsg );
			}
		}
		
		protected void LogErrorOnce( string inMsg ){
			
			if( Globals.sCfg.GetBool( "WEBSTATS.LogTeldelinRequests", false ) ||
				Globals.sCfg.GetBool( "WEBSTATS.LogTeldelinRequestErrors", true ) )
			{
				K.Log.ErrorOnce( "WEBSTATS: Teldelin " + inMsg );
			}
		}
		
		public void SendWebStatEvent( string inEvent, bool inGameVars=true, bool inQuest=true, bool inItems=true, bool inVigs=true, bool inChars=true )
		{
			// Returns quietly when stats are off. A missing game controller, scenario or scenario
			// data each log an error once and abort with nothing sent.
			if( !IsStatsEnabled() ){
				return;
			}
			
			Log( "Sending Event [" + inEvent + "] [" +
				"GV:" + inGameVars.ToString() + ""+
				"][Q:" + inQuest.ToString() + ""+
				"][ITEM:" + inItems.ToString() + ""+
				"][VIG:" + inVigs.ToString() + ""+
				"][CHAR:" + inChars.ToString() + "]"
				 );
		
			// prepare params
			List< K.CPair< string, string > > lParams = new List<K.CPair<string,string>>();
			PM2GameController lGameController = PM2GameController.Get();
			if( lGameController == null )
			{
				LogErrorOnce( "Cannot Send Event[" + inEvent + "] because we don't have a PM2GameController!" );
				return;
			}
			
			PM2Scenario lScenario = PM2GameController.GetScenario();
			if( lScenario == null )
			{
				LogErrorOnce( "Cannot Send Event[" + inEvent + "] because we don't have a scenario!" );
				return;
			}
			
			PM2GameData lCurrentGameState = PM2GameController.GetScenarioData();
			if( lCurrentGameState == null )
			{
				LogErrorOnce( "Cannot Send Event[" + inEvent + "] because we don't have current scenario data!" );
				return;
			}
			
			
			// get game version
			lParams.Add( new K.CPair<string, string>( "Kar_GameVersion", lGameController._GameVersions ) );
			lParams.Add( new K.CPair<string, string>( "Kar_ScenarioVersion", lScenario._ScenarioVersion ) );
			lParams.Add( new K.CPair<string, string>( "Kar_StatsVersion", _StatsVersion ) );
			lParams.Add( new K.CPair<string, string>( "Kar_UnityVersion", Application.unityVersion ) );
			
			lParams.Add( new K.CPair<string, string>( "Kar_Stage", PM2GameController.Get().GetCurrentSceneName() ) );
			
			lParams.Add( new K.CPair<string, string>( "Kar_PlayerID", lCurrentGameState._PlayerGUID ) );
			
			// request steamworks name
			if( SteamManager.Initialized && SteamUser.BLoggedOn() ){
				
				// Added only when Steam is initialized and the user is logged on; otherwise the
				// key is absent.
				lParams.Add( new K.CPair<string, string>( "Kar_StID", SteamFriends.GetPersonaName() ) );
			}
			
			lParams.Add( new K.CPair<string, string>( "Kar_PlayerSuspicion", PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionLevel().ToString() ) );
			
			lParams.Add( new K.CPair<string, string>( "Kar_Event", inEvent ) );
			lParams.Add( new K.CPair<string, string>( "Kar_GameTime", PM2SceneLogicMain.Get().GetGameTime().ToString() ) );
			
			// Loot amount is always sent when a player exists; inItems controls only the item
			// list.
			BuildInventory( lParams, inItems );
			
			if( inGameVars ){ BuildGameVars( lParams ); }
			if( inQuest ){ BuildQuestState( lParams ); }
			if( inChars ){ BuildCharState( lParams ); }
			if( inVigs ){ BuildVigState( lParams ); }
			
			
			// send webstats request
			SendWebRequest( "TeldelinGameState", lParams );
		}
		
		protected void BuildInventory( List< K.CPair< string, string > > inParams, bool inItems )
		{
			if( PM2SceneLogicMain.GetPlayerGO() )
			{
				PM2InventoryHandler lInventory = PM2SceneLogicMain.GetPlayerGO().GetComponent<PM2InventoryHandler>();
				
				inParams.Add( new K.CPair<string, string>( "Kar_PlayerLoot", lInventory.GetLootAmount().ToString() ) );
				
				if( inItems )
				{
					string lPlayerItems = string.Empty;
					// Item names are joined with semicolons and no trailing one. Example: items
					// item_prybar0 and item_questgyro give item_prybar0;item_questgyro.
					foreach( PM2InvItemBase lItem in lInventory._ItemList )
					{
						lPlayerItems += ( (string.IsNullOrEmpty(lPlayerItems)) ? "" : ";" ) + lItem.gameObject.name.ToString();
					}
					inParams.Add( new K.CPair<string, string>( "Kar_PlayerItems", lPlayerItems ) );
				}
			}
		}
		
		protected void BuildGameVars( List< K.CPair< string, string > > inParams )
		{	
			CMultiVarContainer lGameVars = PM2SceneLogicMain.Get().GameplayVars();
			if( lGameVars != null ){
				// Each gameplay variable becomes one pair named GV_ plus its key, holding its
				// stored value.
				foreach( CIStrStrKVP varKVP in lGameVars._Values.KeyValuePairs ){		
					inParams.Add( new K.CPair<string, string>( "GV_" + varKVP.Key, varKVP.Value ) );
				}
			}
		}
		
		protected void BuildQuestState( List< K.CPair< string, string > > inParams  )
		{	
			List<CQuest> lQuest = PM2GameController.GetScenario().LibQuest()._Quests;
			if( lQuest != null ){
				foreach( CQuest q in lQuest ){		
					
					string lCombinedState = string.Empty;
					// The value is the quest state, a semicolon, then the current stage ID, e.g.
					// Active;20_40_ReportBack. With no current stage it ends at the semicolon. A
					// state outside the four cases leaves only the stage part.
					switch( q._State._State )
					{
					case EState.Active:
						lCombinedState += "Active";
						break;
					case EState.Inactive:
						lCombinedState += "Inactive";
						break;
					case EState.Completed:
						lCombinedState += "Completed";
						break;
					case EState.Failed:
						lCombinedState += "Failed";
						break;
					}
					lCombinedState += ";";
					CStage lStage = q.GetCurrentStage();
					if( lStage != null ){
						lCombinedState+=lStage._ID;
					}
					
					inParams.Add( new K.CPair<string, string>( "QUEST_" + q._ID, lCombinedState  ) );
					
				}
			}
		}
		
		protected void BuildVigState( List< K.CPair< string, string > > inParams  )
		{
			PM2GameData lGameState = PM2GameController.GetScenarioData();
			if( lGameState ){
				// All viewed vignettes go into one value, in whatever format GetViewedVignetteStr
				// returns.
				inParams.Add( new K.CPair<string, string>( "VIGNETTES", lGameState.GetViewedVignetteStr() ) );
			}
		}
		
		protected void BuildCharState( List< K.CPair< string, string > > inParams  )
		{
			PM2GameData lGameState = PM2GameController.GetScenarioData();
			if( lGameState ){
				foreach( PM2CharacterState ch in lGameState._CharacterStates ){
					// The value joins, with semicolons, whether the character has met the player,
					// their attitude and their drunkenness, each in its default string form.
					inParams.Add( new K.CPair<string, string>( "CHAR_" + ch._CharID, ch._HasMetPlayer+";"+ch._AttitudeToPlayer+";"+ch._DrunknessLevel  ) );
				}
			}
		}
		
		public void HandleRequestCompleted( string inID, WWW inWww )
		{
			// Only a response body of exactly ok counts as success; any other text, including an
			// empty body, is logged as an error.
			bool lError = inWww.text != "ok";
			if( lError )
			{
				LogError( "Request [" + inID + "] ERROR: " + inWww.text );
			}
			else
			{
				Log( "Request [" + inID + "] Sent Succesfully!" );
			}
		}
	}
}
