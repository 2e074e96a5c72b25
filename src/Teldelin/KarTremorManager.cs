/*
 * Shakes the first-person player view for a timed tremor, one tremor at a time. DoTremor replaces
 * the current tremor unless it is marked uninterruptible, and resets progress. EntityUpdate
 * advances progress by game time, scales shake amplitude through a ramp-up, hold and ramp-down
 * envelope, and plays the tremor sound once. Disabling tremors, through TremorToggleEnbaled or the
 * Teldelin.EnableTremors config value, drops the current tremor and zeroes the shake.
 */
using UnityEngine;
using K;
using PM2;

namespace Teldelin {
/// <summary>
/// KAR tremor manager. Plays different level tremors to simulate full in-deck experience
/// Should be clamped onto a PM2SceneMain or at least something
/// Plays a tremor on a player's device
/// </summary>
public class KarTremorManager : PM2EntityBehavior  {
	
	protected float _TremorLastTime = 0f;
	protected CTremor _CurrentTremor = null;
	
	public bool _TremorsEnabled = true;
	
	protected bool _TremorPlayedSfx = false;
	/// <summary>
	/// Progress of the current tremor from 0 to 1; reaching 1 ends it.
	/// </summary>
	protected float _TremorLerp = 1f;
	
	public KarTremorManager() : base()
	{
	}
	
	public void DoTremor( float inDuration, float inShakeDelta, float inShakeSpeed, AudioClip inSfx, bool inCanBeInterrupted = true ){
		
		CTremor lNewTremor = new CTremor();
		lNewTremor._Duration = inDuration;
		lNewTremor._ShakeDelta = inShakeDelta;
		lNewTremor._ShakeSpeed = inShakeSpeed;
		lNewTremor._Sfx = inSfx;
		lNewTremor._CanBeInterrupted = inCanBeInterrupted;
		
		DoTremor( lNewTremor );
	}
	
	public void DoTremor( CTremor inTremor )
	{
		// A running uninterruptible tremor refuses the new one outright; the request is not
		// queued.
		if( (_CurrentTremor != null) && !_CurrentTremor._CanBeInterrupted ){
			return;
		}
		
		_CurrentTremor = inTremor;
		_TremorLastTime = PM2SceneLogicMain.Get().GetGameTime();
		_TremorLerp = 0f;
		_TremorPlayedSfx = false;
	}
	
	
	public void TremorToggleEnbaled( bool inToggle )
	{
		if( _TremorsEnabled != inToggle ){
			
			_TremorsEnabled = inToggle;
			
			//reset shake
			if( !_TremorsEnabled ){
				ResetPlayerShake();
			}
			
		}
	}
	
	private void ResetPlayerShake()
	{
		GameObject lGOPlayer = PM2SceneLogicMain.GetPlayerGO();
		if( lGOPlayer ){
			
			KPlayerFPSViewController lPlayerView = lGOPlayer.GetComponent<KPlayerFPSViewController>();
			if( lPlayerView ){
				lPlayerView._ShakeIsEnabled = false;
				lPlayerView._ShakeDeltaX = 0f;
				lPlayerView._ShakeDeltaY = 0f;
				lPlayerView._ShakeSpeed = 0f;
			}
		}
	}

	protected override void EntityUpdate ()
	{
		if( !_TremorsEnabled || !Globals.sCfg.GetBool( "Teldelin.EnableTremors", true ) ){
			
			if( _CurrentTremor != null ){
				_CurrentTremor = null;
				ResetPlayerShake();
			}
			return;
		}
		
		if( _CurrentTremor == null ){
			return;
		}
		
		GameObject lGOPlayer = PM2SceneLogicMain.GetPlayerGO();
		KPlayerFPSViewController lPlayerView = null;
		if( lGOPlayer ){
			
			lPlayerView = lGOPlayer.GetComponent<KPlayerFPSViewController>();
		}
		
		// Without a player view, progress is not advanced, so the tremor resumes once a view
		// appears.
		if( lPlayerView == null ){
			return;
		}
		
		// calculate current progres
		// there are 3 parts: ramp-up 30%, 40% with constant value, and ramp-down 30%
		_TremorLerp += ( 1f / _CurrentTremor._Duration ) * PM2SceneLogicMain.Get().GetGameTimeDelta();
		if( _TremorLerp >= 1f )
		{
			// Ending a tremor zeroes amplitude and speed but leaves _ShakeIsEnabled as it was.
			_CurrentTremor = null;
			lPlayerView._ShakeDeltaX = 0f;
			lPlayerView._ShakeDeltaY = 0f;
			lPlayerView._ShakeSpeed = 0f;
			return;
		}
		
		float lIntensityMultiplier = 0f;
		// Example: progress 0.15 gives a multiplier of 0.5, 0.5 gives 1, and 0.85 gives 1 - 0.15 /
		// 0.3 = 0.5. With a delta of 0.2, a multiplier of 0.5 shakes by 0.1.
		if( _TremorLerp < 0.3f )
		{
			// ramp up
			lIntensityMultiplier = _TremorLerp / 0.3f;
		}
		else if( _TremorLerp < 0.7f )
		{
			// constant
			lIntensityMultiplier = 1f;
		}
		else
		{
			// ramp down
			lIntensityMultiplier = 1f - ( ( _TremorLerp - 0.7f ) / 0.3f );
		}
		
		// play sfx
		if( ( _TremorLerp >=0f) &&
			!_TremorPlayedSfx )
		{
			_TremorPlayedSfx = true;
			if( _CurrentTremor._Sfx ){
				PM2GameController.GetAudioMan().PlaySfx2D( _CurrentTremor._Sfx );
			}			
		}
		
		// apply shaking
		lPlayerView._ShakeIsEnabled = true;
		lPlayerView._ShakeDeltaX = _CurrentTremor._ShakeDelta * lIntensityMultiplier;
		lPlayerView._ShakeDeltaY = _CurrentTremor._ShakeDelta * lIntensityMultiplier;
		lPlayerView._ShakeSpeed = _CurrentTremor._ShakeSpeed;
	}
	
	[System.Serializable]
	public class CTremor
	{
		public AudioClip _Sfx;
		public float _Duration = 5f;
		public float _ShakeDelta = 0.2f;
		public float _ShakeSpeed = 100f;
		public bool _CanBeInterrupted = true;
	};
}

}
