/*
 * Runs the meeting scene each frame from gameplay variables and MainPlot quest state. Once a
 * suspect is decided, the listed stewards walk toward that character or the player, music starts
 * and four named characters are set to stare. A player suspect loses control and is faded to the
 * prison escape spawn. After the quarter-master task is done and no conversation is running, the
 * exit door opens and the Exit task activates. For a non-player suspect, reaching the exit area
 * fades the player back to the dining room.
 */
using UnityEngine;
using K;
using PM2;
using PM2.Interactable;
using PM2.AI;
using PM2.AreaTrigger;
using PM2.Audio;
using PM2.Char;
using PM2.Quest;




/* Teldelin - The Meeting
 * 
 * Behaviors for Stewards to approach the chosen player/suspect.
 * 
 * If the player is the suspect, she is faded out and teleported to the prison escape
 *  while the other characters stare at her.
 * 
 * */

namespace Teldelin.SceneScripts
{
    public class KarDeckAMeetingScripts : PM2EntityBehavior
    {
        /// <summary>
        /// Quest system cached at start and used by both start and update.
        /// </summary>
        private PM2.Quest.PM2QuestSystem _Questy;

        public float _PlayerIsSuspectFadeoutTime = 5;

        public GameObject _ExitDoor;
        public GameObject _ExitAreaTrigger;
        public GameObject[] _StewardsToApprehend;

        public GameObject _SuspectChosenMusic;

        /// <summary>
        /// Latches that keep the teleport and the apprehension setup from running more than once.
        /// </summary>
        protected bool _TriggeredTeleportBack = false;
        protected bool _StewardsApprehending = false;




        protected override void EntityStart()
        {
            base.EntityStart();

            _Questy = PM2SceneLogicMain.Get(true).GetQuestManager();

            // If the script/test begins at this point in the story we still need to get this quest stage set.
            // Called from deck A, the quest is already on the meeting stage.
            if (! _Questy.IsQuestOnStage("MainPlot", "20_40_ReportBack") && ! _Questy.IsQuestOnStage("MainPlot", "20_50_TheMeeting"))
            {
                // Puts the quest on the report-back stage and then marks that stage complete in a
                // separate call, so a run starting here has the state that follows the
                // report-back.
                _Questy.SetQuestStage("MainPlot", "20_40_ReportBack", true);
                _Questy.SetQuestStageCompleted("MainPlot", "20_40_ReportBack"); //Can't set currentStage and completeStage for same stage
            }

        }


        protected override void EntityUpdate()
        {
            base.EntityUpdate();

            var vars = PM2SceneLogicMain.Get().GameplayVars();
            bool tIsPlayer = vars.GetBool("Story.SuspectIsPlayer", false);

            //Suspected/arrested chosen, marching toward them, all that
            if (!_StewardsApprehending
              && vars.GetBool("Story.SuspectWasDecided", false))
            {
                string tChosenStr = vars.GetStr("Story.SuspectChosen", string.Empty);
                // A player suspect proceeds even with an empty SuspectChosen. The latch is also
                // set for undecided, which skips the setup but still lets the exit door logic run.
                if (tIsPlayer || ! string.IsNullOrEmpty(tChosenStr))
                {
                    tChosenStr = tChosenStr.ToLower();
                    _StewardsApprehending = true;

                    if (tChosenStr != "undecided")
                    {
                        // A non-player suspect is looked up as char_ followed by the lowercased
                        // name.
                        GameObject tChosenGO = tIsPlayer ? PM2SceneLogicMain.GetPlayerGO() : GameObject.Find("char_" + tChosenStr);
                        if (tChosenGO == null)
                            K.Log.ErrorOnce("Teldelin TheMeeting, failed to find chosen suspect GameObject: " + (tIsPlayer ? " player " : tChosenStr));
                        else
                        {
                            foreach (GameObject tSteward in _StewardsToApprehend)
                            {
                                if (tSteward == null)
                                    continue;

                                var tNPC = tSteward.GetComponent<PM2CharWalker>();
                                Vector3 tVec = tChosenGO.transform.position - tSteward.transform.position;
                                tVec.Normalize();
                                // Each steward stops one unit short of the suspect, on the line
                                // from the steward. Example: a steward at (0,0,0) and a suspect at
                                // (5,0,0) give a destination of (4,0,0).
                                tNPC.SetDestination(tChosenGO.transform.position - tVec);
                            }
                        }

                        // The music and the stares happen even when the suspect object was not
                        // found.
                        if (_SuspectChosenMusic)
                            _SuspectChosenMusic.SetActive(true);


                        MakeStareAtPlayer("char_borovik");
                        MakeStareAtPlayer("char_pogromski");
                        MakeStareAtPlayer("char_msboyel");
                        MakeStareAtPlayer("char_teldelin");


                        if (tIsPlayer)
                        {
                            PM2SceneLogicMain.Get().TogglePlayerControl(false, true);
                            PM2SceneLogicMain.Get().FadeOutTeleportPlayerTo("PrisonEscape.wp_playerspawn", _PlayerIsSuspectFadeoutTime, 0.0f);
                        }
                    }

                }
            }

            

            //Exit door open and can walk if continuing the tour, not if doing player-as-suspect
            if (_Questy.IsQuestTaskCompletedOrFailed("MainPlot", "20_50_TheMeeting", "MeetQuarterMaster")
              && _StewardsApprehending
              && ! PM2SceneLogicMain.Get().GetConvoManager().IsConversing())
            {
                // These checks run every frame, so while the conditions hold the Exit task
                // activation is repeated each frame; the door is opened only while it is closed.
                if (_ExitDoor)
                {
                    var tDoorInf = _ExitDoor.GetComponent<PM2InteractableDoorLogic>();
                    if (tDoorInf && !tDoorInf.IsOpen())
                        tDoorInf.OpenAndUnlock();
                }

                _Questy.SetQuestTaskActivate("MainPlot", "20_50_TheMeeting", "Exit");
            }


            //Trigger player teleport back to Dining Room - For NOT player-as-suspect
            if (!_TriggeredTeleportBack
              && _ExitAreaTrigger
              && ! tIsPlayer)
            {
                // Runs once, and only for a non-player suspect; a player suspect is sent to the
                // prison escape instead.
                var tArea = _ExitAreaTrigger.GetComponent<PM2AreaPlayerTrigger>();
                if (tArea && tArea.HasPlayer())
                {
                    // Completes Exit and sets the latch before the three-second fade to the dining
                    // room waypoint.
                    _Questy.SetQuestTaskCompleted("MainPlot", "20_50_TheMeeting", "Exit");
                    _TriggeredTeleportBack = true; 
                    PM2SceneLogicMain.Get().FadeOutTeleportPlayerTo("DeckA.wp_diningroom_postmeeting", 3.0f, 0.0f);
                }
            }
        }




        /// <summary>
        /// Silently does nothing when the named object or its PM2AIBrainNPC is missing; otherwise
        /// it enables staring and sets the suspicious level to -10.
        /// </summary>
        protected void MakeStareAtPlayer(string inName)
        {
            var tObj = GameObject.Find(inName);
            if (tObj == null)
                return;

            PM2.AI.PM2AIBrainNPC tNPC = tObj.GetComponent<PM2.AI.PM2AIBrainNPC>();
            if (tNPC)
            {
                K.Log.MsgVerbose("Making " + inName + " stare at player");
                tNPC._ShouldStareAtPlayerIfSuspicious = true;
                tNPC._StareAtPlayerSuspiciousLevel = -10;
            }
        }
    }
}
