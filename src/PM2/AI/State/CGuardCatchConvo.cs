/*
 * Guard state entered on catching the player in an illicit act. On start it halts the guard's
 * walker, turns the guard toward the player and begins the guard's caught-player conversation,
 * passing the guard's GameObject. Each update re-aims the guard at the player while the state
 * lasts.
 */
using UnityEngine;

namespace PM2.AI.State
{
	//
	// class CGuardCatchConvo - Entered when guard catches player on Illicit Activity
	//

	public class CGuardCatchConvo : CGuardStateBase
	{
		public CGuardCatchConvo() { }

		// Start and stop
		public override void OnStart() 
		{
			base.OnStart();

            // Stop and face player!
            if ( _myBrainGuard._myCharWalker )
            {
                _myBrainGuard._myCharWalker.StopAndResetDestination();

                Vector3 playerPos = PM2SceneLogicMain.GetPlayerGO().transform.position;
                // The offset is normalized so only its direction matters; a player 3 units east
                // gives (1,0,0).
                Vector3 diffPos = playerPos - _myBrainGuard.transform.position; diffPos.Normalize();
                
                _myBrainGuard._myCharWalker.SetDesiredFacingDir( diffPos );
            }


			if ( _myBrainGuard._ConvoWhenCaughtPlayer )
			{
				PM2SceneLogicMain.Get( true ).GetConvoManager().BeginConvo( _myBrainGuard._ConvoWhenCaughtPlayer, _myBrainGuard.gameObject, null ) ;
			}
			else
			{
				// Without a convo only an error is logged, and this state makes no transition of
				// its own.
				K.Log.Error( "AI Guard " + _myBrainGuard.gameObject.name + " caught player but doesn't have a convo associated!" );
			}

		}

		public override void OnUpdate()
		{
			base.OnUpdate();

            // Stop and face player!
            if ( _myBrainGuard._myCharWalker )
            {
                // Re-aimed every update to follow a moving player; OnStart cleared the
                // destination, so the walker only turns.
                Vector3 playerPos = PM2SceneLogicMain.GetPlayerGO().transform.position;
                Vector3 diffPos = playerPos - _myBrainGuard.transform.position; diffPos.Normalize();

                _myBrainGuard._myCharWalker.SetDesiredFacingDir( diffPos );
            }
        }

		public override void OnEnding()
		{
			base.OnEnding();
		}
	}
}
