/*
 * Shared by guard states. OnStart casts the brain to the guard brain and caches the player object
 * and its inventory handler. The helpers decide whether a guard may chase and whether what it sees
 * is enough to start. Chasing needs the guard's own flag, a scene that lets the player be
 * interrupted, the cheat flag off, and no ignore badge in the player's inventory.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI.State
{
	//
	// GUARD BASE
	//

	public class CGuardStateBase : CStateBase
	{
		protected PM2AIBrainGuard _myBrainGuard;
		protected GameObject _PlayerGO;
		protected PM2.Inventory.PM2InventoryHandler _PlayerInvHandler;
		
		public override void OnStart()
		{
			base.OnStart();
			_myBrainGuard = _myBrain as PM2AIBrainGuard;
			if (_myBrainGuard == null)
			{
				K.Log.Error(this.GetType().Name + ": Guard " + _myBrain.gameObject.name + " has an AI brain that isn't PM2AIBrainGuard!");
			}
			_PlayerGO = PM2SceneLogicMain.GetPlayerGO();
			_PlayerInvHandler = _PlayerGO != null ? _PlayerGO.GetComponent<PM2.Inventory.PM2InventoryHandler>() : null;
		}
		
		
		public bool ShouldChasePlayer()
		{
			// Direct checks
			if (_myBrainGuard == null)
				return false;
			
			// Special behavior based on player's possessed items
			if( ShouldAvoidPlayerBecauseOfBadge() )
			{
				return false;
			}

			// Scene settings
			bool shouldChase 
				= _myBrainGuard._ShouldChasePlayer
				&& PM2SceneLogicMain.Get().CanPlayerBeInterrupted();
			if( shouldChase && !K.Globals.sCfg.GetBool("CHEATS.DontChaseMeBro",false) )
			{
				return true;
			}
			
			return false;
		}
		
		public bool ShouldAvoidPlayerBecauseOfBadge()
		{
			// The badge is matched by its object name against the player's inventory IDs; with no
			// inventory handler or no badge set, it never applies.
			if( _PlayerInvHandler != null
				&& _myBrainGuard._IgnorePlayerWithBadge != null
				&& _PlayerInvHandler.HasItemOfID( _myBrainGuard._IgnorePlayerWithBadge.name ) )
			{
				return true;
			}
			return false;
		}
		
		//This exists to make it more clear when you're
		//checking for enough chase-ability to chase.
		protected bool IsSeeingPlayerEnoughToChase()
		{
			if( ShouldChasePlayer()
				&& _myBrainGuard._myPlayerSpotter
				&& _myBrainGuard._myPlayerSpotter.CanSeePlayer() )
			{
				float spotProximity = K.Globals.sCfg.GetFloat("GAME.GuardSpottedChaseProximity", 2.5f);
				// Unless sneaking is made harder, the proximity is halved, so the default 2.5
				// becomes 1.25.
				if( !K.Globals.sCfg.GetBool("GAME.MakeSneakingHarder", false) )
				{
					spotProximity *= 0.5f;
				}
				float eyeDistance = _myBrainGuard._myPlayerSpotter.GetEyeDistanceToPlayer();

				// Either trigger starts a chase: the spotter's eye being within the proximity, or
				// the player being spotted for at least the guard's required duration. A negative
				// proximity turns off the first trigger.
				if( (spotProximity >= 0
					&& eyeDistance <= spotProximity)
					|| _myBrainGuard._myPlayerSpotter.GetPlayerSpottingDuration() >= _myBrainGuard.GetPlayerSpotDurationToStartChase() )
				{
					return true;
				}
			}
			return false;
		}
		
		public float GetChaseStartCounter()
		{
			if( ShouldChasePlayer() && _myBrainGuard._myPlayerSpotter && _myBrainGuard._myPlayerSpotter.CanSeePlayer() )
			{
				// Reaches 1 when the spotting duration meets the requirement; 1 s of a 2 s
				// requirement gives 0.5.
				return _myBrainGuard._myPlayerSpotter.GetPlayerSpottingDuration() / _myBrainGuard.GetPlayerSpotDurationToStartChase();
			}
			return 0.0f;
		}
	}
}
