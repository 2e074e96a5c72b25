/*
 * Stops the NPC and keeps it turned toward the player until the player moves far enough away, then
 * returns the brain to its default state.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI.State
{
	//
	// STATE: STARE_AT_PLAYER
	//
	
	public class CNPCStareAtPlayer : CStateBase
	{
        protected PM2AIBrainNPC _myBrainNPC;
		protected PM2.Char.PM2CharWalker _myCharWalker;

        public override void OnStart()
        {
            base.OnStart();
            _myBrainNPC = _myBrain as PM2AIBrainNPC;
            if (_myBrainNPC == null)
            {
                K.Log.Error("NPC " + _myBrain.gameObject.name + " entered AI State " + this.GetType().Name + " but its AI Brain isn't PM2AIBrainNPC!");
            }

            _myCharWalker = _myBrain.GetComponent<PM2.Char.PM2CharWalker>();
            // Clears any path so the NPC stands still while staring.
            _myCharWalker.StopAndResetDestination();
        }
		

		public override void OnUpdate()
		{
			base.OnUpdate();

            GameObject playerGO = PM2SceneLogicMain.GetPlayerGO();
            if (playerGO == null)
            {
                return;
            }

			Vector3 toPlayerVec = playerGO.transform.position - _myBrainNPC.gameObject.transform.position;
			float toPlayerDistance = toPlayerVec.magnitude;

			_myCharWalker.SetDesiredFacingDirLookAt(playerGO.transform.position);

			// Nag control
			if( toPlayerDistance >= (_myBrainNPC._StareAtPlayerDistance * 1.1f) )
			{
                // The exit distance is 10% past the base stare distance and does not scale with
                // suspicion: with a distance of 7, the NPC stops staring at 7.7 units.
                _myBrainNPC.SetDefaultAIState();
                return;
			}
		}
	}
}
