/*
 * Detects whether the player stands inside a box-shaped area and lets subclasses react when that
 * changes. PM2AreaPlayerTrigger polls on a fixed game-time interval and keeps the last result for
 * HasPlayer. It calls HandlePlayerEntered or HandlePlayerExited only on a transition.
 * PM2AreaTriggerDemoEnd uses entry to send the player to the demo end waypoint, and
 * PM2AreaTriggerGameVarSetter writes a configured string into a gameplay variable on each entry.
 */
using K;
using PM2;
using UnityEngine;


namespace PM2.AreaTrigger
{
    [DontStore, DoNotSerializePublicAttribute]
    public class PM2AreaPlayerTrigger : PM2EntityBehavior
    {
        protected float _LastCheckTime;
        protected bool _HasPlayer;
        protected Collider _myCollider;
        /// <summary>
        /// Static, so every trigger polls at the same 0.1 s of game time, and HasPlayer can lag the
        /// player's real position by up to that much.
        /// </summary>
        static float _AreaCheckInterval = 0.1f;



        protected override void EntityStart()
        {
            _myCollider = GetComponent<Collider>();
            if (_myCollider == null)
                Log.Error("KAreaPlayerTrigger [" + name + "] does not have a Collider component!");
        }


        public bool HasPlayer()
        {
            return _HasPlayer;
        }


        protected override void EntityUpdate() 
        {
            // Because _LastCheckTime starts at 0, the first test runs once game time reaches the
            // interval.
            if (PM2SceneLogicMain.Get().GetGameTime() < _LastCheckTime + _AreaCheckInterval)
                return;

            _LastCheckTime = PM2SceneLogicMain.Get().GetGameTime();

            bool tWasFound = _HasPlayer;
            GameObject tPlayerGO = PM2SceneLogicMain.GetPlayerGO();


            if (tPlayerGO)
            {
                // The player's position is taken into the trigger's local space, scale included,
                // so it can be compared directly with the collider's local center and size.
                Vector3 tPlayerLocalPos = gameObject.transform.worldToLocalMatrix.MultiplyPoint(tPlayerGO.transform.position);

                //BOX COLLIDER INTERSECTION CHECK
                BoxCollider tBox = _myCollider as BoxCollider;
                if (tBox)
                { 
                    tPlayerLocalPos -= tBox.center;
                    // The bounds are strict, so a point exactly on a face counts as outside.
                    // Example: with size (4,2,4) and center (0,1,0), local point (1,0.5,-1)
                    // becomes (1,-0.5,-1), which is within ±2, ±1, ±2, so the player is inside.
                    _HasPlayer = (tPlayerLocalPos.x > -tBox.size.x / 2 && tPlayerLocalPos.x < tBox.size.x / 2
                                && tPlayerLocalPos.y > -tBox.size.y / 2 && tPlayerLocalPos.y < tBox.size.y / 2
                                && tPlayerLocalPos.z > -tBox.size.z / 2 && tPlayerLocalPos.z < tBox.size.z / 2);
                }
                //Other shapes not implemented
                else
                {
                }
            }
            else
            {
                _HasPlayer = false;
            }

            
            // Handlers fire only on a change, so a player who stays inside triggers
            // HandlePlayerEntered once, until leaving and re-entering.
            if (tWasFound != _HasPlayer)
            {
                if (_HasPlayer)
                {
                    HandlePlayerEntered();
                }
                else
                {
                    HandlePlayerExited();
                }
            }
        }

        protected virtual void HandlePlayerEntered()
        {
        }

        protected virtual void HandlePlayerExited()
        {
        }

    }



    [DoNotSerializePublic]
    public class PM2AreaTriggerDemoEnd : PM2AreaPlayerTrigger
    {
        public bool _ForceEnd = false;
        public float _FadeoutTime = 4.0f;


        protected override void HandlePlayerEntered()
        {
            Log.MsgVerbose("DemoEnd trigger, checking if we should finish...");

            // Without _ForceEnd, nothing happens outside a demo build.
            if (_ForceEnd || PM2GameController.Get().IsDemoBuild())
            {
                // The end is taken if forced, if either demo quest setting is empty, or if that
                // quest is on or past the named stage.
                string tDemoQuestName = PM2GameController.Get()._DemoTriggerQuestName;
                string tDemoQuestStage = PM2GameController.Get()._DemoTriggerQuestStage;

                //Currently, only immediately ends the demo if values not defined. Later, if trigger/behavior duties add up enough into a whole "demo build" class, then default to no-actions.
                if (_ForceEnd || string.IsNullOrEmpty(tDemoQuestName) || string.IsNullOrEmpty(tDemoQuestStage)
                    || PM2SceneLogicMain.Get().GetQuestManager().IsQuestOnStage(tDemoQuestName, tDemoQuestStage)
                    || PM2SceneLogicMain.Get().GetQuestManager().IsQuestStageCompletedOrFailed(tDemoQuestName, tDemoQuestStage))
                {
                    Log.MsgVerbose("DemoEnd trigger, fading player out...");
                    // The target is built as stage name, a dot, then waypoint name, all from the
                    // controller's settings; the fade uses _FadeoutTime with 0 as the last
                    // argument.
                    PM2SceneLogicMain.Get().FadeOutTeleportPlayerTo(PM2GameController.Get()._DemoEndStageName + "." + PM2GameController.Get()._DemoEndStageWaypoint, _FadeoutTime, 0.0f);
                }
            }
        }
    }




    /// <summary>
    /// Generic positional trigger to control game vars and scenario logic
    /// </summary>
    [DoNotSerializePublic]
    public class PM2AreaTriggerGameVarSetter : PM2AreaPlayerTrigger
    {
        public string _GameVarName;
        public string _ValueToSet = "true";


        protected override void EntityStart()
        {
            base.EntityStart();

            // A missing variable is only logged, and the trigger still writes it on entry.
            if (! PM2GameController.GetScenario().LibGameplayVars().HasGameVar(_GameVarName))
                Log.Error("PM2AreaTriggerGameVarSetter [" + this.name + "] trying to set GameVar that is undefined: " + _GameVarName);
        }


        protected override void HandlePlayerEntered()
        {
            // This runs on every entry, so the value is written again each time the player
            // re-enters.
            PM2SceneLogicMain.Get().GameplayVars().SetStr(_GameVarName, _ValueToSet);

            if (Globals.sCfg.GetBool("DEBUG.LogAreaTriggers", false))
                Log.Msg("AreaTrigger [" + this.name + "] entered by player, setting " + _GameVarName + " to " + _ValueToSet);
        }
    }


}
