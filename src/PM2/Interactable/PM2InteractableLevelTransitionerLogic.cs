/*
 * Sends the player to a waypoint in another scene the first time a Player-tagged object interacts,
 * using a one-second fade and a destination formed as scene name, a dot, then the waypoint name.
 * Later interactions, and any interaction by a non-player object, return false.
 */
using UnityEngine;
using PM2.Inventory;

namespace PM2.Interactable
{
	class PM2InteractableLevelTransitionerLogic : PM2InteractableBase
	{
        public string _TargetScene = string.Empty;
        public string _TargetWaypoint = string.Empty;

        protected bool _HasBeenTriggered;

        protected override void EntityStart()
        {
            base.EntityStart();
        }
        
        public override bool HandleInteractedWith(GameObject inInteractor, PM2InvItemBase inTool)
        {
            if(_HasBeenTriggered)
		        return false;

            if (inInteractor.tag == "Player")
            {
                PM2SceneLogicMain.Get().FadeOutTeleportPlayerTo(_TargetScene + "." + _TargetWaypoint, 1/* inFadeOutTime*/, 0 /*inCloseVisorTime*/);
                _HasBeenTriggered = true;
                return true;
            }

            return false;
        }
    }
}
