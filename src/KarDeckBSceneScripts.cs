using UnityEngine;
using K;
using PM2;
using PM2.Interactable;
using PM2.AreaTrigger;
using PM2.Char;
using PM2.Quest;




/* Teldelin - DeckB Scene Behaviors
 * 
 * Disable some stuff if TicketMaster core behavior is also disabled
 * 
 * */

public class KarDeckBSceneScripts : PM2EntityBehavior
{

    public GameObject _TicketMasterMeeting2; 




    protected override void EntityUpdate()
    {
        if (_TicketMasterMeeting2)
        {
            // Re-evaluated every frame, so the meeting object hides as soon as the config flag is
            // off or the quest leaves 20_30_RemeetSuspects.
            bool tActive = Globals.sCfg.GetBool("GAME.EnableTicketMaster", true) && PM2SceneLogicMain.Get().GetQuestManager().IsQuestOnStage("MainPlot", "20_30_RemeetSuspects");
            _TicketMasterMeeting2.SetActive(tActive);
        }

    }
}
