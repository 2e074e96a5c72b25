/*
 * Extends the scene script evaluator with game-specific console and trigger commands. Evaluate
 * lets the base evaluator try first and parses the script itself only when the base returns false.
 * It splits the script on spaces outside double quotes and dispatches on the upper-cased first
 * word. In verify-only mode most commands just confirm they are known. Unknown commands log an
 * error and return false.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using PM2;
using K;
using K.WebStats;
using Steamworks;
using Teldelin.Webstats;

namespace Teldelin {
/// <summary>
/// Teldelin script evaluator.
/// </summary>
public class KarScriptEvaluator : PM2ScriptEvaluator
{
	public KarScriptEvaluator () : base()
	{
	}

	public override bool Evaluate( string inContext, string inScript, out KScriptEvaluator.CParamList oReturnVals, bool inVerifyOnly=false )
	{
		// Lower-cased once, so the base evaluator and the error log both get the same form.
		inContext = inContext.ToLower();
		if( base.Evaluate( inContext, inScript, out oReturnVals, inVerifyOnly ) )
		{
			return true;
		}
		
		oReturnVals = new KScriptEvaluator.CParamList();
		// Reached only when the base did not handle the script. An empty script counts as success
		// with no return values.
		if( string.IsNullOrEmpty( inScript ) ){
			return true;
		}
		
		// A space splits only when an even number of double quotes come before and after it.
		// Example: WS_SEND "a b" 0 gives WS_SEND, "a b" and 0, with the quotes kept in the
		// parameter.
		string[] lParams = Regex.Split( inScript, "(?<=^[^\"]*(?:\"[^\"]*\"[^\"]*)*) (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)" );
		
		if( lParams.Length == 0 ){
			return true;
		}
		
		// Only the command word is upper-cased; later parameters keep their case.
		string command = lParams[ 0 ].ToUpper();
		if ( command == "DB_ALLTOOLS" )
		{
			if ( !inVerifyOnly ) {
				Log.Msg( "Giving ALL tools" );
				PM2SceneLogicMain.Get().HandlePlayerCheated();
				if( !PM2SceneLogicMain.Get().PlayerHasItem( "item_questgyro" ) ){
					PM2SceneLogicMain.Get().SpawnItemToPlayer( "item_questgyro", false);
				}
				if( !PM2SceneLogicMain.Get().PlayerHasItem( "item_lockateer0" ) ){
					PM2SceneLogicMain.Get().SpawnItemToPlayer( "item_lockateer0", false);
				}
				if( !PM2SceneLogicMain.Get().PlayerHasItem( "item_venticator0" ) ){
					PM2SceneLogicMain.Get().SpawnItemToPlayer( "item_venticator0", false);
				}
				if( !PM2SceneLogicMain.Get().PlayerHasItem( "item_gearheart0" ) ){
					PM2SceneLogicMain.Get().SpawnItemToPlayer( "item_gearheart0", false);
				}
				if( !PM2SceneLogicMain.Get().PlayerHasItem( "item_talkgizmo0" ) ){
					PM2SceneLogicMain.Get().SpawnItemToPlayer( "item_talkgizmo0", false);
				}
				if( !PM2SceneLogicMain.Get().PlayerHasItem( "item_prybar0" ) ){
					PM2SceneLogicMain.Get().SpawnItemToPlayer( "item_prybar0", false);
				}
			}
		}
		else if ( command == "DB_ENDMSG" )
		{
			// Builds and logs the end-game message whether or not inVerifyOnly is set.
			KarEndgameMsgBuilder lInspectMsg = new KarEndgameMsgBuilder();
			lInspectMsg.BuildAndLog();
		}
		else if( command == "KAR_DO_SUSPECTMEETING" )
		{
			if ( !inVerifyOnly ) {
				PM2SceneLogicMain.Get().GetQuestManager().SetQuestStage( "MainPlot", "20_40_ReportBack" );
				PM2SceneLogicMain.Get().GetQuestManager().SetQuestStageCompleted( "MainPlot", "20_40_ReportBack" );
				PM2SceneLogicMain.Get().FadeOutTeleportPlayerTo( "DeckA_Meeting.wp_playerspawn", 1f, 0f );
			}
		}
		else if( command == "WS_SEND" )
		{
			if ( !inVerifyOnly )
			{
				KarWebstatsController webstats = PM2GameController.Get().GetComponent<KarWebstatsController>();
				if( webstats != null )
				{
					string plotPoint = (lParams.Length > 1 ) ? lParams[ 1 ] : "console_call";
					
					// Each flag defaults to true and is turned off only by the exact text 0 at its
					// position. Example: WS_SEND intro 0 sends plot point intro without game
					// variables but with every other section.
					bool GVstats  = ( (lParams.Length > 2) && (lParams[ 2 ] == "0") ) ? false : true;
					bool questStatus  = ( (lParams.Length > 3) && (lParams[ 3 ] == "0") ) ? false : true;
					bool itemStatus  = ( (lParams.Length > 4) && (lParams[ 4 ] == "0") ) ? false : true;
					bool vigStatus  = ( (lParams.Length > 5) && (lParams[ 5 ] == "0") ) ? false : true;
					bool charStatus  = ( (lParams.Length > 6) && (lParams[ 6 ] == "0") ) ? false : true;
					
					webstats.SendWebStatEvent( plotPoint, GVstats, questStatus, itemStatus, vigStatus, charStatus );
				}
				else
				{
					Log.ErrorOnce( "WEBSTATS: CAnnot send State, GameController doesn't have WebStats controller!" );
				}
			}
		}
		else
		{
			Log.Error( "Scripty [" + inContext + "] undefined command: " + inScript );
			return false;
		}
			
		return true;
	}
}

}
