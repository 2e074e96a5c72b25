/*
 * Drives a non-guard character by swapping state objects on the state machine it inherits.
 * Start-up caches the profile, walker and spotter from the same object. It then enters the default
 * state, which is wander or chill. A player interaction with a configured conversation starts it
 * through the scene's convo manager, and the begin and end handlers move the brain into conversing
 * and back to the default. The NPC state classes cast the brain to this type and read its public
 * fields.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using dfEvent = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<string, string> >;
using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI
{
	[DontStoreAttribute]
	public class PM2AIBrainNPC : PM2AIBrainStateMachine
	{

		/// <summary>
		/// Sets the "IsSitting" animator flag while chilling, and also stops the idle clip from
		/// starting at a random point.
		/// </summary>
		public bool _ShouldBeSitting;

		// Wanderer settings
		public GameObject _WanderAINodeGroup;
		public bool _ShouldWander = true;
		public bool _RandomizeIdleAnim = true;
		
		// Player-affecting behavior when suspicious
		[Header("Player Effect")]
		public bool _ShouldStareAtPlayerIfSuspicious = true;
		/// <summary>
		/// Suspicion level at or above which staring starts; each level above it widens the stare
		/// radius by another _StareAtPlayerDistance.
		/// </summary>
		public int _StareAtPlayerSuspiciousLevel = 3;
		public float _StareAtPlayerDistance = 7.0f;
		public bool _ShouldAvoidPlayerIfSuspicious = true;
		/// <summary>
		/// Suspicion level from which the wander state's player-avoid force grows above its base of
		/// 0.5.
		/// </summary>
		public int _AvoidPlayerSuspicionLevel = 1;


		protected PM2.Char.PM2CharProfile _myCharProfile;
		protected PM2.Char.PM2CharWalker _myCharWalker;
		protected PM2.Char.PM2CharPlayerSpotter _myPlayerSpotter;


		protected override void EntityStart()
		{
			base.EntityStart();
			_myCharProfile = GetComponent<PM2.Char.PM2CharProfile>();
			_myCharWalker = GetComponent<PM2.Char.PM2CharWalker>();
			_myPlayerSpotter = GetComponent<PM2.Char.PM2CharPlayerSpotter>();

			SetDefaultAIState();
		}

		protected override void EntityUpdate()
		{
			base.EntityUpdate();
		}


		public PM2.Char.PM2CharWalker GetMyCharWalker() { return _myCharWalker; }

		public bool CanBeConversedWith()
		{
			return _myCharProfile && _myCharProfile.GetConversation() != null;
		}


		public override void HandleInteractedWith(GameObject inInteractor)
		{
			// Only the player can start a talk, and only when this NPC has a conversation and the
			// scene has a convo manager.
			if( inInteractor == PM2SceneLogicMain.GetPlayerGO() &&
				_myCharProfile && _myCharProfile.GetConversation() &&
				PM2SceneLogicMain.Get().GetConvoManager() )
			{
				PM2SceneLogicMain.Get().GetConvoManager().BeginConvo( _myCharProfile.GetConversation(), gameObject, _myCharProfile._ConvoEntryPoint );
			}
		}

		public virtual void HandleConversationBeginning(GameObject inInteractor)
		{
			// The state's look target is always the player object, whatever inInteractor is.
			ChangeState(
					new PM2.AI.State.CNPCConversing( PM2SceneLogicMain.GetPlayerGO() )
					);
		}

		public virtual void HandleConversationEnded(GameObject inInteractor)
		{
			SetDefaultAIState();
		}

		public void SetDefaultAIState()
		{
            // The choice between wander and chill is made again each time a conversation ends.
            if (_ShouldWander)
            {
				ChangeState(
						new PM2.AI.State.CNPCWander()
						);
			}
			else
			{
				ChangeState(
						new PM2.AI.State.CNPCChill()
						);
			}
		}


		// HANDLERS: callbacks for various events

		private void HandlePlayerSpotting(bool inIsSpotting)
		{
			// Reports this NPC as the one who spotted the player whenever the player stands in a
			// trespassing zone.
			if( PM2SceneLogicMain.GetIllicit().IsPlayerInTrespassingZone() )
			{
				PM2SceneLogicMain.GetIllicit().HandlePlayerSpottedTrespassing(
					PM2SceneLogicMain.GetIllicit().PlayerTrespassingZone,
					this.gameObject );
			}
		}
	}




}
