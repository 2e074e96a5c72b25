/*
 * Idle state for NPCs that don't wander. On start it clears the conversing flag and can start the
 * idle clip at a random point. Each update keeps the sitting flag in step with the brain and
 * switches to staring when a suspicious player comes close enough.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI.State
{
	//
	// STATE: CHILL
	//

	public class CNPCChill : CStateBase
	{
		private PM2AIBrainNPC _myBrainNPC;

		public override void OnStart()
		{
			base.OnStart();
            _myBrainNPC = _myBrain as PM2AIBrainNPC;

			if (_myBrain.GetMyAnimator())
			{
				_myBrain.GetMyAnimator().SetBool("IsConversing", false);
			}

			// Randomize idle anim position
			{
				if( _myBrainNPC._RandomizeIdleAnim &&
					_myBrain.GetMyAnimator() &&
					!_myBrainNPC._ShouldBeSitting )
				{
					// Plays on layer 0 from a random normalized time in [0,1], so NPCs sharing the
					// clip are out of step.
					_myBrain.GetMyAnimator().Play("char_idle0", 0, Random.Range(0,1.0f));
				}
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			if (_myBrain.GetMyAnimator() && _myBrain is PM2AIBrainNPC)
			{
				_myBrain.GetMyAnimator().SetBool("IsSitting", ((PM2.AI.PM2AIBrainNPC)_myBrain)._ShouldBeSitting);
			}

            PM2.Char.PM2CharProfile myCharProfile = ((MonoBehaviour)_myBrain).gameObject.GetComponent<PM2.Char.PM2CharProfile>();
            if (_myBrainNPC._ShouldStareAtPlayerIfSuspicious)
            {
                // NPCs without a profile count as able to notice illicit actions.
                if ((myCharProfile == null) || (myCharProfile.CanSpotIllicitActions() == true))
                {
                    int suspicionLevel = PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionLevel();
                    int playerSuspicionOffset = suspicionLevel - _myBrainNPC._StareAtPlayerSuspiciousLevel;
                    if (playerSuspicionOffset >= 0)
                    {
                        float eyeDistance = (PM2SceneLogicMain.GetPlayerGO().transform.localPosition - _myBrainNPC.gameObject.transform.position).magnitude;
                        // The radius grows with each level above the threshold: threshold 3, level
                        // 4 and distance 7 give offset 1 and a radius of 14.
                        if (eyeDistance <= (_myBrainNPC._StareAtPlayerDistance * (playerSuspicionOffset + 1)))
                        {
                            _myBrainNPC.ChangeState(new CNPCStareAtPlayer());
                        }
                    }
                }
            }
		}
	}
}
