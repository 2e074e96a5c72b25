/*
 * Walks an NPC up to the player and starts its conversation on arrival, optionally with a given
 * entry point. After a timeout the NPC returns to its default state. While any conversation is
 * running, it stands still and the timeout does not count down. The profile's confront speed
 * multiplier is applied to the walker on start and undone on end, so the two must stay paired.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI.State
{
	//
	// STATE: APPROACH_PLAYER
	//
	
	public class CNPCApproachPlayer : CStateBase
	{
		protected PM2AIBrainNPC _myBrainNPC;

		protected PM2.Char.PM2CharWalker _myCharWalker;
		protected PM2.Char.PM2CharProfile _myCharProfile;
		protected string _ConvoEntryPoint;

		protected float _StartTime;
		/// <summary>
		/// Seconds before giving up; zero or negative means no timeout and also skips the config
		/// override.
		/// </summary>
		public float _TimeOut = 15.0f;


		public CNPCApproachPlayer()
		{
		}

		public CNPCApproachPlayer( string inConvoEntryPoint )
		{
			_ConvoEntryPoint = inConvoEntryPoint;
		}

		public CNPCApproachPlayer( float inTimeOut )
		{
			_TimeOut = inTimeOut;
		}

		public override void OnStart()
		{
			base.OnStart();

			_StartTime = PM2SceneLogicMain.Get().GetGameTime();

			if( _TimeOut > 0 )
			{
				// A positive timeout is replaced by the config value when one is set, with the
				// current value as the default.
				_TimeOut = K.Globals.sCfg.GetFloat( "GAME.NPCApproachTimeOut", _TimeOut );
			}

			_myBrainNPC = _myBrain as PM2AIBrainNPC;
			if (_myBrainNPC == null)
			{
				K.Log.Error("NPC " + _myBrain.gameObject.name + " entered AI State " + this.GetType().Name + " but its AI Brain isn't PM2AIBrainNPC!");
			}

			K.Log.Msg( "Char [" + _myBrain.gameObject.name + "] approaching player with entry point " + _ConvoEntryPoint );

			_myCharWalker = _myBrain.GetComponent<PM2.Char.PM2CharWalker>();
			_myCharProfile = _myBrain.GetComponent<PM2.Char.PM2CharProfile>();

			// Confront Player SpeedMul
			{
				if( _myCharProfile._ConfrontPlayerSpeedMul != 1.0f &&
					_myCharWalker )
				{
					// Example: a multiplier of 1.5 turns speed 4 into 6, and OnEnding divides it
					// back to 4.
					_myCharWalker._Speed *= _myCharProfile._ConfrontPlayerSpeedMul;
					_myCharWalker._AngularSpeed *= _myCharProfile._ConfrontPlayerSpeedMul;
				}
			}
		}
		

		public override void OnUpdate()
		{
			base.OnUpdate();

			GameObject playerGO = PM2SceneLogicMain.GetPlayerGO();
			if( playerGO == null )
			{
				return;
			}

			// If in convo, stop and wait
			if( PM2SceneLogicMain.Get().GetConvoManager().IsConversing() )
			{
				_myCharWalker.StopAndResetDestination();
				return;
			}

			// Timeout
			if( _TimeOut > 0 )
			{
				// Counted down in game time and only after the conversation check, so time spent
				// talking doesn't use up the timeout.
				_TimeOut -= PM2SceneLogicMain.Get().GetGameTimeDelta();
				if( _TimeOut <= 0 )
				{
					_myBrainNPC.SetDefaultAIState();
					return;
				}
			}


			float playerToNpcDistance = (playerGO.transform.position - _myBrainNPC.gameObject.transform.position).magnitude;
			// Arrival means the walker reached its last target or the NPC is within 1 unit of the
			// player.
			if( _myCharWalker.HasReachedDestination() ||
				playerToNpcDistance <= 1.0f )
			{
				K.Log.Msg( "Char [" + _myBrain.gameObject.name + "] reached player, starting convo." );

					PM2SceneLogicMain.Get().GetConvoManager().BeginConvo(
						_myCharProfile.GetConversation(),
						_myBrain.gameObject,
						_ConvoEntryPoint );
			}
			else
			{
				// Re-targets to the player's current position on each update so the path follows
				// them.
				_myCharWalker.SetDestination( playerGO.transform.position );
			}
		}
		
		public override void OnEnding()
		{
			base.OnEnding();

			if (_myCharWalker)
			{
				_myCharWalker.StopAndResetDestination();
			}

			// Confront Player SpeedMul
			{
				if( _myCharProfile._ConfrontPlayerSpeedMul != 1.0f &&
					_myCharWalker )
				{
					_myCharWalker._Speed /= _myCharProfile._ConfrontPlayerSpeedMul;
					_myCharWalker._AngularSpeed /= _myCharProfile._ConfrontPlayerSpeedMul;
				}
			}
		}
		
	}
}
