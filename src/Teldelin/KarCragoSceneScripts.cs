/*
 * Hides the prisoner object at scene start when the FreeThePrisoner quest is already completed or
 * failed, so that a freed prisoner does not reappear; an unassigned prisoner reference is skipped.
 */
using UnityEngine;
using PM2.Quest;

#pragma warning disable 0169
namespace Teldelin {
namespace SceneScripts {
public class KarCragoSceneScripts : PM2.PM2EntityBehavior {
    public GameObject _PrisonerNPC = null;
    protected PM2QuestSystem _Questy;

    #region Overrides

    protected override void EntityStart() {
        _Questy = PM2.PM2SceneLogicMain.Get().GetQuestManager();

        if ( _Questy.IsQuestCompletedOrFailed( "FreeThePrisoner") ) {
            if ( _PrisonerNPC ) {
                _PrisonerNPC.SetActive( false );
            }
        }
    }

    #endregion
}

}
}
#pragma warning restore 0169
