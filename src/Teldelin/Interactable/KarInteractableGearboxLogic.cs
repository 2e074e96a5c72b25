/*
 * Drives a gearbox interactable. When triggered, it runs a configured script, plays its animation,
 * shakes the player view, fades the screen, opens linked doors and plays a sound.
 * HandleInteractedWith only gives the player feedback: an already-triggered notice, plus a
 * wrong-tool sound and message when the held item's GameObject name differs from
 * _ItemThatActivates. HandleTriggered produces the effects. A delayed tremor is stored as a target
 * game time that EntityUpdate polls and clears after firing.
 */
using UnityEngine;
using PM2.Interactable;
using PM2.Inventory;
using PM2;
using K;

namespace Teldelin.Interactable
{
public class KarInteractableGearboxLogic : PM2InteractableBase {

	public GameObject _ItemThatActivates;
	
	protected bool _IsActive = true;
	
	public bool _HasBeenTriggered = false;
	
	[Header("VFX")]
	public bool _OnTriggerStartAnim = true;
	[Header("Effect")]
	public GameObject[] _DoorsToOpen;
	
	[Multiline]
	public string _OnTriggerScript;
	public float _OnTriggerFadeInOutDur;
	
	public KarTremorManager.CTremor _OnTriggerTremor;
	public float _OnTriggerTremorDelay;
	public bool _OnTriggerTremorDo = true;
	/// <summary>
	/// Game time at which a delayed tremor fires. -1 means none is scheduled, and any value at or
	/// below zero is treated as unscheduled.
	/// </summary>
	protected float _DoTriggerTremorAtTime = -1f;
	
	
	[Header("SFX")]
	public AudioClip _SfxTriggered;
	public AudioClip _SfxWrongTool;
	
	[Header("Notification")]
	public string _UseNeedsToolMsg = "gearbox_use_needs_tool";
	public string _UseWrongToolMsg = "gearbox_use_wrong_tool";
	public string _UseInactiveMsg = "gearbox_use_inactive";
	public string _UseAlreadyTriggered = "gearbox_use_already_triggered";
	public string _TriggeredMsg = "gearbox_triggered";
	
	public bool	IsActive(){
		return _IsActive;
	}
	/// <summary>
	/// Refreshes the outline only on a real change, so repeated calls with the same value do
	/// nothing.
	/// </summary>
	public void ToggleActive( bool inIsIt ){
		
		if( _IsActive != inIsIt )
		{
			_IsActive = inIsIt;
			UpdateActivityState();
		}
	}
	
	private void UpdateActivityState()
	{
		PM2ObjectOutliner lGOOutliner = gameObject.GetComponent<PM2ObjectOutliner>();
		if( lGOOutliner ){
			lGOOutliner.enabled = _IsActive;
		}
	}
	
	protected override void EntityStart ()
	{
		base.EntityStart();
		
		if( !string.IsNullOrEmpty( _OnTriggerScript ) )
		{
			KScriptEvaluator.CParamList lVals;
			// Passes true for verify-only, so the trigger script is checked at start without
			// running. HandleTriggered later runs it with false.
			PM2GameController.GetScripty().Evaluate( "gameobject", _OnTriggerScript, out lVals, true );
		}
		
		UpdateActivityState();
	}
	
	protected override void EntityUpdate ()
	{
		base.EntityUpdate();
		
		if( _OnTriggerTremorDo &&
			_DoTriggerTremorAtTime > 0f &&
			( PM2SceneLogicMain.Get().GetGameTime() >= _DoTriggerTremorAtTime )
		)
		{
			// Cleared before firing, so each scheduling produces one tremor.
			_DoTriggerTremorAtTime = -1f;
			
			DoTriggerTremor();
		}
	}
	
	private void DoTriggerTremor()
	{
		if( _OnTriggerTremorDo && _OnTriggerTremor != null )
		{
			// make sure to do this tremor, dont interrupt
			_OnTriggerTremor._CanBeInterrupted = false;
			
			
			// The tremor manager is looked up on the scene logic object. Without one, the tremor
			// is skipped but the schedule is still cleared.
			KarTremorManager lTremor = PM2SceneLogicMain.Get().GetComponent<KarTremorManager>();
			if( lTremor ){
				lTremor.DoTremor( _OnTriggerTremor );
			}
		}
		
		_DoTriggerTremorAtTime = -1f;
	}

