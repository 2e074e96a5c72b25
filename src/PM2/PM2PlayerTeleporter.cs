/*
 * Moves the player GameObject to a named waypoint, optionally behind a screen fade.
 * FadeoutTeleport starts a fade to black on the scene's PM2ScreenFader and stores the game time of
 * the jump in _TeleportTime. Update is meant to be called every tick; once game time reaches that
 * value, it starts the fade back in and calls TeleportPlayerToWaypoint, which handles the jump
 * once. A name of the form "level.spawn" that names another scene is passed to
 * PM2GameController.ChangeLevel. Otherwise the marker is found with GameObject.Find, and the
 * player's position and view angles are copied from it.
 */
using UnityEngine;
using K;

namespace PM2 {
    public class PM2PlayerTeleporter {

        /// <summary>
        /// Game time at which the pending jump fires; any value above zero means a jump is pending,
        /// and Update sets it back to zero when it fires.
        /// </summary>
        public float _TeleportTime;
        /// <summary>
        /// Waypoint handed to TeleportPlayerToWaypoint when the scheduled jump fires; it may carry
        /// a "level." prefix.
        /// </summary>
        public string _WpName = string.Empty;
        public float _FadeOutTime = 1;
        public float _FadeInTime = 1;
        public float _FadePauseTime = 0.1f;

        public bool _Uncrouch = true;

        public bool IsTeleporting(){
            return _TeleportTime > 0;
        }

        /// <summary>
        /// With all three at zero, FadeoutTeleport skips the fade-out and schedules the jump at the
        /// current game time, and Update asks the fader for an instant fade-in.
        /// </summary>
        protected void ClearFadeouts(){
            _FadeInTime = 0;
            _FadeOutTime = 0;
            _FadePauseTime = 0;
        }

        public void FadeoutTeleport() {
            PM2ScreenFader fader = PM2SceneLogicMain.Get().
                GetComponent<PM2ScreenFader>();

            if( _FadeOutTime > 0 && fader != null ) {
                fader.FadeToBlack( _FadeOutTime );
                // The jump waits for the fade-out plus the pause. With game time 10, fade-out
                // 1 and pause 0.1, it happens at 11.1.
                _TeleportTime = PM2SceneLogicMain.Get().GetGameTime() + _FadeOutTime + 
                    _FadePauseTime;
            } else {
                // With no fade-out, or no fader to fade, the jump comes after the pause alone.
                _TeleportTime = PM2SceneLogicMain.Get().GetGameTime() + _FadePauseTime;
            }
        }

        /// <summary>
        /// Returns true only on the call where the jump fires. The fade-in starts in that same call
        /// as the move, so it reveals the player at the destination.
        /// </summary>
        public bool Update() {
            if( _TeleportTime > 0 ) {
                float now = PM2SceneLogicMain.Get().GetGameTime();
                if( now >= _TeleportTime ) {
                    // Cleared before the move, so the jump fires once even when the waypoint is
                    // missing or a level change is requested.
                    _TeleportTime = 0;
                    PM2ScreenFader fader = PM2SceneLogicMain.Get().
                        GetComponent<PM2ScreenFader>();

                    if(fader != null){
                        PM2SceneLogicMain.Get( ).
                            GetComponent<PM2ScreenFader>( ).FadeFromBlack( _FadeInTime );
                    }

                    TeleportPlayerToWaypoint( _WpName );
                    return true;
                }
            }
            return false;
        }

        public void UncrouchPlayer() {
            // The player is looked up again on each call; if there is no player, nothing happens.
            if( PM2SceneLogicMain.GetPlayerGO() ) {
                PM2SceneLogicMain.GetPlayerGO().GetComponent<KPlayerFPSController>().SetIsCrouching(false);
            }
        }

        public void TeleportPlayerTo( Vector3 inPos ) {
            if( PM2SceneLogicMain.GetPlayerGO() ) {
                PM2SceneLogicMain.GetPlayerGO().transform.position = inPos;
            }
        }

        /// <summary>
        /// Only the yaw (y) and pitch (x) of the rotation reach the view controller; roll is
        /// dropped.
        /// </summary>
        public void TeleportPlayerTo( Vector3 inPos, Quaternion inRot ) {
            if( PM2SceneLogicMain.GetPlayerGO() ) {
                PM2SceneLogicMain.GetPlayerGO().transform.position = inPos;
                PM2SceneLogicMain.GetPlayerGO().GetComponent<KPlayerFPSViewController>().SetRotation( inRot.eulerAngles.y, inRot.eulerAngles.x );
            }
        }

        public bool TeleportPlayerToWaypoint( string inName ) {

            // If empty return
            if(string.IsNullOrEmpty(inName)){
                return false;
            }

            // Check if marker includes level. For instance budgetfood.playerspawn.
            string nextLevel = string.Empty;
            string nextSpawn = string.Empty;
            if(inName.Contains(".")){
                // Only the first dot splits the name: "a.b.c" gives level "a" and spawn "b.c".
                int pos = inName.IndexOf(".");

                nextLevel = inName.Substring( 0, pos );
                nextSpawn = inName.Substring( pos + 1 ); 
            }

            // If no destination scene, or awy to current scene. Teleport now.
            if(string.IsNullOrEmpty(nextLevel) 
                || PM2GameController.Get().GetCurrentSceneName().ToLower() == nextLevel.ToLower()){ 

                // A marker in this scene is found by its name without the level prefix.
                GameObject wp = GameObject.Find( string.IsNullOrEmpty( nextSpawn ) ? inName : nextSpawn );
                if( wp ) {
                    TeleportPlayerTo( wp.transform.position, wp.transform.rotation );
                    return true;
                } else {
                    K.Log.Error("PM2PlayerTeleporter: Failed to teleport player, waypoint [" + inName + "] not found!");
                    return false;
                }

            // different scene. Change level.
            } else {
                // Returns true once the level change is asked for; whether the spawn marker exists
                // is not checked here.
                PM2GameController.Get().ChangeLevel( nextLevel, nextSpawn ); 
            }
            return true;
        }
    }
}
