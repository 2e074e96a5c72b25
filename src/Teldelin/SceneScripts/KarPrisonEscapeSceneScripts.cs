using UnityEngine;
using K;
using PM2;
using PM2.Interactable;
using PM2.AI;
using PM2.AreaTrigger;
using PM2.Audio;
using PM2.Char;
using PM2.Quest;




/* Teldelin - DeckA Prison Escape Behaviors
 * 
 * Completes the PrisonEscape quest and triggers the Big Bang ending
 * 
 * */

namespace Teldelin.SceneScripts
{
    /// <summary>
    /// Sets story state for the prison escape and, when the player reaches the end zone carrying
    /// the parachutes, completes PrisonEscape and starts the Big Bang.
    /// </summary>
    public class KarPrisonEscapeSceneScripts : PM2EntityBehavior
    {
        public float _BigBangLevelChangeDelay = 3;

        public GameObject _AreaTriggerEnd;
        public GameObject _BigBangVFX;  

        protected PM2.Quest.PM2QuestSystem _Questy;
        protected CMultiVarContainer _GV;

        protected bool _TriggeredBigBang;




        /// <summary>
        /// Hidden in Awake so the effect is never shown before the end trigger fires, even for one
        /// frame.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            //Make sure BigBang VFX is hidden to start
            if (_BigBangVFX)
                _BigBangVFX.SetActive(false);
        }



        protected override void EntityStart()
        {
            _Questy = PM2SceneLogicMain.Get().GetQuestManager();
            _GV = PM2SceneLogicMain.Get().GameplayVars();


            //Set suspect chosen as player & add Quest, since this is "The Meeting" as player suspected
            _GV.SetBool("Story.SuspectIsPlayer", true);
            _GV.SetStr("Story.SuspectChosen", "player");


            if (! _Questy.IsQuestActive("MainPlot"))
                _Questy.QuestAdd("MainPlot");

            // Guarded so a reload after this point doesn't complete the stage or set the next
            // stage again.
            if (! _Questy.IsQuestStageCompletedOrFailed("MainPlot", "30_10_FindParachutes"))
            {
                PM2SceneLogicMain.Get().GetQuestManager().SetQuestStageCompleted("MainPlot", "30_10_FindParachutes");
                PM2SceneLogicMain.Get().GetQuestManager().SetQuestStage("MainPlot", "30_20_ReturnUpstairs", false); 
            }

            //Start Quest - Prison Escape Before Stewards Catch You
            if (!_Questy.IsQuestActive("PrisonEscape"))
                _Questy.QuestAdd("PrisonEscape");
        }



        protected override void EntityUpdate()
        {
            //Trigger BigBang
            if (! _TriggeredBigBang
                && _AreaTriggerEnd)
            {
                //if trigger zone, if player has parachutes set PrisonEscape quest as completed, teleport and do the Big Bang
                var tArea = _AreaTriggerEnd.GetComponent<PM2AreaPlayerTrigger>();
                // Without the parachutes nothing happens, and the zone is checked again next
                // frame.
                if (tArea 
                    && tArea.HasPlayer()
                    && PM2SceneLogicMain.Get().PlayerHasItem("item_parachutes"))
                {
                    // Set first so the teleport, Big Bang and effect start once only.
                    _TriggeredBigBang = true;
                    if (_Questy.IsQuestActive("PrisonEscape"))
                        _Questy.SetQuestCompleted("PrisonEscape");

                    PM2SceneLogicMain.Get().FadeOutTeleportPlayerTo("DeckA_fin.wp_playerspawn_prison", _BigBangLevelChangeDelay, 3.0f);
                    // Requires a KarGeneralSceneScript on the same GameObject as
                    // PM2SceneLogicMain.
                    PM2SceneLogicMain.Get().gameObject.GetComponent<KarGeneralSceneScript>().DoBigBang();
                    if (_BigBangVFX)
                        _BigBangVFX.SetActive(true);
                }
            }
        }
    }
}