	public override bool HandleInteractedWith (GameObject inInteractor, PM2InvItemBase inTool)
	{
		if( PM2SceneLogicMain.GetPlayerGO() == inInteractor ){
			// notify player
			if( _HasBeenTriggered && !string.IsNullOrEmpty( _UseAlreadyTriggered ) )
			{
				PM2SceneLogicMain.Get().SendPlayerNotification( Lang.GetStr( "notification", _UseAlreadyTriggered ) );
			}
			
			// A missing tool, no configured activator, or a name mismatch all count as wrong, and
			// matching compares GameObject names only. This check runs even when the gearbox was
			// already triggered, so two notifications can be sent.
			if( ( inTool == null ) || ( _ItemThatActivates == null ) || ( _ItemThatActivates.name != inTool.gameObject.name ) )
			{
				if( _SfxWrongTool ){
					EntityPlaySFX( _SfxWrongTool );
				}
				
				if( inTool != null && !string.IsNullOrEmpty( _UseWrongToolMsg ) )
				{
					PM2SceneLogicMain.Get().SendPlayerNotification( Lang.GetStr( "notification", _UseWrongToolMsg ) );
				}
				else if( inTool == null && !string.IsNullOrEmpty( _UseNeedsToolMsg ) )
				{
					PM2SceneLogicMain.Get().SendPlayerNotification( Lang.GetStr( "notification", _UseNeedsToolMsg ) );
				}
			}
		}
		
		// Always reports the interaction as handled. The gearbox's effects come from
		// HandleTriggered, not from here.
		return true;
	}
	
	/// <summary>
	/// Triggers the gearbox. Effect depends on the puzzle this gearbox is configured to active.
	/// </summary>
	public void HandleTriggered(){

		// execute script
		if( !string.IsNullOrEmpty( _OnTriggerScript ) )
		{
			KScriptEvaluator.CParamList lVals;
			PM2GameController.GetScripty().Evaluate( "gameobject", _OnTriggerScript, out lVals, false );
		}

		// do tremor
		if( _OnTriggerTremorDo && _OnTriggerTremor != null ){
			
			// Example: with a delay of 2 at game time 10, the tremor fires on the first update at
			// or after 12.
			if( _OnTriggerTremorDelay <= 0f ){
				DoTriggerTremor();
			}else{
				_DoTriggerTremorAtTime = PM2SceneLogicMain.Get().GetGameTime() + _OnTriggerTremorDelay;
			}
		}
		
		// push!
		if( _OnTriggerStartAnim )
		{
			Animation lGOAnim = Unity.GetThisOrChildComponentRecursive<Animation>( gameObject );
			if( lGOAnim )
			{
				lGOAnim.Play();
			}
		}
		
		// fade in/out
		if( _OnTriggerFadeInOutDur > 0 )
		{
			// A duration above zero runs a fade out with no hold, then a fade back in. Zero or a
			// negative value skips the fade.
			PM2ScreenFader lScrFader = PM2SceneLogicMain.Get().GetComponent<PM2ScreenFader>();
			if( lScrFader ){
				lScrFader.FadeOutAndIn( _OnTriggerFadeInOutDur, 0, _OnTriggerFadeInOutDur );
			}
		}

		// open all doors
		foreach( GameObject lGODoor in _DoorsToOpen ){
			
			// try to cast a door and ccommunicate
			PM2InteractableDoorLogic lGODoorLogic = ( lGODoor ) ? lGODoor.GetComponent<PM2InteractableDoorLogic>() : null;
			// A null entry, or one without door logic, is logged as an error and skipped. The
			// remaining doors are still processed.
			if( lGODoorLogic )
			{
				// Opens a door that is closed or still locked. An open, unlocked door is left
				// alone.
				if( !lGODoorLogic.IsOpen() || lGODoorLogic.IsLocked())
				{
					lGODoorLogic.OpenAndUnlock();
				}
			}
			else
			{
				Log.Error( "GearBox [" + name + "] target door [" + ( (lGODoor)?lGODoor.name:"NULL" ) + "] doesn't have a Door Logic!" );
			}
		}
		
		if( _SfxTriggered ){
			EntityPlaySFX( _SfxTriggered );
		}
		
		_HasBeenTriggered = true;
	}
	
	void OnDrawGizmos(){
		// Draws a line in the scene view from the gearbox to each assigned door, skipping null
		// entries.
		if( _DoorsToOpen.Length > 0 ){
			foreach( GameObject lGODoor in _DoorsToOpen ){
				if( lGODoor ){
					Gizmos.DrawLine( transform.position, lGODoor.transform.position );
				}
			}
		}
	}
}

}
