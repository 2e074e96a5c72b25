using UnityEngine;
using System.Collections.Generic;
using PM2.Quest;

namespace PM2.Quest
{
	//---------------------------------------------------------------
	/// <summary>
	/// Class that stores quest data in an exposed list, which is used during dependency injection in the unity editor.
	/// ALL quest data from ANY quest in ANY scene will be contained in this library!
	/// </summary>
	[System.Serializable] // needed for Unity to recognize the class to show in inspector
	public class PM2Library_Quests : PM2LibraryBase
	{
		//-----------------------------------------------------------
		protected bool		_InittedQuestStates;
		public List<CQuest>	_Quests	= new List<CQuest>();
		
		//-----------------------------------------------------------
		public override void ConfigureScenarioData (PM2GameData inData)
		{
			base.ConfigureScenarioData (inData);
			
			// Saved quests replace the list outright, together with their states.
			if(_GameData != null && _GameData._Quests != null && _GameData._Quests.Count > 0)
			{
				_Quests = _GameData._Quests;
				_InittedQuestStates	= true;
			}
			else if(!_InittedQuestStates)
			{
				//initialize "CState" vars in quests,stages,tasks to default values
				foreach(CQuest quest in _Quests)
				{
					quest._State			= new CQuest.CState();
					quest._State._State		= quest._InitialState;
					
					foreach(CStage stage in quest._Stages)
					{
						// Stages have no initial state field, so they get a default CState.
						stage._State			= new CStage.CState();
						
						foreach(CTask task in stage._Tasks)
						{
							task._State				= new CTask.CState();
							task._State._State		= task._InitialState;
						}
					}
				}
				
				// The game data now holds the same list object, so later state changes show up
				// there.
				if(_GameData != null)
					_GameData._Quests	= _Quests;
				_InittedQuestStates	= true;
			}
		}
		
		//-----------------------------------------------------------
		public CQuest GetQuest(string inID)
		{
			//iterate through the quests that we have to find the one with inID, and return it
			foreach(CQuest quest in _Quests)
			{
				// IDs are matched ignoring case, and the first match wins.
				if(quest._ID.ToLower() == inID.ToLower())
					return quest;
			}
			return null;
		}
		
		//-----------------------------------------------------------
		public override void Verify ()
		{
			//go through all quests being used in this scene and make sure there are no
			//errors in condtion values (via strings)
			foreach(CQuest quest in _Quests)
			{
				// The returned strings are discarded; these calls only run each lookup for every
				// quest, stage and task.
				quest.GetTitleLocalized();
				quest.GetDescriptionLocalized();
				
				foreach(CStage stage in quest._Stages)
				{
					stage.GetTitleLocalized(quest._ID);
					stage.GetDescriptionLocalized(quest._ID);
					
					foreach(CTask task in stage._Tasks)
					{
						task.GetTitleLocalized(quest._ID, stage._ID);
						task.GetDescriptionLocalized(quest._ID, stage._ID);			
						task.GetLocationClueLocalized(quest._ID, stage._ID);
						
						//verify conditions
						task._ShowCondition.Verify();
						task._CompleteCondition.Verify();
						task._LocClueRevealCondition.Verify();
					}
				}
			}
		}
	}
}
