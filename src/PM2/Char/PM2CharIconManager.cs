/*
 * Drives four radial-fill icons on a canvas above a guard from that guard's AI state. Start
 * resolves the canvas and guard brain, falling back to this object's own Canvas component and a
 * component lookup from this object. It then finds the icon children and zeroes their fills. Each
 * entity update reads the brain's current state and sets each icon's Image.fillAmount, where 0 is
 * hidden and 1 is full, from counters the state exposes. If the canvas or brain is missing, Start
 * stops early and updates do nothing.
 */
using UnityEngine;
using K;
using PM2.AI.State;
using PM2.AI;

namespace PM2.Char
{
	// Entity that shows UI icon messages above a character
	[DontStore]
	public class PM2CharIconManager : PM2EntityBehavior
	{
		public Canvas _myCanvas;
		public PM2AIBrainGuard _myBrain;

		/// <summary>
		/// Each pair holds the icon GameObject and its Image. The whole pair becomes null when the
		/// child isn't found, which is why updates reach it through ?.
		/// </summary>
		protected CPair<GameObject,UnityEngine.UI.Image> _SpottingIcon;
		protected CPair<GameObject,UnityEngine.UI.Image> _ChaseIcon;
		protected CPair<GameObject,UnityEngine.UI.Image> _InvestigateIcon;
        protected CPair<GameObject, UnityEngine.UI.Image> _BribedIcon;

		// Use this for initialization
		protected override void Start() 
		{
			base.Start();

			if ( _myCanvas == null )
			{
				_myCanvas = this.GetComponent<Canvas>();
			}

			if ( _myCanvas == null )
			{
				Log.Error( "PM2CharIconManager [" + GetHierarchicalName() + "] has no Canvas!" );
				// Returning here leaves the brain and icons unset, and the null guard in
				// EntityUpdate then skips every frame.
				return;
			}

			if ( _myBrain == null )
			{
				_myBrain = Unity.GetThisOrParentComponentRecursive<PM2AIBrainGuard>( this.gameObject );
			}

			if ( _myBrain == null )
			{
				Log.Error( "PM2CharIconManager [" + GetHierarchicalName() + "] has no Guard Brain!" );
				return;
			}

            // Each icon is looked up by child name under the canvas. A missing child sets the pair
            // to null, and the update passes it over. A fill of 0 hides the icon until the state drives it.
            _SpottingIcon = new CPair<GameObject,UnityEngine.UI.Image>( Unity.FindGameObjectChildRecursive( _myCanvas.gameObject, "SpottingIcon" ), null );
			if ( _SpottingIcon.First )
			{
				_SpottingIcon.Second = _SpottingIcon.First.GetComponent<UnityEngine.UI.Image>();
				_SpottingIcon.Second.fillAmount = 0.0f;
			}
			else
			{
				_SpottingIcon = null;
			}

            _ChaseIcon = new CPair<GameObject,UnityEngine.UI.Image>( Unity.FindGameObjectChildRecursive( _myCanvas.gameObject, "ChaseIcon" ), null );
			if ( _ChaseIcon.First )
			{
				_ChaseIcon.Second = _ChaseIcon.First.GetComponent<UnityEngine.UI.Image>();
				_ChaseIcon.Second.fillAmount = 0.0f;
			}
			else
			{
				_ChaseIcon = null;
			}

            _InvestigateIcon = new CPair<GameObject,UnityEngine.UI.Image>( Unity.FindGameObjectChildRecursive( _myCanvas.gameObject, "InvestigatingIcon" ), null );
			if ( _InvestigateIcon.First )
			{
				_InvestigateIcon.Second = _InvestigateIcon.First.GetComponent<UnityEngine.UI.Image>();
				_InvestigateIcon.Second.fillAmount = 0.0f;
			}
			else
			{
				_InvestigateIcon = null;
			}

            // Unlike the other three, the bribed icon is searched from this object rather than
            // under the canvas.
            _BribedIcon = new CPair<GameObject, UnityEngine.UI.Image>( Unity.FindGameObjectChildRecursive( this.gameObject, "BribedIcon" ), null );
            if ( _BribedIcon.First )
            {
                _BribedIcon.Second = _BribedIcon.First.GetComponent<UnityEngine.UI.Image>();
                _BribedIcon.Second.fillAmount = 0.0f;
            }
            else
            {
                _BribedIcon = null;
            }

		}


		protected override void EntityUpdate()
		{
			if ( _myCanvas == null || _myBrain == null )
			{
				return;
			}

            // With the config flag off, the three state icons are emptied each frame, but the
            // bribed icon keeps its last fill.
            if ( !K.Globals.sCfg.GetBool( "GAME.EnableGuardIcons", true ) )
            {
                _SpottingIcon?.Second.fillAmount = 0.0f;
                _InvestigateIcon?.Second.fillAmount = 0.0f;
                _ChaseIcon?.Second.fillAmount = 0.0f;

                return;
            }


			CGuardStateBase myState = _myBrain.GetCurrentState() as CGuardStateBase;

			// This is set before the state branches so that chase and investigate can override it
			// to 0. In patrol and other states it stays 1 while the brain is bribed or the state
			// avoids the player because of the badge.
			_BribedIcon?.Second.fillAmount = ( _myBrain._IsBribed || myState.ShouldAvoidPlayerBecauseOfBadge() ) ? 1.0f : 0.0f;

			// Spotting icon
			if ( myState is CGuardPatrol )
			{
                // All three are cleared first, then the spotting fill shows the patrol's
                // chase-start counter.
                _SpottingIcon?.Second.fillAmount = 0.0f;
                _InvestigateIcon?.Second.fillAmount = 0.0f;
                _ChaseIcon?.Second.fillAmount = 0.0f;

				CGuardPatrol patrol = myState as CGuardPatrol;
				_SpottingIcon?.Second.fillAmount = patrol.GetChaseStartCounter();
			}
			else if ( myState is CGuardChase )
			{
				CGuardChase chase = myState as CGuardChase;
				_SpottingIcon?.Second.fillAmount = 0.0f;

                _InvestigateIcon?.Second.fillAmount = 0.0f;
				// The fill is inverted so the icon drains as the stop-chasing counter rises. A
				// counter of 0.25 leaves the icon 75% full.
				_ChaseIcon?.Second.fillAmount = 1.0f - chase.GetStopChasingCounter();
                _BribedIcon?.Second.fillAmount = 0.0f;
			}
			else if ( myState is CGuardInvestigate )
			{
				CGuardInvestigate investigate = myState as CGuardInvestigate;
				_SpottingIcon?.Second.fillAmount = investigate.GetChaseStartCounter();
				// While the guard should chase, the cooldown counter is elapsed time over
				// _InvestigationTime; otherwise it is 0, which shows a full icon. For example, 3 s
				// into a 10 s investigation gives 1 - 0.3 = 0.7.
				_InvestigateIcon?.Second.fillAmount = 1.0f - investigate.GetInvestigationCooldownCounter();
				_ChaseIcon?.Second.fillAmount = 0.0f;
                _BribedIcon?.Second.fillAmount = 0.0f;
			}
			else
			{
				// Any other state, such as the catch conversation, hides the three state icons but
				// keeps the bribed fill set above.
				_SpottingIcon?.Second.fillAmount = 0.0f;
				_InvestigateIcon?.Second.fillAmount = 0.0f;
				_ChaseIcon?.Second.fillAmount = 0.0f;
			}


		}
	} // class PM2CharIconManager

} // namespace PM2.Char
