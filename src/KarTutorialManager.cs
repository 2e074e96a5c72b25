/*
 * Shows timed intro messages on the EngySmall level. EntityStart records the start game time and
 * logs any message whose tag fails ValidateTag. EntityUpdate then compares elapsed game time with
 * each entry's _TimeToShow and passes due tags to SetMsg. The checks stop once the gameplay
 * variable Level.EngyS.FinishedIntro is true.
 */
using UnityEngine;
using K;
using PM2;
using PM2.Tutorial;
using System.Collections.Generic;

public class KarTutorialManager : PM2TutorialManager {

	[System.Serializable]
	public class CTimedTutorialMessage
	{
		public string _MsgTag;
		/// <summary>
		/// Seconds after EntityStart. Only values above zero are ever shown, and each entry is
		/// shown at most once. Example: 4 shows the message on the first update at least 4 seconds
		/// in.
		/// </summary>
		public float _TimeToShow;
		
		public float _Duration = 3f;
		
		public bool _HasShown = false;
	}
	
	public List< CTimedTutorialMessage > _IntroMsgs;
	
	protected float _StartTime = 0f;

	protected override void EntityStart (){
		
		_StartTime = PM2SceneLogicMain.Get().GetGameTime();
		
		//validate
		foreach( CTimedTutorialMessage lMsg in _IntroMsgs ){
			
			if( !ValidateTag( lMsg._MsgTag ) ){
				Log.Error( "KarTutorialManager Has invalid Time Message Tag: " + lMsg._MsgTag );
			}
		}
	}
	
	protected override void EntityUpdate()
	{
		base.EntityUpdate();
		
		if( !PM2SceneLogicMain.Get().ShouldGameplayUpdate() ){
			return;
		}
		
		// only in Engines small
		CMultiVarContainer lVars = PM2GameController.GetScenarioData()._GameplayVarState._Vars;
		bool lWasShowingIntroMsgs = !lVars.GetBool( "Level.EngyS.FinishedIntro", false );
		if( ( Application.loadedLevelName == "EngySmall" ) &&
			lWasShowingIntroMsgs
		){
			float elapsedTime = PM2SceneLogicMain.Get().GetGameTime() - _StartTime;
			
			// check untrowned timers
			foreach( CTimedTutorialMessage testMsg in _IntroMsgs )
			{
				if( testMsg._HasShown )
					continue;
				
				if( testMsg._TimeToShow > 0 )
				{
					if( elapsedTime >= testMsg._TimeToShow )
					{
						testMsg._HasShown = true;
						SetMsg( testMsg._MsgTag, testMsg._Duration );
					}
				}
			}
		}
	}
	
}
